/*
 * Runs as a HomeSeer plugin process that mirrors the nodes of an ISY controller as HomeSeer
 * devices. Main parses its arguments, builds the trace function list, initializes the ISY side and
 * then blocks in ConnectToHomeSeer, which reconnects to HomeSeer until shutdown. Once host is
 * connected and the ISY nodes are loaded, ValidateDevices matches existing plugin-owned HomeSeer
 * devices to nodes through their Address and Capability extra data. It then creates missing
 * devices through CreateHSRecord and CreateDevice, and GroupDevices sets the root, child and
 * standalone relationships. Each device gets an HSDeviceSetup subclass chosen by node category,
 * whose ControlConfig builds ISYSVConfig pairs that CheckDeviceConfig reconciles with the pairs
 * already on the device. The static host, m_isy_info and cfg are shared by every method, and node
 * objects hold the HomeSeer ref for each capability.
 */
using HomeSeerAPI;
using HSCF.Communication.Scs.Communication;
using HSCF.Communication.Scs.Communication.EndPoints.Tcp;
using HSCF.Communication.ScsServices.Client;
using ISYCommon;
using Scheduler;
using Scheduler.Classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static HomeSeerAPI.PlugExtraData;
using static HomeSeerAPI.VSVGPairs;
using static HomeSeerAPI.CAPI;
using static HSPI_ISYInsteon.ISYInsteon.ISYSVConfig;


namespace HSPI_ISYInsteon
{
    /// <summary>
    /// Every field, property and method declared here is static, so the nested ISYSVConfig and
    /// HSDeviceSetup classes use host, cfg and m_isy_info directly rather than receiving them as
    /// arguments.
    /// </summary>
    class ISYInsteon
    {
        /// <summary>
        /// Single shared ISY state: node lookup, per-capability HomeSeer refs, enabling nodes, and
        /// starting, restarting and stopping the ISY link all go through this instance.
        /// </summary>
        static private ISYCommon.isy m_isy_info = ISYCommon.isy.Instance;
        /// <summary>
        /// Plugin options and per-address hidden/locked settings. They are read on each pass, so a
        /// changed option takes effect the next time ValidateDevices or a device setup runs.
        /// </summary>
        static private ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
        /// <summary>
        /// Compared against a device's interface to decide ownership in ValidateDevices,
        /// DeviceExist and UpdateHomeSeerRecord, and written onto devices by the HSDeviceSetup
        /// constructor; devices stamped with another value are treated as not ours.
        /// </summary>
        internal static string IFACE_NAME = "ISYInsteon";
        /// <summary>
        /// Set from an instance=... argument in Main and handed to HomeSeer at registration; empty
        /// means the unnamed instance, which is also the fallback when the argument is malformed.
        /// </summary>
        internal static string INSTANCE_NAME = "";

        /// <summary>
        /// Read by AccessLevel and by the polling loop in ConnectToHomeSeer; while it is false,
        /// expiration and expire_countdown are never consulted.
        /// </summary>
        private static bool expire = false;//set to true if the plugin has an expiration date
        private static DateTime expiration = new System.DateTime(2018, 5, 20, 8, 0, 0);
        internal static bool expired = false; //set to true when the plugin expires ... you cannot override restrict access 
        /// <summary>
        /// Rate-limits expiry messages: set when an hourly message goes out and cleared once the
        /// clock moves past minute 0, so only one message is sent per hour.
        /// </summary>
        private static bool expire_notify = false; ///set to true when we have written out an expired plugin message
        /// <summary>
        /// Dropped by one per hourly expiry message; the number of days shown is this divided by 24
        /// in integer arithmetic, so 168 shows 7 and 167 shows 6.
        /// </summary>
        private static int expire_countdown = 168; /// 7 days (168 hours) from expiration we disable. Allows people to discover the issue. OTherwise we wouldn't notice.

        /// <summary>
        /// Assembly version text, printed at startup and included in the expiry log and email
        /// messages.
        /// </summary>
        static private string VERSION = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Replaced by a log=... argument in Main; values other than error, warning, status, notice
        /// or debug leave this INFO default in place.
        /// </summary>
        internal static ISYCommon.LOG_LEVELS initial_log_level = ISYCommon.LOG_LEVELS.INFO;// default log level



        /// <summary>
        /// Null until ConnectToHomeSeer has a connected proxy; every device method here
        /// dereferences it, so device work can only run after that connection.
        /// </summary>
        static internal IHSApplication host;
        /// <summary>
        /// Callback proxy, taken from clientCallback after the host proxy is set and before the
        /// plugin registers with HomeSeer.
        /// </summary>
        static internal IAppCallbackAPI callback;

        /// <summary>
        /// The client that is used to connect to server.
        /// Set in Main.
        /// </summary>
        public static IScsServiceClient<IHSApplication> client;
        /// <summary>
        /// Both clients point at the same endpoint with the plugin as client object; the polling
        /// loop watches only client's state to detect a dropped connection.
        /// </summary>
        public static IScsServiceClient<IAppCallbackAPI> clientCallback;

        /// <summary>
        /// This plugin object.
        /// </summary>
        public static HSPI plugin;
  
        /// <summary>
        /// Start the ISY connection with the configured credentials.
        /// </summary>
        internal static void StartISYThread()
        {
            isy_logger.TraceEnter();
            // Username and password are sanitized here and sanitized again inside StartISY; the
            // IPAddress option is passed along but StartISY uses it only when restart is true,
            // which it is not on this path.
            string username = SanatizeInput(cfg.GetOption("Username"));
            string password = SanatizeInput(cfg.GetOption("Password"));
            StartISY(username, password, cfg.GetOption("IPAddress"), false);
            isy_logger.TraceLeave();
        }

