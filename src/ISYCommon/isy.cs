using System;
using System.Net;
using System.Xml;
using System.Web;
using System.Threading;
using System.Collections;
//------------------------------------------------------------------------------

namespace ISYCommon
{
    //==========================================================================
    // The ISY class provides the general services for communicating with the ISY.  

    internal sealed partial class isy
    {
        //Events used to signal waiting ISY tasks when work in another thread is completed.
        internal System.Threading.EventWaitHandle CommandCompleteEvent = new System.Threading.AutoResetEvent(false);
        internal System.Threading.EventWaitHandle WatchdogEvent = new System.Threading.AutoResetEvent(false);
        internal System.Threading.EventWaitHandle SubscribeEvent = new System.Threading.AutoResetEvent(false);

        // Declare the event instances that will be obtained when the event is subscribed to.
        internal event StatusUpdate status_subscribers;   //used by an object that wants to recieve notification that a system status update has been sent from the ISY.
        internal event NodeUpdate node_subscribers;    //used by an object that wants to recieve notification that a node update has been sent from the ISY.
        internal event NodeChange change_subscribers;  //used by an object that wants to recieve notification that a node change has been sent from the ISY.
        internal event TriggerEvent trigger_subscribers;  //used by an object that wants to recieve notification that a trigger has been sent from the ISY.
        internal event UpdateEvent update_subscribers; //used by an object that wants to recieve notification that a status report has been sent from the ISY.
        internal event ReadyEvent ready_subscribers;   //used by an object that wants to recieve notification when the ISY is finished starting up.
        private System.Collections.ArrayList isy_node = null;       //A container object in which all the found nodes on the system are stored.
        private System.Collections.ArrayList m_controls = new System.Collections.ArrayList(); //Holds the various control node frienly names.
        private configuration m_configuration;   //An object in which the ISY configuration is stored.
        private isy_subscription m_subscription; //Reference to an isy_subscription object. Used to receive event notification of status reports from the ISY.
        private isy_watchdog m_watchdog;   //Reference to an isy_watchdog object. Used to receive event notification of watchdog timer expirations.
        private EventQueue m_queue;        //References to the event queue
        private CommandQueue c_queue;      //References to the command queue
        private int m_delay = 100;    // Time in milliseconds to wait when a busy condition persists before retry a network operation.
        private int m_major;
        private int m_minor;
        private bool m_busy = false;
        private bool m_started = false;    //Flag set when this specific instance of isy is still active.

        //Configuration variables
        private int m_busy_cnt = 0;            //Number of times the busy condition has been tripped.
        //MaxEventBacklog, CurEventBacklog, and ThresholdEventBacklog are bound to the event queue for communicating response queue statistics.
        private int m_event_q_max = 0;         //Maximum backlog of events in the response queue.
        private int m_event_q_bl = 0;          //Maximum interval backlog in the response queue.
        private int m_event_q_threshold = 10;  //Polling rate threshold for the response queue.
        //MaxCommandBacklog, CurCommandBacklog, and ThresholdCommandBacklog are bound to the command queue for communicating command queue statistics.
        private int m_command_q_max = 0;       //Maximum backlog of commands that are waiting to execute from the client plugin.
        private int m_command_q_bl = 0;        //Maximum interval backlog of commands that are waiting to execute from the client plugin.
        private int m_command_q_threshold = 0; // Polling rate threshold for the command queue
        /// <summary>
        /// Default of 600000 ms, i.e. 10 minutes of event silence before the watchdog fires.
        /// </summary>
        private int m_watchdog_timeout = 600000;        //Event inactivity timeout period in milliseconds. 600000 = 10 minutes.
        private char m_name_parse_delim = '\0';         //Delimiter used to separate device and location descriptors.
        private object block = new object();
        private ArrayList m_action_list = new ArrayList();       //Container for holding all nodes that have been added to query status array.
        private string m_username;    // UPNP device description login ID.
        private string m_password;    // UPNP device description login password.
        private string m_friendly_name;    //User assigned friendly name of the ISY device.
        private string m_model_description;    //Description of the ISY product line.
        private string m_model_name;   //Name of the specific ISY product model.
        private string m_model_number; //Specific model number for this ISY model. (v3.0.6)
        private string m_udn;          //Unknown
        private string m_upc;
        private string m_service_type; //UPNP service ID string.
        private string m_service_id;   //UPNP service ID string.
        private string m_base_url;     //URL of the ISY configuration web page. Typically http://x.x.x.x/ where x.x.x.x is the IP v4 address.
        private string m_scpd_url;     //Unknown
        private string m_control_url;
        private string m_event_url;   //URL of the subscription interface web page. Typically http://x.x.x.x/services where x.x.x.x is the IP v4 address.
        private string m_config_url;  //URL of the ISY configuration interface. Typically http://x.x.x.x/config?xml=1 where x.x.x.x is the IP v4 address.
        private string m_node_cfg_url; //Unknown
        private string m_presentation_url; //URL of the ISY presentation portal page. Typically http://x.x.x.x/portal where x.x.x.x is the IP v4 address.
        private string m_authorization;  //Authorization string created from username and password. Used to log into ISY.
        private string m_ip_address;     //IPv4 address of the ISY.  Determined from the UPnP device description returned from the initial discovery process.
        private string m_description_url;  //URL of the UPNP device description XML file. Typically http://x.x.x.x/desc where x.x.x.x is the IP v4 address.
        private int m_connection = 0;    //Flag indicating the connection state 1 = ISY communication active.
        private bool m_enabled_default = false;  //Flag indicating whether device will be automatically enabled ofter initial discovery.
        private bool m_paused = false;     //Flag indicating that status updates should not be periodically read from the ISY.
        private bool m_scenetracking = true;  //Flag indicating that changes to controllers within a scene is automatically updated in the scene members.
        private DateTime m_isy_time;    //Current ISY Date & Time stamp.
        private string m_program_key;    //ID that indicates the last program status request.
        private int prgm_querys = 0;    //Count of the number of program status requests that have been made.
        private int prgm_query_fails = 0;   //Count of the number of program status requests that have failed.
        /// <summary>
        /// Indexed by event type, one entry per EventTypes value.
        /// </summary>
        internal int[] m_passed = new int[(int)EventTypes.LAST + 1];   //Count of the number of successful status reports made for each event type.
        internal int[] m_failed = new int[(int)EventTypes.LAST + 1];   //Count of the number of failed status reports made for each event type.
        internal bool[] m_filtered = new bool[(int)EventTypes.LAST + 1];   //Filter value for each event type.

