/*
 * Turns messages from the ISY controller and internal queue and watchdog signals into event
 * objects that share one interface. Most constructors parse their input, usually an XmlNode, and
 * mark the event invalid rather than throw when parsing fails. UpdateNode then writes the result
 * into the parent isy or a node and builds trigger arguments. RaiseTriggers logs through
 * isy_logger and invokes the parent's trigger_subscribers or node_subscribers. Several classes
 * build their triggerEventArgs in UpdateNode, so callers must run UpdateNode before RaiseTriggers
 * or ToString.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;
using System.Web;
using System.Xml;
using System.Threading;

namespace ISYCommon
{
    internal sealed partial class isy
    {
        // ==================== ISY Event Object =========================================================
        #region "ISYEvent"

        internal partial class isyEvent
        {
            #region "Command and Event Queue Events"

            public partial class EventQueueEvent : IisyEvents
            {
                #region "private items"

                /// <summary>
                /// The type is fixed for each class and is what IsFiltered is asked about before
                /// logging; valid starts true and only the constructor's catch clears it.
                /// </summary>
                private isy.EventTypes type = EventTypes.EVENT_QUEUE_EMPTY;
                private bool valid = true;

                #endregion
                #region "initializations"

                /// <summary>
                /// Arguments are the backlog before the queue emptied, the threshold above which
                /// that backlog is worth logging, and the largest backlog seen, in that order. The
                /// parent is kept so UpdateNode and RaiseTriggers can reach its counters and
                /// filters.
                /// </summary>
                public EventQueueEvent(isy parent, int c, int t, int m)
                {
                    try
                    {
                        i = parent;
                        current_backlog = c;
                        threshold = t;
                        max = m;
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                #endregion


                #region "Interface implementation"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                /// <summary>
                /// Queue events belong to no node, so the address is empty.
                /// </summary>
                public string Address
                {
                    get { return ""; }
                }

                /// <summary>
                /// Returns display lines, one array element per line; here a single fixed line.
                /// </summary>
                public string[] ToString
                {
                    get
                    {
                        string[] creturn = { "Event queue empty event" };
                        return creturn;
                    }
                }

                public string Message
                {
                    get { return "Event Queue is now empty."; }
                }

                /// <summary>
                /// Resets the parent's event backlog counter, since this event means the queue has
                /// drained; it runs whether or not the event is valid.
                /// </summary>
                public void UpdateNode()
                {
                    i.CurEventBacklog = 0;
                }

                /// <summary>
                /// Logs only when the backlog before emptying exceeded the threshold and the type
                /// is not filtered. Backlog 120 with threshold 100 logs 'Event queue backlog: 120.
                /// Max backlog since start: ...', while backlog 100 does not, because the test is
                /// strict. Nothing is sent to subscribers.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (!valid)
                        { }
                    else if ((current_backlog > threshold) && !i.IsFiltered(type))
                    {
                        isy_logger.WriteEntry(isyEvent.STATUS, "Event queue backlog: " + current_backlog.ToString() + ". Max backlog since start: " + max.ToString());
                    }
                }

                #endregion
            }

            /// <summary>
            /// Counterpart of EventQueueEvent for the command queue: the same threshold logging,
            /// but it resets CurCommandBacklog and filters on COMMAND_QUEUE_EMPTY.
            /// </summary>
            public class CommandQueueEvent : IisyEvents
            {
                #region "private items"
                private isy i;
                private int current_backlog;
                private int threshold;
                private int max;
                private isy.EventTypes type = EventTypes.COMMAND_QUEUE_EMPTY;
                private bool valid = true;
                #endregion

                #region "ISY Event initialization"

                /// <summary>
                /// max_backlog is only reported in the log line and is never compared with
                /// anything.
                /// </summary>
                public CommandQueueEvent(isy parent, int backlog, int t, int max_backlog)
                {
                    try
                    {
                        i = parent;
                        current_backlog = backlog;
                        threshold = t;
                        max = max_backlog;
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                #endregion


                #region "ISY event Interfaces"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] creturn = { "Command queue empty event" };
                        return creturn;
                    }
                }

                public string Message
                {
                    get { return "Command Queue is now empty."; }
                }

                /// <summary>
                /// Runs even for an invalid event, so the counter is cleared whenever this event is
                /// processed.
                /// </summary>
                public void UpdateNode()
                {
                    i.CurCommandBacklog = 0;
                }

                /// <summary>
                /// Uses the same strict comparison as the event queue, so with threshold 0 any
                /// nonzero backlog is logged.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (!valid)
                        { }
                    else if ((current_backlog > threshold) && !i.IsFiltered(type))
                    {
                        isy_logger.WriteEntry(isyEvent.STATUS, "Command queue backlog: " + current_backlog.ToString() + ". Max backlog since start: " + max.ToString());
                    }
                }

                #endregion
            }
            #endregion // Command and Event Queue Events

            #region "NTP Triggers"
            /// <summary>
            /// Clock-sync event carrying the controller's time. It raises an update trigger and, when
            /// the clocks differ by more than 5 seconds, an ahead/behind trigger.
            /// </summary>
            public class TimeEvent : IisyEvents
            {
                #region "private items"
                private isy i;
                /// <summary>
                /// Seconds counted from 1 January 1900, as read from the ntp element; it stays 0
                /// when parsing fails or action is not '0'.
                /// </summary>
                private long ntp_value;
                private System.DateTime isy_time;
                /// <summary>
                /// Controller time minus local time, in ticks of 100 ns; a positive value means the
                /// controller is ahead.
                /// </summary>
                private long diff;

                /// <summary>
                /// Both are set by UpdateNode: tea for every valid event, and tea_d only past the
                /// 5-second margin.
                /// </summary>
                private triggerEventArgs tea;
                private triggerEventArgs tea_d;

                private isy.EventTypes type = EventTypes.NTP_TIME;
                private bool valid = true;

                #endregion // "private"

                #region "initialization/deconstruction"
                /// <summary>
                /// Only action '0' carries a time. For any other action ntp_value stays 0, so
                /// isy_time becomes 1 January 1900 and diff is a large negative number while valid
                /// remains true.
                /// </summary>
                public TimeEvent(isy parent, string action, XmlNode info)
                {
                    try
                    {
                        i = parent;

                        if (action == "0")
                        {
                            try
                            {
                                // If there is no ntp child, the indexer returns null and InnerText
                                // throws, which lands in the outer catch that logs the raw XML. A
                                // present but non-numeric value is caught by the inner handler
                                // instead.
                                string tmp = info["ntp"].InnerText;

                                try
                                {
                                    ntp_value = long.Parse(tmp);
                                }
                                catch
                                {
                                    ntp_value = 0;
                                    valid = false;
                                }
                            }
                            catch
                            {
                                //strange ISY race confition do not know how to recover 

                                if (!i.IsFiltered(type))
                                {
                                    // The filter check lets this log line be suppressed by event
                                    // type, like the other log lines here.
                                    isy_logger.WriteEntry("!!!! failed to parse " + info.InnerXml);
                                }
                                valid = false;
                            }
                        }


                        System.TimeSpan ntp_diff;

                        // The seconds are added to the 1900 base date; for example, 86,400 gives 2
                        // January 1900 00:00.
                        ntp_diff = System.TimeSpan.FromSeconds(ntp_value);
                        isy_time = new System.DateTime(1900, 1, 1);
                        isy_time += ntp_diff;

                        // The controller value is compared with DateTime.Now, so it is read as
                        // local time. A controller 7 seconds ahead gives diff 70,000,000.
                        diff = isy_time.Ticks - System.DateTime.Now.Ticks;
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                #endregion // initialization

                #region "ISY Event Interfaces"
                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                /// <summary>
                /// tea and tea_d are only assigned in UpdateNode, tea_d only when the clocks differ by
                /// more than 5 seconds. Calling this earlier, or on an invalid event, finds them null.
                /// </summary>
                public string[] ToString
                {
                    get
                    {
                        string[] clist = { tea.ToString(), tea_d.ToString() };
                        return clist;
                    }
                }

                public string Message
                {
                    // Shows the parsed controller time even when parsing failed, in which case it
                    // is 1 January 1900.
                    get { return "ISY time value at " + isy_time.ToString(); }
                }

                /// <summary>
                /// Stores the controller clock on the parent and prepares the arguments that
                /// RaiseTriggers sends. Within the ±5 second margin tea_d stays null, which
                /// RaiseTriggers checks before the second invoke.
                /// </summary>
                public void UpdateNode()
                {
                    if (!valid) { }
                    else
                    {
                        i.m_isy_time = isy_time;

                        // A fresh empty node is passed because the time trigger is not tied to any
                        // device.
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_NTP, "NTP", "Time Update", (isy_time).ToString(), new node());

                        // trigger if time difference is more than 5 seconds
                        if (diff > 50000000)
                        {
                            // 50,000,000 ticks is 5 seconds. A diff of 70,000,000 (7 s) reports
                            // ahead, and exactly 50,000,000 reports nothing because both tests are
                            // strict.
                            tea_d = new triggerEventArgs(ISY_TRIGGERS.ISY_NTP, "NTP", "ahead", "", new node());
                        }
                        else if (diff < -50000000)
                        {
                            // This is the mirror case, for example diff -60,000,000 (6 s behind
                            // local time).
                            tea_d = new triggerEventArgs(ISY_TRIGGERS.ISY_NTP, "NTP", "behind", "", new node());
                        }
                    }
                }

                /// <summary>
                /// With no trigger subscriber attached nothing happens at all, not even the log
                /// line, because the log sits inside that branch.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (!valid)
                    {
                    }
                    // new trigger for ISY NTP time update
                    else if (i.trigger_subscribers != null)
                    {
                        // The time trigger fires before the log line, and the ahead/behind trigger, if
                        // any, after it. Both are built in UpdateNode, so that must run first.
                        i.trigger_subscribers.Invoke(this, tea);
                        if (!i.IsFiltered(type))
                        {
                            // Integer division truncates toward zero: diff 59,999,999 logs 5
                            // seconds and -12,000,000 logs -1.
                            isy_logger.WriteEntry(isyEvent.NOTICE, "Time difference between ISY and computer is " + (diff / System.TimeSpan.TicksPerSecond).ToString() + " seconds.");
                        }
                        if (tea_d != null)
                            i.trigger_subscribers.Invoke(this, tea_d);
                    }
                }

                #endregion // "ISY Event Interfaces"
            }

            #endregion // "NTP Triggers"

            #region "Variable triggers"
            /// <summary>
            /// Applies a variable's value change to its node. UpdateNode stores the value and
            /// builds a variable trigger; RaiseTriggers then notifies node subscribers before
            /// trigger subscribers.
            /// </summary>
            public class VariableEvent : IisyEvents
            {
                #region "private items"

                private isy i;
                private node theNode;
                private triggerEventArgs tea;

                private isy.EventTypes type = EventTypes.UPDATE_VARIABLE;
                private string status = "";
                /// <summary>
                /// Always 0 here; it is passed both to SetStatus and to updateEventArgs.
                /// </summary>
                private int capability = 0;
                private bool valid = true;

                #endregion

                #region "initializations"

                public VariableEvent(isy parent, XmlNode info)
                {
                    i = parent;
                    // The node address is built as VAR_<type>_<id> from the var element's
                    // attributes, so type 2 and id 14 give VAR_2_14.
                    string address = "VAR_";

                    try
                    {
                        address += info["var"].Attributes.GetNamedItem("type").InnerText + "_";
                        address += info["var"].Attributes.GetNamedItem("id").InnerText;

                        // When the lookup result is Empty the event is marked invalid, and no log
                        // line is written.
                        theNode = parent.FindNode(address);

                        if (!theNode.Empty)
                        {
                            XmlNode tmp = info["var"];

                            // The current val takes precedence over init; with neither child there
                            // is no value to apply, so the event is invalid.
                            if (tmp["val"] != null)
                            {
                                status = tmp["val"].InnerText;
                            }
                            else if (tmp["init"] != null)
                            {
                                status = tmp["init"].InnerText;
                            }
                            else
                            {
                                valid = false; }
                        }
                        else
                        {
                            valid = false;
                        }
                    }
                    catch
                    {
                        // Reached when the var element or its type or id attribute is absent,
                        // because the null result is dereferenced.
                        isy_logger.WriteEntry(isyEvent.ERROR, "Variable event parsing failed: " + info.InnerXml);
                        valid = false;
                    }
                }

                #endregion

                #region "Interface Implementation"

                public EventTypes Type 
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address 
                {
                    // Reads the looked-up node, which is null if address parsing failed in the
                    // constructor.
                    get { return theNode.Address; }
                }

                public string[] ToString
                {
                    get
                    {
                        // tea exists only after UpdateNode has run on a valid event.
                        string[] creturn = { tea.ToString() };
                        return creturn;
                    }
                }

                public string Message
                {
                    get { return theNode.FullName + " now at " + status; }
                }

                /// <summary>
                /// SetStatus runs before the trigger is built, and the trigger carries the same
                /// status string as its value, with the node as its payload.
                /// </summary>
                public void UpdateNode()
                {
                    if (valid)
                    {
                        theNode.SetStatus(capability, status);
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_VARIABLE, theNode.Address, "variable",status, theNode);
                    }
                }

                /// <summary>
                /// Node subscribers get an updateEventArgs built from the node and capability;
                /// trigger subscribers get tea, which is null if UpdateNode was skipped. Unlike the
                /// queue events, nothing is logged and IsFiltered is not consulted.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (!valid)
                    {
                    }
                    else
                    {
                        if (i.node_subscribers != null)
                        {
                            i.node_subscribers.Invoke(this, new updateEventArgs(theNode, capability));
                        }

                        if (i.trigger_subscribers != null)
                        {
                            i.trigger_subscribers.Invoke(this, tea);
                        }

                    }
                }

                #endregion
            }

            #endregion "internal Variable Triggers"

            #region "Watchdog Triggers"

            /// <summary>
            /// Signals a watchdog timeout. Its communication-error trigger is built in the
            /// constructor, so RaiseTriggers needs no prior UpdateNode, and valid is never cleared.
            /// </summary>
            public class WatchdogEvent : IisyEvents
            {
                #region "private items"
                private isy i;
                private triggerEventArgs tea;

                private isy.EventTypes type = EventTypes.WATCHDOG_TIMEDOUT;
                private bool valid = true;


                #endregion

                #region "initialization"

                public WatchdogEvent(isy parent)
                {
                    i = parent;
                    // The trigger uses the fixed address ERROR and an empty node, because the
                    // timeout belongs to no device.
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_COMM_ERROR, "ERROR", "Communication Error", "", new node());
                }

                #endregion

                #region "Interface implementations"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] creturn = { tea.ToString() };
                        return creturn;
                    }
                }

                public string Message
                {
                    get { return "watchdog timeout occured."; }
                }

                /// <summary>
                /// Nothing is written to the parent; the event only logs and triggers.
                /// </summary>
                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                    if (!valid)
                    { }
                    else
                    {
                        if (!i.IsFiltered(type))
                        {
                            isy_logger.WriteEntry("----> Watchdog timeout.");                                                   
                        }

                        // The log line above honours the type filter, but this trigger is sent
                        // whenever a subscriber exists.
                        if (i.trigger_subscribers != null)
                        {
                            i.trigger_subscribers.Invoke(this, tea);
                        }


                    }
                }
                #endregion

            }
            #endregion 

            # region "Events from ISY only used for debugging"

            /// <summary>
            /// Carries no data. The constructor ignores both arguments, and UpdateNode and
            /// RaiseTriggers do nothing, so the event only supplies fixed text and the HEARTBEAT
            /// type.
            /// </summary>
            public class HeartbeatEvent : IisyEvents
            {
                #region "private items"
                private bool valid = true;
                private isy.EventTypes type = EventTypes.HEARTBEAT;
                #endregion

                public HeartbeatEvent(isy parent, XmlNode xml)
                {
                }

                #region "Interface implementation"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] creturn = { "Heartbeat" };
                        return creturn;
                    }
                }

                public string Message
                {
                    get { return "ISY Heartbeat message."; }
                }

                public void UpdateNode()
                {

                }

                public void RaiseTriggers()
                {

                }

                #endregion
            }

            /// <summary>
            /// Has the same shape as HeartbeatEvent but is typed NONE, the same type that ISYEvent
            /// and EmptyEvent report.
            /// </summary>
            public class RefreshEvent : IisyEvents
            {
                #region "private items"
                private bool valid = true;
                private isy.EventTypes type = EventTypes.NONE;
                #endregion

                public RefreshEvent(isy parent, XmlNode xml)
                {
                }

                #region "Interface implementation"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] creturn = { "Refresh" };
                        return creturn;
                    }
                }

                public string Message
                {
                    get { return "ISY Refresh message."; }
                }

                public void UpdateNode()
                {

                }

                public void RaiseTriggers()
                {

                }
                #endregion
            }
            #endregion // events from ISY

            #region "Elk Trigger Events"

            /// <summary>
            /// Handles Elk module messages. Only action '6' with se type 156 or 157 yields a valid
            /// event; every other action or type is marked invalid. UpdateNode and RaiseTriggers do
            /// nothing, so the prepared trigger is visible only through ToString.
            /// </summary>
            public class ElkEvent : IisyEvents
            {
                #region "private items"
                private isy i;
                private string action;
                private XmlNode event_info;

                private triggerEventArgs tea;
                private node theNode;

                private isy.EventTypes type = EventTypes.ELK_SECURITY;
                private bool valid = true;
                #endregion

                #region "Initialization/Uninitialization"

                public ElkEvent(isy parent, string act, XmlNode info)
                {
                    i = parent; //definitions instance
                    action = act;
                    event_info = info;

                    string val;
                    string tmp;
                    // The module is looked up as a node under this fixed address, and that node
                    // supplies the trigger's address and payload.
                    string elk_address = "21090";

                    theNode = parent.FindNode(elk_address);

                    switch (action)
                    {
                        case "1":// 'Alarm Zone'
                            valid = false;
                            break;
                        case "2":// 'Arming Status'
                            valid = false;
                            break;
                        case "3":// 'Arming'
                            valid = false;
                            break;
                        case "4":// 'Alarm'
                            valid = false;
                            break;
                        case "5":// 'Zone Change'
                            valid = false;
                            break;
                        case "6": // 'Connection State' - controller (es) connection change
                            try
                            {
                                // Both attributes are read before the inner switch, so a missing
                                // se element or attribute goes to the catch and is logged as a
                                // parse failure.
                                tmp = info["se"].Attributes["type"].InnerText;
                                val = info["se"].Attributes["val"].InnerText;
                                switch (tmp)
                                {
                                    case "156": // connection state
                                        // Any val other than '0' counts, including an empty
                                        // string, so only '0' maps to the second label.
                                        tmp = val != "0" ? "Connected" : "Disconected";
                                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_ELK, theNode.Address, "Connection State", tmp, theNode);
                                        break;
                                    case "157": // enable state
                                        tmp = val != "0" ? "Enabled" : "Disabled";
                                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_ELK, theNode.Address, "Enable State", tmp, theNode);
                                        break;
                                    default:
                                        valid = false;
                                        break;
                                }
                            }
                            catch
                            {
                                // This message does not include the XML, unlike Message, which
                                // shows the full event_info.
                                isy_logger.WriteEntry(isyEvent.ERROR, "ISY ELK Event: Failed to parse event info.");
                                valid = false;
                            }
                            break;
                        case "7":// 'Device Change'
                            valid = false;
                            break;
                        default:
                            valid = false;
                            break;

                    }

                }
                #endregion


                #region "Specified interfaces"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        // tea is set only for the two handled se types, so for an invalid event it
                        // is null here.
                        string[] creturn = { tea.ToString() };
                        return creturn;
                    }
                }

                public string Message
                {
                    // event_info is kept only for this text, and its whole inner XML is included.
                    get { return "Elk Module message: Action = " + action + " Event Info = " + event_info.InnerXml; }
                }

                public void UpdateNode()
                {

                }

                public void RaiseTriggers()
                {
                }


                #endregion
            }

            #endregion

            #region "ISY Internal Usage Triggers"
            /// <summary>
            /// Records controller-wide mode changes. Action '5' (batch mode) and action '6'
            /// (battery mode) read a status element; any other action leaves status empty. The
            /// event updates and raises nothing, so only ToString and Message reflect it.
            /// </summary>
            public class ISYEvent : IisyEvents
            {
                #region "private items"
                private isy i;
                private string action;

                private isy.EventTypes type = EventTypes.NONE;
                private bool valid = true;
                private string status = "";
                #endregion

                #region "initialize"
                public ISYEvent(isy parent, string act, XmlNode info)
                {
                    i = parent;
                    action = act;

                    switch (act)
                    {
                        case "5": // batch mode change
                            try
                            {
                                // A missing status element falls into the catch and leaves status
                                // empty, which ToString reports as disabled.
                                status = info["status"].InnerText;
                            }
                            catch
                            {
                                status = "";
                            }
                            break;
                        case "6": // battery mode change
                            try
                            {
                                status = info["status"].InnerText;
                            }
                            catch
                            {
                                status = "";
                            }
                            break;
                        default:
                            break;
                    }
                }
                #endregion


                #region "Interface Implementation"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] creturn = {"" };

                        switch (action)
                        {
                            case "5":
                                creturn[0] = "ISY Batch mode ";
                                break;
                            case "6":
                                creturn[0] = "ISY Battery mode ";
                                break;
                            default:
                                creturn[0] = "ISY Unknown mode ";
                                break;
                        }
                        // Only the exact string '1' reads as enabled; '0', empty or any other
                        // value reads as disabled. For example, action '6' with status '1' gives
                        // 'ISY Battery mode enabled'.
                        creturn[0] += (status == "1") ? "enabled" : "disabled";

                        return creturn;
                    }
                }

                public string Message
                {
                    get
                    {
                        // Unlike ToString, this shows the raw status text rather than enabled or
                        // disabled, so status '1' reads 'ISY Batch mode now at 1'.
                        switch (action)
                        {
                            case "5":
                                return "ISY Batch mode now at " + status;
                            case "6":
                                return "ISY Battery mode now at " + status;
                        }
                        return "ISY Unknown mode now at " + status;
                    }
                }

                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                }
                #endregion

            }
            #endregion

            #region "Lock Triggers"

            /// <summary>
            /// Handles door lock notifications. The action code selects the text, and UpdateNode
            /// packages the code itself as the value of an ISY_ALARM trigger on the lock's node.
            /// </summary>
            public class LockEvent : IisyEvents
            {
                #region "private items"
                private isy i;
                private string action;
                private node theNode;

                private triggerEventArgs tea;
                private isy.EventTypes type = EventTypes.ALARM;
                private bool valid = true;
                #endregion

                public LockEvent(isy parent, string node, string Action)
                {
                    i = parent;
                    action = Action;
                    // valid is never cleared, and the lookup result is used as returned, with no
                    // Empty check.
                    theNode = parent.FindNode(node);
                }

                #region "Interface implementation"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                /// <summary>
                /// Codes 1 to 25 except 18 have text; any other code leaves the single line empty,
                /// whereas Message answers 'Unknown lock event'.
                /// </summary>
                public string[] ToString
                {
                    get
                    {
                        string[] creturn = { "" };
                        switch (action)
                        {
                            case "1":
                                creturn[0] = "Master Code Changed";
                                break;
                            case "2":
                                creturn[0] = "Tamper Code Entry Limit";
                                break;
                            case "3":
                                creturn[0] = "Escutcheon Removed";
                                break;
                            case "4":
                                creturn[0] = "Locked by Key";
                                break;
                            case "5":
                                creturn[0] = "Locked by Touch";
                                break;
                            case "6":
                                creturn[0] = "Manually unlocked";
                                break;
                            case "7":
                                creturn[0] = "Remote Locking Jammed Bolt";
                                break;
                            case "8":
                                creturn[0] = "Remotely Locked";
                                break;
                            case "9":
                                creturn[0] = "Remotely Unlocked";
                                break;
                            case "10":
                                creturn[0] = "Deadbolt Jammed";
                                break;
                            case "11":
                                creturn[0] = "Battery too low to operate";
                                break;
                            case "12":
                                creturn[0] = "Critical Low Battery";
                                break;
                            case "13":
                                creturn[0] = "Low Battery";
                                break;
                            case "14":
                                creturn[0] = "Automatically Locked";
                                break;
                            case "15":
                                creturn[0] = "Automatic Locking Jammed Bolt";
                                break;
                            case "16":
                                creturn[0] = "Remotely Power Cycled";
                                break;
                            case "17":
                                creturn[0] = "Lock Handling Completed";
                                break;
                            case "19":
                                creturn[0] = "User Deleted";
                                break;
                            case "20":
                                creturn[0] = "User Added";
                                break;
                            case "21":
                                creturn[0] = "Duplicate Pin";
                                break;
                            case "22":
                                creturn[0] = "Jammed Bolt by Locking with Keypad";
                                break;
                            case "23":
                                creturn[0] = "Locked by Keypad";
                                break;
                            case "24":
                                creturn[0] = "Unlocked by Keypad";
                                break;
                            case "25":
                                creturn[0] = "Keypad Attempt Outside Schedule";
                                break;
                        }
                        return creturn;
                    }
                }

                public string Message
                {
                    get
                    {
                        // This table must stay in step with the one in ToString, because the two
                        // lists are separate copies.
                        switch (action)
                        {
                            case "1":
                                return "Master Code Changed";
                            case "2":
                                return "Tamper Code Entry Limit";
                            case "3":
                                return "Escutcheon Removed";
                            case "4":
                                return "Locked by Key";
                            case "5":
                                return "Locked by Touch";
                            case "6":
                                return "Manually unlocked";
                            case "7":
                                return "Remote Locking Jammed Bolt";
                            case "8":
                                return "Remotely Locked";
                            case "9":
                                return "Remotely Unlocked";
                            case "10":
                                return "Deadbolt Jammed";
                            case "11":
                                return "Battery too low to operate";
                            case "12":
                                return "Critical Low Battery";
                            case "13":
                                return "Low Battery";
                            case "14":
                                return "Automatically Locked";
                            case "15":
                                return "Automatic Locking Jammed Bolt";
                            case "16":
                                return "Remotely Power Cycled";
                            case "17":
                                return "Lock Handling Completed";
                            case "19":
                                return "User Deleted";
                            case "20":
                                return "User Added";
                            case "21":
                                return "Duplicate Pin";
                            case "22":
                                return "Jammed Bolt by Locking with Keypad";
                            case "23":
                                return "Locked by Keypad";
                            case "24":
                                return "Unlocked by Keypad";
                            case "25":
                                return "Keypad Attempt Outside Schedule";
                            default:
                                return "Unknown lock event";
                        }
                    }
                }


                public void UpdateNode()
                {
                    if (valid)
                    {
                        // The trigger value is the raw code, such as '9', not its text such as
                        // 'Remotely Unlocked'.
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_ALARM, theNode.Address,"message" ,action, theNode);
                    }
                }

                /// <summary>
                /// Requires UpdateNode first; otherwise tea is null when it is handed to
                /// subscribers. No log line is written and IsFiltered is not consulted.
                /// </summary>
                public void RaiseTriggers()
                {
                    if (!valid)
                    {
                    }
                    else if (i.trigger_subscribers != null)
                    {
                        i.trigger_subscribers.Invoke(this, tea);
                    }
                }
                #endregion

            }
            #endregion // "Locks"

            /// <summary>
            /// Wraps a message that no other class here handles, keeping enough text to report it
            /// in Message. It updates and raises nothing.
            /// </summary>
            public class EmptyEvent : IisyEvents
            {

                #region "private items"
                private isy i;
                private string m_xml;
                private string info;

                private isy.EventTypes type = EventTypes.NONE;
                private bool valid = true;
                #endregion

                #region "initialization/deconstruction"
                /// <summary>
                /// Keeps the raw XML and leaves the summary empty.
                /// </summary>
                public EmptyEvent(isy parent, string xml)
                {
                    i = parent;
                    m_xml = xml;
                    info = "";
                }

                /// <summary>
                /// Keeps a summary of control, action and node and ignores the xml argument. m_xml
                /// stays null, which string concatenation in Message treats as empty. For example,
                /// control 'ST', action '5' and node 'N1' give 'C=ST A=5 N=N1 '.
                /// </summary>
                public EmptyEvent(isy parent, string control, string action, string node, string xml)
                {
                    i = parent;
                    info = "C=" + control + " A=" + action + " N=" + node + " ";
                }
                #endregion

                #region "Interface Implementation"

                public EventTypes Type
                {
                    get { return type; }
                }

                public bool isValid
                {
                    get { return valid; }
                }

                public string Address
                {
                    get { return ""; }
                }

                public string[] ToString
                {
                    get
                    {
                        // The same fixed line is returned whichever constructor was used.
                        string[] creturn = { "None" };
                        return creturn;
                    }
                }

                public string Message
                {
                    // The summary precedes the raw XML, and in practice only one of the two is
                    // filled.
                    get { return "Unsupported ISY message: " + info + m_xml; }
                }

                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                }
                #endregion
            }
        }
        #endregion  // "ISY Event Object"


        /// <summary>
        /// A name and id pair with a Checked flag. The constructor starts both strings empty and
        /// Checked false, so readers see no null unless a setter assigns one.
        /// </summary>
        internal class resource_info
        {
            private string m_name;
            private string m_id;
            private bool m_Checked;

            #region Instance Property Declarations
            internal string name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }
            internal string id
            {
                get
                {
                    return m_id;
                }
                set
                {
                    m_id = value;
                }
            }



            internal bool Checked
            {
                get
                {
                    return m_Checked;
                }
                set
                {
                    m_Checked = value;
                }
            }
            #endregion


            #region Event Procedures


            #endregion
            #region Constructors and Destructors
            internal resource_info() : base()
            {
                m_Checked = false;
                m_name = "";
                m_id = "";
            }

            #endregion

        }



        /// <summary>
        /// Holds a node's descriptive fields and a members dictionary. Unlike resource_info, the
        /// constructor sets nothing, so strings and members start null, flag starts at 0 and the
        /// booleans start false.
        /// </summary>
        internal class node_info
        {
			private bool m_IsScene;
			private int m_flag;
			private string m_address;
			private string m_name;
			private string m_type;
			private string m_parent;
			private string m_parentfolder;
			private bool m_enabled;
			private string m_status;
			private string m_deviceGroup;
			/// <summary>
			/// Maps each string key to an int; it stays null until assigned through members.
			/// </summary>
			private System.Collections.Generic.Dictionary<string,int> m_members;
			private bool m_Checked;

			#region Instance Property Declarations
			internal bool IsScene
			{
				get
				{
					return m_IsScene;
				}
				set
				{
					m_IsScene = value;
				}
			}
			internal int flag
			{
				get
				{
					return m_flag;
				}
				set
				{
					m_flag = value;
				}
			}
			internal string address
			{
				get
				{
					return m_address;
				}
				set
				{
					m_address = value;
				}
			}
			internal string name
			{
				get
				{
					return m_name;
				}
				set
				{
					m_name = value;
				}
			}
			internal string type
			{
				get
				{
					return m_type;
				}
				set
				{
					m_type = value;
				}
			}


			internal string parent
			{
				get
				{
					return m_parent;
				}
				set
				{
					m_parent = value;
				}
			}


			internal string parentfolder
			{
				get
				{
					return m_parentfolder;
				}
				set
				{
					m_parentfolder = value;
				}
			}


			internal bool enabled
			{
				get
				{
					return m_enabled;
				}
				set
				{
					m_enabled = value;
				}
			}
			internal string status
			{
				get
				{
					return m_status;
				}
				set
				{
					m_status = value;
				}
			}
			internal string deviceGroup
			{
				get
				{
					return m_deviceGroup;
				}
				set
				{
					m_deviceGroup = value;
				}
			}
			internal System.Collections.Generic.Dictionary<string,int> members
			{
				get
				{
					return m_members;
				}
				set
				{
					m_members = value;
				}
			}
			internal bool Checked
			{
				get
				{
					return m_Checked;
				}
				set
				{
					m_Checked = value;
				}
			}
			#endregion


			#region Event Procedures


			#endregion
			#region Constructors and Destructors
			public node_info() : base()
			{
			}

			#endregion

		}

        /// <summary>
        /// A variable record whose fields, including value, are held as text; every field starts
        /// null and Checked starts false.
        /// </summary>
        internal class variable_info
        {
			private string m_name;
			private string m_type;
			private string m_id;
			private string m_value;
			private bool m_Checked;

			#region Instance Property Declarations
			internal string name
			{
				get
				{
					return m_name;
				}
				set
				{
					m_name = value;
				}
			}
			internal string type
			{
				get
				{
					return m_type;
				}
				set
				{
					m_type = value;
				}
			}
			internal string id
			{
				get
				{
					return m_id;
				}
				set
				{
					m_id = value;
				}
			}
			internal string value
			{
				get
				{
					return m_value;
				}
				set
				{
					m_value = value;
				}
			}
			internal bool Checked
			{
				get
				{
					return m_Checked;
				}
				set
				{
					m_Checked = value;
				}
			}
			#endregion


			#region Event Procedures


			#endregion
			#region Constructors and Destructors
			public variable_info() : base()
			{
			}

			#endregion

		}

        /// <summary>
        /// Unlike the other info classes it is private to isy, so only code inside isy can create
        /// it. Its fields start null and Checked starts false.
        /// </summary>
        private class program_info
        {
			private string m_Address;
			private string m_Name;
			private string m_Folder;
			private string m_ParentFolder;
			private string m_Key;
			private bool m_Checked;

			#region Instance Property Declarations
			internal string Address
			{
				get
				{
					return m_Address;
				}
				set
				{
					m_Address = value;
				}
			}
			internal string Name
			{
				get
				{
					return m_Name;
				}
				set
				{
					m_Name = value;
				}
			}
			internal string Folder
			{
				get
				{
					return m_Folder;
				}
				set
				{
					m_Folder = value;
				}
			}
			internal string ParentFolder
			{
				get
				{
					return m_ParentFolder;
				}
				set
				{
					m_ParentFolder = value;
				}
			}
			internal string Key
			{
				get
				{
					return m_Key;
				}
				set
				{
					m_Key = value;
				}
			}
			internal bool Checked
			{
				get
				{
					return m_Checked;
				}
				set
				{
					m_Checked = value;
				}
			}
			#endregion


			#region Event Procedures


			#endregion
			#region Constructors and Destructors
			public program_info() : base()
			{
			}

			#endregion

		}

        /// <summary>
        /// Members take consecutive values starting at NONE = 0 in declaration order, so inserting
        /// one renumbers every later member. LAST is the final member, so its value equals the
        /// count of members before it.
        /// </summary>
        internal enum EventTypes
        {
            NONE,
            RENAME,
            DELETE,
            ADD,
            UPDATE,
            TRIGGER,
            SYSTEM,
            INTERNET,
            PROGRESS,
            SECURITY,
            ENERGY,
            CLIMATE,
            PGM_STATUS,
            PGM_KEY,
            SYSTEM_BUSY,
            SYSTEM_IDLE,
            UPDATE_STATUS,
            UPDATE_RR,
            UPDATE_OL,
            UPDATE_CLIMD,
            UPDATE_TEMP,
            UPDATE_HUMIDITY,
            UPDATE_FAN,
            UPDATE_SETPOINT,
            UPDATE_COOL_SETPOINT,
            UPDATE_HEAT_SETPOINT,
            UPDATE_HEAT_COOL_CALL,
            UPDATE_HEAT_COOL_STATE,
            UPDATE_UNITS,
            UPDATE_VARIABLE,
            X10_MESSAGE,
            FLEX_ALERT,
            IR_EVENT,       // ISY infrared event
            NTP_TIME, // ISY time event
            // System trigger events
            EVENT_QUEUE_EMPTY,
            COMMAND_QUEUE_EMPTY,
            HEARTBEAT,
            WATCHDOG_TIMEDOUT,
            NODE_ERROR,
            ELK_SECURITY,
            ALARM,
            LAST
        }
    }

}
