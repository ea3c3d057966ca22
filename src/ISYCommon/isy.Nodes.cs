/*
 * Keeps the ISY controller connection and the shared in-memory node list. Initialize locates the
 * controller, checks credentials, loads its configuration, opens web services and fills isy_node
 * through InitializeQuery, moving m_connection through stages 2, 3 and 4 before raising
 * ready_subscribers. ReSync later reconciles that list with fresh REST data, and FindISY reruns
 * UPnP discovery after a communication failure. Most of the lookup and update helpers hold the
 * nodelist_in_use mutex while they read or change isy_node. Control turns text commands into D2D
 * calls or work items on c_queue, and scene nodes take their on or off status from their members'
 * levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using System.Text;
using System.Net;
using System.Net.Sockets;

/* Common code for the ISY platform */
namespace ISYCommon
{
    internal sealed partial class isy
    {
        /////////////////////////////////////////////////////////////////////////////
        // Private method to set the debugging level of the controller.
        //
        private void SetISYLogLevel()
        {
            // Reads the controller's debug level and, when it is "0", raises it to "1". Each
            // failed read or write waits 200 ms and tries again, for at most ten passes through
            // the loop. msg keeps the last read failure so it can be logged once at the end.
            DBG dbg = new DBG();
            bool retry = true;
            int retries = 0;
            string msg = "";

            // Returns without touching the controller while BusyFlag is set; nothing here retries
            // the call later.
            if (BusyFlag)
                return;

            // retries is post-incremented, so the test sees 0 through 9 on the ten permitted
            // passes. If retry is still true after the tenth pass, the failing test leaves the
            // counter at 11.
            while (retry && retries++ < 10)
            {
                try
                {
                    dbg = GetDebugLevel();
                    // A successful read clears retry, so a level other than "0" needs no change
                    // and ends the loop.
                    retry = false;
                    if (dbg.current == "0")
                    {
                        try
                        {
                            SetDebugLevel("1");
                            retry = false;
                        }
                        catch (System.Exception e)
                        {
                            isy_logger.WriteEntry(ERROR, "ISY configuration failed to set log level to 1.");
                            isy_logger.WriteEntry(DEBUG2, "  --> " + e.Message);
                            // A failed write sets retry again, so the next pass reads the level
                            // afresh before trying the write once more.
                            retry = true;
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    msg = e.Message;
                    retry = true;
                    System.Threading.Thread.Sleep(200);
                }
            }
            // After ten failed passes the counter stands at 11, so this check logs the failure
            // together with the last captured read error.
            if (retries >= 10)
            {
                isy_logger.WriteEntry(ERROR, "ISY configuration failed to get current log level.");
                isy_logger.WriteEntry(DEBUG2, "  --> " + msg);
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal method to initialize the communications and download the ISY
        // configuration information.
        //
        internal bool Initialize(string username, string password)
        {
            // Walks the connection through its stages: locate the controller, check credentials,
            // load the configuration, open web services, then query all devices. m_connection is
            // set to 2, 3 and 4 along the way, and any early return leaves it at the last stage
            // reached. Returns true only when stage 4 is reached and ready_subscribers has been
            // raised.
            int retries;
            bool retry;

            // An empty description URL means the controller has not been located yet. The
            // configured address is passed to GetDescURL, and the result replaces both
            // m_ip_address and the subscription's address.
            if (m_description_url == "")
            {
                isy_logger.WriteEntry(DEBUG1, "Calling GetDescURL(" + m_ip_address + ")");
                m_ip_address = GetDescURL(m_ip_address);
                m_subscription.IPAddress = m_ip_address;
            }

            m_username = username;
            m_password = password;

            // -- Check we have a valid configuraiton.
            if (m_description_url == "")
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization failed to locate an ISY on the network.");
                return false;
            }
            else if (m_username == "")
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization Username is missing.");
                return false;
            }
            else if (m_password == "")
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization failed Password is missing.");
                return false;
            }

            // Stage 2: a controller address is known and both credentials are present.
            m_connection = 2;

            // -- Get the Controller configuration.
            retries = 0;
            retry = true;
            isy_logger.WriteEntry(NOTICE, "Retrieve configuration information from the ISY.");
            // InitializeConfig returns true when another attempt is needed, so this loop makes up
            // to ten attempts and stops at the first success. The incremented counter is passed
            // in, so attempts are logged as 1 through 10, and each failure has already slept 200
            // ms inside InitializeConfig.
            while (retries++ < 10 && retry == true)
            {
                retry = InitializeConfig(retries);
            }

            if (retry == true)
            {
                isy_logger.WriteEntry(ERROR, "ISY configuration query failed.");
                return false;
            }
            else try
                {
                    // Logging the configuration has its own try, so an exception while building
                    // this line only produces a log entry and does not fail the start.
                    isy_logger.WriteEntry(NOTICE, "ISY " + m_configuration.app + " " + m_configuration.app_version + " " + m_configuration.build_timestamp);
                }
                catch (System.Exception e)
                {
                    isy_logger.WriteEntry("GetISYConfig: " + e.Message);
                }

            // Firmware older than 2.7.6 gets an explicit credential check through Authenticate. At
            // 2.7.6 or later this step is skipped and setup goes straight to the web services.
            if (FirmwareVersion(m_configuration.app_version) < FirmwareVersion("2.7.6"))
            {
                isy_logger.WriteEntry(NOTICE, "Attempt to authenticate ISY access.");
                if (!Authenticate())
                {
                    isy_logger.WriteEntry(ERROR, "ISY initialization Username / Password authentication failed.");
                    return false;
                }
            }

            // When InitializeWS fails, false is returned with m_connection left at 2 and no
            // subscriber is notified.
            if (InitializeWS(m_ip_address))
            {
                // -- Set the log level for debugging on the ISY itself
                SetISYLogLevel();

                m_connection = 3;

                // This must finish before stage 4 and before the ready_subscribers event, because
                // subscribers treat that event as the signal that the device list is complete.
                InitializeQuery();

                // ConnectionStatus() treats stage 4 as connected, so it is set only after the full
                // device query has run.
                m_connection = 4;
                isy_logger.WriteEntry(DEBUG1, "Initialization finished, ok to subscribe!");
                if (ready_subscribers != null)
                    ready_subscribers(this);
                return true;
            }
            else
            {
                return false;
            }
        }

        private void InitializeQuery()
        {
            // Fills the node list in a fixed sequence: devices first, then ThermostatLinks, module
            // configuration, CreateDummyNodes, the D2D entries and their status, network resources
            // and finally variables. Initialize calls it between stages 3 and 4.
            isy_logger.WriteEntry(DEBUG1, "Calling InitialGetNodes ...");
            InitialGetNodes();
            ThermostatLinks();
            isy_logger.WriteEntry(DEBUG1, "Calling GetModulesConfig ...");
            GetModulesConfig();
            CreateDummyNodes(0);
            isy_logger.WriteEntry(DEBUG1, "Calling GetD2D ...");
            GetAllD2D();
            isy_logger.WriteEntry(DEBUG1, "Calling GetD2DStatus ...");
            GetAllD2DStatus();
            isy_logger.WriteEntry(DEBUG1, "Calling QueryNetworkResources ...");
            // RESTQueryNetworkResources returns the list that RESTAddNetworkResources turns into
            // nodes. ReSync reuses the same add call for resources that appear later.
            RESTAddNetworkResources(RESTQueryNetworkResources());
            isy_logger.WriteEntry(DEBUG1, "Calling QueryVariables ...");
            RESTQueryAllVariables();
        }

        internal bool InitializeConfig(int retries)
        {
            // Makes one attempt to fetch the configuration into m_configuration. The return value
            // is the reverse of success: false means the fetch worked, true means the caller
            // should try again. A failure logs the attempt number passed in and sleeps 200 ms
            // before returning, which spaces out the caller's retries.
            bool retry;

            try
            {
                m_configuration = GetISYConfig();
                isy_logger.WriteEntry("ISY Firmware version: " + m_configuration.app_version);
                retry = false;
            }
            catch (System.Exception e)
            {
                isy_logger.WriteEntry(WARNING, "ISY configuration query attempt " + retries.ToString() + " failed.");
                isy_logger.WriteEntry(DEBUG2, " --> " + e.Message);
                System.Threading.Thread.Sleep(200);
                retry = true;
            }
            return retry;
        }

        private bool IsControllable(node n)
        {
            // Categories whose on/off or level state ReSync compares against the controller. The
            // set differs from the one GetControllable uses: for example, TYPE_SENSOR,
            // TYPE_PROGRAM and the variable types are absent here, while TYPE_EZO4 appears only
            // here.
            if(n.Category == node.insteon_type_t.TYPE_CLIMATE ||
                n.Category == node.insteon_type_t.TYPE_DIMMER ||
                n.Category == node.insteon_type_t.TYPE_DRAPES ||
                n.Category == node.insteon_type_t.TYPE_RELAY ||
                n.Category == node.insteon_type_t.TYPE_KEYPAD ||
                n.Category == node.insteon_type_t.TYPE_FAN_SWITCH ||
                n.Category == node.insteon_type_t.TYPE_IO ||
                n.Category == node.insteon_type_t.TYPE_KEYPAD_RELAY ||
                n.Category == node.insteon_type_t.TYPE_SCENE ||
                n.Category == node.insteon_type_t.TYPE_X10 ||
                n.Category == node.insteon_type_t.TYPE_IRRIGATION ||
                n.Category == node.insteon_type_t.TYPE_EZO4 ||
                n.Category == node.insteon_type_t.TYPE_EZIO8T ||
                n.Category == node.insteon_type_t.TYPE_EZIO8SA ||
                n.Category == node.insteon_type_t.TYPE_EZIO2X4)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The nodes a command can be sent to: devices, scenes, programs, network resources and
        /// variables.
        /// </summary>
        internal node[] GetControllable()
        {
            // Nodes are collected type by type in this array's order, then the combined array is
            // sorted. Passing true for loc sets LocationCompare on every returned node before that
            // sort.
            return GetNodes(new node.insteon_type_t[] {
                node.insteon_type_t.TYPE_DIMMER, node.insteon_type_t.TYPE_KEYPAD, node.insteon_type_t.TYPE_RELAY,
                node.insteon_type_t.TYPE_KEYPAD_RELAY, node.insteon_type_t.TYPE_OUTLET_RELAY, node.insteon_type_t.TYPE_SCENE,
                node.insteon_type_t.TYPE_FAN_SWITCH, node.insteon_type_t.TYPE_IMETER_SOLO, node.insteon_type_t.TYPE_SENSOR,
                node.insteon_type_t.TYPE_DRAPES, node.insteon_type_t.TYPE_ACCESS_CONTROL, node.insteon_type_t.TYPE_ENERGY_MGMT,
                node.insteon_type_t.TYPE_IO, node.insteon_type_t.TYPE_EZIO8T, node.insteon_type_t.TYPE_EZIO2X4,
                node.insteon_type_t.TYPE_EZIO8SA, node.insteon_type_t.TYPE_IRRIGATION, node.insteon_type_t.TYPE_X10,
                node.insteon_type_t.TYPE_A10, node.insteon_type_t.TYPE_PROGRAM, node.insteon_type_t.TYPE_NETWORK,
                node.insteon_type_t.TYPE_INTEGER_VARIABLE, node.insteon_type_t.TYPE_STATE_VARIABLE, node.insteon_type_t.TYPE_CLIMATE }, true);
        }

        internal void ReSync()
        {
            // Reconciles the in-memory list with the controller in four passes: D2D entries
            // through D2DKeyUpdate, then devices, network resources and variables. Each pass
            // builds a dictionary from the controller's answer, walks a copy of isy_node updating
            // matches and marking their entries Checked, then turns every unchecked entry into new
            // nodes. Entries are keyed by address or id, so a duplicate key in a controller answer
            // makes Dictionary.Add throw and abandons the sync at that point.
            Dictionary<string, node_info> ds = new Dictionary<string, node_info>();
            isy_logger.WriteEntry("Syncing ISY Programs.");
            // -- Callback to add devices and refresh program list.
            D2DKeyUpdate(m_program_key, true);

            isy_logger.WriteEntry("Syncing ISY Devices.");
            // -- Gather the new device list from the ISY.
            ArrayList new_status = RESTNodes();
            foreach (node_info ni in new_status)
            {
                ds.Add(ni.address, ni);
            }
            // -- Process the current device list
            foreach (node n in new ArrayList(isy_node))
            {
                // Only nodes flagged ISYDevice take part in the device pass.
                if (n.ISYDevice)
                {
                    nodelist_in_use.WaitOne();
                    if (ds.ContainsKey(n.Address))
                    {
                        if (IsControllable(n))
                        {
                            // An empty status from the controller carries no state, so the local
                            // status is left alone. Climate, climate-sub and scene nodes never
                            // have their status overwritten here; scene status comes from members
                            // through UpdateSceneStatus instead.
                            if (ds[n.Address].status != "")
                            {
                                // compare and fix the status (on / off / level)
                                if (n.Category != node.insteon_type_t.TYPE_CLIMATE &&
                                    n.Category != node.insteon_type_t.TYPE_CLIMATE_SUB &&
                                    n.Category != node.insteon_type_t.TYPE_SCENE &&
                                    n.GetStatus(0) != ds[n.Address].status)
                                {
                                    isy_logger.WriteEntry(DEBUG1, "HomeSeer status for " + n.FullName + " doesn't match ISY.");
                                    isy_logger.WriteEntry(DEBUG1, " --> " + n.GetStatus(0) + " vs. " + ds[n.Address].status);
                                    n.SetStatus(0, ds[n.Address].status);
                                }
                            }
                        }
                        // Name, type and enabled flag are copied whenever they differ, whatever
                        // the category.
                        if (ds[n.Address].name != n.Name)
                            n.Name = ds[n.Address].name;
                        if (ds[n.Address].type != n.Type)
                            n.Type = ds[n.Address].type;
                        if (ds[n.Address].enabled != n.Enabled)
                            n.Enabled = ds[n.Address].enabled;

                        // Marks the controller entry as matched, so the add loop below skips it.
                        ds[n.Address].Checked = true;
                    }
                    else
                    {
                        isy_logger.WriteEntry("ISY sync deleting device " + n.FullName);
                    }
                    nodelist_in_use.ReleaseMutex();
                }
            }
            foreach (node_info ni in ds.Values)
            {
                // An entry left unchecked has no local node yet. A new node is built from the
                // controller's data under the mutex and appended to the list.
                if (!ni.Checked)
                {
                    nodelist_in_use.WaitOne();
                    isy_logger.WriteEntry(NOTICE, "ISY Sync adding new device: " + ni.name);
                    node n = node.NewNode(m_name_parse_delim, 0, ni.type, ni.address);
                    n.Address = ni.address;
                    n.Flag = ni.flag;
                    n.Name = ni.name;
                    n.ElkID = "0";
                    n.Type = ni.type;
                    n.Enabled = ni.enabled;
                    n.ISYDevice = true;
                    // A climate node whose address ends in "1" is marked as the primary
                    // thermostat; other climate addresses keep the default.
                    if (n.Category == node.insteon_type_t.TYPE_CLIMATE && n.Address.EndsWith("1"))
                    {
                        n.Thermostat.Primary = true;
                    }
                    n.DeviceClass = ISY_DEVICE_CLASS.UNKNOWN;
                    n.Empty = false;
                    n.ParentFolder = ni.parentfolder;
                    n.Folder = ni.parent;

                    isy_node.Add(n);
                    nodelist_in_use.ReleaseMutex();
                }
            }

            // -- Gather the Network resource list
            isy_logger.WriteEntry("Syncing ISY Network Resources.");
            ArrayList rl = RESTQueryNetworkResources();
            Dictionary<string, resource_info> ri = new Dictionary<string, resource_info>();
            foreach (resource_info r in rl)
            {
                ri.Add(r.id, r);
            }
            // -- Sync existing resources
            foreach (node n in new ArrayList(isy_node))
            {
                // Network resource nodes are matched by address against resource ids. A match
                // takes the controller's name, and a node with no matching id is removed from
                // isy_node.
                if (n.Category == node.insteon_type_t.TYPE_NETWORK)
                {
                    nodelist_in_use.WaitOne();
                    if (ri.ContainsKey(n.Address))
                    {
                        n.Name = ri[n.Address].name;
                        ri[n.Address].Checked = true;
                    }
                    else
                    {
                        isy_logger.WriteEntry("ISY sync deleting network resource " + n.FullName);
                        isy_node.Remove(n);
                    }
                    nodelist_in_use.ReleaseMutex();
                }
            }
            // -- Add new resources
            ArrayList rn = new ArrayList();
            foreach (resource_info r in ri.Values)
            {
                if (!r.Checked)
                {
                    isy_logger.WriteEntry("ISY Sync adding new network resource: " + r.name);
                    rn.Add(r);
                }
            }
            // New resources are gathered first and added in one RESTAddNetworkResources call under
            // a single hold of the mutex, the same call InitializeQuery uses.
            if (rn.Count > 0)
            {
                nodelist_in_use.WaitOne();
                RESTAddNetworkResources(rn);
                nodelist_in_use.ReleaseMutex();
            }

            // -- Gather State variable and Integer variable lists
            isy_logger.WriteEntry("Syncing ISY Variables.");
            ArrayList vl;
            // Variables of type "1" and type "2" are queried separately, each only when the
            // controller reports at least one name for that type.
            Dictionary<string, string> variable_names = RESTQueryVariableNames("1");
            Dictionary<string, variable_info> variables = new Dictionary<string, variable_info>();
            if (variable_names.Count > 0)
            {
                vl = RESTQueryVariables("1", variable_names);
                foreach (variable_info v in vl)
                {
                    // The key has the form VAR_<type>_<id> and is compared against variable node
                    // addresses, so a variable with type 2 and id 7 is keyed "VAR_2_7".
                    variables.Add("VAR_" + v.type + "_" + v.id, v);
                }
            }
            variable_names = RESTQueryVariableNames("2");
            if (variable_names.Count > 0)
            {
                vl = RESTQueryVariables("2", variable_names);
                foreach (variable_info v in vl)
                {
                    variables.Add("VAR_" + v.type + "_" + v.id, v);
                }
            }
            foreach (node n in new ArrayList(isy_node))
            {
                // A variable node with a matching key has its name and its value in status slot 0
                // refreshed. A node whose key is gone is removed from the list.
                if (n.Category == node.insteon_type_t.TYPE_STATE_VARIABLE ||
                    n.Category == node.insteon_type_t.TYPE_INTEGER_VARIABLE)
                {
                    nodelist_in_use.WaitOne();
                    if (variables.ContainsKey(n.Address))
                    {
                        if (variables[n.Address].name != n.Name)
                            n.Name = variables[n.Address].name;
                        if (variables[n.Address].value != n.GetStatus(0))
                            n.SetStatus(0, variables[n.Address].value);
                        variables[n.Address].Checked = true;
                    }
                    else
                    {
                        isy_logger.WriteEntry("ISY Sync deleting variable " + n.FullName);
                        isy_node.Remove(n);
                    }
                    nodelist_in_use.ReleaseMutex();
                }
            }
            // -- Add new variables
            ArrayList nv = new ArrayList();
            foreach (variable_info v in variables.Values)
            {
                if (!v.Checked)
                {
                    isy_logger.WriteEntry("ISY Sync adding new variable: " + v.name);
                    nv.Add(v);
                }
            }
            // New variables are added together through RESTAddVariables under one hold of the
            // mutex.
            if (nv.Count > 0)
            {
                nodelist_in_use.WaitOne();
                RESTAddVariables(nv);
                nodelist_in_use.ReleaseMutex();
            }
            isy_logger.WriteEntry("Completed ISY / HomeSeer synchronization.");
        }

        internal bool ConnectionStatus()
        {
            // Stage 4 or above counts as connected. Stages 0 to 3 mean initialization has not
            // finished or a lower stage was set through ConnectionStatus(int).
            if (m_connection < 4)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Connection stages as kept in m_connection: 0 none, 4 the ISY is connected and its
        /// configuration loaded, 5 the client has finished its own start-up.
        /// </summary>
        internal enum CONNECTION_STATUS
        {
            FAILED = 0,
            CONNECTED_AUTH = 4,
            CONNECTED_DONE_INIT = 5
        }

        internal int CurrentConnectionStatus
        {
            // Returns the raw stage number, which may be a value the enum does not name, such as
            // the 2 and 3 set during Initialize.
            get { return m_connection; }
        }

        /// <summary>
        /// Stores the new stage and raises status_subscribers with true only at stage 4 or above, so
        /// every change below 4 is reported as disconnected.
        /// </summary>
        internal bool ConnectionStatus(int value)
        {
            // The stage is stored before subscribers run, so a handler that reads
            // CurrentConnectionStatus already sees the new value. This path raises
            // status_subscribers, not the ready_subscribers event used by Initialize.
            m_connection = value;
            if (m_connection < 4)
            {
                if (status_subscribers != null)
                    status_subscribers(this, new statusEventArgs(false));
                return false;
            }
            else
            {
                if (status_subscribers != null)
                    status_subscribers(this, new statusEventArgs(true));
                return true;
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal function
        //
        internal static string IsyAutoDetect()
        {
            isy_logger.WriteEntry(NOTICE, "Starting auto-discovery");
            UdpClient u = new UdpClient();
            u.ExclusiveAddressUse = false;
            // Address reuse is set before Bind so the socket can share port 1900 with other UPnP
            // listeners on the same machine.
            u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            IPAddress group = IPAddress.Parse("239.255.255.250");
            IPEndPoint local = new IPEndPoint(IPAddress.Any, 1900);
            string URL = "";
            try
            {
                u.Client.Bind(local);
            }
            catch (System.Exception e)
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization failed to locate an ISY on the network.");
                isy_logger.WriteEntry(DEBUG1, "   (" + e.Message + ")");
                return "";
            }
            u.EnableBroadcast = true;
            try
            {
                u.JoinMulticastGroup(group);
            }
            catch (System.Exception e)
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization failed to locate an ISY on the network.");
                isy_logger.WriteEntry(DEBUG1, "   (" + e.Message + ")");
                u.Close();
                return "";
            }
            // Each Receive waits up to 90000 ms (90 seconds). A timeout throws and ends discovery
            // through the catch below.
            u.Client.ReceiveTimeout = 90000;
            int retries = 100;
            while (URL == "")
            {
                try
                {
                    // Receive overwrites local with the sender's endpoint; local is not read
                    // afterwards.
                    byte[] data = u.Receive(ref local);
                    if (data.Length != 0)
                    {
                        string received;
                        received = System.Text.Encoding.ASCII.GetString(data);
                        // Packets without the X_Insteon marker use up the budget of 100. An ISY
                        // packet that has no LOCATION header loops again without using up that
                        // budget.
                        if (!received.Contains("X_Insteon"))
                        {
                            isy_logger.WriteEntry(NOTICE, "Found a NON-ISY UPNP device.");
                            if ((retries -= 1) == 0)
                            {
                                isy_logger.WriteEntry(ERROR, "ISY initialization failed to locate an ISY on the network.");
                                isy_logger.WriteEntry(DEBUG1, "   After 100 attempts.");
                                u.Close();
                                return "";
                            }
                        }
                        else
                        {
                            int l = received.IndexOf("LOCATION:");
                            if (l > 0)
                            {
                                string location = received.Substring(l + 9);
                                URL = location.Split('\r')[0];
                            }
                        }
                    }
                    else
                    {
                        isy_logger.WriteEntry(ERROR, "ISY initialization UPNP Broadcast return no data.");
                    }
                }
                catch
                {
                    // Any exception, including the receive timeout, closes the socket and returns
                    // an empty string.
                    isy_logger.WriteEntry(WARNING, "ISY initialization broadcast timeout.");
                    u.Close();
                    return "";
                }
            }

            // On success the multicast group is left before the socket closes.
            u.DropMulticastGroup(group);
            u.Close();

            isy_logger.WriteEntry(NOTICE, "Found an ISY: " + URL);
            return URL;
        }

        internal void FindISY(object sender)
        {
            // Reruns discovery after a communication failure. When an ISY answers, it parses the
            // description and reopens the web services at the new address; the sender argument is
            // not used. When discovery or parsing fails, only a log entry results, but
            // m_description_url is still overwritten with whatever IsyAutoDetect returned,
            // including an empty string.
            isy_logger.WriteEntry(NOTICE, "Communication Failure, Attempting to locate ISY.");
            m_description_url = IsyAutoDetect();
            if (m_description_url != "")
            {
                isy_logger.WriteEntry(DEBUG1, "Parse description URL");
                if (!parse_desc(m_description_url))
                {
                    isy_logger.WriteEntry(ERROR, "FindISY: Unable to parse description URL: " + m_description_url);
                }
                else
                {
                    // parse the hostname out of the URL ..
                    string a = m_description_url.Substring(7);
                    int indx = a.IndexOf('/');
                    m_ip_address = a.Substring(0, indx);

                    m_subscription.IPAddress = m_ip_address;
                    InitializeWS(m_ip_address);
                }
            }
            else
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization failed to locate an ISY on the network.");
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal method to base64 encode the credentials.  Spec says SHOULD be
        // US-ASCII which ASCIIEncoding uses.

        internal string Authorize()
        {
            // Builds an HTTP Basic authorization value from the credentials stored by Initialize
            // and caches the encoded part in m_authorization. For username "user" and password
            // "pass", the bytes of "user:pass" encode to "dXNlcjpwYXNz", so the result is "Basic
            // dXNlcjpwYXNz". ASCIIEncoding turns characters outside ASCII into "?" before
            // encoding.
            ASCIIEncoding encoding = new ASCIIEncoding();
            m_authorization = Convert.ToBase64String(encoding.GetBytes(m_username + ":" + m_password));

            isy_logger.WriteEntry(DUMP, "Authorize: encoded credentials for the configured user.");
            
            return "Basic " + m_authorization;
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal method to turn a node ID (9 hex digit string + extension) into
        // the Node object which represents it.
        internal node FindNode(string id)
        {
            // Returns the first node whose match accepts the id, or a fresh empty node when
            // nothing matches or the list is null. Callers therefore always receive an object
            // rather than null.
            string nid;
            string[] delimiter = new string[]{"::"};

            if (isy_node == null)
            {
                isy_logger.WriteEntry(ERROR, "ISY device list is empty.");
                return new node();
            }

            // Only the text before the first "::" is matched, so "ABC::2" is looked up as "ABC".
            if (id.Contains("::"))
            {
                nid = id.Split(delimiter, StringSplitOptions.None)[0];
            }
            else
            {
                nid = id;
            }

            // The mutex is released on both exit paths, including the early return from inside the
            // loop.
            nodelist_in_use.WaitOne();
            if (isy_node.Count > 0)
            {
                foreach(node n in isy_node)
                {
                    if (n.match(nid))
                    {
                        nodelist_in_use.ReleaseMutex();
                        return n;
                    }
                }
            }
            nodelist_in_use.ReleaseMutex();

            return new node();
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal method used to update the device status.
        //
        internal void SetNodeStatus(node the_node)
        {
            // Copies the Status of the given node onto the first list entry with the same address.
            // The copy is skipped when that entry is the given object itself, and an unknown
            // address changes nothing.
            if (isy_node == null)
            {
                return;
            }
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                if (((node)isy_node[i]).Address == the_node.Address)
                {
                    if ((node)isy_node[i] != the_node)
                    {
                        ((node)isy_node[i]).Status = the_node.Status;
                    }
                    nodelist_in_use.ReleaseMutex();
                    return;
                }
            }
            nodelist_in_use.ReleaseMutex();
        }

        /////////////////////////////////////////////////////////////////////////////
        // Converts control text to a capability index.
        // Returns 0 for controls without a specific capability.

        internal int Capability(node.insteon_type_t type, string control)
        {

            // Maps climate control codes to fixed indexes: CLIHUM 1, CLISPH 2, CLISPC 3, CLIMD 4
            // and CLIHCS 5. Every other code, including ST, RR, OL and CLIFS, gives 0 whatever the
            // type.
            switch (control)
            {
                case "ST":
                    if (type == node.insteon_type_t.TYPE_CLIMATE)
                        return 0;
                    return 0;
                case "RR":
                    return 0;
                case "OL":
                    return 0;
                case "CLIMD":
                    return 4;
                case "CLIFS":
                    return 0;
                case "CLISPH":
                    return 2;
                case "CLISPC":
                    return 3;
                case "CLIHUM":
                    return 1;
                case "CLIHCS":
                    return 5;
                default:
                    return 0;
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Flag which keypad-linked nodes have been configured.
        internal bool NodesConfigured()
        {
            // True only when every relay, keypad-relay, keypad and dimmer node reports Configured;
            // other categories are ignored. An empty list gives true and a null list gives false.
            // The whole list is scanned under the mutex, even after an unconfigured node is found.
            bool ready = true;

            if (isy_node == null)
            {
                return false;
            }
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];
                if (n.Category == node.insteon_type_t.TYPE_RELAY ||
                        n.Category == node.insteon_type_t.TYPE_KEYPAD_RELAY ||
                        n.Category == node.insteon_type_t.TYPE_KEYPAD ||
                        n.Category == node.insteon_type_t.TYPE_DIMMER)
                {
                    if (!n.Configured)
                    {
                        ready = false;
                    }
                }
            }
            nodelist_in_use.ReleaseMutex();
            return ready;
        }

        /////////////////////////////////////////////////////////////////////////////
        // Enable or disable the node with the given address.
        internal void EnableNode(string id, string flag)
        {
            if (isy_node == null)
            {
                return;
            }
            // The id is upper-cased before comparing, so it matches only addresses stored in upper
            // case. Every entry with that address is updated, not only the first. Only "true" or
            // "yes", in any letter case, enables; any other flag text, including an empty one,
            // disables.
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];
                if (id.ToUpper() == n.Address)
                {
                    if (flag.Equals("true", System.StringComparison.CurrentCultureIgnoreCase) ||
                        flag.Equals("yes", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        n.Enabled = true;
                        isy_logger.WriteEntry(DEBUG2, "Setting device " + n.Name + " Enabled");
                    }
                    else
                    {
                        n.Enabled = false;
                    }
                    isy_node[i] = n;
                }
            }
            nodelist_in_use.ReleaseMutex();
        }

        internal void DisableAllNodes()
        {
            if (isy_node == null)
            {
                return;
            }
            // Clears Enabled on every node under one hold of the mutex; a null list is left alone.
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];
                n.Enabled = false;
                isy_node[i] = n;
            }
            nodelist_in_use.ReleaseMutex();
        }

        internal node FindNodeByID(int id)
        {
            // Returns the first node whose MatchID accepts the number, or a fresh empty node when
            // none does. Requires isy_node to be set, since there is no null guard like
            // FindNode's.
            nodelist_in_use.WaitOne();
            foreach (node n in isy_node)
            {
                if (n.MatchID(id))
                {
                    nodelist_in_use.ReleaseMutex();
                    return n;
                }
            }
            nodelist_in_use.ReleaseMutex();
            return new node();
        }

        internal void UpdateNode(node new_node)
        {
            // Replaces the first entry with the same address by the given object itself, so later
            // changes to new_node show in the list. When no address matches, nothing is added.
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];
                if (n.Address == new_node.Address)
                {
                    isy_node[i] = new_node;
                    nodelist_in_use.ReleaseMutex();
                    return;
                }
            }
            nodelist_in_use.ReleaseMutex();
        }

