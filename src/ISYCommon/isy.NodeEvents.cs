/*
 * Turns parsed ISY event data into event objects that implement IisyEvents. Most constructors read
 * their input (an action string, an address, a text line or an XML node), look up the affected
 * node through the parent isy where one applies, and clear the valid flag when parsing throws.
 * UpdateNode then writes the new value into the node model or into the parent's busy state, and
 * for most types it builds the triggerEventArgs that RaiseTriggers hands on. RaiseTriggers passes
 * them to the parent's node_subscribers, trigger_subscribers or update_subscribers delegates.
 * Where the trigger objects are built in UpdateNode, UpdateNode has to run before RaiseTriggers
 * and before the ToString property. Each delegate is tested for null before it is invoked, so an
 * event with no subscribers is dropped without error.
 */
using System;
using System.Collections;
using System.Web;
using System.Xml;
using System.Globalization;

namespace ISYCommon
{
    internal sealed partial class isy
    {
        internal partial class isyEvent
        {
            public partial class EnergyEvent : IisyEvents
            {
                /// <summary>
                /// Sends one node update for theNode and capability, then one or five triggers from
                /// the tea array. The array slots it reads must already be filled before this runs,
                /// or subscribers receive null arguments.
                /// </summary>
                public void RaiseTriggers()
                {
                    // ======================================================
                    // Prepare and send the trigger(s)
                    // Determine the trigger to use when raising the event.
                    if (valid == false) return; // Safety first

                    // energy meters -- write the trigger(s) to the Queue to be processed
                    if (i.node_subscribers != null) i.node_subscribers(this, new updateEventArgs(theNode, capability));

                    // Node subscribers are always told before trigger subscribers, so a handler on
                    // the trigger side can rely on the node update already having gone out.
                    if (i.trigger_subscribers != null)
                    {
                        // A "channel data" trigger sends five triggers only when ch_num is
                        // positive. With ch_num equal to 0 it falls through to the final branch
                        // and sends tea[0] alone, like every other trigger text.
                        if (trigger == "channel data" && ch_num > 0)
                        {
                            // Slots 0 to 4 go out in index order, so the array needs at least five
                            // entries for this path.
                            i.trigger_subscribers(this, tea[0]);
                            i.trigger_subscribers(this, tea[1]);
                            i.trigger_subscribers(this, tea[2]);
                            i.trigger_subscribers(this, tea[3]);
                            i.trigger_subscribers(this, tea[4]);
                        }
                        else if (trigger == "Status" || trigger == "Current Power" || trigger == "Total Power")
                        {
                            // These three named triggers send the same single slot as the final
                            // branch; the separate test does not change what is sent.
                            i.trigger_subscribers(this, tea[0]);
                        }
                        else
                        {
                            // Any other trigger text, including an unset one, sends tea[0] only.
                            i.trigger_subscribers(this, tea[0]);
                        }
                    }
                    // ========================================================
                } // RaiseTriggers
            } // EnergyEvent Type


            /// <summary>
            /// Carries one weather reading for the weather node. The reading number comes from the
            /// action string, and the value and unit come from the XML. UpdateNode stores the
            /// reading and builds the trigger, and RaiseTriggers sends it when the reading number
            /// is positive.
            /// </summary>
            public class ClimateEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private EventTypes type = EventTypes.CLIMATE;
                /// <summary>
                /// Reading number parsed from the action string. A value of 0 marks an unusable
                /// reading and suppresses the node write and both notifications.
                /// </summary>
                private int capability;
                private string val;
                private string unit;
                /// <summary>
                /// Built in UpdateNode; ToString and RaiseTriggers read it, so they depend on
                /// UpdateNode having run.
                /// </summary>
                private triggerEventArgs tea;
                private bool valid = true;

                /// <summary>
                /// A missing weather node or a bad action string does not make the event invalid;
                /// only an exception thrown outside the inner try blocks clears valid.
                /// </summary>
                public ClimateEvent(isy parent, string act, XmlNode info)
                {
                    i = parent;
                    try
                    {
                        // The weather node always lives at the fixed address WEATHER_MODULE. If
                        // that node is missing, capability is set to 0, which blocks both the node
                        // write in UpdateNode and the trigger in RaiseTriggers.
                        theNode = parent.FindNode(node.WEATHER_MODULE);
                        if (theNode.Empty)
                        {
                            isy_logger.WriteEntry(isy.isyEvent.ERROR, "Weather module not installed.");
                            capability = 0;
                        }
                        else
                        {
                            // A non-numeric action such as "x" throws a FormatException here and
                            // leaves capability at 0, with the same effect as a missing node.
                            try { capability = int.Parse(act); }
                            catch { capability = 0; }
                            try
                            {
                                // If either the value or the unit child element is missing, the
                                // XmlNode indexer returns null and InnerText throws. Both fields
                                // then fall back together, so a present value is overwritten with
                                // "0" when only the unit is missing.
                                val = info["value"].InnerText;
                                unit = info["unit"].InnerText;
                            }
                            catch
                            {
                                val = "0";
                                unit = " ";
                            }
                        }
                        
                    }
                    catch
                    {
                        // Reached when FindNode or the node's Empty check throws. The event then
                        // does nothing in UpdateNode or RaiseTriggers.
                        valid = false;
                    }
                }

                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                /// <summary>
                /// Returns a one-element array holding the trigger's text; tea is only set by
                /// UpdateNode.
                /// </summary>
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                /// <summary>
                /// Value and unit are joined with no space between them. For example, val "72" and
                /// unit "F" end the text with "now at 72F".
                /// </summary>
                public string Message { get { return theNode.FullName + " weather " + theNode.Weather.Label(capability) + " now at " + val + unit; } }