        internal static void StartISY(string uname, string pword, string ip, bool restart)
        {
            isy_logger.TraceEnter();
            // On restart the ISY link is pointed at the new address before Initialize, so
            // Initialize authenticates against that address rather than the previous one.
            if (restart)
            {
                m_isy_info.Restart(ip);
            }

            isy_logger.Trace("ISY Initialize start (" + uname + ")");
            m_isy_info.Initialize(SanatizeInput(uname), SanatizeInput(pword));
            isy_logger.Trace("ISY Initialize finish, status = " + m_isy_info.CurrentConnectionStatus.ToString());

            // CONNECTED_AUTH is reported after Initialize returns; the status logged just above is
            // the one Initialize itself produced.
            m_isy_info.ConnectionStatus((int)isy.CONNECTION_STATUS.CONNECTED_AUTH);
            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Maps the HomeSeer devices owned by this plugin to their ISY nodes, then creates or updates
        /// the HomeSeer devices for all ISY nodes and groups them.
        /// </summary>

        internal static void ValidateDevices()
        {
            clsDeviceEnumeration dEnum = null;
            DeviceClass dv;
            clsPlugExtraData ExtraData;
            bool hide = false;
            // An empty delimiter skips name parsing; any other value goes to DoNameParsing before
            // any device is mapped, so display names used later are already parsed.
            string delim = cfg.GetOption("LocationDelimiter");
            node node;
            int caps;
            string addr;
            int numdevs = 0;

            isy_logger.TraceEnter();

            if(delim != "")
            {
                m_isy_info.DoNameParsing(delim);
            }

            /// find all the HS devices we already own...
            isy_logger.Trace("Enumerating HomeSeer device list.");

            try
            {
                // Create Device Enumeration object
                for (int i = 10; i > 0; i--)// 10 retries when HS returns null. 
                {
                    // Up to 10 immediate tries, with no delay between them. If every try returns
                    // null, the Finished check below throws and the outer catch logs an
                    // enumeration failure, leaving numdevs at zero and no refs mapped onto nodes.
                    dEnum = (clsDeviceEnumeration)host.GetDeviceEnumerator();
                    if (dEnum != null) break;
                }

                while (!dEnum.Finished)
                {

                    // get the next device and associated info about it
                    dv = dEnum.GetNext();

                    // Check interface name
                    if (dv.get_Interface(null) == IFACE_NAME)
                    {
                        try
                        {
                            // The Address and Capability extra data written by CreateDevice or
                            // ReplaceDevice are the only link from a HomeSeer device back to its
                            // ISY node; a failure while reading them drops into the catch below
                            // and the device stays unmapped.
                            ExtraData = dv.get_PlugExtraData_Get(null);
                            addr = (string)ExtraData.GetNamed("Address");
                            caps = (int)ExtraData.GetNamed("Capability");

                            node = m_isy_info.FindNode(addr);

                            // A device whose ISY node no longer exists is left in HomeSeer
                            // untouched; only a warning is logged and its ref is not counted.
                            if (node.Empty)
                            {
                                isy_logger.Warning("ISY device " + addr + " (" + dv.get_Name(null) + ") no longer exists on ISY?");
                                continue;
                            }

                            // Duplicate check: when the node capability already holds a different
                            // positive ref, this device is deleted. Example: capability 0 of a
                            // node already maps to ref 120 and device 134 arrives with the same
                            // address and capability, so 134 is deleted and 120 stays.
                            if (node.GetID(caps) > 0 && node.GetID(caps) != dv.get_Ref(null))
                            {
                                isy_logger.Trace("Dup-map " + node.FullName + "(" + caps + ") to " + dv.get_Ref(null) + " was " + node.GetID(caps) );
                                host.DeleteDevice(dv.get_Ref(null));
                            }
                            else
                            {
                                // The first device seen for an address and capability wins; its
                                // ref is stored on the node so the later GetID checks in
                                // CreateHSRecord and GroupDevices find it.
                                numdevs++;
                                node.SetID(caps, dv.get_Ref(null));
                            }



                        }
                        catch
                        {
                            isy_logger.Error("Failed to get information about " + dv.get_Name(null) + ". This device won't be associated with the corresponding ISY device.");
                            continue;
                        }
                    }
                    else
                    {
                        // interface didn't exist or wasn't this one
                        isy_logger.Trace("Device " + dv.get_Name(null) + " belongs to " + dv.get_Interface(null));
                    }
                } // while devices
            }
            catch (Exception ex)
            {
                isy_logger.Error("Failed to enumerate Homeseer devices.");
                isy_logger.Notice(ex.Message);
            }

            isy_logger.Notice("Found " + numdevs + " devices owned by ISYInsteon Plugin.");

            try
            { // update all ISY devices.  
                // The second phase walks every ISY node, including nodes that still have no
                // HomeSeer device; only node servers are skipped.
                foreach (node cur_node in m_isy_info.GetNodes())
                {
                    if(cur_node.Category == node.insteon_type_t.TYPE_NODE_SERVER)
                    {
                        continue; /// Nothing to do for node servers.
                    }
                    // Capabilities run from the highest index down to 0; a node with 3
                    // capabilities is processed as 2, 1, 0.
                    for(int i= cur_node.Capabilities-1; i >= 0; i--) /// do the primary one last. 
                    {
                        // Locked can only be switched on here; a node that is already locked stays
                        // locked even when the stored setting is now false.
                        bool do_locked = cfg.GetDeviceLocked(cur_node.Address);
                        if(do_locked)
                        {
                            cur_node.Locked = do_locked;
                        }


                        // Hidden is looked up by address, not by capability, so every capability
                        // of a node is hidden or shown together.
                        hide = cfg.GetDeviceHidden(cur_node.Address);//when true we want to not display it to HS

                        if (hide == true)
                        {
                            // A hidden node that already has a HomeSeer device keeps it; this path
                            // only logs, and removal happens in DeleteDevices.
                            if (cur_node.IsConfigured(i))//hmmm. we are hiding this but created an HS device.  Bad. 
                            {
                               isy_logger.Warning(cur_node.Name + " should be hidden from HomeSeer but isn't. You should manually remove this device from HomeSeer to remove this warning.");
                            }
                            else
                            {
                                isy_logger.Notice(cur_node.Name + " is hidden from HomeSeer");
                            }

       
                            /// this makes it so we show up in the ISYnodelist window so we can use it to make it visible. 
                            m_isy_info.EnableNode(cur_node.Address, "no");
                        }
                        else
                        {
                            // Visible nodes go through creation, setup and value update for this
                            // one capability.
                            CreateHSRecord(cur_node, i, delim);
                        }
                    }
                }
                isy_logger.WriteEntry("<<<< Finished mapping ISY devices to HomeSeer.");
            }
            catch (Exception e)
            {
                isy_logger.Error("Failed while mapping ISY devices to HomeSeer devices. " + e.Message);
            }

            try
            {
                isy_logger.WriteEntry(">>> Grouping devices");
                // Grouping runs only after every node has been processed, because it looks up the
                // HomeSeer device of each capability by ref and links them.
                GroupDevices();
            }
            catch (Exception e)
            {
                isy_logger.Error("Device grouping failed.  Should never see this. " + e.Message);
            }

            isy_logger.WriteEntry("<<<<< Finished Validate Devices.");
            isy_logger.TraceLeave();

        }

        /// <summary>
        /// Create Homeseer devices 
        /// Creates the HomeSeer device if it is not yet configured, then sets it up and updates its values.
        /// </summary>
        /// <param name="a_node"></param>
        private static void CreateHSRecord(node a_node, int cap, string delim)
        {
            int dev_ref;
            bool is_new_device = false;


            /// Record the node as visible to HomeSeer
            cfg.AddDeviceHidden(a_node.Address, false);

            ///
            /// If it doesn't already exist
            /// Call it first so we know it for setup and grouping shortly. 
            if (!a_node.IsConfigured(cap))
            {
                try
                {
                    // CreateDevice returns a ref of zero or more for a new device, -1 when a
                    // device with this address and capability already exists, and -2 when an X10
                    // or A10 address cannot be parsed into a house and unit code.
                    dev_ref = CreateDevice(a_node, cap, delim);
                    if (dev_ref >= 0)
                    {
                        isy_logger.Debug("Creating new HomeSeer device for " + a_node.Name + " with ID " + dev_ref);
                        is_new_device = true;
                    }
                    else if (dev_ref == -1)
                    {
                        isy_logger.Error("Not creating duplicate HomeSeer device for " + a_node.Name + " [" + a_node.Address + "-"+cap+"]");
                    }
                    else
                    {
                        isy_logger.Error("Failed to create a new HomeSeer device for " + a_node.Name + " [" + a_node.Address + "-" + cap + "]");
                    }
                }
                catch
                {
                    isy_logger.Error("Failed to create HomeSeer device for " + a_node.FullName);
                }
            }


            // The node is enabled even when creation above failed or was refused as a duplicate.
            m_isy_info.EnableNode(a_node.Address, "true");


            ///	 update the HomeSeer values and status for every device connected to an ISY node
            if (a_node.GetID(cap) > 0)
            {
                isy_logger.Debug("Updating HomeSeer device " + a_node.Name);
                isy_logger.WriteEntry("Updating HomeSeer device " + a_node.Name);

                // add the HomeSeer structures needed for running the system
                if (!a_node.HADeviceInfo.ContainsKey(cap))
                {
                    try
                    {
                        isy_logger.Debug("Calling device setup " + a_node.Name);
                        isy_logger.WriteEntry ("Calling device setup " + a_node.Name);
                        // The stored setup also keeps later passes from retrying setup for that
                        // capability.
                        a_node.HADeviceInfo.Add(cap, HSDeviceSetup.setup(a_node, cap, is_new_device));
                    }
                    catch
                    {
                        isy_logger.Error("Failed HomeSeer device setup for " + a_node.FullName);
                    }
                }

                //update the HomeSeer device values
                try
                {
                    isy_logger.Debug("Updating HomeSeer device record " + a_node.Name);
                    isy_logger.WriteEntry ("Updating HomeSeer device record " + a_node.Name);
                    // Runs after setup, which writes IFACE_NAME as the device interface;
                    // UpdateHomeSeerRecord returns early for a device whose interface differs.
                    UpdateHomeSeerRecord(a_node, cap);
                }
                catch
                {
                    isy_logger.Error("Failed to update HomeSeer device record for " + a_node.FullName);
                }


                // ThermostatUnits runs for each climate capability processed, so the scale text is
                // rewritten several times per pass; capabilities without a device yet are skipped
                // inside it.
                if (a_node.Category == node.insteon_type_t.TYPE_CLIMATE)
                {
                    isy_logger.Debug("Updating thermostat units " + a_node.Name);
                    isy_logger.WriteEntry ("Updating thermostat units " + a_node.Name);
                    ThermostatUnits(a_node); //thermostat units are read from ISY returned values ... we can't hardcode ... so we do this here. 
                }
            }
           isy_logger.WriteEntry("<<< Exiting CreateHSDevice()");
 
        }

        /// <summary>
        /// Create a Homeseer device. 
        /// </summary>
        /// <param name="a_node"></param>
        internal static int CreateDevice(node a_node, int capability, string delim)
        {
            DeviceClass dv;
            int hs_ref_id;
            string code;

            isy_logger.TraceEnter();


            // DeviceExist enumerates every HomeSeer device, so each creation costs a full device
            // scan before anything is created.
            if (DeviceExist (a_node, capability)) { 

                isy_logger.Warning("Attempting to create a HomeSeer device for " + a_node.Address + "-" + capability + " But the device already exist.");
                return -1;
            }

            if (a_node.Category == node.insteon_type_t.TYPE_X10 || a_node.Category == node.insteon_type_t.TYPE_A10)
            {
                // X10 and A10 addresses are split on spaces; part 1 is the house code and part 2
                // the unit code, both read as hexadecimal. Example: parts "1" and "A" give house 1
                // + 64 = 65, the character 'A', and unit 10, so the code is "A10".
                string[] parts = a_node.Address.Split(' ');


                try
                {
                    short house_code = (short) int.Parse ( parts [ 1 ], System.Globalization.NumberStyles.AllowHexSpecifier);
                    house_code += 64;
                    // 65 to 80 are the characters 'A' to 'P'; an out-of-range house code only logs
                    // a warning and the code is still built from it.
                    if (house_code < 65 || house_code > 80)
                    {
                        isy_logger.Warning ( "X10 house code may be invalid: " + house_code);
                    }
                    int unit_code = int.Parse ( parts [ 2 ], System.Globalization.NumberStyles.AllowHexSpecifier);
                    // The unit code is appended in decimal, so hex "A" becomes "10" in the code
                    // text.
                    code = new string ( Convert.ToChar ( house_code ) , 1 ) +unit_code;
                }
                catch
                {
                    // A missing address part or non-hex text lands here, and the -2 return tells
                    // CreateHSRecord the creation failed.
                    isy_logger.Error ( "Unabled to parse house/unit code from X10 device address." );
                    return -2;
                }
            }
            else
            {
                code=""; /// Not an x10 device. No code. 
            }





            // HomeSeer creates the device named with the node's display name for this capability
            // and returns its ref.
            hs_ref_id = host.NewDeviceRef(a_node.DisplayName(capability));		//create a new device
            dv = (DeviceClass)host.GetDeviceByRef(hs_ref_id);		//and retrieve a device object reference to it

            // Add Device code only for x10 devices
            if (code != "")
            {
                dv.set_Code(host, code);
            }
            dv.set_Address(host, a_node.Address); //set the HomeSeer device address to the ISY Address
            // Stores the new ref on the node for this capability, so CreateHSRecord's GetID check
            // right after sees the device.
            m_isy_info.SetID(a_node, hs_ref_id, capability);

            // add the extra data holding the address, this is used for the device set ref notification


            clsPlugExtraData misc = new clsPlugExtraData();
            HSPI.ISYDeviceConfig dev_cfg = new HSPI.ISYDeviceConfig();
            misc.AddNamed("Address", a_node.Address);
            misc.AddNamed("Capability", capability);
            // A default ISYDeviceConfig is serialized under Config; GetDeviceConfig reads it back
            // to decide which optional buttons, such as Toggle or Fast On, are hidden.
            misc.AddNamed("Config", HSPI.ISYDeviceConfig.Seralize ( dev_cfg ) );
            dv.set_PlugExtraData_Set(host, misc);

            // Every new device starts standalone; GroupDevices later turns multi-capability and
            // keypad-load devices into roots with children.
            dv.set_Relationship(host, Enums.eRelationship.Standalone);

            isy_logger.TraceLeave();
            return hs_ref_id;
        }

        internal static void UpdateHomeSeerRecord(node the_node, int capability)
        {
           isy_logger.TraceEnter();
            // Precondition: the node must hold a HomeSeer ref for this capability, which
            // CreateHSRecord checks before calling.
            DeviceClass dv = (DeviceClass)host.GetDeviceByRef(the_node.GetID(capability));

            // first make sure we are allowed to change this HomeSeer device
            if (dv.get_Interface(null) != IFACE_NAME)
            {
                isy_logger.Trace("Leave not ours");
                return;
            }

            // Configured is the node-wide flag rather than the per-capability IsConfigured, so
            // values are pushed for any capability once the node counts as configured.
            if (the_node.Configured)
            {
                int ref_id = dv.get_Ref(null);
                // The last argument false sets the value without raising HomeSeer change events.
                host.SetDeviceValueByRef(ref_id, the_node.Value(capability), false);
                // Need this  to clear the old values.
                switch (the_node.Category)
                {
                    // Variables and most other categories get their status string cleared, so
                    // HomeSeer shows the text from the value/status pairs instead.
                    case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
                    case node.insteon_type_t.TYPE_STATE_VARIABLE:
                        host.SetDeviceString(ref_id, "", false);
                        break;

                    case node.insteon_type_t.TYPE_IMETER_SOLO:
                        // Only iMeter Solo devices get a status string, the node's own text for
                        // this capability.
                        host.SetDeviceString ( ref_id , the_node.ToString(capability) , false );
                        break;
                    default:
                        host.SetDeviceString(ref_id, "", false);
                        break;
                }
            }
            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Points the existing HomeSeer device of a node at a new ISY address. 
        /// </summary>
        /// <param name="my_addr"></param>
        internal static int ReplaceDevice(node a_node, int capability, string address)
        {
            DeviceClass my_dev;
            clsPlugExtraData extraData = new clsPlugExtraData();

            // Precondition: the node already has a HomeSeer ref for this capability; the same
            // device is repointed rather than replaced by a new one.
            my_dev = (DeviceClass)host.GetDeviceByRef(a_node.GetID(capability));	//and retrieve a device object reference to it
            my_dev.set_Address(host, address); //set the HomeSeer device address to the ISY Address

            // add the extra data holding the address, this is used for the device set ref notification
            extraData.AddNamed("Address", address);
            // The new extra data holds only Address and Capability, with no Config entry, so
            // GetDeviceConfig afterwards returns a default configuration for this device.
            extraData.AddNamed("Capability", capability);
            my_dev.set_PlugExtraData_Set(host, extraData);

            // Returns the ref of the changed device; unlike CreateDevice there is no error code.
            return my_dev.get_Ref(host);

        }

        /// <summary>
        /// Determine if a device already exists for a given node
        /// </summary>
        /// <param name="a_node"></param>
        /// <returns></returns>
        internal static bool DeviceExist(node a_node, int capability)
        {
            isy_logger.TraceEnter();

            DeviceClass dv;
            // A match needs both the Address and the Capability extra data to equal the node's
            // values; devices of other interfaces are ignored.
            clsDeviceEnumeration dEnum = (clsDeviceEnumeration)host.GetDeviceEnumerator();
            while (!dEnum.Finished)
            {
                dv = dEnum.GetNext();
                if (dv.get_Interface(null) == IFACE_NAME)
                {
                    clsPlugExtraData extraData = dv.get_PlugExtraData_Get(null); //get the application extras
                    if ((string)extraData.GetNamed("Address") == a_node.Address && (int)extraData.GetNamed("Capability") ==capability )
                    {
                        isy_logger.Trace("Leave - true");
                        return true;
                    }
                }
            }
            isy_logger.Trace("Leave - false");
            return false;
        }


        internal static void ThermostatUnits(node a_node)
        {
            string temp_units;
            // The caller must pass a thermostat_node; CreateHSRecord only calls this for
            // TYPE_CLIMATE nodes, and any other node makes this cast throw.
            thermostat_node a_thermo = (thermostat_node)a_node;

            // A Units value of 1 gives Celsius, 2 gives Fahrenheit, and any other value a bare
            // degree sign.
            if (a_thermo.GetValue((int)ISYCommon.thermostat_node.THERMOSTAT_CAP.Units) == 1)
            {
                temp_units = "°" + "C";
            }
            else if (a_thermo.GetValue((int)ISYCommon.thermostat_node.THERMOSTAT_CAP.Units) == 2)
            {
                temp_units = "°" + "F";
            }
            else
            {
                temp_units = "°";
            }


            // Capabilities numbered below Units get the temperature scale text; Units itself and
            // any capability after it are left alone. Refs below zero are skipped and a null
            // device is ignored.
            for (int cap = 0; cap < (int)ISYCommon.thermostat_node.THERMOSTAT_CAP.Units; cap++)
            {
                int hs_ref_id = a_node.GetID(cap);
                if (hs_ref_id < 0) continue;

                DeviceClass dv = (DeviceClass)host.GetDeviceByRef(hs_ref_id);
                if (dv != null)
                {
                    //units are all temperatures
                    dv.set_ScaleText(host, temp_units);
                }
            }

        }


        /// <summary>
        /// Set Associations to connect the root device and the scene. 
        /// </summary>
        /// <param name="a_node"></param>

        static internal void SetSceneAssociations(node a_node)
        {
            // Needs at least one member and a scene device with a ref of 1 or more; otherwise
            // nothing is linked.
            if (a_node.Members().Length < 1) return;

            if (a_node.GetID(0) < 1) return;

            DeviceClass dv_scene = (DeviceClass)host.GetDeviceByRef(a_node.GetID(0));
            foreach (string addr in a_node.Members())
            {
                // Members with no node or no cap-0 device are skipped; the rest are linked both
                // ways with the scene device. Existing links are not cleared here.
                node mem_node = m_isy_info.FindNode(addr);
                if (!mem_node.Empty && mem_node.GetID(0) >= 1)
                {
                    DeviceClass dv = (DeviceClass)host.GetDeviceByRef(mem_node.GetID(0));
                    dv.AssociatedDevice_Add(host, dv_scene.get_Ref(null)); //Set individual nodes as member of my root scene device
                    dv_scene.AssociatedDevice_Add(host, dv.get_Ref(null));
                }
            }
        }

        /// <summary>
        /// Set the associations for every scene and its members. 
        /// </summary>

        static internal void SceneAssociation()
        {
            // Only scene nodes are visited, and each uses its cap-0 device as the scene device.
            foreach (node a_node in m_isy_info.GetNodes(node.insteon_type_t.TYPE_SCENE, true))
            {
                SetSceneAssociations(a_node);
            }
        }

        /// <summary>
        /// Returns false if the address ends in 1 to 8, true otherwise. 
        /// </summary>
        /// <param name="address"></param>
        private static bool IsEZInput(string address)
        {
            // Only the last character is tested: "AA BB CC 3" gives false, while "AA BB CC 9" or
            // "AA BB CC A" gives true. HSEZIO8TSetup and HSEZIO2X4Setup show status pairs when
            // this is true, and HSEZIO8SASetup shows them when it is false.
            if (
               address.EndsWith("1") ||
               address.EndsWith("2") ||
               address.EndsWith("3") ||
               address.EndsWith("4") ||
               address.EndsWith("5") ||
               address.EndsWith("6") ||
               address.EndsWith("7") ||
               address.EndsWith("8"))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Set the "location" of the HomeSeer device as per the configured option. 
        /// </summary>
        /// <param name="a_node"></param>
        private static void SetLocation(DeviceClass dv, node a_node)
        {
            try
            {
                // Option "1" uses the node's folder, "2" its parent folder, "3" the node's own
                // location and "4" the fixed UserLocation text; any other value leaves the
                // HomeSeer location as it is. Exceptions are logged in the catch below.
                switch (cfg.GetOptions()["Location"])
                {
                    case "1":
                        if (a_node.Folder != null)
                            dv.set_Location(host, ConvertName(a_node.Folder));
                        break;
                    case "2":
                        if (a_node.ParentFolder != null)
                            dv.set_Location(host, ConvertName(a_node.ParentFolder));
                        break;
                    case "3":
                        dv.set_Location(host, ConvertName(a_node.Location));
                        break;
                    case "4":
                        dv.set_Location(host, ConvertName(cfg.GetOptions()["UserLocation"]));
                        break;
                }
            }
            catch
            {
                isy_logger.Error("Setting Location failed for " +a_node.FullName + ". option = " + cfg.GetOptions()["Location"]);
            }

        }

        private static void SetLocation2(DeviceClass dv, node a_node)
        {
            try
            {
                // Same options as SetLocation, but for the second location field and the
                // UserLocation2 text.
                switch (cfg.GetOptions()["Location2"])
                {
                    case "1":
                        if (a_node.Folder != null)
                            dv.set_Location2(host, ConvertName(a_node.Folder));
                        break;
                    case "2":
                        if (a_node.ParentFolder != null)
                            dv.set_Location2(host, ConvertName(a_node.ParentFolder));
                        break;
                    case "3":
                        // When both location options are "3", this field takes the node's
                        // Location2 instead of its Location, so the two HomeSeer fields don't hold
                        // the same value.
                        if (cfg.GetOptions()["Location"] == "3")
                        {
                            dv.set_Location2(host, ConvertName(a_node.Location2));
                        }
                        else
                        {
                            dv.set_Location2(host, ConvertName(a_node.Location));
                        }
                        break;
                    case "4":
                        dv.set_Location2(host, ConvertName(cfg.GetOptions()["UserLocation2"]));
                        break;
                }
            }
            catch
            {
                isy_logger.Error("Setting Location 2 failed for " +a_node.FullName + ". option = " + cfg.GetOptions()["Location2"]);
            }

        }

        private static string ConvertName(string name)
        {
            // Only single and double quotes are removed: Kid's "Den" becomes Kids Den.
            if (name == "") return "";
            string ret_str = name.Replace("'", string.Empty);
            return (ret_str.Replace("\"", string.Empty));
        }

        private static string DeviceFullName(DeviceClass dv)
        {
            string location = "";


            // Builds "Location2 Location Name" and drops empty parts, e.g. "Upstairs Bedroom
            // Lamp", or just "Lamp" when both locations are empty; it is used only in CheckName's
            // rename warning.
            if (dv.get_Location2(null) != "")
            {
                location = dv.get_Location2(null) + " ";
            }
            if (dv.get_Location(null) != "")
            {
                location = location + dv.get_Location(null) + " ";
            }
            location = location + dv.get_Name(null);
            return location;
        }

        /// <summary>
        /// Returns true if this is the load of a keypad 
        /// </summary>
        /// <param name="a_node"></param>
        /// <returns></returns>
        internal static bool isKPLoad(node a_node)
        {
            // Addresses with fewer than four space-separated parts never count as a load. "AA BB
            // CC 1" is a load and "AA BB CC 3" is not.
            string[] parts = a_node.Address.Split(' ');
            if (parts.Length < 4) return false;
            if (parts[3] == "1") return true;
            return false;
        }

        /// <summary>
        /// Returns the load node of a keypad, or an empty node if the address isn't an insteon address. 
        /// </summary>
        /// <param name="a_node"></param>
        /// <returns></returns>
        internal static node getKPLoad(node a_node)
        {
            string[] parts = a_node.Address.Split(' ');
            string load_addr;
            node load_node = new node();

            if (parts.Length < 4) return load_node;
            // A load node returns itself; otherwise the sibling with fourth part 1 is looked up,
            // so "AA BB CC 3" looks up "AA BB CC 1". FindNode's result is returned as is and may
            // be empty.
            if (parts[3] == "1") return a_node;

            load_addr = parts[0] + " " + parts[1] + " " + parts[2] + " 1";
            load_node = m_isy_info.FindNode(load_addr);
            return load_node;
        }

        /// <summary>
        /// Groups devices with children associated with root device. 
        /// </summary>
        /// <param name="adr"></param>
        private static bool GroupChildren(DeviceClass dv_root, string base_addr)
        {
            DeviceClass dv;
            bool has_children = false;
            // Probes sub-addresses 2 to 255 in upper-case hex without padding: base "AA BB CC "
            // with j = 10 gives "AA BB CC A" and j = 16 gives "AA BB CC 10". Each found node's
            // cap-0 device becomes a Child, loses its old links and is linked both ways with the
            // root. The return says whether any was found.
            for (int j = 2; j <= 255; j++)
            {
                string addr = base_addr + j.ToString("X");
                node another_node = m_isy_info.FindNode(addr);
                if(another_node.Empty) continue;
                dv = (DeviceClass)host.GetDeviceByRef(another_node.GetID(0));
                if (dv == null) continue;
                dv.set_Relationship(host, Enums.eRelationship.Child);
                dv.AssociatedDevice_ClearAll(host);
                dv.AssociatedDevice_Add(host, dv_root.get_Ref(null)); //Set individual nodes as member of my root scene device
                dv_root.AssociatedDevice_Add(host, dv.get_Ref(null));
                has_children = true;
            }
            return has_children;
        }


        /// <summary>
        /// Routine uses DB structure types to find group together devices.   
        /// A base device with zero to many child devices, that each belong to one parent device. 
        /// </summary>

        private static void GroupDevices()
        {
            DeviceClass dv_root,  dv;

            foreach (node a_node in m_isy_info.GetNodes())
            {
                // Disabled nodes keep whatever relationships their devices already have.
                if (!a_node.Enabled) continue; /// not to be controlled by HomeSeer. 

                // For multi-capability nodes, cap 0 is the root and caps 1 and up are its
                // children. An exception anywhere, such as a capability with no device, abandons
                // the rest of that node through the catch.
                if (a_node.Capabilities > 1)
                {
                    try
                    {
                        // The root's links are cleared before children are added back, so each
                        // pass rebuilds the links rather than adding to old ones.
                        dv_root = (DeviceClass)host.GetDeviceByRef(a_node.GetID ( 0 ));
                        dv_root.set_Relationship(host, Enums.eRelationship.Parent_Root);
                        dv_root.AssociatedDevice_ClearAll(host); /// always clear associations so we start off correctly

                        //have root add this device as a parent. 

                        for(int i=1; i < a_node.Capabilities; i++)
                        {
                            dv = (DeviceClass)host.GetDeviceByRef(a_node.GetID(i));
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            dv.AssociatedDevice_ClearAll(host);
                            dv.AssociatedDevice_Add(host, dv_root.get_Ref(host)); //Set individual nodes as member of my root scene device
                            dv_root.AssociatedDevice_Add(host, dv.get_Ref(host));
                        }

                        // Multi-sensors and thermostats can also have separate nodes at sibling
                        // sub-addresses; those are attached to the same root, but only from the
                        // node whose fourth address part is 1.
                        if (a_node.Category == node.insteon_type_t.TYPE_MULTI_SENSOR || a_node.Category == node.insteon_type_t.TYPE_CLIMATE)
                        {
                            string[] node_addr = a_node.Address.Split(' ');
                            // now find ones that belong to this guy.
                            //For KPLs the first device is the Root, the load (node_addr[3]) is load 1 the two buttons are 2  and 3
                            if (node_addr.Length < 4 || node_addr[3] != "1") continue; // first has to be load by definition to be the root.

                            string addr = node_addr[0] + " " + node_addr[1] + " " + node_addr[2] + " ";
                            GroupChildren(dv_root, addr);
                        }

                    }
                    catch
                    {
                        isy_logger.Error("Grouping devices failed for " + a_node.Name);
                    }
                }
                else /// Only one capability so it stands alone
                {
                    // For single-capability nodes, categories in the first group become standalone
                    // with no links, and those in the second group become roots when GroupChildren
                    // finds siblings, otherwise standalone. Categories in neither group, such as
                    // TYPE_DRAPES or TYPE_CLIMATE_SUB, keep their current relationship.
                    switch (a_node.Category)
                    {
                        case node.insteon_type_t.TYPE_NODE_SERVER:
                            /// no devices for node servers
                            break;

                        case node.insteon_type_t.TYPE_UNKNOWN:            /// This node isn't a controller, sensor or dimmer so it is a standalone device with no children.
                        case node.insteon_type_t.TYPE_DIMMER:
                        case node.insteon_type_t.TYPE_ENERGY_MGMT:
                        case node.insteon_type_t.TYPE_ACCESS_CONTROL:
                        case node.insteon_type_t.TYPE_SCENE:
                        case node.insteon_type_t.TYPE_PROGRAM:
                        case node.insteon_type_t.TYPE_WEATHER_MOD:
                        case node.insteon_type_t.TYPE_ENERGY_MOD:
                        case node.insteon_type_t.TYPE_WEB_MOD:
                        case node.insteon_type_t.TYPE_NETWORK:
                        case node.insteon_type_t.TYPE_FLEX_MOD:
                        case node.insteon_type_t.TYPE_X10:
                        case node.insteon_type_t.TYPE_A10_MOD:
                        case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
                        case node.insteon_type_t.TYPE_STATE_VARIABLE:
                        case node.insteon_type_t.TYPE_IRRIGATION_MOD:
                        case node.insteon_type_t.TYPE_ELK_MOD:
                        case node.insteon_type_t.TYPE_ZWAVE_MOD:

                            // A node without a device for cap 0 fails here and only that node is
                            // logged.
                            try
                            {
                                dv = (DeviceClass)host.GetDeviceByRef(a_node.GetID(0));
                                dv.set_Relationship(host, Enums.eRelationship.Standalone);
                                dv.AssociatedDevice_ClearAll(host);
                            }
                            catch
                            {
                                isy_logger.Error("Setting device as standalone failed for " + a_node.Name);
                            }
                            break;


                        case node.insteon_type_t.TYPE_CONTROLLER:
                        case node.insteon_type_t.TYPE_RELAY:
                        case node.insteon_type_t.TYPE_IRRIGATION:
                        case node.insteon_type_t.TYPE_SENSOR:
                        case node.insteon_type_t.TYPE_IMETER_SOLO:
                        case node.insteon_type_t.TYPE_KEYPAD:
                        case node.insteon_type_t.TYPE_KEYPAD_RELAY:
                        case node.insteon_type_t.TYPE_SECURITY:
                        case node.insteon_type_t.TYPE_IO:
                        case node.insteon_type_t.TYPE_EZIO8T:
                        case node.insteon_type_t.TYPE_EZO4:
                        case node.insteon_type_t.TYPE_EZIO2X4:
                        case node.insteon_type_t.TYPE_EZIO8SA:
                        case node.insteon_type_t.TYPE_FAN_SWITCH:
                        case node.insteon_type_t.TYPE_OUTLET_RELAY:
                        case node.insteon_type_t.TYPE_MULTI_SENSOR:
                            try
                            {
                                // Addresses with fewer than four parts and sub-addresses other
                                // than 1 are skipped with no change; those sub-devices are handled
                                // as children when their load node is processed.
                                string[] node_addr = a_node.Address.Split(' ');
                                // now find ones that belong to this guy.
                                //For KPLs the first device is the Root, the load (node_addr[3]) is load 1 the two buttons are 2  and 3
                                if (node_addr.Length < 4) {
                                    Console.WriteLine ("  >>> " + a_node.Name + " not insteon: " + a_node.Address );
                                    continue; //Strange, not actually insteon? We can't correlate.
                                }

                                if (node_addr[3] != "1") continue; // first has to be load by definition to be the root.

                                string addr = node_addr[0]+" "+node_addr[1]+" "+node_addr[2]+" ";
                                dv_root = (DeviceClass)host.GetDeviceByRef(a_node.GetID(0));
                                // The root's links are cleared first, so a load with no siblings
                                // left ends up standalone with no links.
                                dv_root.AssociatedDevice_ClearAll(host); /// always clear associations so we start off correctly
                                if (GroupChildren(dv_root, addr) == true)
                                {
                                    dv_root.set_Relationship(host, Enums.eRelationship.Parent_Root);
                                }
                                else
                                {
                                    /// Set as a standalone
                                    dv_root.set_Relationship(host, Enums.eRelationship.Standalone);
                                }
                            }
                            catch
                            {
                                isy_logger.Error("Grouping devices failed for " + a_node.Name);
                            }

                            break;
                    }
                }
            }
        }




        /// <summary>
        /// Adds a single value list pair to the device.
        /// </summary>
        /// <param name="ref_id"></param>
        private static void xAddList(int id, double value, string label)
        {
            // Adds a Both pair rendered as a list entry directly to the device, without the
            // comparison done by CheckDeviceConfig.
            VSPair pair = new VSPair(ePairStatusControl.Both);
            pair.PairType = VSVGPairType.SingleValue;
            pair.Render = Enums.CAPIControlType.Single_Text_from_List;
            pair.Value = value;
            pair.Status = label;
            pair.ControlUse = ePairControlUse.Not_Specified;
            pair.NewControlStatusUpdateForUtilityOnly = ePairStatusControl.Both;
            host.DeviceVSP_AddPair(id, pair);
        }

        private static void xAddButton(int hs_ref_id, int value, string label, ePairControlUse use)
        {
            // Both pair rendered as a button, with the control use chosen by the caller.
            VSPair pair = new VSPair(ePairStatusControl.Both);
            pair.PairType = VSVGPairType.SingleValue;
            pair.Value = value;
            pair.Status = label;
            pair.Render = Enums.CAPIControlType.Button;
            pair.ControlUse = use;
            host.DeviceVSP_AddPair(hs_ref_id, pair);
        }

        private static void xAddRange(int hs_ref_id, string Prefix, int Start, int End, ePairStatusControl Control,
                                         bool IncludeValues, int ValueOffset, string Suffix, bool Scale)
        {
            // Range pair rendered as a slider with no decimals and dim control use; Start and End
            // bound the values, and Prefix and Suffix wrap the displayed number.
            VSPair pair = new VSPair(Control);
            pair.PairType = VSVGPairType.Range;
            pair.RangeStart = Start;//min
            pair.RangeEnd = End;//max
            pair.RangeStatusPrefix = Prefix;
            pair.RangeStatusSuffix = Suffix;
            pair.IncludeValues = IncludeValues;
            pair.ValueOffset = ValueOffset;
            pair.HasScale = Scale;
            pair.ControlUse = ePairControlUse._Dim;
            pair.RangeStatusDecimals = 0;
            pair.Render = Enums.CAPIControlType.ValuesRangeSlider;
            host.DeviceVSP_AddPair(hs_ref_id, pair);
        }

        private static void xAddValues(int hs_ref_id, int value, string label, ePairControlUse use)
        {
            // Status-only pair that shows a label for one value and offers no control.
            VSPair pair = new VSPair(ePairStatusControl.Status);
            pair.PairType = VSVGPairType.SingleValue;
            pair.Value = value;
            pair.Status = label;
            pair.Render = Enums.CAPIControlType.Not_Specified;
            pair.ControlUse = use;
            host.DeviceVSP_AddPair(hs_ref_id, pair);
        }

        private static void xAddControl(int hs_ref_id, BUTTON_ID value, string label, ePairControlUse use)
        {
            // Control-only button whose value is the BUTTON_ID enum cast to int.
            VSPair pair = new VSPair(ePairStatusControl.Control);
            pair.PairType = VSVGPairType.SingleValue;
            pair.Value = (int)value;
            pair.Status = label;
            pair.Render = Enums.CAPIControlType.Button;
            pair.ControlUse = use;
            host.DeviceVSP_AddPair(hs_ref_id, pair);
        }

        private static void xAddTextField(int hs_ref_id, string label, ePairControlUse use)
        {
            // Control-only number text box; no value is set, so the pair keeps the default value
            // of VSPair.
            VSPair pair = new VSPair(ePairStatusControl.Control);
            pair.PairType = VSVGPairType.SingleValue;
            pair.Render = Enums.CAPIControlType.TextBox_Number;
            pair.Status = label;
            pair.ControlUse = use;
            host.DeviceVSP_AddPair(hs_ref_id, pair);
        }

        /// <summary>
        /// Sanatize Input string removes HTML initators "<,>,/" and removes 
        /// ';' and '&' which can be used to create HTML entities. 
        /// </summary>
        /// <param name="s">input string to be sanatized</param>
        /// <returns>sanatized string</returns>
        internal static string SanatizeInput(string s)
        {
            string ret_s = "";
            char[] s_array;
            char[] chars;
            int count = 0;
            int real_len = 0;
            int max_length = 20;

            // Trims first, then caps the length at 20 before filtering, so the result can be
            // shorter than 20 once characters are dropped. A null argument throws on Trim.
            ret_s = s.Trim();
            real_len=ret_s.Length;

            if(real_len > max_length)
            {
                real_len = 20;
                isy_logger.Warning("ISY initialization Username or Password string too long. It is greater than " + max_length + " characters.");
            }


            s_array = ret_s.ToCharArray();

            chars = new char[real_len];

            for (int i = 0; i <real_len; i++)
            {
                // Each < > / ; or & is dropped and logs one warning per occurrence. Example: "
                // ab<c/d  " trims to "ab<c/d", loses two characters and returns "abcd".
                if(s_array[i] == '<' || s_array[i] == '>'|| s_array[i] == '/'|| s_array[i] == ';'|| s_array[i] == '&')
                {
                    isy_logger.Warning("ISY initialization Username or Password string contains an illegal character.");
                    continue; //skips these exact characters
                }

                if (s_array[i] < '!' && s_array[i] > '~')
                {
                    continue;
                }

                chars[count] = s_array[i];
                count++;
            }

            ret_s = new string(chars, 0, count);
            // Fewer than 3 kept characters logs an error, but the short string is still returned
            // to the caller.
            if (count < 3)
            {
                isy_logger.Error("ISY initialization Username or Password string is to short.");
            }

            return ret_s;
        }
     
        /// <summary>
        /// This routine returns the array list object to the Config GUI that is used to build the listing of
        /// ISY nodes used for the visibility control. 
        /// </summary>
        /// <returns></returns>
        internal static ArrayList NodeList()
        {
            ArrayList alist = new ArrayList();
            isy_logger.TraceEnter();

            foreach (node my_node in m_isy_info.GetNodes())
			{
				// Fixed column order: name, parent folder, folder, location, address, device type,
				// enabled, locked, with the two flags as "True" or "False" text.
				string[] vals = new string[8];
				vals[0] = my_node.Name;
                vals[1] = my_node.ParentFolder;
                vals[2] = my_node.Folder;
				vals[3] = my_node.Location;
				vals[4] = my_node.Address;
				vals[5] = m_isy_info.DeviceType(my_node);
				vals[6] = my_node.Enabled.ToString();
				vals[7] = my_node.Locked.ToString();
				alist.Add(vals);
			}

			isy_logger.TraceLeave();
			return alist;
		}

		/// <summary>
		/// Returns a dictionary of nodes by address, and whether each is enabled 
		/// </summary>
		/// <returns></returns>
		internal static Dictionary<string, bool> GetNodesEnabled()
		{
			Dictionary<string, bool> hidden = new Dictionary<string,bool>();

			isy_logger.TraceEnter();

			foreach (node my_node in m_isy_info.GetNodes())
			{
				// Values are each node's Enabled flag despite the dictionary's name; a repeated
				// address would make Add throw.
				hidden.Add(my_node.Address, my_node.Enabled);
			}

			isy_logger.TraceLeave();
			return hidden;
		}

		/// <summary>
		/// Takes a dictionary of nodes and their current associated hidden state.
		/// Reinitializes the list of nodes as per the configured hidden states. 
		/// </summary>
		/// <param name="hidden"></param>
		internal static void SetNodesEnabled(Dictionary<string, bool> hidden)
		{
			isy_logger.TraceEnter();

			foreach (node my_node in m_isy_info.GetNodes())
			{
				if (hidden.ContainsKey(my_node.Address))
				{
					// Input values mean hidden, so true disables the node: the inverse of what
					// GetNodesEnabled returns. Nodes missing from the dictionary keep their state.
					my_node.Enabled = !hidden[my_node.Address];
				}
			}

			isy_logger.TraceLeave();
		}


		internal static Dictionary<string, bool> GetNodesLocked(Boolean clear)
		{
			Dictionary<string, bool> locked = new Dictionary<string, bool>();

			isy_logger.TraceEnter();

			foreach (node my_node in m_isy_info.GetNodes())
			{
				// With clear set, every node reports false whatever its current lock.
				if (clear)
				{
					locked.Add(my_node.Address, false);
				}
				else
				{
					locked.Add(my_node.Address, my_node.Locked);
				}
			}

			isy_logger.TraceLeave();
			return locked;
		}

        internal static void DeleteDevices(Dictionary<string,bool> hidden)
        {
            node a_node;

            // Input maps address to hidden. True deletes the node's HomeSeer devices; false on a
            // node that is not yet enabled creates its devices and regroups; anything else is left
            // alone.
            foreach (string addr in hidden.Keys)
            {
                a_node = m_isy_info.FindNode(addr);
                
				if (a_node.Empty)
				{
					isy_logger.Notice("DeleteDevices: Unable to find node " + addr);
					continue;
				}

				if (hidden[addr]==true) ///Going to hide it, we must delete the device if it exists. 
				{
					try
					{
						// Refs come from the stored setup objects rather than GetID. A capability
						// with no stored setup throws, the catch logs at Debug, and the node's
						// remaining capabilities are not processed.
						for(int cap=0; cap < a_node.Capabilities; cap++)
						{
							if (!a_node.Empty)
							{
								isy_logger.Status("Attempt to delete refID = "+((HSDeviceSetup)(a_node.HADeviceInfo[cap])).HSRefID.ToString()
								+" -- " + a_node.FullName);
								host.DeleteDevice(((HSDeviceSetup)(a_node.HADeviceInfo[cap])).HSRefID);
								// The node no longer has a device for this capability, so showing it again
								// creates and sets up a new one.
								a_node.SetID(cap, 0);
								a_node.HADeviceInfo.Remove(cap);
							}
							else
							{
								isy_logger.Debug ( "Unable to process address " + addr);
							}
						}
						// A node being hidden is never re-added in the same pass.
						continue;
					}
					catch (Exception e)
					{
						isy_logger.Debug("Exception with " + addr + " :" + e.Message + " No HomeSeer device exists");
						continue;
					};
				}
                
				// A node that is already enabled and not being hidden is left as it is.
				if (!a_node.Enabled)
				{
					isy_logger.Status("Attempt to Add " + a_node.FullName + " as it has been made visible to HS");
					for (int cap = 0; cap < a_node.Capabilities; cap++)
					{
						// Empty delimiter; each capability goes through the same create, setup and
						// update path as ValidateDevices.
						CreateHSRecord(a_node, cap, "");
					}
					try
					{
						// All nodes are regrouped after each node made visible, not once at the
						// end.
						GroupDevices();
					}
					catch (Exception e)
					{
						isy_logger.Error("Device grouping failed.  Should never see this. " + e.Message);
					}

				}

            }
			isy_logger.Debug("Finished with delete devices");
        }
		/// <summary>
		/// Takes a dictionary of nodes and their locked state.
		/// Sets the locked state of each listed node. 
		/// </summary>
		/// <param name="locked"></param>
		internal static void SetNodesLocked(Dictionary<string, bool> locked)
		{
			isy_logger.TraceEnter();

			foreach (node my_node in m_isy_info.GetNodes())
			{
				if (locked.ContainsKey(my_node.Address))
				{
					// Only listed nodes change; a locked node stops CheckName and SetHSLocation
					// from overwriting the HomeSeer name and locations.
					my_node.Locked = locked[my_node.Address];
				}
			}
			
			isy_logger.TraceLeave();
		}

		public static int AccessLevel
		{
			get{
				// Returns 1 while expire is set and 2 otherwise.
				if (expire == true)
				{
					return 1;
				}
				else
				{
					return 2;
				}
			}
		}

        // MAIN program function to initialize the plugin. 

        static void Main(string[] args)
        {
            string ip = "127.0.0.1";
            // Arguments have the form key=value; unknown keys are ignored, and without a server
            // argument the plugin connects to the local machine.
            foreach (string argument in args)
            {
                string[] key_value;
                key_value = argument.Split('=');

                // Only the key is lower-cased before matching; the value part keeps its case.
                switch (key_value[0].ToLower())
                {
                    case "server":
                        // A bare "server" with no "=" has no key_value[1], and this case has no catch
                        // around it.
                        ip = key_value[1];
                        break;
                    case "instance":
                        try
                        {
                            // A bare "instance" argument throws here on key_value[1]; the catch falls
                            // back to the unnamed instance.
                            INSTANCE_NAME = key_value[1];
                        }
                        catch
                        {
                            isy_logger.Error("Invalid argument: " + argument);
                            INSTANCE_NAME = "";
                        }
                        break;
                    case "log":
                        try
                        {
                            // Case is ignored, so log=Debug and log=debug both select DEBUG.
                            if (key_value[1].Equals("error", StringComparison.CurrentCultureIgnoreCase))
                            {
                                initial_log_level = ISYCommon.LOG_LEVELS.ERROR;
                            }
                            else if (key_value[1].Equals("warning", StringComparison.CurrentCultureIgnoreCase))
                            {
                                initial_log_level = ISYCommon.LOG_LEVELS.WARNING;
                            }
                            else if (key_value[1].Equals("status", StringComparison.CurrentCultureIgnoreCase))
                            {
                                initial_log_level = ISYCommon.LOG_LEVELS.STATUS;
                            }
                            else if (key_value[1].Equals("notice", StringComparison.CurrentCultureIgnoreCase))
                            {
                                initial_log_level = ISYCommon.LOG_LEVELS.NOTICE;
                            }
                            else if (key_value[1].Equals("debug", StringComparison.CurrentCultureIgnoreCase))
                            {
                                initial_log_level = ISYCommon.LOG_LEVELS.DEBUG;
                            }
                        }
                        catch
                        {
                            isy_logger.Error("Invalid argument: " + argument);
                        }
                        break;
                }
            }

            // create trace list
            int index = 0;
            //OPTIONS
            for (mFunctionList functions = mFunctionList.GetOption; functions < mFunctionList.LAST; functions++)
            {

				// Each mFunctionList entry from GetOption up to, but not including, LAST is
				// registered with tracing off and a running index; the final index is the entry
				// count passed to CreateFunctionList.
				isy_logger.FunctionList.Add(functions.ToString(), new ISYCommon.traceinfo(false, index));	
				index++;
            }
            isy_logger.CreateFunctionList(isy_logger.FunctionList, index);
            // Order: database check, plugin object, ISY init, then the HomeSeer connection.
            // ConnectToHomeSeer blocks until shutdown, so Main returns only then.
            cfg.VerifyDatabase();
            plugin = new HSPI();

		    Console.WriteLine("Plugin: " + IFACE_NAME + " Instance: " + INSTANCE_NAME + " " + VERSION + " starting...");
            Console.WriteLine(IFACE_NAME + " Connecting to server at " + ip + "...");

            plugin.InitISY();
			ConnectToHomeSeer(ip);
        }

        private static void ConnectToHomeSeer(string sIp)
        {
            plugin.OurInstanceFriendlyName = INSTANCE_NAME;
            // Both clients use TCP port 10400 at the given address, with the plugin object as
            // their client-side service.
            client = ScsServiceClientBuilder.CreateClient<IHSApplication>(new ScsTcpEndPoint(sIp, 10400), plugin);
            clientCallback = ScsServiceClientBuilder.CreateClient<IAppCallbackAPI>(new ScsTcpEndPoint(sIp, 10400), plugin);

            while (true)
            {
                double API_Version;
                string email_to;
                string email_from;
                /// This code will loop until HomeSeer is started and accepting connections
                try
                {
                    // The loop retries forever: a failed connect waits 10 seconds, a failed
                    // callback proxy 20, a failed registration 60, and a dropped connection 60
                    // before starting over.
                    client.Connect();
                    clientCallback.Connect();		// Open the connection with the HomeSeer server.
                    Console.WriteLine("Connected to HomeSeer at ip address " + sIp);
                }
                catch (Exception ex)
                {
                    //The connection failed
                    Console.WriteLine("Connection attempt failed: " + ex.Message);
                    wait(10);
                    continue;
                }

                // Get the host callback interface from the connection proxy
                host = client.ServiceProxy;

                // Retrieve and print the API version
                API_Version = host.APIVersion;
                Console.WriteLine("     Host API version = " + API_Version + " HomeSeer " + host.Version() + " (" + host.InterfaceVersion() + ")");
                // Version text is expected as four dot-separated numbers; fewer parts or
                // non-numeric text throw into the catch, leaving the parts parsed so far set.
                string[] my_version = host.Version().Split('.');
                
                try
                {
                    plugin.HSVERSION.major = int.Parse(my_version[0]);
                    plugin.HSVERSION.minor = int.Parse(my_version[1]);
                    plugin.HSVERSION.sub = int.Parse(my_version[2]);
                    plugin.HSVERSION.build = int.Parse(my_version[3]);
                }
                catch
				{
					Console.WriteLine("    Failed to parse HomeSeer version info.");
				}

				host.WriteLog(ISYInsteon.IFACE_NAME, "I have connected to HS");

                try
                {
                    callback = clientCallback.ServiceProxy;
                    //Retrieve and print the callback API version
                    API_Version = callback.APIVersion;
                    Console.WriteLine("     Callback API version = " + API_Version);
                }
                catch (Exception ex)
                {
                    //The connection failed
                    Console.WriteLine("Failed to create client callback: " + ex.Message);
                    client.Disconnect();    // Disconnect before looping
                    clientCallback.Disconnect();    // Disconnect before looping

                    wait(20);
                    continue;
                }
                /// This is how we check if the plugin has expired or not. 
                if (ISYInsteon.expire == true)
                {
                    Console.WriteLine(IFACE_NAME + " " + VERSION + " will expire on " + ISYInsteon.expiration.ToString());
                }

                //Try to register the plugin instance with Homeseer.
                try
                {
                    // Registration under the interface and instance name; a failure disconnects
                    // both clients before waiting and retrying.
                    host.Connect(IFACE_NAME, INSTANCE_NAME);
                }
                catch (Exception ex)
                {
                    // Failed to register with Homeseer. Possibly already running.
                    Console.WriteLine("Failed to register with HomeSeer: " + ex.Message);
                    client.Disconnect();    //Disconnect before exiting
                    clientCallback.Disconnect();    // Disconnect before exiting
                                                    // close it all down so we don't have two copies running.
                    wait(60);
                    continue;
                }

                // Get the email information for sending error and status notifications
                // if they are enabled.
                email_to = host.GetINISetting("Settings", "gSMTPTo", "", "");
                email_from = host.GetINISetting("Settings", "gSMTPFrom", "", "");

                // The license mode is only printed; no mode changes what the plugin does here.
                switch (host.PluginLicenseMode(IFACE_NAME))
                {
                    case Enums.REGISTRATION_MODES.READY_TO_REGISTER:
                        Console.WriteLine(IFACE_NAME + " Ready to register.");
                        break;

                    case Enums.REGISTRATION_MODES.REGISTERED:
                        Console.WriteLine(IFACE_NAME + " Registered.");
                        break;

                    case Enums.REGISTRATION_MODES.TRIAL:
                        Console.WriteLine(IFACE_NAME + " Running in trial mode.");
                        break;

                    case Enums.REGISTRATION_MODES.UNKNOWN:
                        Console.WriteLine(IFACE_NAME + " Unknown license mode.");
                        break;

                    case Enums.REGISTRATION_MODES.FIRST_RUN:
                        Console.WriteLine(IFACE_NAME + " Unregistered.");
                        break;
                    default:
                        Console.WriteLine(IFACE_NAME + " Undefined license mode.");
                        break;
                }
                Console.WriteLine(IFACE_NAME + " Connected, waiting to be initialized...");

                // Stay in this loop while connected, checking whether the plugin has expired.
                do
                {
                    // Polls every 10 ms until client leaves the Connected state or HSPI.bShutdown
                    // is set.
                    Thread.Sleep(10);
                    if (ISYInsteon.expire == true && ISYInsteon.expiration < DateTime.Now)
                    {
                        // Once expired, one message is logged (and emailed) in the first 3 seconds
                        // of each hour, expire_countdown drops by one, and expire_notify blocks
                        // repeats until the minute passes 0. Starting at 168, the 169th message
                        // takes the count to -1.
                        if (ISYInsteon.expire_notify == false)
                        {

                            if (DateTime.Now.Minute == 0 && DateTime.Now.Second < 3) /// limits the messages sent to 1 per hour maximum
                            {
                                string message = IFACE_NAME + " " + VERSION + " has expired. Please update to a newer version within ";
                                message = message + ((ISYInsteon.expire_countdown / 24).ToString()) + " days.";
                                host.WriteLog(ISYInsteon.IFACE_NAME, message);
                                if (email_to != "" && email_from != "")
                                {
                                    host.SendEmail(email_to, email_from, "", "", "ISYINSTEON Plug-in Expired", message, "");
                                }
                                ISYInsteon.expire_countdown--;
                                ISYInsteon.expire_notify = true;
                            }
                        }
                        if (ISYInsteon.expire_notify == true)// this will expire the notification after one minute of the hour.
                        {
                            if (DateTime.Now.Minute > 0)
                            {
                                ISYInsteon.expire_notify = false;
                            }
                        }

                        // Below zero the ISY link is stopped and expired is set.
                        if (ISYInsteon.expire_countdown < 0) /// Beyond what we tolerate. 
                        {
                            host.WriteLog(ISYInsteon.IFACE_NAME, ISYInsteon.VERSION + " has been disabled. Please update to a newer version.");
                            m_isy_info.Stop();
                            ISYInsteon.expired = true;
                        }
                    }

                } while (client.CommunicationState == CommunicationStates.Connected && !HSPI.bShutdown);

                client.Disconnect();
	            clientCallback.Disconnect();
	
	            // Only a shutdown ends the loop; any other disconnect waits 60 seconds and
	            // reconnects.
	            if (HSPI.bShutdown)
	            {
		            Console.WriteLine(ISYInsteon.IFACE_NAME + " Exiting...");
		            return; //exit the program on shutdown.
	            }
	            {
		            wait(60);
	            }
            }
        }

		private static void wait(int secs)
		{
			// Blocks the calling thread for secs seconds.
			Thread.Sleep(secs * 1000);
		}

        /// <summary>
        /// This class takes in information about the ISY insteon node to be added to HomeSeer.
        /// It then adds that device to HomeSeer including:
        /// - adding the devicess and grouping them properly
        /// - grouping child devices (KPL) under a root device etc
        /// The subclasses are used to set up the specifics of a given device type with regards to
        /// Control Pairs and such. 
        /// </summary>

        internal class ISYSVConfig
        {
            /// <summary>
            /// The pair that CheckDeviceConfig compares against the device and adds when it is
            /// missing or changed.
            /// </summary>
            internal VSPair vs_pair;

            /// <summary>
            /// True means the pair must not be on the device: CheckDeviceConfig removes it and
            /// never adds it back.
            /// </summary>
            internal bool Hidden { get; set; }
            /// <summary>
            /// RANGE and CONTROL_RANGE have no case in the SVType constructors; range pairs are
            /// built with the two range constructors instead.
            /// </summary>
            internal enum SVType { BUTTON, STATUS, CONTROL_BUTTON, LIST, TEXT, RANGE, CONTROL_RANGE };

            private void init_pair(ePairStatusControl sc, VSVGPairType type, Enums.CAPIControlType render, string label, double v)
            {
                // Creates a new pair each time; control use and range fields are filled in by the
                // constructors.
                vs_pair = new VSPair(sc);
                vs_pair.Status = label;
                vs_pair.Value = v;
                vs_pair.PairType = type;
                vs_pair.Render = render;
            }

            internal ISYSVConfig(ePairStatusControl sc, VSVGPairType type, Enums.CAPIControlType render, string label, double value, ePairControlUse controluse, bool hidden)
            {
                init_pair(sc, type, render, label, value);
                this.vs_pair.ControlUse = controluse;
                this.Hidden = hidden;
            }

            /// <summary>
            /// When no control use is given it follows the value: 0 gives _Off, 100 or 255 _On, -1
            /// _On_Alternate, any other negative Not_Specified, LIST and TEXT Not_Specified, and
            /// any other positive _Dim. Example: BUTTON "Toggle" -1 gives _On_Alternate and BUTTON
            /// "Query" -4 gives Not_Specified.
            /// </summary>
            internal ISYSVConfig(SVType common_type, string label, double value, bool hidden)
            {
                this.Hidden = hidden;

                switch (common_type)
                {
                    case SVType.BUTTON:
                        init_pair(ePairStatusControl.Both, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, label, value);
                        break;
                    case SVType.STATUS:
                        init_pair(ePairStatusControl.Status, VSVGPairType.SingleValue, Enums.CAPIControlType.Not_Specified, label, value);
                        break;
                    case SVType.CONTROL_BUTTON:
                        init_pair(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, label, value);
                        break;
                    case SVType.LIST:
                        init_pair(ePairStatusControl.Both, VSVGPairType.SingleValue, Enums.CAPIControlType.Single_Text_from_List, label, value);
                        break;
                    case SVType.TEXT:
                        init_pair(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.TextBox_Number, label, value);
                        break;
                }
                if (value == 0) /// For status buttons a value of 0 is off
                {
                    this.vs_pair.ControlUse = ePairControlUse._Off;
                }
                else if (value == 100 || value == 255)
                {
                    this.vs_pair.ControlUse = ePairControlUse._On;
                }
                else if (value == -1)
                {
                    this.vs_pair.ControlUse = ePairControlUse._On_Alternate;
                }
                else if (value < 0)
                {
                    this.vs_pair.ControlUse = ePairControlUse.Not_Specified;
                }
                else if (common_type == SVType.LIST || common_type == SVType.TEXT)
                {
                    this.vs_pair.ControlUse = ePairControlUse.Not_Specified;

                }
                else
                {
                    this.vs_pair.ControlUse = ePairControlUse._Dim;
                }
            }

            /// <summary>
            /// Same pair shapes as the constructor above, but the caller's control use always
            /// replaces the value-based choice.
            /// </summary>
            internal ISYSVConfig(SVType common_type, string label, double value, ePairControlUse use, bool hidden)
            {
                this.Hidden = hidden;

                switch (common_type)
                {
                    case SVType.BUTTON:
                        init_pair(ePairStatusControl.Both, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, label, value);
                        break;
                    case SVType.STATUS:
                        init_pair(ePairStatusControl.Status, VSVGPairType.SingleValue, Enums.CAPIControlType.Not_Specified, label, value);
                        break;
                    case SVType.CONTROL_BUTTON:
                        init_pair(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, label, value);
                        break;
                    case SVType.LIST:
                        init_pair(ePairStatusControl.Both, VSVGPairType.SingleValue, Enums.CAPIControlType.Single_Text_from_List, label, value);
                        break;
                    case SVType.TEXT:
                        init_pair(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.TextBox_Number, label, value);
                        break;
                }

                vs_pair.ControlUse = use;
            }
            /// <summary>
            /// Range pair rendered as a slider. Its Value is the range start and its label "NA", so
            /// CheckDeviceConfig keys it by kind plus start: Both with start 1 gives "Both1".
            /// </summary>
            internal ISYSVConfig(ePairStatusControl sc, string prefix, int start, int end, bool include, int offset, string suffix, bool scale, ePairControlUse controluse, bool hidden)
            {
                init_pair(sc, VSVGPairType.Range, Enums.CAPIControlType.ValuesRangeSlider, "NA", start);


                vs_pair.RangeStatusPrefix = prefix;
                vs_pair.RangeStatusSuffix = suffix;
                vs_pair.RangeStart = start;//min
                vs_pair.RangeEnd = end;//max
                vs_pair.ValueOffset = offset;
                vs_pair.IncludeValues = include;
                vs_pair.HasScale = scale;
                vs_pair.ControlUse = controluse;
                this.Hidden = hidden;
            }
            /// <summary>
            /// Same as the slider range, but with a chosen render; setpoints and variables use it
            /// for number text boxes.
            /// </summary>
            internal ISYSVConfig(ePairStatusControl sc, Enums.CAPIControlType render, string prefix, int start, int end, bool include, int offset, string suffix, bool scale, ePairControlUse controluse, bool hidden)
            {
                init_pair(sc, VSVGPairType.Range, render, "NA", start);


                vs_pair.RangeStatusPrefix = prefix;
                vs_pair.RangeStatusSuffix = suffix;
                vs_pair.RangeStart = start;//min
                vs_pair.RangeEnd = end;//max
                vs_pair.ValueOffset = offset;
                vs_pair.IncludeValues = include;
                vs_pair.HasScale = scale;
                vs_pair.ControlUse = controluse;
                this.Hidden = hidden;
            }
        }

        /// <summary>
        /// Base for per-category device setup. The constructor applies name, location, device type
        /// and flags for one node capability, and each subclass constructor then calls its
        /// ControlConfig. ControlConfig is called from the subclass rather than from here, so
        /// fields such as t_cap, w_cap and m_cap are already set when it runs.
        /// </summary>
        internal class HSDeviceSetup : HADevice
        {
            /// <summary>
            /// Ref taken from the node at construction; DeleteDevices later reads it to delete the
            /// device.
            /// </summary>
            internal int HSRefID {get; set;}
            internal DeviceClass dv { get; set; }
            internal node isy_node { get; set; }

            /// <summary>
            /// Set by each ControlConfig from GetDeviceConfig; its flags decide which optional
            /// buttons are hidden.
            /// </summary>
            internal HSPI.ISYDeviceConfig dev_cfg;

            clsPlugExtraData iomisc;
            readonly int Capability;

            internal HSDeviceSetup(node a_node, int capability, bool new_device)
            {

                isy_node = a_node;
                Capability = capability;

                String delim = cfg.GetOption("LocationDelimiter");
                // The node must already hold a ref for this capability; CreateHSRecord only builds
                // a setup when GetID is above zero.
                HSRefID = a_node.GetID(Capability);
                dv = (DeviceClass)host.GetDeviceByRef(HSRefID);

                isy_logger.Trace("SetupDevice", "   - " + a_node.Category + " - " + a_node.FullName);
                isy_logger.WriteEntry("SetupDevice  - " + a_node.Category + " - " + a_node.FullName);
                // Name, location, type and flags are applied on every setup, not only for new
                // devices; CheckName and SetHSLocation leave locked nodes alone.
                CheckName();
                isy_logger.WriteEntry("   SetupDevice  - SetHSLocation()");
                SetHSLocation();
                isy_logger.WriteEntry("   SetupDevice  - SetDeviceType()");
                SetDeviceType();
                isy_logger.WriteEntry("   SetupDevice  - SetMisc()");
                SetMisc(Capability);

                // Marks the device as the plugin's own, which ValidateDevices, DeviceExist and
                // UpdateHomeSeerRecord check before touching it.
                dv.set_Interface(host, IFACE_NAME);
                dv.set_Status_Support(host, true);

                // Only new devices have all their pairs cleared first, so the subclass's
                // CheckDeviceConfig then adds its full list; existing devices keep the pairs that
                // still match.
                if (new_device == true)
                {
                    isy_logger.Debug("*** Clearing all value status pairs from device " + a_node.FullName);
                    host.DeviceVSP_ClearAll(HSRefID, true);

                    //remove the auto voice command flag, just in case it is defined
                    if (dv.MISC_Check(host, Enums.dvMISC.AUTO_VOICE_COMMAND))
                    {
                        dv.MISC_Clear(host, Enums.dvMISC.AUTO_VOICE_COMMAND);
                    }
                }
                isy_logger.WriteEntry("SetupDevice  - Finished");
            }


            /// <summary>
            /// Factory object references for returning the right type of object.
            /// The object returned is then used to expose certain values like the display capabilities to the HomeSeer device
            /// from the base class.  Such as hex display for scenes. 
            /// </summary>
            /// <param name="isy_node"></param>
            /// <param name="capability"></param>
            /// <returns></returns>
            internal static HSDeviceSetup setup(node isy_node, int capability, bool new_device)
            {
                // Picks the subclass from the node category; its constructor does all the work,
                // and CreateHSRecord stores the returned object per capability.
                switch (isy_node.Category)
                {

                    case node.insteon_type_t.TYPE_CONTROLLER:
                        return new HSControllerSetup(isy_node, capability, new_device);

                    case node.insteon_type_t.TYPE_X10:
                    case node.insteon_type_t.TYPE_A10:
                        return new HSX10Setup(isy_node, capability, new_device);

                    case node.insteon_type_t.TYPE_ENERGY_MOD:
                    case node.insteon_type_t.TYPE_WEB_MOD:
                    case node.insteon_type_t.TYPE_A10_MOD:
                    case node.insteon_type_t.TYPE_IRRIGATION_MOD:
                    case node.insteon_type_t.TYPE_ELK_MOD:
                    case node.insteon_type_t.TYPE_ZWAVE_MOD:
                        return new HSModSetup(isy_node, capability, new_device);

                    case node.insteon_type_t.TYPE_ACCESS_CONTROL:
                        return new HSAccessControlSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_CLIMATE_SUB:
                        return new HSClimateSubSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_CLIMATE:
                        return new HSClimateSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_DIMMER:
                        return new HSDimmerSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_ENERGY_MGMT:
                        return new HSEnergyMgtSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_EZIO2X4:
                        return new HSEZIO2X4Setup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_EZIO8SA:
                        return new HSEZIO8SASetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_EZIO8T:
                        return new HSEZIO8TSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_EZO4:
                        return new HSEZO4Setup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_FAN_SWITCH:
                        return new HSFanSwitchSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_FLEX_MOD:
                        return new HSFlexSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_IMETER_SOLO:
                        return new HSImeterSoloSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
                    case node.insteon_type_t.TYPE_STATE_VARIABLE:
                        return new HSVariableSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_IO:
                        return new HSIOSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_IRRIGATION:
                        return new HSIrrigationSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_KEYPAD:
                        return new HSKeypadSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_KEYPAD_RELAY:
                        return new HSKeypadRelaySetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_NETWORK:
                        return new HSNetworkSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_OUTLET_RELAY:
                        return new HSOutletRelaySetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_PROGRAM:
                        return new HSProgramSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_RELAY:
                        return new HSRelaySetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_SCENE:
                        return new HSSceneSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_SENSOR:
                    case node.insteon_type_t.TYPE_SECURITY:
                        return new HSOnOffSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_DRAPES:
                        return new HSOpenCloseSetup(isy_node, capability, new_device);

                    case node.insteon_type_t.TYPE_WEATHER_MOD:
                        return new HSWeatherSetup(isy_node, capability, new_device);
                    case node.insteon_type_t.TYPE_MULTI_SENSOR:
                        return new HSMultiSensorSetup(isy_node, capability, new_device);

                    case node.insteon_type_t.TYPE_NODE_SERVER:
                        return new HSNodeServerSetup(isy_node, capability, new_device);

                    // Unlisted categories (pool/spa, A/V, Brultech) are set up as unknown devices,
                    // so they are owned by the plugin like the others.
                    case node.insteon_type_t.TYPE_UNKNOWN:
                    case node.insteon_type_t.TYPE_BRIDGE:
                    default:
                        return new HSUnknownSetup(isy_node, capability, new_device);
                }
            }

            /// <summary>
            /// Empty in the base, so a setup with no override adds no pairs.
            /// </summary>
            internal virtual void ControlConfig()
            {
                /// the subclasses implement specialized controls, such as up-down for thermostats or buttons for this,
                /// sliders for that.
            }


            internal HSPI.ISYDeviceConfig GetDeviceConfig()
            {
                // A missing Config entry, or one that fails to deserialize, yields a default
                // ISYDeviceConfig; errors inside the try are logged, not thrown.
                iomisc = dv.get_PlugExtraData_Get(host);

                try
                {
                    if (iomisc.GetNamedKeys().Contains("Config") == true)
                    {
                        byte[] bdcfg = ((byte[])(iomisc.GetNamed("Config")));
                        return HSPI.ISYDeviceConfig.Deseralize(bdcfg);
                    }
                }
                catch (Exception ex)
                {
                    isy_logger.Error(HSRefID + " no device configuration: " + ex.Message);
                }

                return new HSPI.ISYDeviceConfig();
            }

            void SetMisc(int capability)
            {
                // always show values
                if (!dv.MISC_Check(host, Enums.dvMISC.SHOW_VALUES))
                {
                    // SHOW_VALUES is set when absent; STATUS_ONLY is set or cleared to match
                    // StatusOnly for this capability, so a change on the ISY side is corrected at
                    // the next setup.
                    dv.MISC_Set(host, Enums.dvMISC.SHOW_VALUES);
                }
                if (isy_node.StatusOnly(capability) == true)
                {
                    // don't show any controls for this device because it doesn't respond to user input and is updated only via an event
                    if (!dv.MISC_Check(host, Enums.dvMISC.STATUS_ONLY))
                    {
                        dv.MISC_Set(host, Enums.dvMISC.STATUS_ONLY);
                    }
                }
                else
                {
                    if (dv.MISC_Check(host, Enums.dvMISC.STATUS_ONLY))
                    {
                        dv.MISC_Clear(host, Enums.dvMISC.STATUS_ONLY);
                    }
                }
                dv.set_Can_Dim(host, isy_node.Dimmable);
            }

            void SetDeviceType()
            {
                // With LongNames set to "true" the node's full device string is used, otherwise
                // the short type name; the type string is only written when it differs.
                if (cfg.GetOptions()["LongNames"] == "true")
                {
                    if (dv.get_Device_Type_String(null) != isy_node.DeviceString())
                    {
                        dv.set_Device_Type_String(host, isy_node.DeviceString());
                    }
                }
                else if (dv.get_Device_Type_String(null) != m_isy_info.DeviceType(isy_node))
                {
                    dv.set_Device_Type_String(host, m_isy_info.DeviceType(isy_node));
                }

                // Assign a unique device type number based upon the ISY type
                DeviceTypeInfo_m.DeviceTypeInfo DT = new DeviceTypeInfo_m.DeviceTypeInfo();
                DT.Device_API = DeviceTypeInfo_m.DeviceTypeInfo.eDeviceAPI.Plug_In;
                // The device type number is the node category's enum value, tagged as a plug-in
                // type.
                DT.Device_Type = (int)isy_node.Category;
                dv.set_DeviceType_Set(host, DT);
            }


            internal void CheckName()
            {
                // The node's own name is stripped of quotes in place, so later uses of the name
                // see the stripped text.
                isy_node.Name = ISYInsteon.ConvertName(isy_node.Name);

                // A differing HomeSeer name is overwritten with the ISY display name unless the
                // node is locked.
                if (
                   dv.get_Name(null) != isy_node.DisplayName(Capability) /// Names don't match
                   && !isy_node.Locked) /// and we are not locking them 
                {
                    isy_logger.Warning("HomeSeer/ISY device name differ.");
                    isy_logger.Warning("   Updating " + ISYInsteon.DeviceFullName(dv) + " to " + isy_node.FullName);
                    // force the ISY device name to set the HomeSeer device name
                    dv.set_Name(host, isy_node.DisplayName(Capability));
                }
            }

            void SetHSLocation()
            {

                if (!isy_node.Locked)
                {  /// don't change locations unless we want to be updating them. 
                    ISYInsteon.SetLocation(dv, isy_node);
                    ISYInsteon.SetLocation2(dv, isy_node);
                }
            }

            internal void CheckDeviceConfig(List<ISYSVConfig> list)
            {
                // Reconciles the wanted pairs with the pairs on the device, keyed by kind plus
                // value, e.g. "Both100" or "Control-1". Two wanted pairs with the same key, or two
                // device pairs with the same key, make Add throw.
                Dictionary<string, VSPair> hssv = new Dictionary<string, VSPair>();
                Dictionary<string, CAPIControl> hscaps = new Dictionary<string, CAPIControl>();
                Dictionary<string, VSPair> isy = new Dictionary<string, VSPair>(); //items we want to be sure exist 
                Dictionary<string, bool> isy_hidden = new Dictionary<string, bool>(); //keep track of which items are hidden 
                Dictionary<string, bool> identical = new Dictionary<string, bool>();

                VSPair[] pairs = host.DeviceVSP_GetAllStatus(HSRefID);
                CAPIControl[] caps = host.CAPIGetControl(HSRefID);

                string key;
                foreach (ISYSVConfig sysconf in list)
                {
                    key = sysconf.vs_pair.ControlStatus.ToString() + sysconf.vs_pair.Value.ToString();
                    isy.Add(key, sysconf.vs_pair);
                    isy_hidden.Add(key, sysconf.Hidden);
                    identical.Add(key, false);
                }
                foreach (VSPair pair in pairs)
                {
                    hssv.Add(pair.ControlStatus.ToString() + pair.Value.ToString(), pair);
                }

                /// Keep the labels of existing CAPI controls on the pairs we want. 
                foreach (CAPIControl cap in caps)
                {
                    // Labels of existing controls are copied onto the wanted pair with the same
                    // value, the Control key first, then Both, so the device keeps its current
                    // button labels.
                    string control_key = ePairStatusControl.Control.ToString() + (cap.ControlValue).ToString();
                    string status_key = ePairStatusControl.Both.ToString() + (cap.ControlValue).ToString();
                    if (isy.ContainsKey(control_key))
                    {
                        isy[control_key].Status = cap.Label;
                    }
                    else if (isy.ContainsKey(status_key))
                    {
                        isy[status_key].Status = cap.Label;
                    }
                }

                foreach (string hskey in hssv.Keys)
                {
                    if (isy.ContainsKey(hskey)) /// something that belongs on the device
                    {
                        // A pair is identical when control use, scale, include-values, pair type,
                        // render and value offset all match. The label is not compared, and wanted
                        // pairs absent from the device stay non-identical.
                        identical[hskey] = true; /// we start of true and assuming it works as long as it hasn't changed ... 
                        if (isy[hskey].ControlUse != hssv[hskey].ControlUse) identical[hskey] = false;
                        if (isy[hskey].HasScale != hssv[hskey].HasScale) identical[hskey] = false;
                        if (isy[hskey].IncludeValues != hssv[hskey].IncludeValues) identical[hskey] = false;
                        if (isy[hskey].PairType != hssv[hskey].PairType) identical[hskey] = false;
                        if (isy[hskey].Render != hssv[hskey].Render) identical[hskey] = false;
                        if (isy[hskey].ValueOffset != hssv[hskey].ValueOffset) identical[hskey] = false;
                    }
                }

                // Hidden pairs are removed; visible non-identical ones are removed and added
                // again, e.g. an On pair whose render changed. Identical visible pairs are
                // untouched and pairs on the device that are not in the list are never removed, so
                // an empty list changes nothing.
                foreach (string isykey in isy.Keys)
                {
                    /// is it hidden ... or not identical
                    if (isy_hidden[isykey] ||
                        identical[isykey] == false)
                    {
                        // Removal matches the pair's kind, so a Both pair clears the status and
                        // control sides for that value.
                        switch (isy[isykey].ControlStatus)
                        {
                            case ePairStatusControl.Both:
                                host.DeviceVSP_ClearBoth(HSRefID, isy[isykey].Value);
                                break;
                            case ePairStatusControl.Control:
                                host.DeviceVSP_ClearControl(HSRefID, isy[isykey].Value);
                                break;
                            case ePairStatusControl.Status:
                                host.DeviceVSP_ClearStatus(HSRefID, isy[isykey].Value);
                                break;
                        }
                    }
                    /// Is it visible but not there ...  or not identical
                    if (!isy_hidden[isykey] && !identical[isykey])
                    {
                        host.DeviceVSP_AddPair(HSRefID, isy[isykey]);
                    }
                }

            }

        }

        /// <summary>
        /// Dimmer: On at 100, Off at 0, and a 1 to 99 percent range, with Toggle, Fast On and Fast
        /// Off hidden unless enabled in the device configuration.
        /// </summary>
        internal class HSDimmerSetup : HSDeviceSetup
        {
            internal HSDimmerSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                // Only this subclass wraps GetDeviceConfig and CheckDeviceConfig in try blocks, so
                // their errors are logged here instead of reaching the catch in CreateHSRecord.
                try
                {
                    dev_cfg = GetDeviceConfig();
                }
                catch (Exception ex)
                {
                    isy_logger.Error("GetDeviceConfig failed: " + ex.Message);
                }
                config.Add(new ISYSVConfig(SVType.BUTTON, "On", 100, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                // Hidden is the inverse of each flag: toggle false removes the Toggle button from
                // the device.
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast On", -12, ePairControlUse._On_Alternate, !dev_cfg.fast_on));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast Off", -13, ePairControlUse._Off, !dev_cfg.fast_off));
                config.Add(new ISYSVConfig(ePairStatusControl.Both, "Dim ", 1, 99, true, 0, "%", true, ePairControlUse._Dim, false));
                try
                {

                    CheckDeviceConfig(config);
                }
                catch (Exception ex)
                {
                    isy_logger.Error("CheckDeviceConfig failed: " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Relay: the same buttons as the dimmer, but On is 255 and there is no dim range.
        /// </summary>
        internal class HSRelaySetup : HSDeviceSetup
        {
            internal HSRelaySetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast On", -12, ePairControlUse._On_Alternate, !dev_cfg.fast_on));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast Off", -13, ePairControlUse._Off, !dev_cfg.fast_off));

                CheckDeviceConfig(config);
            }
        }
        /// <summary>
        /// The outlet relay uses the same pair list as HSRelaySetup.
        /// </summary>
        internal class HSOutletRelaySetup : HSDeviceSetup
        {
            internal HSOutletRelaySetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast On", -12, ePairControlUse._On_Alternate, !dev_cfg.fast_on));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast Off", -13, ePairControlUse._Off, !dev_cfg.fast_off));

                CheckDeviceConfig(config);
            }


        }