        internal void DoNameParsing(string delim)
        {
            // Only the first character of delim is used, so "-|" parses on '-'. An empty delim
            // makes ToCharArray(0, 1) throw before the mutex is taken.
            char[] d = delim.ToCharArray(0, 1);
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                ((node)isy_node[i]).ParseName(d[0]);
            }
            nodelist_in_use.ReleaseMutex();
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal method called to initiate a query request.
        //
        internal bool Query(ref node the_node)
        {
            // Sends a one-off status query for a node and waits up to 500 ms on wait_on_status.
            // The categories listed below are refused with false and nothing is sent. For the
            // rest, the result is true whether the reply came, the wait timed out or the query
            // threw.
            QueryParam q = new QueryParam();
            switch (the_node.Category)
            {
                case node.insteon_type_t.TYPE_UNKNOWN:
                case node.insteon_type_t.TYPE_ENERGY_MGMT:
                case node.insteon_type_t.TYPE_SCENE:
                case node.insteon_type_t.TYPE_PROGRAM:
                case node.insteon_type_t.TYPE_WEATHER_MOD:
                case node.insteon_type_t.TYPE_ENERGY_MOD:
                case node.insteon_type_t.TYPE_WEB_MOD:
                case node.insteon_type_t.TYPE_NETWORK:
                case node.insteon_type_t.TYPE_FLEX_MOD:
                    isy_logger.WriteEntry(DEBUG1, "Skipping " + the_node.Name + " - not queryable.");
                    return false;
            }

            q.node = the_node.Address;
            // Flag & 13 keeps bits 0, 2 and 3 and clears bit 1 and all higher bits: a flag of 15
            // becomes 13, and a flag of 2 becomes 0. Control applies the same mask.
            q.flag = (sbyte)(the_node.Flag & 13);

            IsBusy();
            try
            {
                Query(q);
                wait_on_status.WaitOne(500, false);
            }
            catch (System.Exception ex)
            {
                isy_logger.WriteEntry(isy.DEBUG1, "Query failed: " + ex.Message);
            }
            return true;
        }

