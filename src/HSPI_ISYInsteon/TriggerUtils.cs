using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using HomeSeerAPI;
using Scheduler;


namespace HSPI_ISYInsteon
{
    class TriggerUtils
    {
        static internal ISYCommon.isy m_isy_info = ISYCommon.isy.Instance;
        /// <summary>
        /// Keyed by "evRef-UID". Each key also appears in the TriggerList of the node its trigger
        /// watches.
        /// </summary>
        internal static ConcurrentDictionary<string, ISYTriggers> TriggerList = new ConcurrentDictionary<string, ISYTriggers>();

        /*
         * Class to hold information from an event change notification
         */
        internal class TriggerChangeInfo
        {
            internal int type;          // Trigger type as constant from HomeSeerAPI.IPlugininAPI.constTriggerTypes
            internal int ref_num;       // Reference number of event causing notification (matches reference from normal HomeSeer events.
            internal int dac;           // Description Action Constant - TRIGGER_CHANGE HSEVENT_CHANGE
            internal string reason;     // The answer to the formatting question - i.e. NEW CONDITION, ADDED TO NODE

            internal TriggerChangeInfo()
            {
                type = 0;
                ref_num = 0;
                dac = 0;
                reason = "";
            }
        }

        /*
         * New trigger needs to be added
         */
        private static void AddTrigger(IPlugInAPI.strTrigActInfo hs_trigger)
        {
            TriggerData data;

            // Keys are "evRef-UID", for example event 12 with UID 3 gives "12-3". TriggerChange
            // takes the part before the first '-' as the event reference, so both places must
            // agree on this format.
            string key = hs_trigger.evRef.ToString() + "-" + hs_trigger.UID.ToString();
            
            ISYCommon.isy_logger.Debug("Processing trigger " + hs_trigger.evRef.ToString());
            ISYCommon.isy_logger.Debug("  - UID = " + hs_trigger.UID.ToString());
            ISYCommon.isy_logger.Debug("  - TANumber = " + hs_trigger.TANumber.ToString() + ", " + ((ISYCommon.ISY_TRIGGERS)hs_trigger.TANumber).ToString());
            ISYCommon.isy_logger.Debug("  - SubTANumber = " + hs_trigger.SubTANumber.ToString());
            ISYCommon.isy_logger.Debug("  - evRef = " + hs_trigger.evRef.ToString());

            // Get the custom object type from the serialized data
            try
            {
                data = ISYTriggers.TriggerFromData(hs_trigger.DataIn);
            }
            catch (Exception e)
            {
                ISYCommon.isy_logger.Error("Problem with HomeSeer trigger data: " + e.Message );
                return;
            }

            // Identity fields come from HomeSeer, not from the stored bytes, so they always match
            // the current event.
            data.UID = hs_trigger.UID;
            data.evRef = hs_trigger.evRef;
            data.SubTANumber = hs_trigger.SubTANumber;
            data.TriggerType = (ISYCommon.ISY_TRIGGERS)hs_trigger.TANumber;

            // data is passed by reference, so tr.Data and data are the same object. A weather
            // trigger's constructor therefore sets the address before the node lookup below reads
            // it.
            ISYTriggers tr = NewTrigger((ISYCommon.ISY_TRIGGERS)hs_trigger.TANumber, data);

            try
            {
                ISYCommon.isy_logger.Debug("Adding new trigger " + tr.Data.TriggerType.ToString() + " - " + hs_trigger.evRef.ToString() + " to global triggerlist");
                // TryAdd returns false for a key already present and keeps the existing trigger.
                // The node entry below is still added either way.
                TriggerList.TryAdd(key, tr);
            }
            catch ( Exception e)
            {
                ISYCommon.isy_logger.Error("Failed to add trigger to global list: " + e.Message);
                return;
            }

            // For fully cofigured triggers, add an entry to the list of triggers for the tied node
            if (tr.Configured)
            {
                ISYCommon.isy_logger.Debug("  - " + tr.FormatUI());
            }

            // A node entry is added whenever an address is set, whether or not the trigger is
            // configured.
            if (data.Address != "")
            {
                ISYCommon.isy_logger.Debug("Looking up node for " + tr.Data.Address + " (" + data.Address + ")");
                ISYCommon.node nd = m_isy_info.FindNode(tr.Data.Address);

                if (!nd.Empty)
                {                    
                    ISYCommon.isy_logger.Debug("Adding to " + nd.Name + " " + (tr.Configured ? tr.FormatUI() : ""));
                    try
                    {
                        nd.TriggerList.Add(key);
                    }
                    catch (Exception e)
                    {
                        ISYCommon.isy_logger.Error("Failed to add trigger to " + nd.Name + "'s list: " + e.Message);
                    }
                }
            }
        }