        bool m_flex_module = false;    //Flag indicating if flex module is installed. (v3.0.6+)
        bool m_weather_module = false; //Flag indicating if weather module is installed. (v3.0.6+)
        bool m_energy_module = false;  //Flag indicating if energy module is installed. (v3.0.6+)
        bool m_network_module = false; //Flag indicating if network module is installed. (v3.0.6+)
        bool m_x10_module = false;    //Flag indicating if the X10 module is installed. (v3.0.6+)
        bool m_irrigation_module = false;    //Flag indicating if the irrigation module is installed. (v3.0.6+)

        /// <summary>
        /// Static, so it is shared across instances and counts Start calls minus Stop calls rather
        /// than per-object use. The constructor resets it to 0.
        /// </summary>
        private static int m_reference_count = 0; //Reference count for objects that have made use of this isy instance.
        internal static isy Instance
        {
            get { return _instance; }
        }

        //--- helper functions ---------------------------------------

        private bool CheckDeviceStatus(string address, ControlTypes command, string status)
        {
            node n;
            bool bRet = false;
            n = FindNode(address);
            // An unknown address yields an Empty node, and the result is then false, which the
            // device-command loop treats as a missed report.
            if (!n.Empty)
            {
                switch (n.Category)
                {
                    case node.insteon_type_t.TYPE_CLIMATE:
                        switch (command)
                        {
                            case ControlTypes.CLIMD: if (n.Value((int)thermostat_node.THERMOSTAT_CAP.Mode).ToString() == status) bRet = true; else isy_logger.WriteEntry(DEBUG1, "Comparing mode: " + status + " with " + n.Value((int)thermostat_node.THERMOSTAT_CAP.Mode).ToString()); break;
                            case ControlTypes.CLIFS: if (n.Value((int)thermostat_node.THERMOSTAT_CAP.Fan).ToString() == status) bRet = true; else isy_logger.WriteEntry(DEBUG1, "Comparing fan mode: " + status + " with " + n.Value((int)thermostat_node.THERMOSTAT_CAP.Fan).ToString()); break;
                            case ControlTypes.CLISPH: if (n.Value((int)thermostat_node.THERMOSTAT_CAP.HeatSetpoint).ToString() == status) bRet = true; else isy_logger.WriteEntry(DEBUG1, "Comparing heatsp: " + status + " with " + n.Value((int)thermostat_node.THERMOSTAT_CAP.HeatSetpoint).ToString()); break;
                            case ControlTypes.CLISPC: if (n.Value((int)thermostat_node.THERMOSTAT_CAP.CoolSetpoint).ToString() == status) bRet = true; else isy_logger.WriteEntry(DEBUG1, "Comparing coolsp: " + status + " with " + n.Value((int)thermostat_node.THERMOSTAT_CAP.CoolSetpoint).ToString()); break;
                        }
                        break;
                    // These two categories always report a mismatch; their status is never
                    // compared.
                    case node.insteon_type_t.TYPE_IMETER_SOLO: break;
                    case node.insteon_type_t.TYPE_BRULTECH: break;
                    default: if (n.GetStatus(0) == status) bRet = true; else isy_logger.WriteEntry(DEBUG1, "Comparing " + status + " with " + n.GetStatus(0)); break;
                }
            }
            return bRet;

        }
        //Command routine
        internal void ProcessCommand(object sender, isyCmdArgs cmd)
        {
            int i = 0;
            IsBusy();
            switch (cmd.Type)
            {
                //Command the state of an ISY program.
                case COMMAND_TYPES.I_PROGRAM_CMD: do
                {   //This is the main body of the command processing section.
                    isy_logger.WriteEntry(NOTICE, "Sending " + cmd.D2DParams.command + ",  to " + cmd.FullName + " Attempt " + i);
                            try { D2DCommand(cmd.D2DParams); i = 0; } //Send the command to the ISY and don't wait for a response.
                            catch (Exception exp)
                            {
                                isy_logger.WriteEntry(ERROR, "ISY network communication failure: Failed to send command to ISY.");
                                isy_logger.WriteEntry(ERROR, "  - " + exp.Message);
                                i++;
                            }
                        } while ((i > 0) && (i < 5)); break;
                    //Queries the status of a node or address that does not generate an automatic status change.
                case COMMAND_TYPES.I_QUERY_CMD: do
                {   //This is the main body of the command processing section.
                    isy_logger.WriteEntry(NOTICE, "Sending query to " + cmd.FullName + " Attempt " + i);
                            try
                            {   //Send the command to the ISY
                                Query(cmd.QueryParams);
                                i = 0;
                                //Wait until the ISY returns the command result or times out.
                                if (!ISYDeviceEvent.Check(cmd.Address, 5000))
                                {
                                    isy_logger.WriteEntry(WARNING, "ISY network communication failure: missed  status report for device " + cmd.FullName + ". (" + cmd.Address + ")");
                                }
                            }
                            //Catch any failures to communicate with the ISY and try again.
                            catch (Exception exp)
                            {
                                isy_logger.WriteEntry(ERROR, "ISY network communication failure: Failed to send command to ISY.");
                                isy_logger.WriteEntry(ERROR, "  - " + exp.Message);
                                i++;
                            }
                        } while ((i > 0) && (i < 5)); break;
                    //Set the value of a numeric variable.
                case COMMAND_TYPES.I_REST_CMD: isy_logger.WriteEntry(NOTICE, "Sending REST command to " + cmd.FullName);
                        try 
                        {
                            // int.Parse throws on a non-integer value, and that lands in the catch
                            // below, so a bad variable value is logged as a send failure and never
                            // retried.
                            int v = int.Parse(cmd.VariableParams.value);
                            RESTSetIntegerVariable(cmd.Address, v);
                        }
                        catch (Exception exp)  //Catch any instances where the REST command was rejected by the ISY.
                        {
                            isy_logger.WriteEntry(ERROR, "ISY network communication failure: Failed to send REST command to ISY.");
                            isy_logger.WriteEntry(ERROR, "  - " + exp.Message);
                        }
                        break;
                //Standard device commands. On, Off, Fast On, Fast Off, Dim, Brighten, Climate settings, etc.
                case COMMAND_TYPES.I_DEVICE_CMD: do
                {
                    IsBusy();
                    isy_logger.WriteEntry(DEBUG1, "Sending " + cmd.ControlParams.control + ", " + cmd.ControlParams.action + " to " + cmd.FullName + " Attempt " + i);
                            try
                            {
                                if (!UDIService(cmd.ControlParams))
                                {
                                    isy_logger.WriteEntry(ERROR, "Attempt to send " + cmd.ControlParams.control + " to " + cmd.FullName + " failed. Likely cause is invalid command.");
                                    // This break leaves only the do loop, not the switch, so a
                                    // command UDIService rejects is dropped without a retry and i
                                    // keeps its current value.
                                    break;
                                }

                                // When cmd.Wait is true no confirmation is waited for; the command
                                // counts as delivered once UDIService accepts it.
                                if (!cmd.Wait)   //Check to see if we should wait for a response.
                                {   // Wait until the ISY returns the command result or times out.
                                    if (!ISYDeviceEvent.Check(cmd.Address, 5000))
                                    {
                                        // The event wait can miss a report that already arrived,
                                        // so the cached node state is compared against the
                                        // requested action before the command is counted as failed
                                        // and resent.
                                        if (!CheckDeviceStatus(cmd.Address, cmd.ControlParams.control, cmd.ControlParams.action))
                                        {
                                            i++;
                                            isy_logger.WriteEntry(WARNING, "ISY network communication failure: missed  status report for device " + cmd.FullName + ". (" + cmd.Address + ") " + cmd.Command);
                                        }
                                        else i = 0;
                                    }
                                    else i = 0;
                                } 
                                else i = 0;
                            }
                            //Catch any failures to communicate with the ISY and try again.
                            catch (Exception exp)
                            {
                                isy_logger.WriteEntry(ERROR, "ISY network communication failure: Failed to send command to ISY.");
                                isy_logger.WriteEntry(ERROR, "  - " + exp.Message);
                                isy_logger.WriteEntry("****  Is this where we get 501 errors?");
                                i++;
                            }
                            // Sleeps only between failed attempts, so a successful first attempt
                            // returns without delay. Five failures cost at least 5 × m_delay ms
                            // plus any event-wait timeouts.
                            if (i > 0) System.Threading.Thread.Sleep(m_delay); //We've failed to communicate with the ISY or missed a device status
                        } while ((i > 0) && (i < 5)); break;                   //report. Take a break and then try again.
            }
        }
        /// <summary>
        /// Requests the current ISY system status and updates the status variables
        /// that should have new values based on the reply.
        /// </summary>
        internal SystemStatus GetSystemStatus()
        {
            SystemStatus shell = new SystemStatus();
            XmlDocument rawxml;

            try { rawxml = SendRequest("GetSystemStatus"); }
            catch
            {
                isy_logger.WriteEntry(DEBUG1, "GetSystemStatus request failed.");
                return shell;
            }

            // An empty reply yields the default SystemStatus, just as a failed request does, so
            // callers cannot tell the two apart from the result.
            if (rawxml.InnerText == "") return shell;
            try
            {
                // Index 1 skips the XML declaration that is assumed to be child 0. Any parse
                // failure below is swallowed and leaves the remaining fields at their defaults.
                XmlNode xmldoc = rawxml.ChildNodes[1];
                shell.Stat = XmlParseFunc.GetInt(xmldoc.SelectSingleNode("//SysStat/Stat"));
                shell.NumRemainingOps = XmlParseFunc.GetInt(xmldoc.SelectSingleNode("//SysStat/NumRemainingOps"));
                shell.DelayBetweenOps = XmlParseFunc.GetInt(xmldoc.SelectSingleNode("//SysStat/DelayBetweenOps"));
                shell.InSafeMode = XmlParseFunc.GetBool(xmldoc.SelectSingleNode("//SysStat/InSafeMode"));
            }
            catch { }
            return shell;
        }
        //--- Useful functions ---------------------------------------------
        //--- Constructor