        /////////////////////////////////////////////////////////////////////////////
        // Internal method is used to send a control command to the ISY.
        // The node information and control command are packaged into a worker item
        // IsyCmdArgs and sent to ISY_Control() to be forwarded to the ISY.

        /// <summary>
        /// Scene tracking: a scene is on (255) while every member stands at its on-level, else
        /// off (0). After a member's change the scenes holding it are brought in step.
        /// </summary>
        internal void CheckForSceneActivated(string address)
        {
            // A scene is re-evaluated only when MemberLevel returns zero or more for the address;
            // a negative level is taken to mean the address is not in that scene.
            foreach (node scene in GetNodes(node.insteon_type_t.TYPE_SCENE, false))
            {
                if (scene.MemberLevel(address) >= 0)
                    UpdateSceneStatus(scene);
            }
        }

        /// <summary>
        /// Brings every scene in step once the subscription is up.
        /// </summary>
        internal void SceneInit(object sender, EventArgs e)
        {
            // The signature fits an event handler; sender and e are not used.
            foreach (node scene in GetNodes(node.insteon_type_t.TYPE_SCENE, false))
                UpdateSceneStatus(scene);
        }

        private void UpdateSceneStatus(node scene)
        {
            // Starts at "255" and drops to "0" when any member's CurrentValue differs from its
            // level in the scene, so a scene with no members stays "255". For members at levels
            // 255 and 128 with current values 255 and 100, the result is "0". Subscribers are told
            // only when the stored status actually changes.
            string status = "255";
            foreach (string member in scene.Members())
            {
                // Each member is resolved through FindNode, so an unknown member yields an empty
                // node, whose value is compared like any other.
                if (FindNode(member).CurrentValue != scene.MemberLevel(member))
                    status = "0";
            }
            if (scene.GetStatus(0) != status)
            {
                scene.SetStatus(0, status);
                if (node_subscribers != null)
                    node_subscribers(this, new updateEventArgs(scene));
            }
        }

