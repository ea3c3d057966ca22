/*
 * Starts the HomeSeer plug-in and carries HomeSeer device commands to the ISY. InitIO reads every
 * setting from isy_settings.ini through the hs host object and copies each one into a
 * configuration web page object, into fields of this class, or into the shared isy instance. It
 * then registers the pages, calls start_isy and subscribes handlers to the ISY events. gIOEnabled
 * makes any later call return at once. SetIOEx goes the other way: it splits the device codes,
 * maps each one to an ISY node, turns the HomeSeer command number into an ISY command string and
 * level, and sends that through Control. GetFixUps compares version strings and sets the flags
 * that the upgrade checks read afterwards.
 */
using System;
using System.Web;
using HomeSeerAPI;
using Scheduler;
using Scheduler.Classes;
using ISYCommon;

namespace HSPI_ISYINSTEON
{
	public partial class HSPI : MarshalByRefObject
    {
		
		// InitIO is the primary entry point into the plug-in and called once
		// at startup of the hspi plug-in executable. If we need to initialize
		// derived data or setup HomeSeer, this function is the place to perform
		// those actions.

        public string InitIO(ref int port)
        {
			// The listener is added before the gIOEnabled guard and before any WriteEntry call in
			// this method.
			isy_logger.AddListener(new isy_logger.EventClient(LogOutput));
			 
			// gIOEnabled is set to true only at the end of a complete run, so a repeated call
			// returns an empty string without reading settings again or attaching the event
			// handlers a second time.
			if (gIOEnabled == true) {
                return "";
            }

            // instantiate a new configuration page object
            configWebPage config_page = new configWebPage();
            config_page.linktext = "ISY Insteon Config";
			config_page.page_title = "ISY Insteon Plug-in Configuration";
            config_page.link = "hsisy_config";

            // Retrieve debugging settings
            string log_value = hs.GetINISetting("isy settings", "logging", "", "isy_settings.ini");
            // A missing or empty logging key becomes "3". That text goes both to the config page
            // and into the parse below.
            if (log_value == "") log_value = "3";
            config_page.log_level = log_value;

            try
            {
                // A non-numeric value such as "abc" sets DebugLevel to 0 and logs a warning, but
                // config_page.log_level keeps the raw text.
                DebugLevel = int.Parse(log_value);
            }
            catch
            {
                DebugLevel = 0;
                isy_logger.WriteEntry(WARNING, "Invalid debug level specified in config file: " + log_value);
            }
            isy_logger.WriteEntry(DUMP, "Read logging (" + log_value + ") from settings.");

			// Retrieve the current settings used to save the version of the plug-in
			// that last loaded and updated the file. This is used so we can determine
			// if any required changes need or should me made to devices that managed
			// on behalf of the plug-in.
			string value = hs.GetINISetting("isy settings", "Version", "0", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read Version (" + value + ") from settings.");
			try
			{
				// A missing or unparseable Version leaves FileVersion at 0. Later in this method,
				// 0 selects the old-format translation of location settings.
				FileVersion = int.Parse(value);
			} 
			catch 
			{
				FileVersion = 0;
			}
				 
            // Retrieve the ISY IP address and Port
            string ip_addr = hs.GetINISetting("isy settings", "ip_address", "", "isy_settings.ini");
			m_isy_info = isy.Instance;
            // Start receives the saved address. If the isy instance reports a different IPAddr
            // that is not empty, that address replaces the saved one in the ini file.
            m_isy_info.Start(ip_addr);
			if ((ip_addr != m_isy_info.IPAddr) && (m_isy_info.IPAddr != "")) {
				ip_addr = m_isy_info.IPAddr;
				object o_ip = ip_addr;
				hs.SaveINISetting("isy settings", "ip_address", ref o_ip, "isy_settings.ini");
			}
            
            // Retrieve the Username and Password
            string inp;

            // Find/Format username
            value = hs.GetINISetting("isy settings", "username", "", "isy_settings.ini");
            // The sanitized user name is kept in this local because it is passed to start_isy near
            // the end of this method.
            string user = SanatizeInput(value);
            config_page.username = user;
            isy_logger.WriteEntry(DUMP, "Read username (" + value + ") from settings.");

            // Find/format password
            value = hs.GetINISetting("isy settings", "password", "", "isy_settings.ini");
            // inp holds the sanitized password for start_isy. The log entry below deliberately
            // leaves out its value.
            inp = SanatizeInput(value);
            config_page.password = inp;
            isy_logger.WriteEntry(DUMP, "Read password from settings.");
            
            // Retrieve settings on how to process location names
			if (FileVersion > 0) {
				Location = hs.GetINISetting("isy settings", "location", "0", "isy_settings.ini");
				config_page.location = Location;
				isy_logger.WriteEntry(DEBUG, "Read location setting (" + Location + ") from settings.");
			
				value = hs.GetINISetting("isy settings", "location_parsing", "0", "isy_settings.ini");
				isy_logger.WriteEntry(DEBUG, "Read location parsing (" + value + ") from settings.");
				// In the versioned format, "1" shows parsing as "yes" and any other non-empty
				// value shows "no". An empty value leaves config_page.parse untouched.
				if (value != "") {
					if (value == "1") {
						config_page.parse = "yes";
					} else {
						config_page.parse = "no";
					}
				}
			} else {
				// This is the old format, so translate
				value = hs.GetINISetting("isy settings", "location_parsing", "0", "isy_settings.ini");
				isy_logger.WriteEntry(DEBUG, "Read location parsing (" + value + ") from settings.");
				// In the old format, parsing "1" becomes location mode "3" and anything else
				// becomes "0". config_page.parse is not set on this path.
				if (value != "") {
					if (value == "1") {
						config_page.location = "3";
					} else {
						config_page.location = "0";
					}
				}
			}
			// location2 is read only for versioned files. For FileVersion 0, Location2 and
			// config_page.location2 keep whatever value they already had.
			if (FileVersion > 0) {
				Location2 = hs.GetINISetting("isy settings", "location2", "0", "isy_settings.ini");
				config_page.location2 = Location2;
				isy_logger.WriteEntry(DEBUG, "Read location2 setting (" + Location2 + ") from settings.");
			}
			
			// Tracking is switched on before the read so that it stays on when the key holds an
			// empty value. The default "1" also leaves it on when the key is missing.
			m_isy_info.SceneTracking = true;
			value = hs.GetINISetting("isy settings", "scene_tracking", "1", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read scene tracking (" + value + ") from settings.");
			if (value != "") {
				if (value == "1") {
					config_page.scenes = "yes";
					m_isy_info.SceneTracking = true;
				} else {
					config_page.scenes = "no";
					m_isy_info.SceneTracking = false;
				}
			}

			value = hs.GetINISetting("isy settings", "ip_address", "", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read ipaddress (" + value + ") from settings.");
			// The page shows the address the isy instance is using. The stored ini value is used
			// only when IPAddr is empty.
			if (m_isy_info.IPAddr == "") {
				config_page.ip_address = value;
			} else {
				config_page.ip_address = m_isy_info.IPAddr;
			}

			value = hs.GetINISetting("isy settings", "location_delimiter", "", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read location delimiter (" + value + ") from settings.");
			if (value != "") {
				config_page.delimiter = value;
				// Only the first character becomes the parse delimiter, so a stored "/-" gives
				// '/'. The config page still shows the whole string.
				m_isy_info.NameParseDelimiter = value.ToCharArray(0, 1)[0];
			}
			
            value = hs.GetINISetting("isy settings", "sort_by", "0", "isy_settings.ini");
            isy_logger.WriteEntry(DEBUG, "Read sort_by column (" + value + ") from settings.");
            // The default "0" applies when the key is missing. An empty stored value leaves
            // config_page.sort_by unchanged.
            if (value != "") {
                config_page.sort_by = value;
            }

            value = hs.GetINISetting("isy settings", "long_names", "", "isy_settings.ini");
            isy_logger.WriteEntry(DEBUG, "Read long names (" + value + ") from settings.");
			// An empty or missing value leaves TypeDescriptions and config_page.type_names
			// unchanged. "1" selects Long and any other value selects Short.
			if (value != "") {
				if (value == "1") {
					config_page.type_names = "yes";
					TypeDescriptions = "Long";
				} else {
					config_page.type_names = "no";
					TypeDescriptions = "Short";
				}
			}


			value = hs.GetINISetting("isy settings", "auto_add", "1", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read auto add devices (" + value + ") from settings.");
			// The default is "1", so only an explicit value other than "1" turns automatic adding
			// off.
			if (value == "1") {
				config_page.auto_add = "yes";
				AutoAddToHomeSeer = true;
			} else {
				config_page.auto_add = "no";
				AutoAddToHomeSeer = false;
			}
			// HomeSeer automatically adds ISY Buttons
			m_isy_info.EnableDefault = AutoAddToHomeSeer;

			// Each event type from NONE up to integer value 39 is looked up by its ToString name,
			// and m_filtered is indexed by the integer value. The array therefore needs at least
			// index 39. Only the exact value "1" marks a type as filtered.
			for (isy.EventTypes et = isy.EventTypes.NONE; (int)et <= 39; et++) {
				value = hs.GetINISetting("message filters", et.ToString(), "", "isy_settings.ini");
				m_isy_info.m_filtered[(int)et] = (value == "1");
			}
			
			value = hs.GetINISetting("isy settings", "SubTimeout", "", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read Subscription Timeout (" + value + ") from settings.");
			if (value != "") {
				try {
					// The setting is stored in seconds and converted to milliseconds, so "90"
					// gives 90000. Bad text falls back to 90000. An empty value leaves the
					// instance's existing timeout in place.
					m_isy_info.SubscriptionReadTimeout= 1000 * int.Parse(value);
				} catch {
					m_isy_info.SubscriptionReadTimeout = 90000;
				}
			}
			
			value = hs.GetINISetting("isy settings", "ColumnOrder", "6,1,2,3,0,4,5", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read Filter Column Order (" + value + ") from settings.");
			if (value != "") {
				try {
					string[] order = value.Split(new char[] {','});
					// Exactly the first seven entries are parsed, and any extra entries are
					// ignored. With "6,1,2", order[0..2] are set and order[3] throws. The catch
					// logs the failure and keeps the entries already written.
					for (int i = 0; i < 7; i++)
					{
						config_page.order[i] = int.Parse(order[i]);
					}
				} catch
				{
					isy_logger.WriteEntry(DEBUG, "Failed to parse Column Order from settings.");
				}
			}
				
			value = hs.GetINISetting("isy settings", "user_location", "", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read user defined location (" + value + ") from settings.");
			if (value != "") {
				config_page.user_location = value;
			}
			
			value = hs.GetINISetting("isy settings", "user_location2", "", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read user defined location2 (" + value + ") from settings.");
			if (value != "") {
				config_page.user_location2 = value;
			}
				
			// Retrieve the backlog threshold for event messages
			try {
				// A missing key or a non-numeric value both give a backlog threshold of 10.
				m_isy_info.ThresholdEventBacklog = int.Parse(hs.GetINISetting("isy settings", "event_threshold", "10", "isy_settings.ini"));
			} catch {
				m_isy_info.ThresholdEventBacklog = 10;
			}

			// Retrieve the backlog threshold for command messages
			try {
				m_isy_info.ThresholdCommandBacklog = int.Parse(hs.GetINISetting("isy settings", "command_threshold", "10", "isy_settings.ini"));
			} catch {
				m_isy_info.ThresholdCommandBacklog = 10;
			}
			
			// Check how long to go without receiving messages before resetting subscription
			// Default to 10 minutes
			try {
				// Seconds are converted to milliseconds, so the default 600 gives 600000 (ten
				// minutes). A result of 1000 or less, including 0 or negative input, also falls
				// back to 600000.
				int i = 1000*int.Parse(hs.GetINISetting("isy settings", "watchdog_timeout", "600", "isy_settings.ini"));
				if (i > 1000)
				{
					m_isy_info.WatchdogTimeout = i;
				}
				else
				{
					m_isy_info.WatchdogTimeout = 600000;
				}
				
			} catch
			{
				m_isy_info.WatchdogTimeout = 600000;
			}
			
			// GetFixUps must run before CheckForUpgradePre and CheckForUpgrade because it sets the
			// FixUp flags they test.
			GetFixUps();
			object oConfig = (object)config_page;
			hs.RegisterConfigLink(ref oConfig, IFACE_NAME);
			
			ValidateTriggers();

			CheckForUpgradePre();
            // The third argument is value. At this point value still holds the user_location2 text
            // read above, because the reads after it do not assign value.
            start_isy(user, inp, value, log_value, false);
            
			RegisterStatusPage();
			// The thermostat page depends on GetNodes finding climate nodes at this moment. If it
			// finds none, the flag stays false and a later call can still register the page.
			RegisterThermostatPage();
			
			CheckForUpgrade();
			isy_logger.WriteEntry(NOTICE, "Verify device type configuration.");
			ResetDeviceInfo();

			// The handlers are attached after device info has been reset. After that, gIOEnabled
			// and plugin_status mark startup as finished.
			m_isy_info.node_subscribers += new NodeUpdate(ISYNotification);
			m_isy_info.change_subscribers += new NodeChange(ISYConfigChange);
			m_isy_info.trigger_subscribers += new TriggerEvent(ISYTriggerEvent);
			m_isy_info.update_subscribers += new UpdateEvent(ISYSystemEvent);
			
            gIOEnabled = true;
			plugin_status = 0;
            return "";
        }
		
		internal void RegisterStatusPage()
		{
			// The flag stops a second registration. If creation throws, the flag stays false, so
			// the next call tries again.
			if (StatusPageConfigured == false) {
				try 
				{
					statusWebPage status_page = new statusWebPage();
		            status_page.link = "hsisy_status";
		            status_page.linktext = "ISY Insteon Status";
					status_page.page_title = "ISY Insteon Plug-in Status";
					status_page.isy_url = m_isy_info.IPAddr;

		            this.StatusPageLink = status_page;
		            // The page object is kept in the StatusPageLink field, and that field itself
		            // is passed by reference to the host.
		            hs.RegisterLinkEx(ref this.StatusPageLink, IFACE_NAME);
					StatusPageConfigured = true;
				} catch (Exception e) {
					isy_logger.WriteEntry("Failed to create status page web object: " + e.Message);
				}
			}
		}
		
		
		internal void RegisterThermostatPage()
		{
			if (ThermostatPageConfigured == false) {
				if (m_isy_info.GetNodes(node.insteon_type_t.TYPE_CLIMATE, false).Length > 0) {
					ThermostatWebPage thermostat_page = new ThermostatWebPage();
					thermostat_page.link = "hsisy_thermostats";
					thermostat_page.linktext = "ISY Thermostats";
					thermostat_page.page_title = "ISY Thermostat Status";
					
					object oThermostat = (object)thermostat_page;
					hs.RegisterLinkEx(ref oThermostat, IFACE_NAME);
					ThermostatPageConfigured = true;
				}
			}
		}

		internal void GetFixUps()
		{
			string value;
			
			// Both flags are cleared on every call, so only the comparison below can turn
			// FixUpDeviceInfo on.
			FixUpDeviceInfo = false;
			FixUpProgramID = false;
			
            value = hs.GetINISetting("isy settings", "ISYInsteon Version", "0.0.0.0", "isy_settings.ini");
			isy_logger.WriteEntry(NOTICE, "INI file was last updated by version " + value + " of the ISYInsteon plug-in.");
			if (value != VERSION)
			{
				// Determine if changes in updated version of plug-in requires action to be taken on older device configurations
				string[] NowVersion = value.Split(new char[] {'.'});
				string[] ThisVersion = VERSION.Split(new char[] {'.'});
				
				int iNow, iThis;
				int.TryParse(NowVersion[2], out iNow);
				int.TryParse(NowVersion[3], out iThis);
				if ((iNow <= 3) && (iThis <= 2)) {
				}
				if (NowVersion[2] != ThisVersion[2])
				{
				}
				
				if (NowVersion[3] != ThisVersion[3])
				{
					FixUpDeviceInfo = true;
				}
				object o_version = VERSION;
				hs.SaveINISetting("isy settings", "ISYInsteon Version", ref o_version, "isy_settings.ini");
			}
			
			value = hs.GetINISetting("isy settings", "DeviceVersioning", "", "isy_settings.ini");
			isy_logger.WriteEntry(DEBUG, "Read Saved Device Version (" + value + ") from settings.");
			if (value != "")
			{
				// An empty value leaves DevicesNeedUpdate as it was. A non-numeric value throws,
				// and nothing in this method catches it.
				if (int.Parse(value) < DeviceVersion)
				{
					DevicesNeedUpdate = true;
				}
				else
				{
					DevicesNeedUpdate = false;
				}
			}
		}
			
		internal void CheckForUpgradePre()
		{
			if (FixUpProgramID) 
			{

			}
		}
		
		internal void CheckForUpgrade()
		{
			if (FixUpDeviceInfo)
			{
			}
		}

		/// <summary>
		/// Returns the stored delimiter text only when location_parsing is "1", and an empty string
		/// otherwise. The missing-key default "-" therefore also yields "". Unlike InitIO, this
		/// returns the whole string rather than its first character.
		/// </summary>
		internal static string LocationDelimiter()
		{
			string value;
			string d = "";
			value = hs.GetINISetting("isy settings", "location_parsing", "-", "isy_settings.ini");
			if (value == "1") 
			{
				d = hs.GetINISetting("isy settings", "location_delimiter", "", "isy_settings.ini");
			}
			return d;
		}

		public void ShutdownIO()
		{
		}
		
		internal void SetDeviceWrapper(string device, int value, int exmode)
		{
			// Only the low four bits of exmode choose the call, so 0x11 acts like 1. Mode 1 calls
			// SetDeviceValueEX with true, mode 2 calls it with false, and every other mode uses
			// plain SetDeviceValue.
			switch (exmode & 0x0F) 
			{
				case 1:
					hs.SetDeviceValueEX(device, value, true);
					break;
				case 2:
					hs.SetDeviceValueEX(device, value, false);
					break;
				default:
					hs.SetDeviceValue(device, value);
					break;
			}			
		}
		
		public void SetIOEx(DeviceClass dv, string housecode, string devicecode, short command, short brightness, short data1, short data2, string voice_command, string host)
		{
			int hs_ref = -1;
			node	nd;
			string c = "";
			int type;
			string str_param = "";
			string[] units;
			int p = -1;
			uint severity = DEBUG1;
			
			isy_logger.WriteEntry(severity, "In SetIOEx " + housecode + ", " + devicecode + ", " + command.ToString() + ", " + brightness.ToString()+ ", " + data1.ToString() + ", " + data2.ToString());
			// devicecode may join several units with '+'. For example, housecode "Q" with "1+2"
			// addresses devices "Q1" and "Q2" in order.
			units = devicecode.Split(new char[] {'+'});
			isy_logger.WriteEntry(DEBUG, "  Found " + units.Length + " devices");
			for (int uidx = 0; uidx < units.Length; uidx++) 
			{
				hs_ref = hs.GetDeviceRef(housecode + units[uidx]);
				dv = hs.GetDeviceByRef(hs_ref);
				if (dv == null) 
				{
					isy_logger.WriteEntry(ERROR, "Failed to access HomeSeer device record for " + housecode + units[uidx]);
					// A lookup failure returns from the whole method. Units later in the list are
					// skipped, and commands already sent for earlier units stay sent.
					return;
				}
				// The node is looked up first by HomeSeer reference and then by dv.iomisc. An
				// empty Name means that lookup found nothing.
				nd = m_isy_info.FindNodeByID(hs_ref);
		
				if (nd.Name == "") 
				{
					isy_logger.WriteEntry(WARNING, "ISY device mapping failure: No matching record for ID " + hs_ref.ToString() + " [" + dv.iomisc + "] (" + housecode + units[uidx] + ").");
					isy_logger.WriteEntry(WARNING, "  Verify that this HomeSeer device record is not ophaned.");
					
					nd = m_isy_info.FindNode(dv.iomisc);
					if (nd.Name == "") 
					{
						isy_logger.WriteEntry(ERROR, "ISY device mapping failure: No matching ISY device found for " + housecode + units[uidx] + "(" + hs_ref.ToString() + ")");
						return;
					}
				}
				
				// type matters only in the Set Value climate case, where 4 selects CLIMD.
				type = ParseCapability(dv.iomisc);
				
				// The level is converted from brightness before the switch. Commands that do not
				// assign p send this converted level.
				p = m_isy_info.Percent2Level(brightness);
				switch (command) 
				{
					case 0:	// All Units Off
						isy_logger.WriteEntry(WARNING, "ISY SetIO All Units Off command ignored.");
						return;
					case 1:	// All Lights On
						isy_logger.WriteEntry(WARNING, "ISY SetIO All Lights On command ignored.");
						return;
					case 2:	// Unit On
						isy_logger.WriteEntry(DEBUG, "SetIOEx: Unit On.");
						// Access-control nodes get SECMD with 1. Other nodes get DON, and a zero
						// level is replaced by the node's OnLevel. A scene's own HomeSeer device
						// is shown as 100 at once.
						if (nd.Category == node.insteon_type_t.TYPE_ACCESS_CONTROL)
						{
							c = "SECMD";
							p = 1; // Secure mode on
						} else {
							c = "DON";
							if (p == 0) p = nd.OnLevel;
						}
						if (nd.Category == node.insteon_type_t.TYPE_SCENE)
						{
							SetDeviceWrapper(dv.hc + dv.dc, 100, 1);
						}
						// This check runs last, so a non-dimmable device is sent 255 even after
						// the access-control branch set p to 1.
						if (dv.can_dim == false)
						{
							isy_logger.WriteEntry(DEBUG, "SetIOEx: Non-dimmable device level set to 255");
							p = 255;
						}
						break;
					case 3:	// Unit Off
						isy_logger.WriteEntry(DEBUG, "SetIOEx: Unit Off.");
						if (nd.Category == node.insteon_type_t.TYPE_ACCESS_CONTROL)
						{
							c = "SECMD";
							p = 0; // Secure mode off
						} else {
							c = "DOF";
						}
						if (nd.Category == node.insteon_type_t.TYPE_SCENE)
						{
							SetDeviceWrapper(dv.hc + dv.dc, 0, 1);
						}
						break;
					case 4:	// Unit Dim
						isy_logger.WriteEntry(DEBUG, "SetIOEx: Unit Dim.");
						c = "DON";				// No dim command to use regular on
					
						// There is no separate dim command, so DON carries the converted level.
						// Brightness 0 sends DOF instead.
						if (brightness == 0)
						{
							c = "DOF";			// Zero is off and does not work in dim command
						}
						break;
					case 5:	// Unit Bright
						isy_logger.WriteEntry(WARNING, "ISY SetIO Unit Bright command ignored.");
						return;
					case 6:	// All Lights Off
						isy_logger.WriteEntry(WARNING, "ISY SetIO All Lights Off command ignored.");
						return;
					case 7:	// Extended
						isy_logger.WriteEntry(WARNING, "ISY SetIO Extended Code command ignored.");
						return;
					case 8:	// Hail
						isy_logger.WriteEntry(WARNING, "ISY SetIO Hail Request command ignored.");
						return;
					case 9:	// Hail Acknowledge
						isy_logger.WriteEntry(WARNING, "ISY SetIO Hail Ack command ignored.");
						return;
					case 10: // Preset Dim 1
						isy_logger.WriteEntry(WARNING, "ISY SetIO Preset Dim 1 command ignored.");
						return;
					case 11: // Preset Dim 2
						isy_logger.WriteEntry(WARNING, "ISY SetIO Preset Dim 2 command ignored.");
						return;
					case 13: // Status on
						c = "DON";
						isy_logger.WriteEntry(DEBUG, "SetIOEx: Status On.");
						break;
					case 14: // Status off
						c = "DOF";
						isy_logger.WriteEntry(DEBUG, "SetIOEx: Status Off.");
						break;
					case 15: // Status request
						isy_logger.WriteEntry(WARNING, "ISY SetIO Status Request command ignored.");
						return;
					case 16: // Dim to off
						isy_logger.WriteEntry(WARNING, "ISY SetIO Dim To Off command ignored.");
						return;
					case 17:	// No Command
						isy_logger.WriteEntry(WARNING, "ISY SetIO No CMD command ignored.");
						return;
					case 18:	// Any Command
						isy_logger.WriteEntry(WARNING, "ISY SetIO Any CMD command ignored.");
						return;
					case 19:	// Set Value
						isy_logger.WriteEntry(DEBUG1, "SetIOEx: Value Set to " + brightness.ToString());
				
						switch (nd.Category) {
							case node.insteon_type_t.TYPE_PROGRAM:
								// Program values 21 and 22 run the Then branch, and 31 and 33 run
								// the Else branch. Any other value leaves c empty, so nothing is
								// sent for this unit.
								switch (brightness) {
									case 21:		// Run Then - Off on PLC
										c = "RunThen";
										break;
									case 22:		// Run Then - On On PLC 
										c = "RunThen";
										break;
									case 31:		// Run Else - Off on PLC
										c = "RunElse";
										break;
									case 33:		// Run Else - On on PLC
										c = "RunElse";
										break;
									default:
										isy_logger.WriteEntry(WARNING, "ISY SetIO unknown value for program status " + brightness.ToString());
										c = "";
										break;
								}
							break;
							case node.insteon_type_t.TYPE_CLIMATE:
								if (type == 4) {
									c = "CLIMD";
									// Climate mode and variable values pass the raw brightness,
									// not the converted percentage level.
									p = brightness;
								} else {
									c = "";		// Ignore any data attribute to nodes
								}
								break;
							case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
							case node.insteon_type_t.TYPE_STATE_VARIABLE:
								c = "SetVariable";
								p = brightness;
								break;
							default:
								c = "DON";
								if (brightness == 0)
								{
									c = "DOF";
								}
								break;
						}
						break;
					case 20:	// Value Increment
						switch (nd.Category) {
							case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
							break;
							case node.insteon_type_t.TYPE_STATE_VARIABLE:
							break;
						}
						isy_logger.WriteEntry(WARNING, "ISY SetIO Value Increment command ignored.");
						return;
					case 21:	// Set On
						isy_logger.WriteEntry(WARNING, "ISY SetIO Set On command ignored.");
						return;
					case 22:	// Set Off
						isy_logger.WriteEntry(WARNING, "ISY SetIO Set Off command ignored.");
						return;
					case 23:	// Set Any
						isy_logger.WriteEntry(WARNING, "ISY SetIO Set Any command ignored.");
						return;
					case 24:	// Value Decrement
						switch (nd.Category) {
							case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
							break;
							case node.insteon_type_t.TYPE_STATE_VARIABLE:
							break;
						}
						isy_logger.WriteEntry(WARNING, "ISY SetIO Value Decrement command ignored.");
						break;
					default:
						isy_logger.WriteEntry(ERROR, "ISY SetIO function unknown command " + command.ToString());
						return;
					}
                    str_param = p.ToString();
                    if (c != "")
                    {
                        // Program nodes have no on or off, so DON maps to RunThen and DOF maps to
                        // runElse.
                        if (nd.Category == node.insteon_type_t.TYPE_PROGRAM)
                        {
                            if (c == "DON")
                            {
                                c = "RunThen";
                            } else if (c == "DOF")
                            {
                                c = "runElse";
                            }
                        }
                        isy_logger.WriteEntry(DEBUG1, "Sending " + c + " to " + nd.Name);
                        try
                        {
                            m_isy_info.Control(ref nd, ref c, ref str_param);
                        } catch (Exception e)
                        {
                            isy_logger.WriteEntry(ERROR, "ISY control general failure.");
                            isy_logger.WriteEntry(ERROR, "  [" + e.Message + "]");
                        }

                        // A 200 ms pause follows each sent command, before the next unit in the
                        // list is handled.
                        System.Threading.Thread.Sleep(200);

                    } else {
                        isy_logger.WriteEntry(DEBUG1, "Ignoring device " + nd.Name);
                    }
			}
			isy_logger.WriteEntry(DEBUG1, "Exiting SetIOEx.");
		}
		
		public void SetIO(DeviceClass dv, string housecode, string devicecode, 
								short command, short brightness, short data1, short data2) 
		{
			// This overload only logs the command number and changes no device.
			isy_logger.WriteEntry(DEBUG, "In SetIO " + command.ToString());
		}
    }
}