        /// <summary>
        /// Open at 255 and Close at 0 get _On and _Off control uses from their values.
        /// </summary>
        internal class HSOpenCloseSetup : HSDeviceSetup
        {
            internal HSOpenCloseSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                config.Add(new ISYSVConfig(SVType.BUTTON, "Open", 255, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Close", 0, false));

                CheckDeviceConfig(config);
            }
        }

        internal class HSKeypadSetup : HSDeviceSetup
        {
            internal HSKeypadSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Only the load sub-address gets pairs and is marked as a root; other keypad
                // buttons get an empty list, which leaves their existing pairs unchanged.
                if ( ISYInsteon.isKPLoad ( isy_node ) ) {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 100, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                    config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast On", -12, ePairControlUse._On_Alternate, !dev_cfg.fast_on));
                    config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast Off", -13, ePairControlUse._Off, !dev_cfg.fast_off));
                    config.Add(new ISYSVConfig(ePairStatusControl.Both, "Dim ", 1, 99, true, 0, "%", true, ePairControlUse._Dim, false));
                    dv.set_Relationship(host, Enums.eRelationship.Parent_Root); /// even though a dimmer, this is a root device
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSKeypadRelaySetup : HSDeviceSetup
        {
            internal HSKeypadRelaySetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Same as HSKeypadSetup with relay values: On at 255 and no dim range.
                if (ISYInsteon.isKPLoad ( isy_node ) ) {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                    config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast On", -12, ePairControlUse._On_Alternate, !dev_cfg.fast_on));
                    config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast Off", -13, ePairControlUse._Off, !dev_cfg.fast_off));

                    dv.set_Relationship(host, Enums.eRelationship.Parent_Root); /// even though a relay, this is a root device ... regular relays aren't. 
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSFanSwitchSetup : HSDeviceSetup
        {
            internal HSFanSwitchSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // The load gets dimmer-style pairs without Fast On or Fast Off; the other
                // sub-address gets four fixed speed buttons whose control uses are given
                // explicitly.
                if ( ISYInsteon.isKPLoad ( isy_node ) ) {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 100, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                    config.Add(new ISYSVConfig(ePairStatusControl.Both, "Dim ", 1, 99, true, 0, "%", true, ePairControlUse._Dim, false));
                } else {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Low", 63, ePairControlUse._On_Alternate, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Med", 191, ePairControlUse._On_Alternate, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "High", 255, ePairControlUse._On, false));
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSOnOffSetup : HSDeviceSetup
        {
            internal HSOnOffSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Status-only On and Off: Z-Wave nodes report On as 100, others as 255.
                if (isy_node.Family == node.isy_family_t.ZWAVE)
                {
                    config.Add(new ISYSVConfig(SVType.STATUS, "On", 100, ePairControlUse.Not_Specified, false));
                    config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, ePairControlUse.Not_Specified, false));
                }
                else
                {
                    config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, ePairControlUse.Not_Specified, false));
                    config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, ePairControlUse.Not_Specified, false));
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSControllerSetup : HSDeviceSetup
        {
            internal HSControllerSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Status only: On, Off, and a 1 to 254 range for levels in between; their keys
                // Status255, Status0 and Status1 don't collide.
                config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(ePairStatusControl.Status, "Dim ", 1, 254, true, 0, "", true, ePairControlUse._Dim, false));