        /*
         * Retrieve the true, false, and graphic triggers that the plugin has supplied
         * Triggers are stored as a list of ISYTriggers (used for the GUIs) and as detail in the Node class.
         * 
         * Both the global list and the nodelist entries are rebuilt here.
         * 
         */
        internal static void GetTriggers()
        {
            ISYCommon.isy_logger.TraceEnter();

            // Retrieve our set of this plugin's triggers
            IPlugInAPI.strTrigActInfo[] tas = ISYInsteon.callback.GetTriggers(ISYInsteon.IFACE_NAME);

            // HomeSeer's list is fetched first. Then both the global list and every node's list
            // are emptied, so the rebuild leaves no stale keys.
            TriggerList.Clear();

            // Clear out old nodelist entries
            foreach (ISYCommon.node nd in m_isy_info.GetNodes())
            {
                nd.TriggerList.Clear();
            }

            foreach (IPlugInAPI.strTrigActInfo ta in tas)
            {
                try
                {
                    // Each trigger is added separately, so one bad entry does not stop the rest.
                    AddTrigger(ta);
                }
                catch (Exception e)
                {
                    ISYCommon.isy_logger.Error("Problem encountered process trigger " + ta.evRef + " : " + e.Message);
                }
            }
            ISYCommon.isy_logger.TraceLeave();
        }


        /*
         * Event/trigger hash list manipulation
         */

        /*
         * GetEventByRef
         */
        internal static bool GetEventByRef(int evref, out IPlugInAPI.strTrigActInfo trigger)
        {
            // Returns the first trigger found for the event. On false, trigger is a default struct
            // and must not be used.
            IPlugInAPI.strTrigActInfo[] TA = ISYInsteon.callback.GetTriggers(ISYInsteon.IFACE_NAME);

            foreach (IPlugInAPI.strTrigActInfo TAI in TA)
            {
                if (TAI.evRef == evref)
                {
                    trigger = TAI;
                    return true;
                }
            }

            trigger = new IPlugInAPI.strTrigActInfo();
            return false;
        }