        internal bool Control(node the_node, string command, string action)
        {
            // Passes its own parameter copies by reference, so rewrites made by the full overload,
            // such as TOGGLE's command and action or the doubled setpoints, stay local and never
            // reach this caller.
            return Control(ref the_node, ref command, ref action);
        }

        internal bool Control(ref node the_node, ref string command, ref string action)
        {
            // Turns a text command into one of three things: an immediate D2DCommand call, a
            // queued query or variable item, or a UDIServiceParam queued on c_queue with a skip
            // flag. Command text is compared upper-cased, so "don" and "DON" act alike. Because
            // command and action are ref parameters, the TOGGLE and setpoint branches rewrite the
            // caller's values.
            int retval = 0;
            bool skip = false;
            double new_action;
            UDIServiceParam up = new UDIServiceParam();
            try
            {
                // An empty command is refused with false.
                if (command == "")
                {
                    isy_logger.WriteEntry(ERROR, "ISY control command is NULL.");
                    return false;
                }
            }
            catch
            {
                isy_logger.WriteEntry(ERROR, "ISY control command is NULL.");
            }

            if (command.ToUpper() == "DON")
            {
                up.control = ControlTypes.DON;
            }
            else if (command.ToUpper() == "DOF")
            {
                up.control = ControlTypes.DOF;
            }
            else if (command.ToUpper() == "DFON")
            {
                up.control = ControlTypes.DFON;
            }
            else if (command.ToUpper() == "DFOF")
            {
                up.control = ControlTypes.DFOF;
            }
            else if (command.ToUpper() == "DIM")
            {
                up.control = ControlTypes.DIM;
            }
            else if (command.ToUpper() == "BRT")
            {
                up.control = ControlTypes.BRT;
            }
            else if (command.ToUpper() == "SMAN")
            {
                up.control = ControlTypes.SMAN;
            }
            else if (command.ToUpper() == "BMAN")
            {
                up.control = ControlTypes.BMAN;
            }
            else if (command.ToUpper() == "SECMD")
            {
                up.control = ControlTypes.SECMD;
            }
            else if (command.ToUpper() == "CLIFS")
            {
                up.control = ControlTypes.CLIFS;
            }
            else if (command.ToUpper() == "CLIHUM")
            {
                // CLIHUM leaves up.control unset and is queued with skip already set.
                skip = true;
            }
            else if (command.ToUpper() == "CLIMD")
            {
                up.control = ControlTypes.CLIMD;
            }
            else if (command.ToUpper() == "CLISPC")
            {
                up.control = ControlTypes.CLISPC;
                try
                {
                    // Setpoints are doubled before sending, so an action of "72" becomes "144".
                    // When the text does not parse, the action is sent unchanged.
                    new_action = double.Parse(action);
                    new_action *= 2;
                    action = new_action.ToString();
                }
                catch
                {}
            }
            else if (command.ToUpper() == "CLISPH")
            {
                up.control = ControlTypes.CLISPH;
                try
                {
                    new_action = double.Parse(action);
                    new_action *= 2;
                    action = new_action.ToString();
                }
                catch { }
            }
            else if (command.ToUpper() == "CLIHCS")
            {
                up.control = ControlTypes.CLIHCS;
                // CLIHCS, RESET and BEEP set their control but are queued with skip set from the
                // start.
                skip = true;
            }
            else if (command.ToUpper() == "RESET")
            {
                up.control = ControlTypes.RESET;
                skip = true;
            }
            else if (command.ToUpper() == "X10")
            {
                up.control = ControlTypes.X10;
            }
            else if (command.ToUpper() == "RUNIF")
            {
                // The run, stop, enable and reboot commands go straight to D2DCommand and return
                // true without queueing. RUNIF, RUNELSE and RUNTHEN pass fixed lower-case names;
                // the others pass the command text as given.
                D2DCommand(the_node, "runif");
                return true;
            }
            else if (command.ToUpper() == "RUNELSE")
            {
                D2DCommand(the_node, "runelse");
                return true;
            }
            else if (command.ToUpper() == "RUNTHEN")
            {
                D2DCommand(the_node, "runthen");
                return true;
            }
            else if (command.ToUpper() == "STOP" || command.ToUpper() == "ENABLE" || command.ToUpper() == "DISABLE" ||
                     command.ToUpper() == "RUNATREBOOT" || command.ToUpper() == "NOTRUNATREBOOT")
            {
                D2DCommand(the_node, command);
                return true;
            }
            else if (command.ToUpper() == "TOGGLE")
            {
                // TOGGLE becomes DOF with action "0" when the node's value is above zero, and
                // otherwise DON at the node's OnLevel. The rewritten command then drives the skip
                // checks below.
                if (the_node.CurrentValue > 0)
                {
                    up.control = ControlTypes.DOF;
                    command = "DOF";
                    action = "0";
                }
                else
                {
                    up.control = ControlTypes.DON;
                    command = "DON";
                    action = the_node.OnLevel.ToString();
                }
            }
            else if (command.ToUpper() == "BEEP")
            {
                up.control = ControlTypes.BEEP;
                skip = true;
            }
            else if (command.ToUpper() == "QUERY")
            {
                // QUERY is queued with a QueryParam rather than sent through Query(ref node), so
                // there is no 500 ms wait here.
                QueryParam qp = new QueryParam();
                qp.node = the_node.Address;
                qp.flag = (sbyte)(the_node.Flag & 13);
                c_queue.Add(this, new isyCmdArgs(the_node.Address, the_node.FullName, qp));
                return true;
            }
            else if (command.ToUpper() == "SETVARIABLE")
            {
                VariableParam vp = new VariableParam();
                // The action text becomes the variable's new value, and the item is addressed by
                // the node's address.
                vp.value = action;
                c_queue.Add(this, new isyCmdArgs(the_node.Address, the_node.FullName, vp));
                return true;
            }
            else
            {
                isy_logger.WriteEntry(WARNING, "ISY internal unknown command: " + command);
            }

            up.action = action;
            up.node = the_node.Address;
            // Same flag mask as in Query: bits 0, 2 and 3 are kept.
            up.flag = (sbyte)(the_node.Flag & 13);

            int act;
            // -- Do we need to actually emit a command to the ISY?
            if (command.ToUpper() == "DON")
            {
                // An action that is missing or not an integer counts as 0.
                try
                {
                    act = int.Parse(action);
                }
                catch
                {
                    act = 0;
                }
                // A DON at level 0 is compared with the node's OnLevel, and a DON at any other
                // level with that level itself. With OnLevel 255 and CurrentValue 255, DON "0" is
                // skipped and DON "128" is not.
                if (act == 0)
                {
                    // leave skip as 'false'
                    if (the_node.CurrentValue == the_node.OnLevel)
                        skip = true;
                }
                else if (act == the_node.CurrentValue)
                {
                    // The requested level is already set
                    skip = true;
                }
            }
            else if (command.ToUpper() == "DFON" && the_node.CurrentValue == 255)
            {
                // DFON is skipped when the node is already at 255, and DOF and DFOF when it is at
                // 0.
                skip = true;
            }
            else if (command.ToUpper() == "DOF" && the_node.CurrentValue == 0)
            {
                skip = true;
            }
            else if (command.ToUpper() == "DFOF" && the_node.CurrentValue == 0)
            {
                skip = true;
            }
            // Scene commands are always queued with skip set, whatever the checks above decided.
            if (the_node.Category == node.insteon_type_t.TYPE_SCENE)
            {
                skip = true;
            }

            // -- Enqueue the command.
            c_queue.Add(this, new isyCmdArgs(the_node.Address, the_node.FullName, up, skip));
            // The item is queued even when skip is true; the flag travels with the isyCmdArgs.
            isy_logger.WriteEntry(DEBUG2, "Exit control function");
            // retval keeps its initial 0, so every command that reaches this point returns true.
            return retval == 0;
        }

