/*
 * Defines the trigger kinds for the ISY plug-in. Each kind builds its configuration controls as
 * jQuery drop lists and text boxes, copies the posted form values into a shared TriggerData,
 * reports whether it is fully set, formats a one-line summary and decides whether an incoming
 * report should fire it. Control ids are the field prefix plus the caller's u_id, which is how
 * PostProcess finds each value again. Condition -1 and Address "" mean not yet chosen, and
 * Configured gates Check on them. TriggerData is stored as bytes through BinaryFormatter by the
 * static helpers, and node choices come from the single shared isy instance.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using HomeSeerAPI;
using Scheduler;
using System.IO;
using jqDropList = Scheduler.clsJQuery.jqDropList;
using jqTextBox = Scheduler.clsJQuery.jqTextBox;

namespace HSPI_ISYInsteon
{
    /// <summary>
    /// Base for every trigger kind. Its virtual members return empty or false defaults, so a
    /// trigger of an unrecognised kind renders no controls, never fires and shows the placeholder
    /// FormatUI text. Subclasses keep all their settings in Data rather than in fields of their
    /// own.
    /// </summary>
    [Serializable]
    class ISYTriggers : MarshalByRefObject
    {
        /// <summary>
        /// Shared by all trigger instances: the single isy instance whose node list supplies the UI
        /// choices and the names that FormatUI prints.
        /// </summary>
        internal static ISYCommon.isy m_isy_info = ISYCommon.isy.Instance;

        /// <summary>
        /// Virtual so each subclass can compute it from Data; in the base class it is a plain
        /// stored flag that starts false.
        /// </summary>
        internal virtual bool Configured { get; set; }
        /// <summary>
        /// Set false by the base constructors; nothing in these classes reads it.
        /// </summary>
        internal bool CurrentState { get; set; }

        /// <summary>
        /// AddTrigger writes the HomeSeer identifiers into Data (UID, evRef, SubTANumber,
        /// TriggerType) rather than into these properties.
        /// </summary>
        internal int UID { get; set; }
        internal int evRef { get; set; }
        internal ISYCommon.ISY_TRIGGERS TriggerType { get; set;}
        internal int SubTANumber { get; set; }
        /// <summary>
        /// Holds every user choice: Address, Condition, Value, StrValue and Trigger. Subclasses
        /// keep the passed object itself, so edits made by PostProcess land in the same instance
        /// that is later serialized.
        /// </summary>
        internal TriggerData Data { get; set; }

        internal ISYTriggers()
        {
            CurrentState = false;
        }
        internal ISYTriggers(TriggerData data)
        {
            Data = data;
            CurrentState = false;
        }

        /// <summary>
        /// Default hooks: an empty StringBuilder, no change on post, a placeholder string and no
        /// match. Each subclass overrides all four.
        /// </summary>
        internal virtual StringBuilder UI(string u_id) { return new StringBuilder(); }
        internal virtual void PostProcess(NameValueCollection post_data) { }
        internal virtual string FormatUI() { return "Base Class FormatUI string, oops"; }
        internal virtual bool Check(string reason, string trigger, string data, string instance) { return false; }

        /// <summary>
        /// Writes the TriggerData into an in-memory stream with BinaryFormatter and returns the
        /// bytes. TriggerFromData is the inverse, so both sides must agree on the TriggerData type.
        /// </summary>
        internal static byte[] DataFromTrigger(TriggerData tr)
        {
            System.IO.MemoryStream memstream = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            formatter.Serialize(memstream, tr);

            return memstream.ToArray();
        }
        internal static TriggerData TriggerFromData(byte[] data)
        {
            object obj;
            System.IO.MemoryStream memstream;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            // TraceEnter is paired with a TraceLeave on each of the four return paths below.
            ISYCommon.isy_logger.TraceEnter();
            // Null or empty bytes mean nothing has been stored yet, so a fresh default TriggerData
            // is returned without calling the formatter. Valid is left as the default constructor
            // sets it, while a successful read below sets it to true.
            if ((data == null) || (data.Length < 1))
            {
                ISYCommon.isy_logger.TraceLeave();
                return new TriggerData();
            }

            try
            {
                memstream = new System.IO.MemoryStream(data);
                obj = formatter.Deserialize(memstream);

                // The stream may hold some other serialized type. Only a TriggerData is accepted;
                // anything else gets the same default object as empty input.
                if (obj is TriggerData)
                {
                    TriggerData td;

                    td = (TriggerData)obj;
                    td.Valid = true;

                    ISYCommon.isy_logger.TraceLeave();
                    return td;
                }

                ISYCommon.isy_logger.TraceLeave();
                return new TriggerData();
            }
            catch (Exception e)
            {
                // Unreadable bytes are logged and swallowed, so callers always get a TriggerData
                // back rather than an exception.
                ISYCommon.isy_logger.Error("Deserialization failed: " + e.Message);

                ISYCommon.isy_logger.TraceLeave();
                return new TriggerData();
            }
        }
    }

    /*
     * Simple trigger to indicate that a device has sent a particular action.
     */
    [Serializable]
    class ISYDeviceTrigger : ISYTriggers
    {
        /// <summary>
        /// Conditions and Matches are parallel arrays. The index in Data.Condition picks the label
        /// from Conditions and the reason text Check must see from Matches. For example, index 2
        /// shows "Sends Off" and fires on reason "off". Both arrays must keep the same order and
        /// length.
        /// </summary>
        internal string[] Conditions = { "Sends On", "Sends Fast On", "Sends Off", "Sends Fast Off", "Sends Begin Manual Change", "Sends Stop Manual Change", "Sends Status", "Sends Error", "Sends Error Cleared" };
        internal string[] Matches    = { "on", "faston", "off", "fastoff", "bman", "sman", "status", "error", "error cleared" };

        /// <summary>
        /// Unlike the base constructors, this one leaves CurrentState at its default false rather
        /// than setting it.
        /// </summary>
        internal ISYDeviceTrigger(TriggerData data)
        {
            Data = data;
        }

        /*
         * Device and condition 
         */
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            // The u_id suffix keeps ids unique when several trigger forms share a page.
            // PostProcess matches the DevList and ConditionList prefixes to read the values back.
            jqDropList dl_dev = new jqDropList("DevList" + u_id, "Events", true);
            dl_dev.toolTip = "Select the device you want to watch.";
            // The "(not set)" entry posts an empty string, which PostProcess ignores. It is
            // preselected while no address is stored.
            dl_dev.AddItem("(not set)", "", (Data.Address == ""));

            foreach (ISYCommon.node n in m_isy_info.GetNodes())
            {
                // Only enabled nodes that send commands are offered, and each option posts the
                // node address.
                if (n.SendsCommands && n.Enabled)
                {
                    dl_dev.AddItem(n.FullName + "  (" + n.CategoryString + ")", n.Address, (Data.Address == n.Address));
                }
            }

            stb.Append(dl_dev.Build());

            // The condition list appears only once a device is chosen, so a new trigger takes two
            // posts to configure.
            if (Data.Address != "")
            {
                jqDropList dl_cond = new jqDropList("ConditionList" + u_id, "Events", true);

                dl_cond.AddItem("(not set)", "", (Data.Condition == -1));

                for (int i = 0; i < Conditions.Length; i++)
                {
                    // Each option posts its array index as text, and PostProcess parses that back
                    // into Data.Condition.
                    dl_cond.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));
                }

                stb.Append(dl_cond.Build());
            }

            return stb;
        }
        internal override void PostProcess(System.Collections.Specialized.NameValueCollection post_data)
        {
            // Keys carry the u_id suffix, so they are matched by prefix. Empty values such as a
            // "(not set)" choice leave the stored field unchanged, so the form cannot reset a
            // field back to its unset marker.
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        Data.Address = post_data[key];
                    }
                }
            }
        }
        internal override string FormatUI()
        {
            ISYCommon.node nd = m_isy_info.FindNode(Data.Address);
            // Looks the node up again by address so the current name is shown. For example,
            // Condition 1 gives "The Hall Switch Sends Fast On".
            return "The " + nd.FullName + " " + Conditions[Data.Condition];
        }

        /// <summary>
        /// Both markers must be replaced, Condition from -1 and Address from "", before Check can
        /// return true.
        /// </summary>
        internal override bool Configured
        {
            get
            {
                return (Data.Condition != -1) && (Data.Address != "");
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            if (Configured)
            {
                // The bounds test keeps a stored index outside Matches from being used. Only
                // reason is compared; trigger, data and instance are not examined.
                if ((Data.Condition >= 0) && (Data.Condition < Matches.Length) && (reason == Matches[Data.Condition]))
                {
                    return true;
                }
            }

            return false;
        }
    }

    [Serializable]
    class ISYVariableTrigger : ISYTriggers
    {
        /// <summary>
        /// Index 0 "Not Set" is a real option posting "0", separate from the "(not set)" entry
        /// posting "". Check handles only 1 to 4, so a stored 0 never fires.
        /// </summary>
        internal string[] Conditions = { "Not Set", "Equal", "Not Equal", "Less Than", "Greater Than" };

        internal ISYVariableTrigger(TriggerData data)
        {
            Data = data;
        }

        /*
         * Device and condition 
         */
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList dl_dev = new jqDropList("DevList" + u_id, "Events", true);
            dl_dev.toolTip = "Select the device you want to watch.";
            dl_dev.AddItem("(not set)", "", (Data.Address == ""));

            foreach (ISYCommon.node n in m_isy_info.GetNodes())
            {
                // Lists only enabled state-variable and integer-variable nodes, each valued by its
                // address.
                if ( (n.Category == ISYCommon.node.insteon_type_t.TYPE_STATE_VARIABLE ) 
                  || (n.Category == ISYCommon.node.insteon_type_t.TYPE_INTEGER_VARIABLE ) )
                {
                    if (n.Enabled)
                    {
                        dl_dev.AddItem(n.FullName + " (" + n.CategoryString + ")", n.Address, (Data.Address == n.Address));
                    }
                }
            }

            stb.Append(dl_dev.Build());

            if (Data.Address != "")
            {
                jqDropList dl_cond = new jqDropList("ConditionList" + u_id, "Events", true);

                dl_cond.AddItem("(not set)", "", (Data.Condition == -1));

                for (int i = 0; i < Conditions.Length; i++)
                {
                    dl_cond.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));
                }

                stb.Append(dl_cond.Build());
            }

            // The value box appears for every condition except 0, including the unset -1, and is
            // prefilled with the stored integer.
            if (Data.Condition != 0)
            {
                jqTextBox tx_item = new jqTextBox("ValueItem" + u_id, "text", Data.Value.ToString(), "Events", 6, true);

                stb.Append(tx_item.Build());
            }

            return stb;
        }
        internal override void PostProcess(System.Collections.Specialized.NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        Data.Address = post_data[key];
                    }
                    else if (key.StartsWith("ValueItem"))
                    {
                        // ValueItem is only posted while the box is shown, and its text is parsed
                        // as an integer.
                        Data.Value = int.Parse(post_data[key]);
                    }
                }
            }
        }
        internal override string FormatUI()
        {
            ISYCommon.node nd = m_isy_info.FindNode(Data.Address);
            // For example, Condition 3 with Value 10 gives "The <name> is Less Than 10".
            return "The " + nd.FullName + " is " + Conditions[Data.Condition] + " " + Data.Value.ToString();
        }

        internal override bool Configured
        {
            get
            {
                // -1 also marks an unset Value, so a comparison against the number -1 can never
                // count as configured.
                return (Data.Condition != -1) && (Data.Address != "") && (Data.Value != -1);
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            int v = -1;

            // data carries the variable's new value as text. TryParse always overwrites v, setting
            // it to 0 when the text does not parse.
            int.TryParse(data, out v);

            /*
             * This check lets us know the instance has changed...
             * The calling function will have retrieved the NV value by address
             * so all we need to do is determine if we should fire the event.
             */
            if (Configured)
            {
                // With Value 10: case 1 fires on v 10, case 2 on any other v, case 3 on v 9 or
                // lower, and case 4 on v 11 or higher. Condition 0 matches no case and falls to
                // false.
                switch (Data.Condition)
                {
                    case 1:
                        if (Data.Value == v)
                        {
                            return true;
                        }
                        break;
                    
                    case 2:
                        if (Data.Value != v)
                        {
                            return true;
                        }
                        break;

                    case 3:
                        if (v < Data.Value)
                        {
                            return true;
                        }
                        break;

                    case 4:
                        if (v > Data.Value)
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
    }

    [Serializable]
    class ISYWeatherTrigger : ISYTriggers
    {
        internal string[] Conditions = { "Not Set", "Equal To", "Not Equal To", "Less Than", "Greater Than" };

        internal ISYWeatherTrigger(TriggerData data)
        {
            /*
             * Default to the weather module
             */
            Data = data;

            // Binds the trigger to the first node GetNodes returns for the weather-module type,
            // called with true. Any address already in the passed data is overwritten, and it is
            // cleared when no such node exists.
            ISYCommon.node[] nds = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_WEATHER_MOD, true); 

            if (nds.Length > 0)
            {
                Data.Address = nds[0].Address;
            }
            else
            {
                Data.Address = "";
            }
        }

        /*
         * Device and condition 
         */
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            ISYCommon.weather_node w_nd;

            jqDropList dl_dev = new jqDropList("DevList" + u_id, "Events", true);
            dl_dev.toolTip = "Select the weather item you want to watch.";
            dl_dev.AddItem("(not set)", "", (Data.Address == ""));

            // This list offers capability indexes, not nodes. Each weather module adds one entry
            // per capability, valued by its index, so PostProcess stores the choice in
            // Data.Trigger while Address stays as the constructor set it.
            foreach (ISYCommon.node n in m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_WEATHER_MOD, true))
            {
                w_nd = (ISYCommon.weather_node) n;

                for (int i = 0; i < w_nd.Capabilities; i++)
                {
                    dl_dev.AddItem(w_nd.DisplayName(i), i.ToString(), (Data.Trigger == i));
                }
            }

            stb.Append(dl_dev.Build());

            // The condition list appears once a capability index is chosen, and the value box once
            // a condition is chosen.
            if (Data.Trigger != -1)
            {
                jqDropList dl_cond = new jqDropList("ConditionList" + u_id, "Events", true);

                dl_cond.AddItem("(not set)", "", (Data.Condition == -1));

                for (int i = 0; i < Conditions.Length; i++)
                {
                    dl_cond.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));
                }

                stb.Append(dl_cond.Build());
            }

            if (Data.Condition != -1)
            {
                // The comparison value is kept as raw text in StrValue because Check compares it
                // either as text or as a float, depending on the condition.
                jqTextBox tx_item = new jqTextBox("ValueItem" + u_id, "text", Data.StrValue, "Events", 6, true);
                tx_item.enabled = true;
                tx_item.submitForm = true;
                tx_item.toolTip = "Value to compare against";

                stb.Append(tx_item.Build());
            }

            return stb;
        }
        internal override void PostProcess(System.Collections.Specialized.NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        // DevList here posts a capability index, so it is parsed into Trigger
                        // rather than copied into Address.
                        Data.Trigger = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("ValueItem"))
                    {
                        // The value is kept exactly as typed; it is not parsed when posted.
                        Data.StrValue = post_data[key];
                    }
                }
            }

        }
        internal override string FormatUI()
        {
            ISYCommon.node nd = m_isy_info.FindNode(Data.Address);
            // Uses the chosen capability's display name, for example "<capability> is Greater Than
            // 80".
            return nd.DisplayName(Data.Trigger) + " is " + Conditions[Data.Condition] + " " + Data.StrValue;
        }

        internal override bool Configured
        {
            get
            {
                // Unlike the other kinds, readiness depends on Trigger and StrValue rather than
                // Address.
                return (Data.Condition != -1) && (Data.Trigger != -1) && (Data.StrValue != "");
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            /*
             * This check lets us know the instance has changed...
             * The calling function will have retrieved the NV value by address
             * so all we need to do is determine if we should fire the event.
             */
            if (Configured)
            {
                // Fetches the weather module afresh on each check, taking the first node GetNodes
                // returns for that type when called with false.
                ISYCommon.weather_node nd = (ISYCommon.weather_node) m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_WEATHER_MOD, false)[0];

                /*
                 * Since weather events all groan together in one reason string,
                 * we have to match on that before resolving the condition.
                 * 
                 */
                if ( (!nd.Empty) && (nd.DisplayName(Data.Trigger) == reason) )
                {
                    // Cases 1 and 2 compare the text exactly, so with StrValue "70" a data value
                    // of "70.0" counts as Not Equal To. Cases 3 and 4 parse both sides as float,
                    // so "70.0" is Greater Than "69".
                    switch (Data.Condition)
                    {
                        case 1:
                            if (data == Data.StrValue)
                            {
                                return true;
                            }
                            break;

                        case 2:
                            if (data != Data.StrValue)
                            {
                                return true;
                            }
                            break;

                        case 3:
                            if (float.Parse(data) < float.Parse(Data.StrValue))
                            {
                                return true;
                            }
                            break;

                        case 4:
                            if (float.Parse(data) > float.Parse(Data.StrValue))
                            {
                                return true;
                            }
                            break;
                    }
                }
            }
            return false;
        }
    }

    /*
     * Thermostat trigger class
     */

    [Serializable]
    class ISYThermostatTrigger : ISYTriggers
    {
        /// <summary>
        /// Parallel to Matches by index. For example, index 4 shows "Sends Heat / Cool state" and
        /// fires on the exact, case-sensitive reason "Call for Heat/Cool".
        /// </summary>
        internal string[] Conditions = { "Sends Temperature", "Sends Humidity", "Sends SetPoint", "Sends Operating Mode", 
                                         "Sends Heat / Cool state", "Sends Status Change"};
        internal string[] Matches    = { "temp", "humidity", "setpoint", "operating mode", "Call for Heat/Cool", "CLICHANGE" };

        internal ISYThermostatTrigger(TriggerData data)
        {
            Data = data;
        }

        /*
         * Device and condition 
         */
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList dl_dev = new jqDropList("DevList" + u_id, "Events", true);
            dl_dev.toolTip = "Select the thermostat you want to watch.";
            dl_dev.AddItem("(not set)", "", (Data.Address == ""));

            foreach (ISYCommon.node n in m_isy_info.GetNodes())
            {
                // Climate nodes are cast to thermostat_node, and only those flagged Primary are
                // offered, valued by address.
                if (n.Category == ISYCommon.node.insteon_type_t.TYPE_CLIMATE && n.Enabled )
                {
                    ISYCommon.thermostat_node tn = (ISYCommon.thermostat_node) n;

                    if (tn.Primary)
                    {
                        dl_dev.AddItem(n.FullName, n.Address, (Data.Address == n.Address));
                    }
                }
            }

            stb.Append(dl_dev.Build());

            if (Data.Address != "")
            {
                jqDropList dl_cond = new jqDropList("ConditionList" + u_id, "Events", true);

                dl_cond.AddItem("(not set)", "", (Data.Condition == -1));

                for (int i = 0; i < Conditions.Length; i++)
                {
                    dl_cond.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));
                }

                stb.Append(dl_cond.Build());
            }

            return stb;
        }
        internal override void PostProcess(System.Collections.Specialized.NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        Data.Address = post_data[key];
                    }
                }
            }
        }
        internal override string FormatUI()
        {
            ISYCommon.node nd = m_isy_info.FindNode(Data.Address);
            // For example, Condition 0 gives "The <name> is Sends Temperature".
            return "The " + nd.FullName + " is " + Conditions[Data.Condition];
        }

        internal override bool Configured
        {
            get
            {
                return (Data.Condition != -1) && (Data.Address != "");
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            // Fires on any report of the chosen kind whatever its value; data is not examined.
            if ( (Configured) && (Data.Condition != -1) && (reason == Matches[Data.Condition]) )
            {
                return true;
            }
            return false;
        }
    }

    [Serializable]
    class ISYThermostatModeTrigger : ISYTriggers
    {
        /// <summary>
        /// Index order is what Check compares against after it shifts the incoming mode number.
        /// </summary>
        internal string[] Conditions = { "Off", "Heat", "Cool", "Auto", "Program Auto", "Program Heat", "Program Cool" };

        internal ISYThermostatModeTrigger(TriggerData data)
        {
            Data = data;
        }

        /*
         * Device and condition 
         */
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList dl_dev = new jqDropList("DevList" + u_id, "Events", true);
            dl_dev.toolTip = "Select the thermostat you want to watch.";
            dl_dev.AddItem("(not set)", "", (Data.Address == ""));

            foreach (ISYCommon.node n in m_isy_info.GetNodes())
            {
                if (n.Category == ISYCommon.node.insteon_type_t.TYPE_CLIMATE && n.Enabled )
                {
                    // The same Primary-only thermostat filter as the thermostat trigger, so both
                    // kinds list the same devices.
                    ISYCommon.thermostat_node tn = (ISYCommon.thermostat_node)n;

                    if (tn.Primary)
                    {
                        dl_dev.AddItem(n.FullName, n.Address, (Data.Address == n.Address));
                    }
                }
            }

            stb.Append(dl_dev.Build());

            if (Data.Address != "")
            {
                jqDropList dl_cond = new jqDropList("ConditionList" + u_id, "Events", true);

                dl_cond.AddItem("(not set)", "", (Data.Condition == -1));

                for (int i = 0; i < Conditions.Length; i++)
                {
                    dl_cond.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));
                }

                stb.Append(dl_cond.Build());
            }

            return stb;
        }
        internal override void PostProcess(System.Collections.Specialized.NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        Data.Address = post_data[key];
                    }
                }
            }
        }
        internal override string FormatUI()
        {
            ISYCommon.node nd = m_isy_info.FindNode(Data.Address);
            // For example, Condition 1 gives "The <name> mode is set to Heat".
            return "The " + nd.FullName + " mode is set to " + Conditions[Data.Condition];
        }

        internal override bool Configured
        {
            get
            {
                return (Data.Condition != -1) && (Data.Address != "");
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            int m = -1;

            if ((Configured) && (Data.Condition != -1) )
            {
                /*
                 * Convert data to a mode number
                 */
                int.TryParse(data, out m);

                if (m != -1)
                {
                    // Numbers above 3 are shifted down by one before comparison. 3 and 4 both
                    // become index 3 "Auto", 5 becomes 4 "Program Auto", and 7 becomes 6 "Program
                    // Cool".
                    if (m > 3)
                    { 
                        m--; 
                    }

                    if (m == Data.Condition)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    [Serializable]
    class ISYThermostatCallTrigger : ISYTriggers
    {
        /// <summary>
        /// The incoming data number is compared directly with these indexes: 0 is off, 1 is heating
        /// and 2 is cooling.
        /// </summary>
        internal string[] Conditions = { "Call for Off", "Call for Heating", "Call for Cooling"};

        internal ISYThermostatCallTrigger(TriggerData data)
        {
            Data = data;
        }

        /*
         * Device and condition 
         */
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList dl_dev = new jqDropList("DevList" + u_id, "Events", true);
            dl_dev.toolTip = "Select the device you want to watch.";
            dl_dev.AddItem("(not set)", "", (Data.Address == ""));

            // Lists only Primary climate nodes, as the other thermostat kinds do, so the stored
            // Address is a thermostat's address.
            foreach (ISYCommon.node n in m_isy_info.GetNodes())
            {
                if (n.Category == ISYCommon.node.insteon_type_t.TYPE_CLIMATE && n.Enabled )
                {
                    ISYCommon.thermostat_node tn = (ISYCommon.thermostat_node) n;

                    if (tn.Primary)
                    {
                        dl_dev.AddItem(n.FullName, n.Address, (Data.Address == n.Address));
                    }
                }
            }

            stb.Append(dl_dev.Build());

            if (Data.Address != "")
            {
                jqDropList dl_cond = new jqDropList("ConditionList" + u_id, "Events", true);

                dl_cond.AddItem("(not set)", "", (Data.Condition == -1));

                for (int i = 0; i < Conditions.Length; i++)
                {
                    dl_cond.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));
                }

                stb.Append(dl_cond.Build());
            }

            return stb;
        }
        internal override void PostProcess(System.Collections.Specialized.NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        Data.Address = post_data[key];
                    }
                }
            }
        }

        internal override string FormatUI()
        {
            ISYCommon.node nd = m_isy_info.FindNode(Data.Address);
            // For example, Condition 1 gives "The <name> Call for Heating".
            return "The " + nd.FullName + " " + Conditions[Data.Condition];
        }

        internal override bool Configured
        {
            get
            {
                return (Data.Condition != -1) && (Data.Address != "");
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            int c = -1;

            if ((Configured) && (Data.Condition != -1))
            {
                /*
                 * Convert data to a call number
                 */
                int.TryParse(data, out c);

                // For example, data "2" fires a trigger set to "Call for Cooling". Data that does
                // not parse becomes 0 and so compares like "Call for Off".
                if ((c != -1) && (c == Data.Condition))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