        /*
         *  TriggerChange 
         *  Called when an event holding one of this plugin's triggers has changed.
         *  Keeps the global trigger list and the node trigger lists in sync with HomeSeer.
         *  
         *  dac values handled:
         *  1 - an event was added
         *  2 - an event was removed
         *  3 - an event's action was added or changed
         *  
         */
        internal static void TriggerChange(object parms)
        {
            // parms must be a TriggerChangeInfo; anything else throws at this cast.
            TriggerChangeInfo info = (TriggerChangeInfo)parms;
            string found_key = "";

            ISYCommon.isy_logger.Debug("Event - CONFIG_CHANGE: " + info.reason + "  Event Ref# = " + info.ref_num + "  dac = " + info.dac);
            ISYCommon.isy_logger.Debug("      Event Name = " + ISYInsteon.host.EventName(info.ref_num));

            switch (info.dac)
            {
                case 1:
                    {
                        /*
                         * Adding a new event here
                         */
                        IPlugInAPI.strTrigActInfo[] tas = ISYInsteon.callback.GetTriggers(ISYInsteon.IFACE_NAME);

                        foreach (IPlugInAPI.strTrigActInfo ta in tas)
                        {
                            if (ta.evRef == info.ref_num)
                            {
                                // Only the first trigger found for the event is added.
                                AddTrigger(ta);
                                return;
                            }
                        }
                        break;
                    }

                case 2:
                    {
                        /*
                         * Since this event was created, we need to find the corresponding trigger
                         */
                        foreach (string key in TriggerList.Keys)
                        {
                            // Only the event-reference part of each key is compared. If one event
                            // holds several triggers, the last key seen is used.
                            string v1 = key.Split('-')[0];

                            if (v1 == info.ref_num.ToString())
                            {
                                found_key = key;
                            }
                        }

                        if (found_key != "")
                        {
                            ISYTriggers tr;
                            
                            TriggerList.TryRemove(found_key, out tr);

                            if (tr.Data.Address != "")
                            {
                                ISYCommon.node nd;

                                nd = m_isy_info.FindNode(tr.Data.Address);

                                if (!nd.Empty)
                                {
                                    try
                                    {
                                        nd.TriggerList.Remove(found_key);
                                    }
                                    catch (Exception e)
                                    {
                                        ISYCommon.isy_logger.Error("Failed to remove trigger entry in node " + tr.Data.Address + " " + e.Message);
                                    }
                                }
                            }
                        }
                        break;
                    }

                case 3:
                    {
                        string action_address = "";
                        ISYTriggers tr;
                        IPlugInAPI.strTrigActInfo tr2;

                        /*
                         * Since event actions can be moved around from one event to another
                         * we need to detect when the change occured and adjust our triggerlist
                         * accordingly.
                         */
                        foreach (string key in TriggerList.Keys)
                        {
                            string v1 = key.Split('-')[0];

                            if (v1 == info.ref_num.ToString())
                            {
                                found_key = key;
                            }
                        }

                        /*
                         * We need to find the primary action by looking for the corresonding
                         * event in the list.  We can detect the primary because the UID will
                         * be the same for both the reference and the event.
                         */

                        if (found_key == "")
                        {
                            // With no listed trigger for this event, only an "Event Action Added"
                            // reason creates one.
                            if ((info.reason == "Event Action Added") && (GetEventByRef(info.ref_num, out tr2)))
                            {
                                AddTrigger(tr2);
                            }
                            return;
                        }
                        else
                        {
                            tr = TriggerList[found_key];

                            // The listed trigger already holds the posted data, so the address it
                            // was filed under is that of the node listing it.
                            foreach (ISYCommon.node n in m_isy_info.GetNodes())
                                if (n.TriggerList.Contains(found_key))
                                    action_address = n.Address;

                            // The trigger is rebuilt only when the event's first trigger still has
                            // the found key; otherwise nothing changes.
                            if (GetEventByRef(info.ref_num, out tr2))
                            {
                                string new_key;

                                new_key = tr2.evRef.ToString() + "-" + tr2.UID.ToString();

                                if (new_key == found_key)
                                {
                                    ISYCommon.node nd;
                                    // Removed before re-adding, because AddTrigger's TryAdd would
                                    // keep the old entry.
                                    TriggerList.TryRemove(found_key, out tr);

                                    if (action_address != "")
                                    {
                                        nd = m_isy_info.FindNode(action_address);
                                        if (!nd.Empty)
                                        {
                                            ISYCommon.isy_logger.Debug("Deleteing from " + nd.Name + " " + (tr.Configured ? tr.FormatUI() : ""));
                                        
                                            try
                                            {
                                                nd.TriggerList.Remove(new_key);
                                            }
                                            catch (Exception e)
                                            {
                                                ISYCommon.isy_logger.Error("Failed to remove trigger from " + nd.Name + "'s list: " + e.Message);
                                            }
                                        }
                                    }

                                    // Add back with changes, if the event was not removed by the user.
                                    if (GetEventByRef(info.ref_num, out tr2))
                                    {
                                        AddTrigger(tr2);
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Maps the HomeSeer trigger number to its class. An unlisted number falls back to the base
        /// class, whose Check never fires.
        /// </summary>
        internal static ISYTriggers NewTrigger(ISYCommon.ISY_TRIGGERS trig, TriggerData data)
        {
            switch (trig)
            {
                case ISYCommon.ISY_TRIGGERS.ISY_DEVICE: 
                    return new ISYDeviceTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_VARIABLE:
                    return new ISYVariableTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_WEATHER:
                    return new ISYWeatherTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT:
                    return new ISYThermostatTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT_MODE:
                    return new ISYThermostatModeTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT_CALL:    
                    return new ISYThermostatCallTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_PROGRAM:            
                    return new ISYProgramTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_ENERGY:             
                    return new ISYEnergyTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_X10:                
                    return new ISYX10Trigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_IR:                 
                    return new ISYIRTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_ELK:
                    return new ISYElkTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_FLEX:
                    return new ISYFlexTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_NTP:
                    return new ISYNTPTrigger(data);

                case ISYCommon.ISY_TRIGGERS.ISY_COMM_ERROR:
                    return new ISYCommErrorTrigger(data);
                
                case ISYCommon.ISY_TRIGGERS.ISY_FAN:
                    return new ISYFanTrigger(data);
                
                case ISYCommon.ISY_TRIGGERS.ISY_ALARM:
                    return new ISYAlarmTrigger(data);
                
                case ISYCommon.ISY_TRIGGERS.ISY_ENERGY_USE:
                    return new ISYPowerTrigger(data);
                
            }
            return new ISYTriggers(data);
        }
    }
}