        internal void RenameNode(node the_node, string name)
        {
            // Renames a node on the controller and in the list. The index is found by address
            // under the mutex; the controller call and the local name change follow after the
            // mutex is released. Scenes go through RenameGroup, programs are left unchanged, and
            // every other category goes through RenameNode(IDNameParam).
            IDNameParam idname = new IDNameParam();

            int indx = -1;      // Search the list and fix it.

            idname.id = the_node.Address;
            idname.name = name;
            nodelist_in_use.WaitOne();
            for (int i = 0; i < isy_node.Count; i++)
            {
                if (((node)isy_node[i]).Address == the_node.Address)
                {
                    indx = i;
                    break;
                }
            }
            nodelist_in_use.ReleaseMutex();
            // An address that is not in the list is logged, and nothing is sent.
            if (indx == -1)
            {
                isy_logger.WriteEntry(ERROR, "ISY tried to rename an unknown device " + the_node.Address + ".");
                return;
            }

            if (the_node.Category == node.insteon_type_t.TYPE_SCENE)
            {
                RenameGroup(idname);
                ((node)isy_node[indx]).Name = name;
            }
            else if (the_node.Category == node.insteon_type_t.TYPE_PROGRAM)
            {
                // -- HomeSeer doesn't support renaming H/Programs
            }
            else
            {
                RenameNode(idname);
                ((node)isy_node[indx]).Name = name;
            }
        }