        private isy()
        {
            m_username = "";
            m_password = "";
            m_config_url = "";
            m_scpd_url = "";
            m_node_cfg_url = "";
            m_authorization = "";
            m_description_url = "";
            m_connection = 0;
            m_paused = false;
            m_enabled_default = false;
            m_scenetracking = true;
            m_started = false;

            this.status_subscribers = null;
            this.node_subscribers = null;
            this.change_subscribers = null;
            this.trigger_subscribers = null;
            this.update_subscribers = null;
            this.ready_subscribers = null;

            isy_node = new ArrayList();
            isy_node.Clear();
            m_subscription = new isy_subscription();
            m_queue = new EventQueue();
            c_queue = new CommandQueue();
            m_watchdog = new isy_watchdog();
            m_reference_count = 0;
        }

        internal void Start(string ip)
        {
            // A second Start while already running is a no-op, which is why Restart must call Stop
            // first. Note that this test is made outside the lock.
            if (!m_started)
            {
                lock (isy_lock)
                {
                    isy_node.Clear();
                    m_username = "";
                    m_password = "";
                    m_config_url = "";
                    m_scpd_url = "";
                    m_node_cfg_url = "";
                    m_authorization = "";
                    m_description_url = "";
                    m_connection = 0;
                    m_paused = false;
                    // Start raises the shared reference count and Stop lowers it, so paired
                    // Start/Stop calls return it to its earlier value.
                    m_reference_count++;
                    isy_logger.WriteEntry("Creating isy class instance: [" + ip + "]");
                    //If the IP address is blank try to autodetect an ISY on the local LAN.
                    m_ip_address = GetDescURL(ip);
                    // The subscription is started with whatever GetDescURL returned, which is ""
                    // when no controller was found.
                    m_subscription.Start(this, m_ip_address);  // Starts the subscription thread that updates the device status variables.

                    // These handlers are added to static events on every Start; the subscription's
                    // and the watchdog's Start clear those events first, so a restart leaves one copy.
                    isy_subscription.notice_subscribers += new NotificationEvent(m_queue.Add); // Subscribe the queue to subscription events.
                    isy_subscription.scene_subscribers += new StartSceneCheck(SceneInit); // Subscribe the scene init to scene events.
                    isy_subscription.comm_err_subscribers += new CommunicationError(FindISY); // Subscribe the communication handler to communication failures.
                    m_queue.Start(this);    // Start the event queue.
                    c_queue.Start(this);    // Start the command queue.
                    m_watchdog.Start(this, m_watchdog_timeout);    // Start the watchdog service.
                    isy_watchdog.timeout_subscribers += new NotificationEvent(m_queue.Add);  // Subscribe the queue to watchdog timer events.
                    m_started = true;
                }
            }
        }
        internal void Stop()
        {
            isy_logger.WriteEntry("Stop called.");
            if (m_started)
            {
                isy_logger.WriteEntry("start thread shutdown functions.");
                lock (isy_lock)
                {
                    try
                    {
                        isy_logger.WriteEntry(NOTICE, "Shutting down watchdog thread");
                        m_watchdog.Shutdown();
                        isy_logger.WriteEntry(NOTICE, "Shutting down subscription thread");
                        m_subscription.Shutdown();
                        isy_logger.WriteEntry(NOTICE, "Shutting down event queue thread");
                        m_queue.Shutdown();
                        isy_logger.WriteEntry(NOTICE, "Shutting down command queue thread");
                        c_queue.Shutdown();
                    }
                    catch { isy_logger.WriteEntry("Failed to shutdown helper thread."); }

                    isy_logger.WriteEntry("Clear all event handlers.");
                    // Assigning null inside the class drops every external subscriber, so after a
                    // restart each consumer has to subscribe again.
                    this.status_subscribers = null;
                    this.node_subscribers = null;
                    this.change_subscribers = null;
                    this.trigger_subscribers = null;
                    this.update_subscribers = null;
                    this.ready_subscribers = null;
                    m_started = false;
                    // Stop sets m_connection to 1, not 0; the next Start resets it to 0 before it
                    // tries to connect again.
                    m_connection = 1;
                    m_reference_count--;
                }
            }
        }
        internal int ReferenceCount
        {
            get { return m_reference_count; }
        }
        private string GetDescURL(string ip)
        {
            string desc_url;
            int indx;
            string ip_addr = "";

            if (ip != "")
            {
                m_description_url = "http://" + ip + "/desc";
                isy_logger.WriteEntry(DEBUG1, "Parse description URL (" + m_description_url + ")");
                if (!parse_desc(m_description_url))
                {
                    m_description_url = "";
                }
                else
                {
                    ip_addr = ip;
                    m_connection = 1;
                }
            }
            // Also reached when an explicit address failed to parse, because that path resets
            // m_description_url to "", so a bad configured address falls back to auto-discovery.
            if (m_description_url == "")
            {
                //If we encounter an error above try to autodetect an ISY on the network.
                isy_logger.WriteEntry(NOTICE, "Attempting to auto-discover ISY");
                m_description_url = IsyAutoDetect();
                isy_logger.WriteEntry(DEBUG1, "Found URL " + m_description_url);
                if (m_description_url != "")
                {  //If not skip this stage of the process.
                    isy_logger.WriteEntry(DEBUG1, "Parse description URL");
                    if (!parse_desc(m_description_url))                        //Get the description URL from the found description block.
                    {
                        isy_logger.WriteEntry(ERROR, "ISY initialization unable to parse description URL: " + m_description_url);
                    }
                    else
                    {		//Extract the IP address from the found description block.
                        desc_url = m_description_url.Substring(7);
                        indx = desc_url.IndexOf('/');
                        ip_addr = desc_url.Substring(0, indx);
                        m_connection = 1;
                    }
                }
                else
                {
                    isy_logger.WriteEntry(ERROR, "ISY initialization failed to locate an ISY on the network.");
                }
            }
            // Returns "" when neither the given address nor discovery produced a parsable
            // description, and m_connection stays 0 in that case.
            return ip_addr;
        }
        internal void Restart(string ip)
        {
            isy_logger.WriteEntry(NOTICE, "Resetting connection to ISY.");
            this.Stop();
            this.Start(ip);
            isy_logger.WriteEntry(NOTICE, "Connection to ISY reset.");
        }
        internal char NameParseDelimiter
        {
            get { return m_name_parse_delim; }
            set { m_name_parse_delim = value; }
        }
        internal bool EnableDefault
        {
            get { return m_enabled_default; }
            set { m_enabled_default = value; }
        }
        internal bool PauseResume
        {
            get { return m_paused; }
            set
            {
                // Pausing stops the subscription and watchdog threads, so no status events or
                // inactivity timeouts arrive while paused. The event and command queues keep
                // running.
                if ((value == true) && (m_paused == false))
                {
                    try
                    {
                        m_subscription.Shutdown();
                        m_watchdog.Shutdown();
                    }
                    catch { isy_logger.WriteEntry(DEBUG2, "Failed to abort subscription thread."); }
                }
                else if ((value == false) && (m_paused == true))
                {
                    m_subscription.Start(this, m_ip_address);  // Starts the subscription thread that updates the variables.
                    isy_subscription.notice_subscribers += new NotificationEvent(m_queue.Add); // Subscribe the queue to subscription events.
                    isy_subscription.scene_subscribers += new StartSceneCheck(SceneInit); // Subscribe the scene init to scene events.
                    isy_subscription.comm_err_subscribers += new CommunicationError(FindISY); // Subscribe the communication handler to communication failures.
                    m_watchdog.Start(this, m_watchdog_timeout);    // Start the watchdog service.
                    isy_watchdog.timeout_subscribers += new NotificationEvent(m_queue.Add);  // Subscribe the queue to watchdog timer events.
                    // The node list is cleared under nodelist_in_use so that no other thread reads
                    // it halfway through. InitializeQuery then rebuilds the node state after the
                    // pause.
                    nodelist_in_use.WaitOne();
                    isy_node.Clear();
                    nodelist_in_use.ReleaseMutex();
                    this.InitializeQuery();
                }
                // Set last, so that the transition tests above compare against the previous state.
                // Setting the same value twice does nothing.
                m_paused = value;
            }
        }
        internal DateTime LastISYTime
        {
            get { return m_isy_time; }
        }
        internal DateTime ISYTime
        {
            get
            {
                try
                {
                    UDIDateTime date = GetSystemDateTime();
                    DateTime epoch;
                    TimeSpan delta;
                    // nTP counts seconds from 1900-01-01, the NTP epoch, so adding it as a
                    // TimeSpan to that date gives the controller's clock.
                    delta = TimeSpan.FromSeconds(date.nTP);
                    epoch = new DateTime(1900, 1, 1);
                    epoch = epoch + delta;
                    return epoch;
                }
                catch
                {
                    isy_logger.WriteEntry(ERROR, "ISY configuration failed to get current date & time.");
                    // On failure the NTP epoch itself comes back, so callers can tell a failed
                    // read from a real time by comparing against 1900-01-01.
                    return new DateTime(1900, 1, 1);
                }
            }
        }