                /// <summary>
                /// Writes the value and unit into the node's weather data under capability, then
                /// builds the trigger whether or not the write happened.
                /// </summary>
                public void UpdateNode()
                {
                    if (valid == false) return; // Safety first
                    if (capability > 0)
                    {
                        theNode.Weather.SetValue(capability, val);
                        theNode.Weather.SetUnit(capability, unit);
                    }
                    // Even for capability 0 a trigger object exists afterwards, so ToString works;
                    // RaiseTriggers still declines to send it.
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_WEATHER, theNode.Address, theNode.Weather.Label(capability), val, theNode);
                }

                /// <summary>
                /// Both notifications require capability above 0. The debug log line depends only
                /// on the type filter, so it can appear even when nothing is sent.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    // The update carries the node's capability of this reading; the ISY numbers
                    // the readings from 1, the weather node from 0.
                    if (i.node_subscribers != null && capability > 0) i.node_subscribers(this, new updateEventArgs(theNode, capability - 1));

                    // filter debug entries for reporting only about the device events requested
                    if (!i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of weather trigger event.");
                    // Raise the trigger event.
                    if (i.trigger_subscribers != null && capability > 0) i.trigger_subscribers(this, tea);
                }
            } /* End of ClimateEvent event */







            /// <summary>
            /// Tracks a program's status and enabled state. The status is a hex byte whose low
            /// nibble and high nibble are compared with the values stored on the node, and the
            /// outcome sets four flags. Those flags decide which of up to four triggers are built
            /// in UpdateNode and sent in RaiseTriggers.
            /// </summary>
            public class ProgramEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private EventTypes type = EventTypes.PGM_STATUS;
                /// <summary>
                /// Raw hex text from the "s" element; UpdateNode parses it and stores it back on
                /// the node as status 0.
                /// </summary>
                private string status;
                /// <summary>
                /// Either "enabled" or "disabled", chosen in the constructor.
                /// </summary>
                private string state;
                /// <summary>
                /// Set by UpdateNode and read again by RaiseTriggers, so both methods must see the
                /// same instance state between calls.
                /// </summary>
                private bool start;
                /// <summary>
                /// True only when UpdateNode found the node's ProgramState different from state; it
                /// is never reset, so it holds for the life of this event object.
                /// </summary>
                private bool state_changed = false;
                private bool stop;
                private bool to_true;
                private bool to_false;

                /// <summary>
                /// Slot 0 holds "program started", 1 "program finished", 2 "program status" and 3
                /// "program state". A slot is filled only when its flag is set, and RaiseTriggers
                /// tests the same flags, so it never sends an empty slot.
                /// </summary>
                private triggerEventArgs[] tea = new triggerEventArgs[4];
                private bool valid = true;

                /// <summary>
                /// The event becomes invalid when the id cannot be parsed, the program node is
                /// missing, or the "s" element is absent. The first two cases are logged with the
                /// raw XML or the id; a missing "s" element is not logged.
                /// </summary>
                public ProgramEvent(isy parent, System.Xml.XmlNode info)
                {
                    int program_id;
                    string id = "";
                    i = parent;
                    try
                    {
                        // The id is read as hex and turned into a decimal node id. For example,
                        // "1A" becomes 26, giving "P26". A missing "id" element makes the indexer
                        // return null, InnerText throws, and the outer catch logs the raw XML.
                        program_id = int.Parse(info["id"].InnerText, NumberStyles.AllowHexSpecifier);
                        id = "P" + program_id.ToString();
                        theNode = parent.FindNode(id);
                        if (theNode.Empty)
                        {
                            isy_logger.WriteEntry(isy.isyEvent.ERROR, "ISY Program Error: Missing program id node for [" + id + "]");
                            isy_logger.WriteEntry( "** " + info.InnerXml);
                            valid = false;
                        }
                        else
                        {
                            // Without an "s" element there is no status to compare, so the event
                            // is marked invalid without any log entry.
                            if (info["s"] != null)
                            {
                                try
                                {
                                    status = info["s"].InnerText;
                                    // Only the presence of an "on" element matters here; its
                                    // contents are not read.
                                    if (info["on"] != null)
                                        state = "enabled";
                                    else
                                        state = "disabled";
                                }
                                catch
                                {
                                    isy_logger.WriteEntry(isy.isyEvent.ERROR, "ISY Program Error: Status/State parsing failed for [" + id + "]");
                                    valid = false;
                                }
                            }
                            else
                                valid = false;
                        }
                    }
                    catch
                    {
                        isy_logger.WriteEntry(isy.isyEvent.ERROR, "***** Parsing failure: [" + info.InnerXml + "]");
                        valid = false;
                    }
                } // ProgramEvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                public string Message { get { return theNode.FullName + " now at " + this.status; } }