                CheckDeviceConfig(config);
            }
        }

        internal class HSEnergyMgtSetup : HSDeviceSetup
        {
            internal HSEnergyMgtSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // No pairs are wanted, so existing pairs are left as they are.
                CheckDeviceConfig(config);
            }
        }

        internal class HSAccessControlSetup : HSDeviceSetup
        {
            internal HSAccessControlSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // Status values 0, 100, 101 and 102 and control values 0 and 1 share numbers but
                // not keys, because status and control pairs are keyed apart (Status0 and
                // Control0).
                config.Add(new ISYSVConfig(SVType.STATUS, "Unlocked", 0, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Locked", 100, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Unknown", 101, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Jammed", 102, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Unlock", 0, ePairControlUse._DoorUnLock, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Lock", 1, ePairControlUse._DoorLock, false));
                CheckDeviceConfig(config);
            }
        }

        internal class HSClimateSubSetup : HSDeviceSetup
        {
            internal HSClimateSubSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, ePairControlUse.Not_Specified, false));

                CheckDeviceConfig(config);
            }
        }
        internal class HSClimateSetup : HSDeviceSetup
        {
            /// <summary>
            /// The base keeps the capability in a private field, so it is copied here for the
            /// switch in ControlConfig.
            /// </summary>
            int t_cap;

            internal HSClimateSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                t_cap = capability;
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();
                DeviceTypeInfo_m.DeviceTypeInfo DT = new DeviceTypeInfo_m.DeviceTypeInfo();

                dev_cfg = GetDeviceConfig();
                // Only primary thermostat nodes are configured here; a non-primary one gets an
                // empty list and keeps its pairs.
                if (((thermostat_node)isy_node).Primary)
                {
                    thermostat_node thermostat = ((thermostat_node)isy_node);
                    DT.Device_API = DeviceTypeInfo_m.DeviceTypeInfo.eDeviceAPI.Thermostat;

                    // Root is taken from the root capability's device when it exists; the Root
                    // case below sets it again from its own device.
                    if (thermostat.GetID((int)thermostat_node.THERMOSTAT_CAP.Root) > 0)
                    {
                        DeviceClass info_dev = (DeviceClass)host.GetDeviceByRef(thermostat.GetID((int)thermostat_node.THERMOSTAT_CAP.Root));
                        thermostat.Root = info_dev.get_Ref(host);
                    }
                    else
                    {
                        isy_logger.WriteEntry("** thermostat root device not yet created, not good");
                    }
                    switch ((thermostat_node.THERMOSTAT_CAP)t_cap)
                    {
                        case thermostat_node.THERMOSTAT_CAP.Root:
                            // The root shows no status or values and is reset to 0 with no old
                            // values; it only holds the children.
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Root;
                            dv.set_Status_Support(host, false);
                            dv.MISC_Clear(host, Enums.dvMISC.SHOW_VALUES);
                            dv.set_Relationship(host, Enums.eRelationship.Parent_Root);
                            dv.set_OLD_Values(host, "");
                            host.SetDeviceValueByRef(dv.get_Ref(host), 0, false);
                            thermostat.Root = dv.get_Ref(host);
                            break;

                        case thermostat_node.THERMOSTAT_CAP.Mode:
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Mode_Set;
                            config.Add(new ISYSVConfig(SVType.LIST, "Off", 0, ePairControlUse._ThermModeOff, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Heat", 1, ePairControlUse._ThermModeHeat, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Cool", 2, ePairControlUse._ThermModeCool, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Auto", 3, ePairControlUse._ThermModeAuto, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Fan", 4, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Pgrm Auto", 5, ePairControlUse._ThermModeAuto, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Pgrm Heat", 6, ePairControlUse._ThermModeHeat, false));
                            config.Add(new ISYSVConfig(SVType.LIST, "Pgrm Cool", 7, ePairControlUse._ThermModeCool, false));
                            // Each child is linked both ways to the root. If the root has not been
                            // created yet, these links point at whatever thermostat.Root held before.
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;

                        case thermostat_node.THERMOSTAT_CAP.CoolSetpoint:
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Setpoint;
                            DT.Device_SubType = 2;
                            DT.Device_SubType_Description = "Cool Setpoint";

                            // Up and Down are control buttons at -8 and -9; the text box range 0
                            // to 99, keyed Control0, sets the value and the status range 0 to 100,
                            // keyed Status0, shows it.
                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Up", -8, ePairControlUse._CoolSetPoint, false));
                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Down", -9, ePairControlUse._CoolSetPoint, false));
                            config.Add(new ISYSVConfig(ePairStatusControl.Control, Enums.CAPIControlType.TextBox_Number, "", 0, 99, true, 0, "@S@", true, ePairControlUse._CoolSetPoint, false));
                            config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 0, "&deg", true, ePairControlUse.Not_Specified, false));
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass csp_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            csp_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));

                            break;

                        case thermostat_node.THERMOSTAT_CAP.HeatSetpoint:
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Setpoint;
                            DT.Device_SubType = 1;
                            DT.Device_SubType_Description = "Heat Setpoint";

                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Up", -8, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Down", -9, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(ePairStatusControl.Control, Enums.CAPIControlType.TextBox_Number, "", 0, 99, true, 0, "@S@", true, ePairControlUse._HeatSetPoint, false));
                            config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 0, "&deg", true, ePairControlUse.Not_Specified, false));

                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass hsp_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            hsp_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;

                        case thermostat_node.THERMOSTAT_CAP.Call: /// Call status returns 0,1,2 we assume this won't change so a binary. 
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Operating_State;
                            config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(SVType.STATUS, "<red>Heating</red>", 1, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(SVType.STATUS, "<blue>Cooling</blue>", 2, ePairControlUse.Not_Specified, false));
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass call_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            call_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;

                        case thermostat_node.THERMOSTAT_CAP.Temperature:
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Temperature;
                            DT.Device_SubType = 0;

                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Up", -8, false));
                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Down", -9, false));
                            config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 0, "&deg", true, ePairControlUse.Not_Specified, false));
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass temp_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            temp_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;

                        case thermostat_node.THERMOSTAT_CAP.Fan:
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Fan_Mode_Set;
                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Auto", 0, ePairControlUse._ThermFanAuto, false));
                            config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "On", 1, ePairControlUse._ThermFanOn, false));
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass fan_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            fan_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;

                        // Humidity reuses the temperature device type with a different subtype and
                        // a percent suffix.
                        case thermostat_node.THERMOSTAT_CAP.Humidity:
                            DT.Device_Type = (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Temperature;
                            DT.Device_SubType = 5;
                            config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 0, "%", true, ePairControlUse.Not_Specified, false));
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass hum_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            hum_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;

                        case thermostat_node.THERMOSTAT_CAP.Units:
                            // Units stays a plug-in device type rather than a thermostat one; its
                            // values 1 and 2 match the Celsius and Fahrenheit choice in
                            // ThermostatUnits.
                            DT.Device_API = DeviceTypeInfo_m.DeviceTypeInfo.eDeviceAPI.Plug_In;
                            config.Add(new ISYSVConfig(SVType.STATUS, "", 0, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(SVType.STATUS, "Celsius", 1, ePairControlUse.Not_Specified, false));
                            config.Add(new ISYSVConfig(SVType.STATUS, "Fahrenheit", 2, ePairControlUse.Not_Specified, false));
                            dv.AssociatedDevice_Add(host, thermostat.Root);
                            dv.set_Relationship(host, Enums.eRelationship.Child);
                            DeviceClass unit_root_dev = (DeviceClass)host.GetDeviceByRef(thermostat.Root);
                            unit_root_dev.AssociatedDevice_Add(host, dv.get_Ref(host));
                            break;
                    }

                    // Type info is written only for primary nodes, after the capability's case
                    // filled it in.
                    dv.set_DeviceType_Set(host, DT);
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSIrrigationSetup : HSDeviceSetup
        {
            internal HSIrrigationSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                // The timer menu flag is set on every setup, before the pairs are configured.
                dv.MISC_Set(host, Enums.dvMISC.SHOW_TIMer_MENU);
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, ePairControlUse._On, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));

                CheckDeviceConfig(config);
            }
        }

        internal class HSImeterSoloSetup : HSDeviceSetup
        {
            internal HSImeterSoloSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Negative values other than -1 get Not_Specified control use from the value-based
                // constructor.
                config.Add(new ISYSVConfig(SVType.BUTTON, "Query", -4, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Reset", -5, false));

                CheckDeviceConfig(config);
            }
        }

        internal class HSIOSetup : HSDeviceSetup
        {
            internal HSIOSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // Sub-addresses ending in 1 get status-only pairs; the rest get On, Off and Toggle
                // controls.
                if (isy_node.Address.EndsWith("1") /// Output 
                    )
                {
                    config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, ePairControlUse.Not_Specified, false));
                    config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, ePairControlUse.Not_Specified, false));
                }
                else
                {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, ePairControlUse._On, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                }


                CheckDeviceConfig(config);
            }
        }

        internal class HSEZIO8TSetup : HSDeviceSetup
        {
            internal HSEZIO8TSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // IsEZInput true, meaning the last character is not 1 to 8, gives status-only
                // pairs here and in HSEZIO2X4Setup; HSEZIO8SASetup uses the opposite test.
                if (ISYInsteon.IsEZInput(isy_node.Address) /// Output? 
                    ) /// Then it is an output / trigger
                {
                    config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, false));
                    config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, false));
                }
                else
                {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, ePairControlUse._On, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSEZIO8SASetup : HSDeviceSetup
        {
            internal HSEZIO8SASetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // Inverted test: addresses ending in 1 to 8 get controls, and others get
                // status-only pairs.
                if (!ISYInsteon.IsEZInput(isy_node.Address) /// Output? 
                    ) /// Then it is an output / trigger
                {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, ePairControlUse._On, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                }
                else
                {
                    config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, false));
                    config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, false));
                }


                CheckDeviceConfig(config);
            }
        }

        internal class HSEZIO2X4Setup : HSDeviceSetup
        {
            internal HSEZIO2X4Setup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                if (ISYInsteon.IsEZInput(isy_node.Address) /// Output? 
                    ) /// Then it is an output / trigger
                {
                    config.Add(new ISYSVConfig(SVType.STATUS, "Off", 0, false));
                    config.Add(new ISYSVConfig(SVType.STATUS, "On", 255, false));
                }
                else
                {
                    config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, ePairControlUse._On, false));
                    config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                    config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSEZO4Setup : HSDeviceSetup
        {
            internal HSEZO4Setup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // Always controllable, whatever the address.
                config.Add(new ISYSVConfig(SVType.BUTTON, "On", 255, ePairControlUse._On, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, ePairControlUse._Off, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));

                CheckDeviceConfig(config);
            }
        }

        internal class HSSceneSetup : HSDeviceSetup
        {
            internal HSSceneSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                config.Add(new ISYSVConfig(ePairStatusControl.Both, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "On", 100, ePairControlUse._On, false));
                config.Add(new ISYSVConfig(ePairStatusControl.Both, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Off", 0, ePairControlUse._Off, false));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Toggle", -1, ePairControlUse._On_Alternate, !dev_cfg.toggle));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Bright", -6, ePairControlUse._Dim, !dev_cfg.bright));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Dim", -7, ePairControlUse._Dim, !dev_cfg.dim));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast On", -12, ePairControlUse._On_Alternate, !dev_cfg.fast_on));
                config.Add(new ISYSVConfig(ePairStatusControl.Control, VSVGPairType.SingleValue, Enums.CAPIControlType.Button, "Fast Off", -13, ePairControlUse._Off, !dev_cfg.fast_off));

                /// Clear the relationship of the members  

                int[] devrefs = dv.get_AssociatedDevices(host);
                DeviceClass dv_loop;
                foreach (int assref in devrefs)
                {
                    dv_loop = (DeviceClass)host.GetDeviceByRef(assref);
                    dv_loop.set_Relationship(host, Enums.eRelationship.Not_Set);
                }
                /// from earlier incarnation of the plugin
                dv.AssociatedDevice_ClearAll(host);
                /// Clear our own relationship as well
                dv.set_Relationship(host, Enums.eRelationship.Not_Set);
                CheckDeviceConfig(config);
            }
        }

        internal class HSProgramSetup : HSDeviceSetup
        {
            internal HSProgramSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                host.DeviceVGP_ClearAll(HSRefID, true); /// NO SUPPORT for program status since it is a value. We repurpose it. 
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // Run, Then and Else are Both buttons; the statuses 21, 31, 22 and 33 label the
                // values the program device is set to.
                config.Add(new ISYSVConfig(SVType.BUTTON, "Run", -11, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Then", -2, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Else", -3, false));

                config.Add(new ISYSVConfig(SVType.STATUS, "True", 21, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "False", 31, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Running True", 22, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Running False", 33, ePairControlUse.Not_Specified, false));

                CheckDeviceConfig(config);
            }
        }

        internal class HSVariableSetup : HSDeviceSetup
        {
            internal HSVariableSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                VSPair[] pairs = host.DeviceVSP_GetAllStatus(HSRefID);
                CAPIControl[] caps = host.CAPIGetControl(HSRefID);

                // A device holding exactly one status pair and one control is wiped first, so the
                // new text box pair replaces the old one.
                if (pairs.Length == 1 && caps.Length == 1) /// old stlye to be cleared
                {
                    host.DeviceVSP_ClearAll(HSRefID, true);
                }

                dev_cfg = GetDeviceConfig();
                // One Both pair rendered as a number text box over 0 to int.MaxValue, keyed Both0.
                config.Add(new ISYSVConfig(ePairStatusControl.Both, Enums.CAPIControlType.TextBox_Number, "", 0, int.MaxValue, true, 0, "", false, ePairControlUse.Not_Specified, false));
                CheckDeviceConfig(config);
            }
        }

        internal class HSNetworkSetup : HSDeviceSetup
        {
            internal HSNetworkSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                host.DeviceVGP_ClearAll(HSRefID, true); /// NO SUPPORT for network status since it is a value. We repurpose it. 
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Run at -10 is a Both button, and the values 0 and 1 show availability.
                config.Add(new ISYSVConfig(SVType.BUTTON, "Run", -10, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Available", 0, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "Unavailable", 1, ePairControlUse.Not_Specified, false));
                CheckDeviceConfig(config);
            }
        }

        /// <summary>
        /// The weather node is an interesting case. It is actually a node containing multiple child values.
        /// i.e a dictionary, or a struct.  
        /// However we just manage them all as individual devices which are bound to any of the predefined
        /// status types.  
        /// </summary>
        internal class HSWeatherSetup : HSDeviceSetup
        {
            /// <summary>
            /// Copied from the constructor argument so ControlConfig can ask WeatherType for this
            /// capability.
            /// </summary>
            int w_cap;

            internal HSWeatherSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                w_cap = capability;
                host.DeviceVGP_ClearAll(HSRefID, true); /// NO SUPPORT for graphics since it is a value. 
                ControlConfig();
            }


            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                // Requires a weather_node; each capability is a separate device whose pairs follow
                // WeatherType for that capability.
                weather_node weather = (weather_node)isy_node;

                dev_cfg = GetDeviceConfig();



                // configure the HomeSeer specific settings of each device, depending on the type of device

                switch (weather.WeatherType(w_cap))
                {
                    case weather_node.WEATHER_TYPE.TEMPERATURE:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", -100, 150, true, 1, "&deg", true, ePairControlUse.Not_Specified, false));

                        break;
                    case weather_node.WEATHER_TYPE.HUMIDITY:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "%", true, ePairControlUse.Not_Specified, false));
                        break;
                    case weather_node.WEATHER_TYPE.MEASURE:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "", true, ePairControlUse.Not_Specified, false));
                        break;
                    case weather_node.WEATHER_TYPE.PRESSURE:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 26, 33, true, 1, "inches", true, ePairControlUse.Not_Specified, false));
                        break;
                    case weather_node.WEATHER_TYPE.RAIN:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 25, true, 1, "inches", true, ePairControlUse.Not_Specified, false));
                        break;
                    case weather_node.WEATHER_TYPE.RATE:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "", true, ePairControlUse.Not_Specified, false));
                        break;
                    case weather_node.WEATHER_TYPE.WINDDIR:
                        config.Add(new ISYSVConfig(SVType.STATUS, "N", 0, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "NNE", 1, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "NE", 2, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "ENE", 3, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "E", 4, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "ESE", 5, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "SE", 6, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "SSE", 7, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "S", 8, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "SSW", 9, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "SW", 10, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "WSW", 11, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "W", 12, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "WNW", 13, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "NW", 14, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "NNW", 15, ePairControlUse.Not_Specified, false));
                        break;
                    case weather_node.WEATHER_TYPE.WINDSPEED:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "mph", true, ePairControlUse.Not_Specified, false));
                        break;

                    case weather_node.WEATHER_TYPE.INTENSITY:
                        for (int i = 0; i < weather_node.WEATHER_INTENSITY.Length; i++)
                        {
                            // List types use the array index as the value, so the device value
                            // must equal the label's position in the array.
                            config.Add(new ISYSVConfig(SVType.STATUS, weather_node.WEATHER_INTENSITY[i], i, ePairControlUse.Not_Specified, false));
                        }
                        break;

                    case weather_node.WEATHER_TYPE.CONDITION:
                        for (int i = 0; i < weather_node.WEATHER_CONDITIONS.Length; i++)
                        {
                            config.Add(new ISYSVConfig(SVType.STATUS, weather_node.WEATHER_CONDITIONS[i], i, ePairControlUse.Not_Specified, false));
                        }
                        break;
                    case weather_node.WEATHER_TYPE.COVERAGE:
                        for (int i = 0; i < weather_node.WEATHER_COVERAGE.Length; i++)
                        {
                            config.Add(new ISYSVConfig(SVType.STATUS, weather_node.WEATHER_COVERAGE[i], i, ePairControlUse.Not_Specified, false));
                        }
                        break;
                    case weather_node.WEATHER_TYPE.CLOUD_CONDITIONS:
                        for (int i = 0; i < weather_node.WEATHER_CLOUD_CONDITIONS.Length; i++)
                        {
                            config.Add(new ISYSVConfig(SVType.STATUS, weather_node.WEATHER_CLOUD_CONDITIONS[i], i, ePairControlUse.Not_Specified, false));
                        }
                        break;
                    case weather_node.WEATHER_TYPE.TIME:
                        /// time is status only, no pairs. 
                        break;
                    default:
                        isy_logger.Warning("No device setup for weather capability " + w_cap);
                        break;
                }
                /// Not related to a level for these guys. 
                dv.set_Relationship(host, Enums.eRelationship.Not_Set);
                CheckDeviceConfig(config);
            }
        }

        /// <summary>
        /// The multi-sensor node is an interesting case. It is actually a node containing multiple child values.
        /// We choose to implement independant HS devices for each value.
        /// </summary>
        internal class HSMultiSensorSetup : HSDeviceSetup
        {
            /// <summary>
            /// Copied from the constructor argument so ControlConfig can ask the sensor for this
            /// capability's kind.
            /// </summary>
            int m_cap;

            internal HSMultiSensorSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                m_cap = capability;
                host.DeviceVGP_ClearAll(HSRefID, true);
                ControlConfig();
            }



            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                // Requires a multisensor_node; the pair set follows the capability kind.
                multisensor_node sensor = (multisensor_node)isy_node;

                dev_cfg = GetDeviceConfig();

                switch (sensor.Capability(m_cap))
                {
                    case multisensor_node.MULTISENSOR_CAP.BatteryLevel:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "%", true, ePairControlUse.Not_Specified, false));
                        break;
                    case multisensor_node.MULTISENSOR_CAP.Humidity:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "%", true, ePairControlUse.Not_Specified, false));
                        break;
                    case multisensor_node.MULTISENSOR_CAP.Temperature:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", -100, 150, true, 1, "&deg", true, ePairControlUse.Not_Specified, false));
                        break;
                    case multisensor_node.MULTISENSOR_CAP.Lumans:
                        // A LumanMax of 100 shows light level as a percentage; any other maximum
                        // uses a 0 to 100000 lux range.
                        if (sensor.LumanMax == 100)
                        {
                            config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100, true, 1, "%", true, ePairControlUse.Not_Specified, false));
                        }
                        else
                        {
                            config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 100000, true, 1, " lux", true, ePairControlUse.Not_Specified, false));
                        }
                        break;
                    case multisensor_node.MULTISENSOR_CAP.UV:
                        config.Add(new ISYSVConfig(ePairStatusControl.Status, "", 0, 15, true, 1, "", true, ePairControlUse.Not_Specified, false));
                        break;
                    case multisensor_node.MULTISENSOR_CAP.Motion:
                        config.Add(new ISYSVConfig(SVType.STATUS, "False", 0, ePairControlUse.Not_Specified, false));
                        config.Add(new ISYSVConfig(SVType.STATUS, "True", 255, ePairControlUse.Not_Specified, false));
                        break;
                    default:
                        isy_logger.Warning("No device setup for multi-sensor capability " + m_cap);
                        break;
                }

                CheckDeviceConfig(config);
            }
        }

        internal class HSModSetup : HSDeviceSetup
        {
            internal HSModSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                host.DeviceVGP_ClearAll(HSRefID, true); /// NO SUPPORT for module status since it is a value. We repurpose it. 
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // One status label at 0; graphic pairs were already cleared in the constructor.
                config.Add(new ISYSVConfig(SVType.STATUS, "Installed", 0, ePairControlUse.Not_Specified, false));
                CheckDeviceConfig(config);
            }
        }

        internal class HSFlexSetup : HSDeviceSetup
        {
            internal HSFlexSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                host.DeviceVGP_ClearAll(HSRefID, true); /// NO SUPPORT for module status since it is a value. We repurpose it. 
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();
                // False at 0 and True at 1, both status only.
                config.Add(new ISYSVConfig(SVType.STATUS, "False", 0, ePairControlUse.Not_Specified, false));
                config.Add(new ISYSVConfig(SVType.STATUS, "True", 1, ePairControlUse.Not_Specified, false));
                CheckDeviceConfig(config);
            }
        }

        internal class HSX10Setup : HSDeviceSetup
        {
            internal HSX10Setup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {

                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // X10 devices get dimmer-style pairs: On at 100, Off, Toggle and the 1 to 99
                // range, without Fast On or Fast Off.
                config.Add(new ISYSVConfig(SVType.BUTTON, "On", 100, false));
                config.Add(new ISYSVConfig(SVType.BUTTON, "Off", 0, false));
                config.Add(new ISYSVConfig(SVType.CONTROL_BUTTON, "Toggle", -1, !dev_cfg.toggle));
                config.Add(new ISYSVConfig(ePairStatusControl.Both, "Dim ", 1, 99, true, 0, "%", true, ePairControlUse._Dim, false));

                CheckDeviceConfig(config);
            }
        }

        internal class HSNodeServerSetup : HSDeviceSetup
        {
            internal HSNodeServerSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();

                dev_cfg = GetDeviceConfig();

                // Empty list: nothing is added or removed.
                CheckDeviceConfig(config);
            }


        }

        internal class HSUnknownSetup : HSDeviceSetup
        {
            internal HSUnknownSetup(node a_node, int capability, bool new_device) : base(a_node, capability, new_device)
            {
                ControlConfig();
            }

            internal override void ControlConfig()
            {
                List<ISYSVConfig> config = new List<ISYSVConfig>();


                dev_cfg = GetDeviceConfig();


                // Empty list: existing pairs are kept, and the device still gets its name, type
                // and flags from the base constructor.
                CheckDeviceConfig(config);
            }
        }
    }

}