        //Queues to store an process commands in the order received.
        internal int CommandBacklog
        {
            get
            {
                return c_queue.Backlog();
            }
        }
        internal int MaxCommandBacklog
        {
            get { return m_command_q_max; }
            // Acts as a high-water mark: the stored value only ever rises. For example, with
            // maxima of 7, setting 5 changes nothing, while setting 9 raises both m_command_q_max
            // and m_command_q_bl to 9.
            set
            {
                if (value > m_command_q_max)
                    m_command_q_max = value;
                if (value > m_command_q_bl)
                    m_command_q_bl = value;
            }
        }
        /// <summary>
        /// The interval backlog can be set directly, for example back to 0, to start a new
        /// measuring interval, while MaxCommandBacklog keeps the all-time peak.
        /// </summary>
        internal int CurCommandBacklog
        {
            get { return m_command_q_bl; }
            set { m_command_q_bl = value; }
        }
        internal int ThresholdCommandBacklog
        {
            get { return m_command_q_threshold; }
            set { m_command_q_threshold = value; }
        }
        internal int EventBacklog
        {
            get
            {
                return m_queue.Backlog();
            }
        }
        internal int MaxEventBacklog
        {
            get { return m_event_q_max; }
            // Same high-water rule as MaxCommandBacklog, here applied to the event queue.
            set
            {
                if (value > m_event_q_max)
                    m_event_q_max = value;
                if (value > m_event_q_bl)
                    m_event_q_bl = value;
            }
        }
        internal int CurEventBacklog
        {
            get { return m_event_q_bl; }
            set { m_event_q_bl = value; }
        }
        internal int ThresholdEventBacklog
        {
            get { return m_event_q_threshold; }
            set { m_event_q_threshold = value; }
        }
        internal int WatchdogTimeout
        {
            get { return m_watchdog_timeout; }
            set
            {
                m_watchdog_timeout = value;
                // Passed straight through to the running watchdog, so a change takes effect
                // without a restart.
                m_watchdog.Timeout = m_watchdog_timeout;
            }
        }
        internal bool BusyFlag
        {
            get { return m_busy; }
            set
            {
                // Writes are serialized through the shared busy_lock mutex; reads are not.
                isy.busy_lock.WaitOne();
                m_busy = value;
                isy.busy_lock.ReleaseMutex();
            }
        }
        internal string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }
        internal string DescriptionURL
        {
            get { return m_description_url; }
            set { m_description_url = value; }
        }
        internal string IPAddr
        {
            get { return m_ip_address; }
            set
            {
                m_ip_address = value;
                m_description_url = "http://" + value + "/desc";
            }
        }
        internal string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }
        internal string Version
        {
            get { return (m_major + "." + m_minor); }
            set
            {
                // Expects "major.minor", e.g. "4.2" sets 4 and 2. Any further parts are ignored,
                // and a missing minor part or non-numeric text throws.
                char[] sep = { '.' };
                m_major = Int32.Parse(value.Split(sep)[0]);
                m_minor = Int32.Parse(value.Split(sep)[1]);
            }
        }
        /// <summary>
        /// Maps each node category to the display type label; several categories share a label,
        /// e.g. keypads are reported as dimmers.
        /// </summary>
        internal string DeviceType(node n)
        {
            switch (n.Category)
            {
                case node.insteon_type_t.TYPE_SCENE: return "ISY Scene";
                case node.insteon_type_t.TYPE_CONTROLLER: return "ISY Controller";
                case node.insteon_type_t.TYPE_DIMMER: return "ISY Dimmer";
                case node.insteon_type_t.TYPE_KEYPAD: return "ISY Dimmer";
                case node.insteon_type_t.TYPE_RELAY: return "ISY Relay";
                case node.insteon_type_t.TYPE_KEYPAD_RELAY: return "ISY Relay";
                case node.insteon_type_t.TYPE_FAN_SWITCH: return "ISY Relay";
                case node.insteon_type_t.TYPE_BRIDGE: return "ISY Bridge";
                case node.insteon_type_t.TYPE_IRRIGATION: return "ISY Irrigation";
                case node.insteon_type_t.TYPE_CLIMATE: return "ISY Climate";
                case node.insteon_type_t.TYPE_CLIMATE_SUB: return "ISY Climate";
                case node.insteon_type_t.TYPE_POOL_SPA: return "ISY Pool & Spa";
                case node.insteon_type_t.TYPE_SENSOR: return "ISY Sensor";
                case node.insteon_type_t.TYPE_IO: return "ISY Sensor";
                case node.insteon_type_t.TYPE_EZIO8T: return "ISY Sensor";
                case node.insteon_type_t.TYPE_EZO4: return "ISY Sensor";
                case node.insteon_type_t.TYPE_EZIO2X4: return "ISY Sensor";
                case node.insteon_type_t.TYPE_EZIO8SA: return "ISY Sensor";
                case node.insteon_type_t.TYPE_AV: return "ISY A/V";
                case node.insteon_type_t.TYPE_ENERGY_MGMT: return "ISY Energy Management";
                case node.insteon_type_t.TYPE_IMETER_SOLO: return "ISY Energy Monitor";
                case node.insteon_type_t.TYPE_DRAPES: return "ISY Window Coverings";
                case node.insteon_type_t.TYPE_ACCESS_CONTROL: return "ISY Access Control";
                case node.insteon_type_t.TYPE_SECURITY: return "ISY Security";
                case node.insteon_type_t.TYPE_PROGRAM: return "ISY Program";
                case node.insteon_type_t.TYPE_A10: return "ISY X10/A10 Device";
                case node.insteon_type_t.TYPE_X10: return "ISY X10/A10 Device";
                case node.insteon_type_t.TYPE_A10_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_ELK_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_ENERGY_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_FLEX_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_WEATHER_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_WEB_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_IRRIGATION_MOD: return "ISY Module";
                case node.insteon_type_t.TYPE_NETWORK: return "ISY Network Resource";
                case node.insteon_type_t.TYPE_STATE_VARIABLE: return "ISY Variable";
                case node.insteon_type_t.TYPE_INTEGER_VARIABLE: return "ISY Variable";
                case node.insteon_type_t.TYPE_BRULTECH: return "Brultech Energy Monitor";
                default: return "ISY Unknown";
            }
        }
        // ISY404 variables
        internal string FriendlyName { get { return m_friendly_name; } set { m_friendly_name = value; } }
        internal string Manufacturer
        {
            get
            {
                // Before a configuration has been read, the text "Unknown" is returned rather than
                // null.
                if (m_configuration == null) return "Unknown";
                return m_configuration.deviceSpecs.make;
            }
        }
        internal string ManufacturerUrl
        {
            get
            {
                if (m_configuration == null) return "Unknown";
                return m_configuration.deviceSpecs.manufacturerURL;
            }
        }
        internal string ModelDescription
        {
            get
            {
                if (m_configuration == null) return "Unknown";
                return m_configuration.app;
            }
            // The setter stores into a field the getter never reads; the getter always reports the
            // configuration value. ModelName and ModelNumber behave the same way.
            set { m_model_description = value; }
        }
        internal string ModelName
        {
            get
            {
                if (m_configuration == null) return "Unknown";
                return m_configuration.deviceSpecs.model;
            }
            set { m_model_name = value; }
        }
        internal string ModelNumber
        {
            get
            {
                if (m_configuration == null) return "Unknown";
                return m_configuration.app_version;
            }
            set { m_model_number = value; }
        }
        internal string Platform
        {
            get
            {
                if (m_configuration == null) return "Unknown";
                return m_configuration.platform;
            }
        }
        internal string Description
        {
            get
            {
                if (m_configuration == null) return "Unknown";
                return m_configuration.product.desc;
            }
        }
        internal string UDN { get { return m_udn; } set { m_udn = value; } }
        internal string UPC { get { return m_upc; } set { m_upc = value; } }
        internal string ServiceType { get { return m_service_type; } set { m_service_type = value; } }
        internal string ServiceId { get { return m_service_id; } set { m_service_id = value; } }
        internal string SCPDURL { get { return m_scpd_url; } set { m_scpd_url = value; } }
        internal string ControlURL { get { return m_control_url; } set { m_control_url = value; } }
        internal string EventURL { get { return m_event_url; } set { m_event_url = value; } }
        internal string ConfigURL { get { return m_config_url; } set { m_config_url = value; } }
        internal string NodeCfgURL { get { return m_node_cfg_url; } set { m_node_cfg_url = value; } }
        internal string PresentationURL { get { return m_presentation_url; } set { m_presentation_url = value; } }
        internal bool SceneTracking { get { return m_scenetracking; } set { m_scenetracking = value; } }
        internal int SubscriptionReadTimeout { get { return m_subscription.TimeOut; } set { m_subscription.TimeOut = value; } }
        internal bool FlexModule { get { return m_flex_module; } }
        internal bool EnergyModule { get { return m_energy_module; } }
        internal bool WeatherModule { get { return m_weather_module; } }
        internal bool NetworkModule { get { return m_network_module; } }
        internal bool X10Module { get { return m_x10_module; } }
        internal bool IrrigationModule { get { return m_irrigation_module; } }
        internal int Thermostats { get { return GetNodes(node.insteon_type_t.TYPE_CLIMATE, true).Length; } }

        //--- Verify that the configuration settings are ready for use.

        internal bool IsConfigured()
        {
            // Only checks that the credentials and description URL are non-empty; they are not
            // checked against the controller.
            if ((m_username != "") && (m_password != "") &&
                (m_description_url != "")) return true;
            return false;
        }
        internal void ClearNodeList()
        {
            // Creates the list if it is missing, so callers can clear it before any node has been
            // loaded.
            if (isy_node == null)
            {
                isy_node = new System.Collections.ArrayList();
            }
            isy_node.Clear();
        }
        //These functions deal with the lack of support for percentages in the ISY system.
        internal int Level2Percent(int level)
        {
            // Converts a 0-255 device level to a rounded percent; 0.39215686 is 100/255, so 255
            // gives 100 and 128 gives 50 (50.196 rounded).
            return (int)System.Math.Round((double)level * 0.39215686);
        }
        internal int Percent2Level(int percent)
        {
            // Inverse of Level2Percent: 50 percent gives 127.5, and Math.Round's default banker's
            // rounding makes that 128, so a 50/128 round trip is stable.
            return (int)System.Math.Round((double)percent / (double)100 * (double)255);
        }
        internal string Level2Percent(string level)
        {
            // Throws FormatException on a non-numeric level; the result always carries a trailing
            // "%" sign, e.g. "255" becomes "100%".
            int percent = int.Parse(level);
            percent = (int)System.Math.Round((double)percent * 0.39215686);
            return percent.ToString() + "%";
        }

    } // end of ISY class
} // end of namespace
