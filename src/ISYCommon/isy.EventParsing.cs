/*
 * Turns raw XML event notices from the controller into typed event objects, then counts, logs and
 * dispatches them. The isyEvent constructor that takes a string hands the XML to parse_event,
 * which reads the control, action, node and eventInfo elements and switches on control (and often
 * action) to build the matching IisyEvents implementation. When parsing fails, an EmptyEvent is
 * put in its place. ProcessEvent takes the wrapped event, bumps per-type pass or fail counters,
 * queues it for its device address, logs it unless that type is filtered, then calls UpdateNode
 * and RaiseTriggers. GetSceneProfiles is a separate request path that reads SP elements from a
 * reply document into SceneProfile records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Reflection;

namespace ISYCommon
{
    internal sealed partial class isy
    {
        /// <summary>
        /// Maps each event type to a display label. Any enum value without its own case falls
        /// through to default and returns its identifier from ToString. A new EventTypes member
        /// therefore shows its raw name instead of failing. Some labels differ from the identifier,
        /// for example CLIMATE returns "Weather" and PGM_KEY returns "Program Save".
        /// </summary>
        internal static string EventMessageName(EventTypes index)
        {
            switch (index)
            {
                case EventTypes.NONE: return "Ignored ISY messages";
                case EventTypes.RENAME: return "Rename";
                case EventTypes.DELETE: return "Delete";
                case EventTypes.ADD: return "Add";
                case EventTypes.UPDATE: return "Update";
                case EventTypes.TRIGGER: return "Trigger";
                case EventTypes.SYSTEM: return "System";
                case EventTypes.INTERNET: return "Internet";
                case EventTypes.PROGRESS: return "Progress";
                case EventTypes.SECURITY: return "Security";
                case EventTypes.ENERGY: return "Energy";
                case EventTypes.CLIMATE: return "Weather";
                case EventTypes.PGM_STATUS: return "Program";
                case EventTypes.PGM_KEY: return "Program Save";
                case EventTypes.SYSTEM_BUSY: return "System Busy";
                case EventTypes.SYSTEM_IDLE: return "System Idle";
                case EventTypes.UPDATE_STATUS: return "Status Update";
                case EventTypes.UPDATE_RR: return "Ramp Rate";
                case EventTypes.UPDATE_OL: return "On Level";
                case EventTypes.UPDATE_CLIMD: return "Thermostat Mode";
                case EventTypes.UPDATE_SETPOINT: return "Thermostat Setpoint";
                case EventTypes.UPDATE_HUMIDITY: return "Thermostat Humidity";
                case EventTypes.UPDATE_FAN: return "Thermostat Fan";
                case EventTypes.UPDATE_TEMP: return "Thermostat Temp";
                case EventTypes.NODE_ERROR: return "Insteon Error";
                case EventTypes.X10_MESSAGE: return "X10 Message";
                case EventTypes.FLEX_ALERT: return "Flex Alert";
                case EventTypes.IR_EVENT: return "IR Event";
                case EventTypes.NTP_TIME: return "NTP Time";
                case EventTypes.UPDATE_COOL_SETPOINT: return "Thermostat Cool SP";
                case EventTypes.UPDATE_HEAT_SETPOINT: return "Thermostat Heat SP";
                case EventTypes.UPDATE_HEAT_COOL_CALL: return "Thermostat Call";
                case EventTypes.EVENT_QUEUE_EMPTY: return "Event Queue Empty";
                case EventTypes.COMMAND_QUEUE_EMPTY: return "Command Queue Empty";
                case EventTypes.UPDATE_HEAT_COOL_STATE: return "Thermostat State";
                case EventTypes.UPDATE_VARIABLE: return "Variable Update";
                case EventTypes.WATCHDOG_TIMEDOUT: return "Watchdog Timout";
                case EventTypes.HEARTBEAT: return "Heartbeat";
                case EventTypes.UPDATE_UNITS: return "Thermostat Units";
                case EventTypes.ELK_SECURITY: return "ELK Panel";
                default: return index.ToString();
            }
        }

        /// <summary>
        /// The signature matches an event-handler delegate taking a sender and an isyEventArgs. The
        /// work runs in a fixed order: count the event, stop at NONE, queue by address, log unless
        /// filtered, update the node, then raise triggers.
        /// </summary>
        internal void ProcessEvent(object sender, isyEventArgs evnt)
        {
            // These locals take precedence over the class-level DEBUG2 field inside this method,
            // so DEBUG2 and STATUS here log with 514 and 515. DEBUG1, which is not redeclared,
            // still resolves to the class static.
            uint DEBUG2 = 514;
            uint STATUS = 515;

            // Notice is the isyEvent wrapper. Every decision below reads the parsed IisyEvents
            // held in its Event field, not the wrapper's own Type.
            isyEvent e = evnt.Notice;
            // The counter arrays are indexed by the integer value of the event type. Each array
            // needs a slot for the largest EventTypes value in use, or the increment throws
            // IndexOutOfRangeException.
            if (e.Event.isValid)
            {
                m_passed[(int)e.Event.Type]++;
            }
            else
            {
                // An invalid event is counted and its raw XML is logged. It is not dropped here,
                // though: it still passes through the NONE check and the dispatch steps below.
                m_failed[(int)e.Event.Type]++;
                isy_logger.WriteEntry(STATUS, "******* " + e.Event.Message + " -- failed ********");
                isy_logger.WriteEntry(STATUS, " -> " + e.XML);
            }
            // Events of type NONE are only logged at DEBUG1. They are never queued, updated or
            // used to raise triggers.
            if (e.Event.Type == EventTypes.NONE)
            {
                isy_logger.WriteEntry(DEBUG1, "NOT HANDLED: " + e.Event.Message);
            }
            else
            {
                // Only the queueing step sits inside this try. A failure while queueing is logged
                // under DEBUG2, and the filter check, UpdateNode and RaiseTriggers still run.
                try
                {
                    // An empty address marks an event with no device behind it, so such events are
                    // not queued to the device events manager.
                    if (e.Event.Address != "")
                    {
                        //queue the event in the device events manager  
                        ISYDeviceEvent.QueueDeviceEvent(e.Event.Address, e.Event.Type);
                    }
                }
                catch
                {
                    isy_logger.WriteEntry(DEBUG2, "ProcessEvent failed to queue event of type " + e.Event.Type.ToString());
                }
                // The per-type filter flag controls only the STATUS log line. Node updates and
                // triggers run whether or not the type is filtered.
                if (m_filtered[(int)e.Event.Type] == false)
                {
                    isy_logger.WriteEntry(STATUS, e.Event.Message);
                }
                // Both calls go through the IisyEvents interface, so each event class supplies its
                // own node update and trigger behaviour. The node update is made before triggers
                // are raised.
                e.Event.UpdateNode();
                e.Event.RaiseTriggers();
            }
        }

        //
        // get the scene profiles defined for the group from the specified master
        //
        internal SceneProfile[] GetSceneProfiles(string group, string owner)
        {
            // Starts as an empty array so every return path, including request failure and an
            // empty reply, gives the caller a non-null array.
            SceneProfile[] profiles = new SceneProfile[0];

            // SendRequest receives the group under the "controller" key and the owner under the
            // "node" key.
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("controller", group);
            args.Add("node", owner);
            XmlDocument doc;

            // Any exception from the request is swallowed and logged at DEBUG1, and the empty
            // array is returned.
            try
            {
                doc = SendRequest("GetSceneProfiles", args);
            }
            catch
            {
                isy_logger.WriteEntry(DEBUG1, "GetSceneProfiles request for scene profils failed.");
                return profiles;
            }
            // A reply document with no text content is treated as having no profiles.
            if (doc.InnerText == "") return profiles;

            try
            {
                // The second child node of the document is taken as the context, which expects
                // something such as an XML declaration before the root element. The path starts
                // with "//", so it searches from the document root and finds every SP under any
                // SceneProfiles element, whatever context node is used. If the document has fewer
                // than two child nodes, the context is null, and the resulting exception is caught
                // below.
                XmlNode profNodes = doc.ChildNodes[1];
                XmlNodeList pods = profNodes.SelectNodes("//SceneProfiles/SP");
                isy_logger.WriteEntry(DEBUG1, "Found " + pods.Count.ToString() + " profiles");

                // The result array is sized to the number of SP elements found. With none found,
                // the initial empty array is kept.
                if (pods.Count > 0)
                {
                    profiles = new SceneProfile[pods.Count];
                    int item = 0;
                    // Each SP element needs a node child; a missing one throws and is caught
                    // below. The OL and RR child values are converted by XmlParseFunc.GetFloat.
                    // For one SP holding node, OL and RR children, the result is a one-element
                    // array with those three values.
                    foreach (XmlNode pod in pods)
                    {
                        profiles[item] = new SceneProfile();
                        profiles[item].node = pod.SelectSingleNode("node").InnerText;
                        profiles[item].ol = XmlParseFunc.GetFloat(pod.SelectSingleNode("OL"));
                        profiles[item].rr = XmlParseFunc.GetFloat(pod.SelectSingleNode("RR"));
                        item++;
                    }
                }
            }
            catch
            {
                // Parse failures are logged at ERROR, and the method still returns the profiles
                // variable rather than rethrowing.
                isy_logger.WriteEntry(ERROR, "Failed to parse scene profiles.");
            }

            return (profiles);
        }

        //create a singleton parent class
        private static readonly isy _instance = new isy();
        /// <summary>
        /// Log-level values for the outer class. The nested isyEvent class declares its own ERROR,
        /// NOTICE, DEBUG1, DEBUG2 and DUMP with different values, and those hide these inside it.
        /// Code there writes isy.WARNING explicitly to reach the outer value.
        /// </summary>
        private static uint ERROR = 17;
        private static uint WARNING = 18;
        private static uint NOTICE = 20;
        private static uint DEBUG1 = 21;
        private static uint DEBUG2 = 22;
        private static uint DUMP = 24;
        /// <summary>
        /// Both mutexes start unowned. The wait handle starts non-signalled and, as an
        /// AutoResetEvent, releases one waiting thread per Set before resetting itself.
        /// </summary>
        private static Mutex nodelist_in_use = new Mutex(false);
        private static Mutex busy_lock = new Mutex(false);
        private static EventWaitHandle wait_on_status = new AutoResetEvent(false);
        /// <summary>
        /// A plain object used as a monitor target for lock statements, shared by all users of the
        /// class because it is static.
        /// </summary>
        private static readonly object isy_lock = new object();

        internal partial class isyEvent
        {
            /// <summary>
            /// Log-level values used by event parsing and by the event classes nested here. They
            /// hide the outer class fields of the same names within isyEvent.
            /// </summary>
            private static uint ERROR = 513;
            private static uint STATUS = 515;
            private static uint NOTICE = 516;
            private static uint DEBUG1 = 517;
            private static uint DEBUG2 = 518;
            private static uint DUMP = 520;

            /// <summary>
            /// Holds the XML text as received. The four strings below are filled by parse_event
            /// from the matching elements, and Node may later be replaced by the bracketed name
            /// inside eventInfo.
            /// </summary>
            private string in_xml;
            private string Control;
            private string Action;
            private string Node;
            private string EventInfo;
            private string Status;

            private isy _isy;
            /// <summary>
            /// The parsed event that ProcessEvent works on. etype caches a type for the Type
            /// property, and how it is set depends on which constructor ran.
            /// </summary>
            internal IisyEvents Event;
            private EventTypes etype = EventTypes.NONE;

            /// <summary>
            /// Logs the injection attempt and wraps an EmptyEvent. Type reports the requested
            /// special value while Event reports its own type. _isy and in_xml are left unset.
            /// </summary>
            internal isyEvent(isy parent, EventTypes special)
            {
                etype = special;
                isy_logger.WriteEntry("Something tried to inject an event of type: " + special.ToString());
                Event = new EmptyEvent(parent, "FIXME");
                return;
            }

            /// <summary>
            /// Builds a queue or watchdog notice directly, without any XML. The counts are passed
            /// to the event constructors in the order current, threshold, maximum. For any other
            /// queue value, Event is not assigned. etype is not set here either, so Type stays
            /// NONE, while ProcessEvent reads the type from Event.
            /// </summary>
            internal isyEvent(isy parent, EventTypes queue, int threshold, int current, int maximum )
            {
                if (queue == EventTypes.EVENT_QUEUE_EMPTY)
                {
                    Event = new EventQueueEvent(parent, current, threshold, maximum);
                }
                else if (queue == EventTypes.COMMAND_QUEUE_EMPTY)
                {
                    Event = new CommandQueueEvent(parent, current, threshold, maximum);
                }
                else if (queue == EventTypes.WATCHDOG_TIMEDOUT)
                {
                    Event = new WatchdogEvent(parent);
                }
                return;
            }

            /// <summary>
            /// Every path in parse_event that returns true assigns Event first. On false, an
            /// EmptyEvent is built with a WARNING log. Either way Event is set before etype is
            /// copied from Event.Type.
            /// </summary>
            internal isyEvent(isy parent, string xml_str)
            {
                _isy = parent;
                etype = EventTypes.NONE;
                in_xml = xml_str;
                if (parse_event(xml_str))
                {
                }
                else
                {
                    isy_logger.WriteEntry(isy.WARNING, "Parse failure: " + xml_str);
                    Event = new EmptyEvent(_isy, "Parse fail: " + xml_str);
                }
                etype = Event.Type;
                return;
            }

            internal EventTypes Type { get { return etype; } }
            internal string XML { get { return in_xml; } }

            /// <summary>
            /// Looks the address up with FindNode and checks Empty before reading Category. An
            /// unknown address is therefore treated as not a thermostat, with no exception.
            /// </summary>
            private bool isThermostat(string addr)
            {
                node n = _isy.FindNode(addr);
                if (n.Empty == false)
                {
                    if (n.Category == node.insteon_type_t.TYPE_CLIMATE)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same lookup pattern as isThermostat, but it matches the TYPE_IMETER_SOLO category.
            /// ST messages use it to route meter readings to EnergyEvent.
            /// </summary>
            private bool isIMeter(string addr)
            {
                node n = _isy.FindNode(addr);
                if (n.Empty == false)
                {
                    if (n.Category == node.insteon_type_t.TYPE_IMETER_SOLO)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns true only after building Event for a recognised message. False covers
            /// malformed XML, missing elements and unhandled codes, and the constructor then
            /// substitutes an EmptyEvent.
            /// </summary>
            private bool parse_event(string m_xml)
            {
                XmlDocument evnt_doc = new XmlDocument();
                XmlNode root = null;
                XmlNode info_node = null;
                try
                {
                    // LoadXml throws on malformed text. The message is logged at ERROR and the
                    // event is reported as unparsed.
                    evnt_doc.LoadXml(m_xml);
                }
                catch (System.Exception e)
                {
                    isy_logger.WriteEntry(ERROR, "ISY Message: XML is invalid. (" + e.Message + ")");
                    m_xml = "CORRUPTION";
                    return false;
                }
                try
                {
                    root = evnt_doc.DocumentElement;
                }
                catch
                {
                    isy_logger.WriteEntry(ERROR, "ISY Message: XML does not contain a root node.");
                    return false;
                }
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(evnt_doc.NameTable);
                // The root element's namespace URI is bound to the evnt prefix so the XPath
                // queries below match child elements in that namespace. XPath 1.0 cannot match
                // namespaced elements without a prefix.
                nsmgr.AddNamespace("evnt", root.NamespaceURI);
                try
                {
                    // All four elements are required: a missing one makes SelectSingleNode return
                    // null, the InnerText access throws, and the catch returns false. info_node
                    // keeps eventInfo as a node for constructors that read its sub-elements, while
                    // EventInfo keeps the flat text for string parsing.
                    Control = root.SelectSingleNode("evnt:control", nsmgr).InnerText;
                    Action = root.SelectSingleNode("evnt:action", nsmgr).InnerText;
                    Node = root.SelectSingleNode("evnt:node", nsmgr).InnerText;
                    EventInfo = root.SelectSingleNode("evnt:eventInfo", nsmgr).InnerText;
                    info_node = root.SelectSingleNode("evnt:eventInfo", nsmgr);
                }
                catch
                {
                    isy_logger.WriteEntry(ERROR, "ISY Message: XML missing a required element.");
                    isy_logger.WriteEntry(DUMP, "  xml= " + m_xml);
                    return false;
                }
                isy_logger.WriteEntry(DUMP, "Entering parse event with " + m_xml);
                isy_logger.WriteEntry(DEBUG2, "   control = [" + Control + "] action = [" + Action + "] node = [" + Node + "] eventinfo = [" + EventInfo + "]");
                // Codes starting with an underscore are grouped system notices narrowed further by
                // Action. The other codes are node-level commands or property names, where Node is
                // the device address and Action carries the value.
                switch (Control)
                {
                    case "_0":
                        // The log level is refreshed on every heartbeat, before the HeartbeatEvent
                        // is built from eventInfo.
                        _isy.SetISYLogLevel();
                        Event = new HeartbeatEvent(_isy, info_node);
                        return true;
                    case "_1":
                        switch (Action)
                        {
                            case "0":
                                Event = new ProgramEvent(_isy, info_node);
                                return true;
                            case "1":
                                Event = new RefreshEvent(_isy, info_node);
                                return true;
                            case "2":
                                Event = new ProgramKeyEvent(_isy, info_node);
                                return true;
                            // eventInfo text is expected in the form of a bracketed name followed
                            // by data tokens. For "[ abc ] d e", IndexOf finds ']' at 6, Node
                            // becomes Substring(1, 5).Trim() = "abc", and data becomes ["d", "e"].
                            // A ']' at index 2 or lower, or none at all (-1), is logged at DEBUG2
                            // and returns false.
                            case "3":
                                char[] spchar = { ' ' };
                                int sep_pos = EventInfo.IndexOf("]");
                                if (sep_pos > 2)
                                {
                                    try
                                    {
                                        // This replaces the address read from the node element
                                        // with the bracketed name, and every check below tests the
                                        // replaced value.
                                        Node = EventInfo.Substring(1, sep_pos - 1).Trim();
                                    }
                                    catch { return false; }
                                    try
                                    {
                                        string[] data = EventInfo.Substring(sep_pos + 1).Split(spchar, StringSplitOptions.RemoveEmptyEntries);
                                        // X10 and IR events receive the raw text after ']',
                                        // leading space included, rather than the split tokens.
                                        // The name tests below run in order, so an earlier match
                                        // wins.
                                        if (Node == "X10")
                                        {
                                            Event = new X10Event(_isy, EventInfo.Substring(sep_pos + 1));
                                            return true;
                                        }
                                        if (Node == "IR")
                                        {
                                            Event = new IREvent(_isy, EventInfo.Substring(sep_pos + 1));
                                            return true;
                                        }
                                        // Node is split on single spaces without removing empty
                                        // entries, and the third token picks the branch. "MOD x 4"
                                        // gives ["MOD", "x", "4"] and a FlexEvent using the first
                                        // data token as Status. Fewer than three tokens makes
                                        // mod[2] throw, which the catch below logs before
                                        // returning false.
                                        if (Node.Contains("MOD "))
                                        {
                                            if (data.Length > 0) Status = data[0];
                                            else Status = "";
                                            string[] mod = Node.Split(spchar);
                                            switch (mod[2])// 0 All
                                            {
                                                case "1":// 1 Lighting
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                case "2":// 2 HVAC
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                case "3":// 3 Security Health Safety
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                case "4":// 4 AMR
                                                    Event = new FlexEvent(_isy, Status);
                                                    return true;
                                                case "5":// 5 Entertainment
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                case "6":// 6 Energy Management
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                case "7":// 7 Built-in apps
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                case "8":// 8 Plug-ins
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                                default:
                                                    Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                                    return true;
                                            }
                                        }
                                        if (Node == "Time")
                                        {
                                            Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                            return true;
                                        }
                                        // Contains is a substring test, so any name holding "VAR"
                                        // or "ELK" anywhere matches, unless it already matched an
                                        // earlier test.
                                        if (Node.Contains("VAR"))
                                        {
                                            Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                            return true;
                                        }
                                        if (Node.Contains("ELK"))
                                        {
                                            Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                            return true;
                                        }
                                        // Only when IsFirmwareVersion("4.0.0") is false does the
                                        // text become a TriggerEvent, with the first token as
                                        // command and the second, if present, as Status. With no
                                        // tokens, data[0] throws and the message ends as an
                                        // unparsable-EventInfo error.
                                        if (_isy.IsFirmwareVersion("4.0.0") == false)
                                        {
                                            if (data.Length > 1) Status = data[1];
                                            else Status = "";
                                            Event = new TriggerEvent(_isy, Node, data[0], Status);
                                            return true;
                                        }
                                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                        return true;
                                    }
                                    catch
                                    {
                                        isy_logger.WriteEntry(ERROR, "ISY information message: XML has unparsable EventInfo data: " + EventInfo);
                                        return false;
                                    }
                                }
                                else
                                {
                                    isy_logger.WriteEntry(DEBUG2, "parse_events: Unknown eventInfo string.");
                                }
                                return false;
                            case "4":
                                Event = new IREvent(_isy, info_node);
                                return true;
                            // Some actions are accepted but kept only as EmptyEvent records.
                            // Returning true here avoids the Parse failure warning that a false
                            // result makes the constructor log.
                            case "5":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            // Actions 6 and 7 both build a VariableEvent from the eventInfo node.
                            // Any action not listed returns false.
                            case "6":
                                Event = new VariableEvent(_isy, info_node);
                                return true;
                            case "7":
                                Event = new VariableEvent(_isy, info_node);
                                return true;
                            case "8":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            default:
                                return false;
                        }
                    case "_2":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    // Node-change actions fall into three families by their first letter. Codes
                    // ending in N build RenameEvent, those ending in R build DeleteEvent, and
                    // those ending in D build AddEvent, which also receives the action code. NE
                    // and CE both become NodeErrorEvent with the code passed through.
                    case "_3":
                        switch (Action)
                        {
                            case "NN":
                                Event = new RenameEvent(_isy, Node, info_node);
                                return true;
                            case "NR":
                                Event = new DeleteEvent(_isy, Node);
                                return true;
                            case "ND":
                                Event = new AddEvent(_isy, Node, info_node, Action);
                                return true;
                            case "NE":
                                Event = new NodeErrorEvent(_isy, Node, Action);
                                return true;
                            case "CE":
                                Event = new NodeErrorEvent(_isy, Node, Action);
                                return true;
                            case "EN":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "PC":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "MV":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "RG":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "CL":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "GN":
                                Event = new RenameEvent(_isy, Node, info_node);
                                return true;
                            case "GR":
                                Event = new DeleteEvent(_isy, Node);
                                return true;
                            case "GD":
                                Event = new AddEvent(_isy, Node, info_node, Action);
                                return true;
                            case "FN":
                                Event = new RenameEvent(_isy, Node, info_node);
                                return true;
                            case "FR":
                                Event = new DeleteEvent(_isy, Node);
                                return true;
                            case "FD":
                                Event = new AddEvent(_isy, Node, info_node, Action);
                                return true;
                            case "SN":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "SC":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "WR":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "WH":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            case "WD":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            default:
                                return false;
                        }
                    // Actions 5 and 6 share ISYEvent and pass the action so that class can tell
                    // them apart. Action 0 builds a TimeEvent, and anything else returns false.
                    case "_4":
                        switch (Action)
                        {
                            case "0":
                                Event = new TimeEvent(_isy, Action, info_node);
                                return true;
                            case "5":
                                Event = new ISYEvent(_isy, Action, info_node);
                                return true;
                            case "6":
                                Event = new ISYEvent(_isy, Action, info_node);
                                return true;
                            default:
                                return false;
                        }
                    // Actions 0 and 2 both report idle and 1 reports busy. Action 3 and unknown
                    // actions return false, so they end as EmptyEvent with a parse-failure
                    // warning.
                    case "_5":
                        switch (Action)
                        {
                            case "0":
                                Event = new SystemIdleEvent(_isy);
                                return true;
                            case "1":
                                Event = new SystemBusyEvent(_isy);
                                return true;
                            case "2":
                                Event = new SystemIdleEvent(_isy);
                                return true;
                            case "3":
                                return false;
                            default:
                                return false;
                        }
                    case "_6":
                        // The action is handed over whole to InternetEvent, and likewise to
                        // SecurityEvent for _8, with no sub-switch here. Each constructor
                        // interprets the value itself.
                        Event = new InternetEvent(_isy, Action);
                        return true;
                    case "_7":
                        switch (Action)
                        {
                            case "1":
                                Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                                return true;
                            default:
                                return false;
                        }
                    case "_8":
                        Event = new SecurityEvent(_isy, Action);
                        return true;
                    case "_9":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                //Flex alert
                    case "_10":
                        Event = new FlexEvent(_isy, Action, info_node);
                        return true;
                //Climate alert
                    case "_11":
                        Event = new ClimateEvent(_isy, Action, info_node);
                        return true;
                //Unparsed weather envent
                    case "_12":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                //Energy events
                    case "_13":
                        Event = new EnergyEvent(_isy, Action, info_node);
                        return true;
                    // These codes return false rather than building an EmptyEvent, so each
                    // occurrence is logged at WARNING as a parse failure by the constructor.
                    case "_14": //cancel progress
                    case "_15": //node change/updated
                    case "_16": //v3 network change
                        return false;
                    case "_17":
                        return false;
                    case "_18": //Energy meter reset
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "_19": //ELK Security information on ISY
                        Event = new ElkEvent( _isy, Action, info_node);
                        return true;
                    case "_20":// device not empty -- leave
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "_21"://Thank you event from CP4 clients -- leave
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "_22":// Reboot and DHCP renew --ignore for now
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    // The device category decides the class. A thermostat's status uses selector
                    // 0, a solo meter's status goes to EnergyEvent with selector 0, and any other
                    // device, including an unknown address, becomes a plain UpdateEvent.
                    case "ST":
                        if (isThermostat(Node) == true)
                        {
                            Event = new ThermostatEvent(_isy, Node, Action, 0);//status - covers 0 and 1 only
                        }
                        else if (isIMeter(Node) == true)
                        {
                            Event = new EnergyEvent(_isy, Node, Action, 0);//amps not kWhs
                        }
                        else
                        {
                            Event = new UpdateEvent(_isy, Node, Action);
                        }
                        return true;
                    // All six on, off and manual commands share TriggerEvent, with the control
                    // code as the command and Action as its value.
                    case "DON":
                        Event = new TriggerEvent(_isy, Node, Control, Action);
                        return true;
                    case "DFON":
                        Event = new TriggerEvent(_isy, Node, Control, Action);
                        return true;
                    case "DOF":
                        Event = new TriggerEvent(_isy, Node, Control, Action);
                        return true;
                    case "DFOF":
                        Event = new TriggerEvent(_isy, Node, Control, Action);
                        return true;
                    case "BMAN":
                        Event = new TriggerEvent(_isy, Node, Control, Action);
                        return true;
                    case "SMAN":
                        Event = new TriggerEvent(_isy, Node, Control, Action);
                        return true;
                    // The last argument selects which thermostat reading Action updates. CLISP and
                    // CLISPH share selector 2, while CLITEMP and the thermostat ST status both use
                    // 0.
                    case "CLISP":
                        Event = new ThermostatEvent(_isy, Node, Action, 2);
                        return true;
                    case "CLISPH":
                        Event = new ThermostatEvent(_isy, Node, Action, 2);//heat setpoint
                        return true;
                    case "CLISPC":
                        Event = new ThermostatEvent(_isy, Node, Action, 3);//cool setpoint
                        return true;
                    case "CLIHUM":
                        Event = new ThermostatEvent(_isy, Node, Action, 1);//humidity
                        return true;
                    case "CLIMD":
                        Event = new ThermostatEvent(_isy, Node, Action, 4);//climate mode
                        return true;
                    case "CLIFS":
                        Event = new ThermostatEvent(_isy, Node, Action, 6);//fan status
                        return true;
                    case "CLIHCS":
                        Event = new ThermostatEvent(_isy, Node, Action, 5);//heat/cool status
                        return true;
                    case "CLIEMD":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "CLIFRS":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "CLIFSO":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "CLISMD":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
                    case "CLITEMP": //thermostat indoor temp event
                        Event = new ThermostatEvent(_isy, Node, Action, 0);
                        return true;
                    // EnergyEvent selectors run 0 for CPW, 1 for TPW, 2 for PPW, 3 for CC and 4
                    // for CV. Selector 0 is also used for ST on a solo meter.
                    case "CPW":
                        Event = new EnergyEvent(_isy, Node, Action, 0);
                        return true;
                    case "TPW":
                        Event = new EnergyEvent(_isy, Node, Action, 1);
                        return true;
                    case "RR":
                        Event = new UpdateRampRateEvent(_isy, Node, Action);
                        return true;
                    case "OL":
                        Event = new UpdateOnLevelEvent(_isy, Node, Action);
                        return true;
                    case "UOM":
                        // UOM uses the ThermostatEvent constructor without a selector argument.
                        Event = new ThermostatEvent(_isy, Node, Action);
                        return true;
                    case "PPW":
                        Event = new EnergyEvent(_isy, Node, Action, 2);
                        return true;
                    case "CC":
                        Event = new EnergyEvent(_isy, Node, Action, 3);
                        return true;
                    case "CV":
                        Event = new EnergyEvent(_isy, Node, Action, 4);
                        return true;
                    // PF is recognised but returns false, so it ends as an EmptyEvent with a
                    // WARNING log, unlike the EmptyEvent cases that return true.
                    case "PF":
                        return false;
                    // Data change or node status error from Insteon/X10
                    case "ERR":
                        Event = new NodeErrorEvent(_isy, Node, Action);
                        return true;
            //V4
                    case "USRNUM":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
            //V4
                    case "BATLVL":
                        Event = new EmptyEvent(_isy, Control, Action, Node, EventInfo);
                        return true;
            //V4
                    case "ALARM":
                        // ALARM is routed to LockEvent with the node address and raw action value.
                        Event = new LockEvent(_isy, Node, Action);
                        return true;
                    // These are 26 codes, GV0 through GV25, all accepted as EmptyEvent. A
                    // higher-numbered GV code falls to default and is logged as a parse failure.
                    case "GV0":
                    case "GV1":
                    case "GV2":
                    case "GV3":
                    case "GV4":
                    case "GV5":
                    case "GV6":
                    case "GV7":
                    case "GV8":
                    case "GV9":
                    case "GV10":
                    case "GV11":
                    case "GV12":
                    case "GV13":
                    case "GV14":
                    case "GV15":
                    case "GV16":
                    case "GV17":
                    case "GV18":
                    case "GV19":
                    case "GV20":
                    case "GV21":
                    case "GV22":
                    case "GV23":
                    case "GV24":
                    case "GV25":
                        Event = new EmptyEvent( _isy, Control, Action, Node, EventInfo);
                        return true;
                    // Any unrecognised control code returns false, and the constructor then wraps
                    // the raw XML in an EmptyEvent.
                    default:
                        return false;
                }
            }

            #region events
            public partial class RenameEvent : IisyEvents
            {
                /// <summary>
                /// Holds the state for a rename notice: the owning controller, the node found by
                /// address, and the old and new names. valid starts true and is cleared whenever
                /// the lookup or the name read fails.
                /// </summary>
                private isy i;
                private node theNode;
                private string new_name;
                private string old_name;
                private updateEventArgs uea;
                private triggerEventArgs tea;
                private bool changed = false;
                /// <summary>
                /// The type is fixed at RENAME, so Type reports it whether or not the event is
                /// valid.
                /// </summary>
                private isy.EventTypes type = isy.EventTypes.RENAME;
                public bool valid = true;
                /// <summary>
                /// Finds the node by the event's address, reads the newName child of eventInfo, and
                /// records the node's current name as old_name. An unknown address logs at ERROR
                /// and returns early, leaving both names unset.
                /// </summary>
                public RenameEvent(isy parent, string n_addr, System.Xml.XmlNode info)
                {
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (theNode.Empty)
                        {
                            isy_logger.WriteEntry(isy.isyEvent.ERROR, "RenameEvent unknown device " + n_addr);
                            valid = false;
                            return;
                        }
                        try
                        {
                            // A missing newName child makes SelectSingleNode return null, the
                            // InnerText access throws, and the error is logged with the eventInfo
                            // markup.
                            new_name = info.SelectSingleNode("newName").InnerText;
                        }
                        catch
                        {
                            isy_logger.WriteEntry(isy.isyEvent.ERROR, "RenameEvent failed to parse new name: " + info.InnerXml);
                            valid = false;
                        }
                        // This line is still reached when the new name failed to parse, so
                        // old_name is recorded even for an invalid event.
                        old_name = theNode.Name;
                    }
                    catch
                    {
                        // The outer catch covers any other exception during the lookup and marks
                        // the event invalid without logging.
                        valid = false;
                    }
                }
                public isy.EventTypes Type { get { return type; } }
                public bool isValid { get { return valid; } }
                public string Address { get { return theNode.Address; } }
                public string[] ToString { get { string[] ret = { tea.ToString() }; return ret; } }
            }
            #endregion
        }
        /// <summary>
        /// Created unowned, and static, so it is shared by all users of the class.
        /// </summary>
        private static Mutex prgm_cmd_mutex = new Mutex(false);
    }
}