        internal int Count()
        {
            // Reads the count without taking the mutex.
            return isy_node.Count;
        }

        internal node GetNodeByIndex(int index)
        {
            // Returns null for an index at or past the end, where FindNode would return an empty
            // node. The read is done without the mutex.
            if (index < isy_node.Count)
            {
                return (node)isy_node[index];
            }
            else
            {
                isy_logger.WriteEntry(WARNING, "ISY internal device lookup with invalid index, " + index.ToString() + ".");
                return null;
            }
        }

        internal node[] GetNodes(node.insteon_type_t type, bool loc)
        {
            // Works in two passes under the mutex: the first counts matching nodes to size the
            // array, and the second fills it. When nothing matches, an empty array is returned
            // rather than null. The array holds the same objects as the list, so the
            // LocationCompare value set here stays on those nodes afterwards. Sorting runs after
            // the mutex is released and uses node's own ordering.
            int i, j;
            node[] nl = new node[0];

            nodelist_in_use.WaitOne();
            j = 0;
            for (i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];
                if (n.Category == type)
                {
                    j++;
                }
            }
            if (j > 0)
            {
                nl = new node[j];
                j = 0;
                for (i = 0; i < isy_node.Count; i++)
                {
                    node n = (node)isy_node[i];
                    if (n.Category == type)
                    {
                        n.LocationCompare = loc;
                        nl[j++] = n;
                    }
                }
            }
            else
            {
                isy_logger.WriteEntry(DEBUG1, "GetNodes: No matching nodes of type " + type.ToString() + " found.");
            }
            nodelist_in_use.ReleaseMutex();
            Array.Sort(nl);
            return nl;
        }