                /// <summary>
                /// Compares the new status with the one stored on the node, sets start, stop,
                /// to_true and to_false, saves the new status, and fills the matching trigger
                /// slots. -1 in the locals stands for "not parsed".
                /// </summary>
                public void UpdateNode()
                {
                    int st = -1;
                    int st1 = -1;
                    string old_st;
                    int old_st_val = -1;
                    int old_st1 = -1;
                    if (valid == false) return; // Safety first
                    // The enabled state is compared and written before the status work, and
                    // state_changed later selects slot 3.
                    if (theNode.ProgramState != state)
                    {
                        state_changed = true;
                        theNode.ProgramState = this.state;
                    }
                    // The previous status must be read before SetStatus at the end of this method
                    // replaces it; reversing the order would make every comparison see the new
                    // value.
                    old_st = theNode.GetStatus(0);
                    try
                    {
                        // The low nibble goes to old_st1 and the high nibble to old_st_val. For
                        // example, "31" is 0x31 = 49, giving old_st1 = 1 and old_st_val = 3. A
                        // parse failure leaves both at -1, which takes the else branch below.
                        old_st_val = int.Parse(old_st, NumberStyles.AllowHexSpecifier);
                        old_st1 = old_st_val & 0xf;
                        old_st_val = (old_st_val & 0xf0) >> 4;
                    }
                    catch
                    {
                        isy_logger.WriteEntry(isyEvent.ERROR, "Program previous status cannot be parsed: " + old_st);
                    }
                    try
                    {
                        // The same split is applied to the new status, so "20" gives st1 = 0 and
                        // st = 2. On failure st and st1 stay -1, which reaches the last branch and
                        // sets to_false.
                        st = int.Parse(this.status, NumberStyles.AllowHexSpecifier);
                        st1 = st & 0xf;
                        st = (st & 0xf0) >> 4;
                    }
                    catch
                    {
                        isy_logger.WriteEntry(isyEvent.ERROR, "Program status cannot be parsed: " + this.status);
                    }
                    int st_dec = int.Parse(this.status, NumberStyles.Integer);

                    // This branch is taken only when the stored status had low nibble 1.
                    if (old_st1 == 1)
                    {    // previous program status was running: [old_st = 1]
                        // Example: old "31", new "22" gives st1 = 2, so start and to_true are set
                        // while stop stays false.
                        if (st1 == 2)
                        {        // TRUE
                            // the program began true and is still running: [st = 2]
                            to_true = true;
                            to_false = false;
                            start = true;
                            stop = false;
                        }
                        else if (st1 == 3)
                        {   // FALSE -- program is still running and current value evaluates false
                            // we should not get exactly 0x11 == 11 as the msg; we should get [01][03] or [13]
                            // >>>> NEW: we can get 0x11 for a running program...
                            to_true = false;
                            to_false = true;
                            start = true;
                            stop = false;
                        }
                        else
                        {            // else: the program has finished: [st = 0 or st = 1]: became true or became false
                            // Example: old "31", new "20" gives old_st_val 3 and st 2, which
                            // differ, so start, stop and to_true are all set. Old "21", new "20"
                            // has equal high nibbles, so every flag is cleared and only a state
                            // change can still produce a trigger.
                            if (old_st_val != st)
                            {    // if the status changed
                                start = true;
                                stop = true;
                                // then...
                                if (st == 2)
                                {    // WAS not true: HERE true
                                    to_true = true;
                                    to_false = false;
                                }
                                else
                                {      // WAS true: now FALSE
                                    to_true = false;
                                    to_false = true;
                                }
                            }
                            else
                            {   // nothing changed: [new_st[0] == old_st[0]
                                start = false;
                                stop = false;
                                to_true = false;
                                to_false = false;
                            }
                        }
                    }
                    else
                    {                   // old_st[0] was neither 0x1?
                        // The stored status did not have low nibble 1 but the new one does. stop
                        // is set and start cleared whatever the high nibbles are.
                        if (st1 == 1)
                        {        // program is running
                            stop = true;
                            start = false;
                            // Example: old "30", new "21" has different high nibbles (3 and 2), so
                            // neither status flag is set and only the finished trigger is built.
                            // Old "20", new "21" has equal high nibbles, so the inner test sets
                            // to_true.
                            if (old_st_val != st)
                            {
                                to_true = false;
                                to_false = false;
                            }
                            else
                            {
                                if (st == 2)
                                {
                                    to_true = true;
                                    to_false = false;
                                }
                                else
                                {
                                    to_true = false;
                                    to_false = true;
                                }
                            }
                        }
                        else
                        {
                            // Neither status has low nibble 1, so only the new high nibble counts.
                            // 2 sets to_true; any other value, such as 3, 0 or the unparsed -1,
                            // sets to_false.
                            stop = false;
                            start = false;
                            if (st == 2)
                            {   // The program evaluates TRUE: 0x0200, 0x02 can show lower 
                                to_true = true;
                                to_false = false;
                            }
                            else
                            {                    // The program evaluates FALSE: 0x0300, 0x03 can show lower
                                to_true = false;
                                to_false = true;
                            }
                        }
                    }
                    // Saving the new status here makes it the baseline that the next program event
                    // reads at the GetStatus call above.
                    theNode.SetStatus(0, this.status);
                    // Every slot carries the raw status text, apart from slot 3, which carries the
                    // enabled state.
                    if (start)
                        tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_PROGRAM, theNode.Address, "program started", this.status, theNode);
                    if (stop)
                        tea[1] = new triggerEventArgs(ISY_TRIGGERS.ISY_PROGRAM, theNode.Address, "program finished", this.status, theNode);
                    // Slot 2 is shared by both directions, so the trigger text "program status" is
                    // the same whether the program turned true or false.
                    if (to_false == true || to_true == true)
                    {
                        tea[2] = new triggerEventArgs(ISY_TRIGGERS.ISY_PROGRAM, theNode.Address, "program status", this.status, theNode);
                    }
                    if (state_changed)
                        tea[3] = new triggerEventArgs(ISY_TRIGGERS.ISY_PROGRAM, theNode.Address, "program state", state, theNode);
                } // UpdateNode

                /// <summary>
                /// Sends one node update (capability 0) when any of the four status flags is set; a
                /// change of enabled state alone does not notify node subscribers. Triggers then go
                /// out in slot order: started, finished, status, state.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    if (i.node_subscribers != null)
                        if (to_true || to_false || start || stop)
                            i.node_subscribers(this, new updateEventArgs(theNode,0));
                    // Send the trigger notification.
                    if (i.trigger_subscribers != null)
                    {
                        // The debug line is written only when the program type is not filtered;
                        // filtering affects logging only, not which triggers are sent.
                        if (!i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of program trigger events.");
                        if (start)
                        {
                            /* Send the trigger notification */
                            i.trigger_subscribers(this, tea[0]);
                        }
                        if (stop)
                        {
                            /* Send the trigger notification */
                            i.trigger_subscribers(this, tea[1]);
                        }
                        if (to_false || to_true)
                        {
                            /* Send the trigger notification */
                            i.trigger_subscribers(this, tea[2]);
                        }
                        if (state_changed)
                        {
                            i.trigger_subscribers(this, tea[3]);
                        }
                    }
                } // RaiseTriggers
            } // ProgramEvent Type

            /// <summary>
            /// Carries a new program key from the event's inner text. UpdateNode passes the key on
            /// to D2DKeyUpdate, and RaiseTriggers raises an update notice, calls D2DNotify and
            /// sends the trigger.
            /// </summary>
            public class ProgramKeyEvent : IisyEvents
            {
                private isy i;
                private EventTypes type = EventTypes.PGM_KEY;
                private string key;
                private triggerEventArgs tea;
                private bool valid = true;

                public ProgramKeyEvent(isy parent, System.Xml.XmlNode info)
                {
                    i = parent;
                    try
                    {
                        // A null info throws here, which leaves the event invalid; otherwise any
                        // text, including an empty one, is accepted as the key.
                        key = info.InnerText;
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                /// <summary>
                /// The event has no node, so Address is empty and the trigger is built with a fresh
                /// node object.
                /// </summary>
                public string Address { get { return ""; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                public string Message { get { return "Program data needs to be reloaded."; } }

                /// <summary>
                /// Builds the trigger and then calls D2DKeyUpdate with the key and false. Both
                /// steps are skipped when the event is invalid.
                /// </summary>
                public void UpdateNode()
                {
                    if (valid == false) return; // Safety first
                    // update ISY with new key
                    if (!this.i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Key Update Trigger");
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_PROGRAM_KEY, "", "New Key", key, new node());
                    this.i.D2DKeyUpdate(key, false);
                }

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    // Update subscribers receive an empty node together with the text
                    // "key_update".
                    if (this.i.update_subscribers != null)
                    {
                        if (!this.i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of update events - Key change.");
                        i.update_subscribers(this, new updateEventArgs(new node(), "key_update"));                  // raise an update
                    }
                    // D2DNotify runs whether or not anyone subscribes, and it comes after the
                    // update notice and before the trigger.
                    this.i.D2DNotify();                         // notify ISY
                    // Send the trigger notification  
                    if (i.trigger_subscribers != null) i.trigger_subscribers(this, tea);
                }
            } // End of ProgramKeyEvent event

            /// <summary>
            /// Marks the parent as busy and counts busy events; it reads no input and valid is
            /// never cleared.
            /// </summary>
            public class SystemBusyEvent : IisyEvents
            {
                private isy i;
                private EventTypes type = EventTypes.SYSTEM_BUSY;
                private bool valid = true;

                public SystemBusyEvent(isy parent)
                {
                    i = parent;
                }

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return ""; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = "System busy event"; return ts; } }
                public string Message { get { return "ISY is busy."; } }

                public void UpdateNode()
                {
                    // Neither method checks valid, which is always true for this type.
                    i.BusyFlag = true;
                }

                public void RaiseTriggers()
                {
                    // Each busy event adds one, so three busy events in a row leave m_busy_cnt at
                    // 3 until an idle event resets it.
                    i.m_busy_cnt++;
                    // Nothing to trigger here.  Action is taken in the operating loop
                }

            } // End of SystemBusyEvent event

            /// <summary>
            /// Clears the parent's busy flag and resets its busy count; like the busy event it
            /// reads no input.
            /// </summary>
            public class SystemIdleEvent : IisyEvents
            {
                private isy i;
                private EventTypes type = EventTypes.SYSTEM_IDLE;
                private bool valid = true;

                public SystemIdleEvent(isy parent)
                {
                    i = parent;
                }

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return ""; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = "System idle event"; return ts; } }
                public string Message { get { return "ISY is idle."; } }

                public void UpdateNode()
                {
                    i.BusyFlag = false;
                }

                public void RaiseTriggers()
                {
                    // Resetting to 0 rather than decrementing means a single idle event cancels
                    // any number of earlier busy events.
                    i.m_busy_cnt = 0;
                    // Nothing to trigger here.  Action is taken in the operating loop
                }

            } // End of SystemIdleEvent event

            /// <summary>
            /// Records a status level for a node. UpdateNode and RaiseTriggers are empty, so the
            /// event changes no node and sends nothing; only Message uses the level.
            /// </summary>
            public class UpdateStatusEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private EventTypes type = EventTypes.UPDATE_STATUS;
                private string level;
                private bool valid = true;

                public UpdateStatusEvent(isy parent, string n_addr, string lvl)
                {
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        // When the node is empty the level is not stored and stays null, so
                        // Message ends with "now at ".
                        if (!theNode.Empty)
                        {
                            level = lvl;
                        }
                    }
                    catch
                    {
                        valid = false;
                    }
                } // UpdateStatusEvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                /// <summary>
                /// Returns fixed text because this type builds no trigger object.
                /// </summary>
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = "Update Status event"; return ts; } }
                public string Message { get { return theNode.FullName + " now at " + level; } }

                public void UpdateNode()
                {
                } // UpdateNode

                public void RaiseTriggers()
                {
                }

            } // End of update status

            /// <summary>
            /// Stores a parsed ramp rate on the node and sends one device-update trigger that
            /// carries the rate as text.
            /// </summary>
            public class UpdateRampRateEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.UPDATE_RR;
                /// <summary>
                /// -1 marks "no rate". It stays -1 when the node is empty and is set back to -1 by
                /// the catch.
                /// </summary>
                int rate = -1;
                private bool valid = true;

                public UpdateRampRateEvent(isy parent, string n_addr, string rr)
                {
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (!theNode.Empty)
                        {
                            // A non-numeric rate such as "abc" throws here, which sets rate to -1
                            // and makes the event invalid.
                            rate = int.Parse(rr);
                        }
                    }
                    catch
                    {
                        rate = -1;
                        valid = false;
                    }
                } // UpdateRampRateEvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                public string Message { get { return theNode.FullName + " ramp rate at " + rate.ToString(); } }

                public void UpdateNode()
                {
                    if (valid == false) return; // Safety first
                    // With an empty node rate is still -1, so the node is not written, but a
                    // trigger is still built with the text "-1".
                    if (rate != -1) theNode.RampRate = rate;
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_DEVICE_UPDATE, theNode.Address, "RampRate", rate.ToString(), theNode);
                } // UpdateNode

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    // Sends the trigger built in UpdateNode, so UpdateNode must run first.
                    if (i.trigger_subscribers != null) i.trigger_subscribers(this, tea);
                }

            } // End of update rate

            /// <summary>
            /// Stores a parsed on-level on the node and sends one device-update trigger that
            /// carries the level as text.
            /// </summary>
            public class UpdateOnLevelEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private int level;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.UPDATE_OL;
                private bool valid = true;

                public UpdateOnLevelEvent(isy parent, string n_addr, string ol)
                {
                    i = parent;

                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (!theNode.Empty)
                        {
                            // When the node is empty this parse is skipped and level keeps its
                            // default 0. The catch sets -1 together with clearing valid.
                            level = int.Parse(ol);
                        }
                    }
                    catch
                    {
                        valid = false;
                        level = -1;
                    }
                } // UpdateOnLevelEvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                public string Message { get { return theNode.FullName + " on level at " + level.ToString(); } }

                public void UpdateNode()
                {
                    if (valid == false) return; // Safety first
                    // A level of -1 reaches here only if the input itself was "-1". In that case
                    // the node keeps its old on-level, but the trigger still carries "-1".
                    if (level != -1) theNode.OnLevel = level;
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_DEVICE_UPDATE, theNode.Address, "On-Level", level.ToString(), theNode);
                } // UpdateNode

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    if (i.trigger_subscribers != null) i.trigger_subscribers(this, tea);
                }

            } // End of update on level

            /// <summary>
            /// Carries one thermostat reading or setting. Each constructor chooses the event type,
            /// the label, the update arguments and the triggers from the capability number, so
            /// RaiseTriggers does not depend on UpdateNode. UpdateNode writes the value only for a
            /// primary thermostat.
            /// </summary>
            public class ThermostatEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                /// <summary>
                /// Set by the constructor; it selects the extra mode trigger in ToString and
                /// RaiseTriggers.
                /// </summary>
                private EventTypes type;
                private int capability;
                private string setting;
                /// <summary>
                /// Human-readable label used only in Message.
                /// </summary>
                private string trigger;
                private triggerEventArgs tea;
                /// <summary>
                /// Filled only for the operating-mode case; null for every other capability.
                /// </summary>
                private triggerEventArgs tea2;
                /// <summary>
                /// A "CLICHANGE" trigger with an empty value, built by both constructors and sent
                /// after every thermostat event.
                /// </summary>
                private triggerEventArgs tea3;
                private updateEventArgs uea;
                private bool valid = true;
                /// <summary>
                /// Read from the node at construction, so a later change to the node's Primary
                /// setting does not affect an event that already exists.
                /// </summary>
                private bool primary = true;

                /// <summary>
                /// The units event uses capability 7. For example, act "1" gives "Celsius", "2"
                /// gives "Fahrenheit", and "3" gives "Unknown unit (3)".
                /// </summary>
                public ThermostatEvent(isy parent, string n_addr, string act)
                {
                    // This type is the equivalent of 'ThermostatEvent(isy parent, string n_addr, string act, 7)'
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (theNode.Empty == false)
                        {
                            primary = theNode.Thermostat.Primary;
                            capability = 7;
                            trigger = "Units";
                            if (act == "1")
                                setting = "Celsius";
                            else if (act == "2")
                                setting = "Fahrenheit";
                            else
                                setting = "Unknown unit (" + act + ")";
                            type = EventTypes.UPDATE_UNITS;
                            // All trigger and update objects are built here, so an event whose
                            // node is empty keeps them null while valid stays true.
                            tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "units", setting, theNode);
                            tea3 = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "CLICHANGE", "", theNode);
                            uea = new updateEventArgs(theNode, "Units", capability);
                        }
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                /// <summary>
                /// Builds the type, label, trigger and update arguments for the given capability.
                /// Both the trigger and the stored setting carry act unchanged.
                /// </summary>
                public ThermostatEvent(isy parent, string n_addr, string act, int cap)
                {
                    // This type is used with temp, cooloff, heat, humidity and fan
                    // The information needed is the cap value: 1,2,3,4,5,6
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (this.theNode.Empty == false)
                        {
                            capability = cap;
                            this.setting = act;
                            primary = theNode.Thermostat.Primary;
                            // Cleared first so that only the mode case can leave a second trigger.
                            tea2 = null;
                            // A capability that matches no case leaves trigger, type, tea and uea
                            // unset, while tea3 is still built below.
                            switch ((node.isy_thermostat_cap_t)capability)
                            {
                                case node.isy_thermostat_cap_t.ISY_TH_TEMPERATURE:
                                    trigger = "Temperature";
                                    type = EventTypes.UPDATE_TEMP;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "temp", setting, theNode);
                                    uea = new updateEventArgs(theNode, "Temperature", capability);
                                    break;
                                case node.isy_thermostat_cap_t.ISY_TH_HEATSETPOINT:
                                    trigger = "HeatSP";
                                    type = EventTypes.UPDATE_HEAT_SETPOINT;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "setpoint", this.setting, theNode);
                                    uea = new updateEventArgs(theNode, "HeatSP", capability);
                                    break;
                                case node.isy_thermostat_cap_t.ISY_TH_COOLSETPOINT:
                                    trigger = "CoolSP";
                                    type = EventTypes.UPDATE_COOL_SETPOINT;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "setpoint", this.setting, theNode);
                                    uea = new updateEventArgs(theNode, "CoolSP", capability);
                                    break;
                                case node.isy_thermostat_cap_t.ISY_TH_HUMIDITY:
                                    trigger = "Humidity";
                                    type = EventTypes.UPDATE_HUMIDITY;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "humidity", this.setting, theNode);
                                    uea = new updateEventArgs(theNode, "Humidity", capability);
                                    break;
                                case node.isy_thermostat_cap_t.ISY_TH_MODE:
                                    trigger = "Mode";
                                    type = EventTypes.UPDATE_CLIMD;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "operating mode", this.setting, theNode);
                                    // The mode case produces two triggers with the same text and
                                    // value but different trigger types; ToString and
                                    // RaiseTriggers include the second one only for UPDATE_CLIMD.
                                    this.tea2 = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT_MODE, theNode.Address, "operating mode", this.setting, theNode);
                                    uea = new updateEventArgs(theNode, "Mode", capability);
                                    break;
                                case node.isy_thermostat_cap_t.ISY_TH_FAN:
                                    trigger = "Fan";
                                    type = EventTypes.UPDATE_FAN;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "fan mode", this.setting, theNode);
                                    uea = new updateEventArgs(theNode, "Fan", capability);
                                    break;
                                case node.isy_thermostat_cap_t.ISY_TH_CALL:
                                    trigger = "Heat/Cool State";
                                    type = EventTypes.UPDATE_HEAT_COOL_STATE;
                                    this.tea = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT_CALL, theNode.Address, "Call for Heat/Cool", setting, theNode);
                                    uea = new updateEventArgs(theNode, "Heat/Cool State", capability);
                                    break;
                            }
                            this.tea3 = new triggerEventArgs(ISY_TRIGGERS.ISY_THERMOSTAT, theNode.Address, "CLICHANGE", "", theNode);
                        }
                    }
                    catch
                    {
                        valid = false;
                    }
                } // ThermostatEvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString
                {
                    get
                    {
                        string[] ts;
                        // The array has three entries for a mode event and two otherwise, matching
                        // the triggers that RaiseTriggers sends.
                        if (type == EventTypes.UPDATE_CLIMD)
                        {
                            ts = new string[3]; ts[0] = tea.ToString(); ts[1] = tea2.ToString(); ts[2] = tea3.ToString();
                            return ts;
                        }
                        else
                        {
                            ts = new string[2]; ts[0] = tea.ToString(); ts[1] = tea3.ToString();
                            return ts;
                        }
                    }
                }
                /// <summary>
                /// Example: a temperature event with setting "72" reads "&lt;FullName&gt;
                /// Temperature is now 72".
                /// </summary>
                public string Message { get { return theNode.FullName + " " + trigger + " is now " + setting; } }

                public void UpdateNode()
                {
                    if (valid == false) return; // Safety first
                    // Non-primary thermostats leave the node untouched, but RaiseTriggers still
                    // notifies subscribers for them.
                    if (primary)
                    {
                        // Capability 5 is parsed as an integer into HeatCoolState; the parse is
                        // not caught here, so a non-integer setting throws out of UpdateNode.
                        // Every other capability, including 7 for units, is stored as text through
                        // SetStatus.
                        if (capability == 5) theNode.Thermostat.HeatCoolState = int.Parse(setting);
                        else theNode.SetStatus(capability, setting);
                    }
                } // UpdateNode

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    // The node update goes out first, then tea, then tea2 for a mode event, and
                    // tea3 last.
                    if (i.node_subscribers != null) i.node_subscribers(this, uea);
                    if (i.trigger_subscribers != null)
                    {
                        i.trigger_subscribers(this, tea);
                        if (type == EventTypes.UPDATE_CLIMD) i.trigger_subscribers(this, tea2);
                        i.trigger_subscribers(this, tea3);
                    }
                } // RaiseTriggers

            }  // End of thermostat event

            /// <summary>
            /// Reports a communication error being set or cleared for a node. The trigger is built
            /// in the constructor, and UpdateNode leaves the node model unchanged.
            /// </summary>
            public class NodeErrorEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private string trigger;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.NODE_ERROR;
                private bool valid = true;

                public NodeErrorEvent(isy parent, string n_addr, string info)
                {
                    // ISY_NE -- error [set=0x01]
                    // ISY_CE -- error cleared [clear = 0x02]

                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        // "NE" maps to "error" and "CE" to "error cleared"; any other code also
                        // maps to "error".
                        if (info == "NE")
                        {
                            trigger = "error";
                        }
                        else if (info == "CE")
                        {
                            trigger = "error cleared";
                        }
                        else
                        {
                            trigger = "error";
                        }
                        // The node is not checked for Empty, so the trigger is built with whatever
                        // FindNode returned; the value text is always "[error]".
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_DEVICE, theNode.Address, trigger, "[error]", theNode);
                    }
                    catch
                    {
                        valid = false;
                    }
                } // NodeErrorEvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                /// <summary>
                /// Example: a "CE" event reads "&lt;FullName&gt; has reported a communication error
                /// cleared".
                /// </summary>
                public string Message { get { return theNode.FullName + " has reported a communication " + trigger; } }

                public void UpdateNode()
                {
                } // UpdateNode

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    if (!this.i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of device error event.");
                    if (i.trigger_subscribers != null) i.trigger_subscribers(this, tea);
                } // RaiseTriggers

            }  // End of node error event

            /// <summary>
            /// Builds one X10 trigger from a space-separated text line; it has no node and no node
            /// update.
            /// </summary>
            public class X10Event : IisyEvents
            {
                private isy i;
                private triggerEventArgs tea;
                private string trigger;
                private string status;
                private EventTypes type = EventTypes.X10_MESSAGE;
                private bool valid = true;

                public X10Event(isy parent, string info)
                {
                    string[] spl;
                    char[] ch = { ' ' };
                    string[] trig_stat;
                    i = parent;
                    try
                    {
                        // Repeated spaces are dropped, so "ab/cd  ef" splits into the two tokens
                        // "ab/cd" and "ef".
                        spl = info.Split(ch, StringSplitOptions.RemoveEmptyEntries);
                        // At least two tokens are required, but only the first is used. For
                        // example, "ab/cd ef" gives trigger "ab" and status "cd". With fewer
                        // tokens both fields stay null and the trigger is still built.
                        if (spl.Length > 1)
                        {
                            // A first token with no '/' yields a single element, so reading index
                            // 1 throws and the event becomes invalid.
                            trig_stat = spl[0].Split('/');
                            trigger = trig_stat[0];
                            status = trig_stat[1];
                        }
                        // The trigger text takes the position that other events use for a node
                        // address, and the status takes the position of the trigger name.
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_X10, trigger, status, "[X10]", new node());
                    }
                    catch
                    {
                        valid = false;
                    }

                } // X10Event

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return ""; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                public string Message { get { return "X10 device " + trigger + " now " + status; } }

                public void UpdateNode()
                {
                } // UpdateNode

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    if (!this.i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of X10 trigger event.");
                    if (i.trigger_subscribers != null) i.trigger_subscribers(this, tea);
                } // RaiseTriggers
            } // End of X10 event

            /// <summary>
            /// Handles the Flex alert node, either as a status update (capability 0) or as a price
            /// update (capability 1) that stores base and current prices on the node's electric
            /// meter.
            /// </summary>
            public class FlexEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private double base_price;
                private double current_price;
                private string flex;
                private int capability;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.FLEX_ALERT;
                private bool valid = true;

                /// <summary>
                /// An empty node is only logged, and only when the type is not filtered; the event
                /// stays valid with capability 0 and the given text as its status.
                /// </summary>
                public FlexEvent(isy parent, string st)
                {
                    try
                    {
                        this.i = parent;
                        int node_id = 21010;
                        this.theNode = parent.FindNode(node_id.ToString());
                        if (theNode.Empty)
                        {
                            if (!i.IsFiltered(type)) isy_logger.WriteEntry("**** Failed to find node for Flex.");
                        }
                        this.capability = 0;
                        this.flex = st;
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                /// <summary>
                /// Action "6" stores the inner text as a status update, and action "2" reads the
                /// two prices. Any other action leaves capability 0 and flex null.
                /// </summary>
                public FlexEvent(isy parent, string act, XmlNode info)
                {
                    // Three Flex Your Power Messages
                    //   1) When it is turned on, send the value as the event
                    //   2) When it is turned off, send the value as the event
                    //   3) Every 5 minutes, get price and send the update.
                    /*
                    <event_log version="1.1">
                      <event>
                        <timestamp>20121009 14:12:47 0</timestamp>
                        <control>CLIHFS</control>
                        <action>6</action>
                        <eventInfo>MSG Send alert info to all FYP devices.  Cycle = [1] [15]</eventInfo>
                      </event>
                      <event>
                        <timestamp>20121009 14:12:47 0</timestamp>
                        <node>26 75 74 1</node>
                        <control>_9</control>
                        <action>3</action>
                        <eventInfo></eventInfo>
                      </event>
                      <event>
                        <timestamp>20121009 14:12:47 0</timestamp>
                        <control>CLIHFS</control>
                        <action>FAIL_ON</action>
                      </event>
                    */
                    //<event_log version="1.1">  
                    //<event>
                    //  <timestamp>20120728 18:54:30 0</timestamp>
                    //  <control>CLIHFS</control>
                    //  <action>2</action>
                    //  <eventInfo>
                    //    <bPrice>0.5113</bPrice>
                    //    <cPrice>0.5478</cPrice>            #### Price update about every 5 min when FYP alert is on
                    //  </eventInfo>
                    //</event>

                    try
                    {
                        this.i = parent;
                        int node_id = 21010;
                        this.theNode = parent.FindNode(node_id.ToString());
                        if (theNode.Empty)
                        {
                            if (!i.IsFiltered(type)) isy_logger.WriteEntry("**** Failed to find node for Price Update.");
                            // The event is marked invalid, but the action is still parsed, so
                            // Message still works while UpdateNode and RaiseTriggers do nothing.
                            valid = false;
                        }
                        if (act == "6")         // Flex Price Status Update
                        {
                            this.capability = 0;
                            this.flex = info.InnerText;
                        }
                        else if(act == "2")     // Flex Price Update
                        {
                            this.capability = 1;
                            string m;
                            try
                            {
                                m = info["bPrice"].InnerText;
                                // The invariant culture makes "0.5113" parse with a dot separator
                                // in any locale. A missing element or bad text sets that one price
                                // to 0.0 without affecting the other.
                                base_price = double.Parse(m, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                base_price = 0.0;
                            }
                            try
                            {
                                m = info["cPrice"].InnerText;
                                current_price = double.Parse(m, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                current_price = 0.0;
                            }
                        }
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                public string Message 
                { 
                    get 
                    {
                        // Prices are formatted with the current culture, so base 0.5 and current
                        // 0.55 may show a comma separator in some locales.
                        if(capability == 0)
                            return "Flex Your Power status is " + flex; 
                        else
                            return "Base Price = " + base_price.ToString() + " Current Price = " + current_price.ToString();
                    } 
                }

                public void UpdateNode()
                {
                    if (valid == false) return; // Safety first
                    // Status updates write status slot 0; price updates write only the meter
                    // prices and leave the status untouched.
                    if (capability == 0)     // Status Update
                        theNode.SetStatus(capability, flex);
                    else                    // Current Flex Price
                    {
                        theNode.ElectricMeter.BasePrice = base_price;
                        theNode.ElectricMeter.CurrentPrice = current_price;
                    }
                    // flex is the trigger's name for both kinds of update, so for a price update,
                    // where flex was never set, that argument is null.
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_FLEX, theNode.Address, flex, "", theNode);
                }

                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    // The update carries capability 0 or 1, which lets node subscribers tell a
                    // status change from a price change.
                    if (i.node_subscribers != null) i.node_subscribers(this, new updateEventArgs(theNode, capability));

                    if (!this.i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of Flex Alert trigger event.");

                    if(i.trigger_subscribers != null)i.trigger_subscribers(this, tea);
                } // RaiseTriggers
            } // End of Flex event

            /// <summary>
            /// Builds one IR button trigger from a text line or from an empty template; it has no
            /// node and no node update.
            /// </summary>
            public class IREvent : IisyEvents
            {
                private isy i;
                private triggerEventArgs tea;
                private string button;
                private string action;
                private EventTypes type = EventTypes.IR_EVENT;
                private bool valid = true;

                /// <summary>
                /// Expects a hex button code followed by an action, for example "1F press".
                /// </summary>
                public IREvent(isy parent, string info)
                {
                    string[] spl;
                    char[] ch = { ' ' };
                    int btn;
                    i = parent;
                    try
                    {
                        spl = info.Split(ch, StringSplitOptions.RemoveEmptyEntries);
                        if (spl.Length > 1)
                        {
                            try
                            {
                                // The hex code is stored as decimal text, so "1F" becomes "31".
                                btn = int.Parse(spl[0], NumberStyles.HexNumber);
                                button = btn.ToString();
                            }
                            catch
                            {
                                button = "";
                                // A bad code marks the event invalid, but the action on the next
                                // line is still stored, so Message still shows it.
                                valid = false;
                            }
                            action = spl[1];
                        }
                        // With fewer than two tokens, button and action stay null and the trigger
                        // is built with them.
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_IR, "IR", button, action, new node());
                    }
                    catch
                    {
                        valid = false;
                    }
                } // IREvent

                /// <summary>
                /// The XML argument is not read; button and action start as empty strings, so the
                /// trigger and Message hold empty values.
                /// </summary>
                public IREvent(isy parent, XmlNode info)
                {
                    // this is an initial setup for the Event Info from the
                    // framework updates.  REProcess the Dataset/IR data.
                    i = parent;
                    try
                    {
                        button = "";
                        action = "";
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_IR, "IR", button, action, new node());
                    }
                    catch
                    {
                        valid = false;
                    }
                } // IREvent

                // property for public information
                public EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return ""; } }
                public string[] ToString { get { string[] ts = new string[1]; ts[0] = tea.ToString(); return ts; } }
                /// <summary>
                /// Example: button "31" with action "press" reads "Button 31 press".
                /// </summary>
                public string Message { get { return "Button " + button + " " + action; } }

                public void UpdateNode()
                {
                } // UpdateNode

                /// <summary>
                /// The trigger is built in the constructor, so it can be sent without calling
                /// UpdateNode first.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (valid == false) return; // Safety first
                    if (!this.i.IsFiltered(type)) isy_logger.WriteEntry(isy.isyEvent.DEBUG1, "Notify subscribers of IR trigger event.");
                    if (i.trigger_subscribers != null) i.trigger_subscribers(this, tea);
                } // RaiseTriggers
            } // End of IR event


            public partial class EventQueueEvent : IisyEvents
            {
                private isy i;
                private int current_backlog;
                private int threshold;
                private int max;

            } // End of EventQueueEvent
        } // isyEvent
    } // isy
} // namespace ISYCommon