        internal node[] GetNodes(node.insteon_type_t[] types, bool loc)
        {
            // Same two-pass count and fill, once per requested type in array order. A type listed
            // twice puts its nodes into the result twice.
            int i, j;
            int count = 0;
            node[] nl = new node[0];

            nodelist_in_use.WaitOne();
            for (j = 0; j < types.Length; j++)
            {
                for (i = 0; i < isy_node.Count; i++)
                {
                    node n = (node)isy_node[i];
                    if (n.Category == types[j])
                    {
                        count++;
                    }
                }
            }
            if (count > 0)
            {
                nl = new node[count];
                count = 0;
                for (j = 0; j < types.Length; j++)
                {
                    for (i = 0; i < isy_node.Count; i++)
                    {
                        node n = (node)isy_node[i];
                        if (n.Category == types[j])
                        {
                            n.LocationCompare = loc;
                            nl[count++] = n;
                        }
                    }
                }
            }
            else
            {
                isy_logger.WriteEntry(DEBUG1, "GetNodes: No matching nodes of type found.");
            }
            nodelist_in_use.ReleaseMutex();
            Array.Sort(nl);
            return nl;
        }

        internal node[] GetNodes()
        {
            int i;
            // Copies a snapshot of the whole list under the mutex and sorts it afterwards.
            // LocationCompare is not set here, so each node keeps whatever value an earlier
            // GetNodes call left.
            node[] nl = new node[0];

            nodelist_in_use.WaitOne();
            nl = new node[isy_node.Count];
            for (i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];
                nl[i] = n;
            }
            nodelist_in_use.ReleaseMutex();
            Array.Sort(nl);
            return nl;
        }
    }
}
