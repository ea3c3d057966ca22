/*
 * Connects an ISY controller to HomeSeer. It reacts to ISY program add, delete and rename notices
 * by changing HomeSeer devices, polls devices, and answers HomeSeer's thermostat interface from
 * the ISY thermostat nodes. Thermostat numbers are 1-based indexes into the array from
 * GetThermostatNodes. Thermostat set commands reset the shared CommandCompleteEvent, send a
 * Control request and then block until the event fires. A static list of house-code usage supplies
 * addresses for new devices. A static auto-reset event, an address slot and a waiter count pass
 * device-update notices between DeviceEventSet and DeviceEventWait.
 */
using Scheduler;
using Scheduler.Classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Web;
using ISYCommon;

namespace HSPI_ISYINSTEON
{
	public partial class HSPI : MarshalByRefObject
	{
		/// <summary>
		/// Handles system notifications from the ISY connection and branches on e.Reason. Any
		/// exception, including one from reading the INI delimiter, is logged together with the
		/// reason and is not passed on.
		/// </summary>
		private void ISYSystemEvent(System.Object sender, updateEventArgs e)
		{
			isy_logger.WriteEntry(HSPI.DEBUG1, "Received System Event notification.");
			try {
				// Read on every event, but only the add_program branch uses it.
				string location_delimiter = hs.GetINISetting("isy settings", "location_delimiter", "", "isy_settings.ini");
				// While the connection status is below 4, the notice is dropped without logging
				// anything.
				if (m_isy_info.CurrentConnectionStatus < 4) {

				} else {
					DeviceClass dc;
					string isy_var_name;
					object isy_var_value;
					string event_value;
					switch (e.Reason) {
						case "key_update":
							isy_logger.WriteEntry(HSPI.NOTICE, "Program key update");
							break;
						case "add_program":
							// The INI key is the node address with "_enabled" appended; after a
							// successful add its stored value is "true".
							isy_var_name = e.Node.Address + "_enabled";
							event_value = "true";
							// When auto-add is off, no device is created, no INI flag is written
							// and nothing is logged.
							if (HSPI.AutoAddToHomeSeer) {
								isy_logger.WriteEntry(HSPI.NOTICE, "Adding program " + e.Node.DisplayName(0));
								try {
									// hc_list.Unused() returns the first non A..P house code with
									// a free slot, or 0 when every tracked code is full.
									create_device(e.Node, 0, location_delimiter, hc_list.Unused());
									isy_var_value = (object)event_value;
									// The flag is saved only if create_device did not throw, so it
									// records only adds that succeeded.
									hs.SaveINISetting("isy settings", isy_var_name, ref isy_var_value, "isy_settings.ini");
								} catch {
									isy_logger.WriteEntry(HSPI.ERROR, "Add program device failed for " + e.Node.FullName);
								}
							}
							break;
						case "delete_program":
							isy_logger.WriteEntry(HSPI.NOTICE, "Deleting program " + e.Node.DisplayName(0));
							try {
								// The HomeSeer ref comes from the node's GetID(0). Any exception
								// from the lookup or the delete is reported as "No such program".
								dc = hs.GetDeviceByRef(e.Node.GetID(0));
								hs.DeleteDevice(dc.@ref);
							} catch {
								isy_logger.WriteEntry(HSPI.ERROR, "Delete program device failed: No such program " + e.Node.FullName);
							}
							break;
						case "rename_program":
							try {
								dc = hs.GetDeviceByRef(e.Node.GetID(0));
								// The rename is applied, and logged, only when the names differ.
								if (dc.Name != e.Node.DisplayName(0)) {
									isy_logger.WriteEntry(HSPI.NOTICE, "Renaming program " + dc.Name + " -> " + e.Node.DisplayName(0));
									dc.Name = e.Node.DisplayName(0);
								}
							} catch {
								isy_logger.WriteEntry(HSPI.ERROR, "Rename program device failed: No such program " + e.Node.FullName);
							}
							break;
						// Other reasons are ignored.
						default:
							break;
					}
				}
			} catch (Exception ex) {
				isy_logger.WriteEntry(ERROR, "ISY System Event failure (" + e.Reason + "): " + ex.Message);
			}
		}
		/// <summary>
		/// Polls one device. A negative id means "look it up by address", so the ref is resolved
		/// from hc + dc (e.g. "Q" + "5" gives "Q5"). The node's status is taken before and after an
		/// ISY query and compared. The method returns a debug string, not the device value.
		/// </summary>
		public string PollDevice(int id, string hc, string dc)
		{
			DeviceClass d;
			string current_value = "";
			node n;
			string dbg = "";
			int id_type = 0;
			if (id < 0) {
				id = hs.GetDeviceRef(hc + dc);
				d = hs.GetDeviceByRef(id);
			} else {
				d = hs.GetDeviceByRef(id);
			}
			// Nodes are found by HomeSeer ref. A node with an empty Name is treated as not found.
			n = m_isy_info.FindNodeByID(d.@ref);
			// The capability parsed from iomisc picks which status index is compared before and
			// after the query.
			id_type = ParseCapability(d.iomisc);
			if (n.Name != "") {
				isy_logger.WriteEntry(DEBUG, "Polling device " + n.Name);
				// The status is captured before querying, so that a query which changes nothing
				// can be marked unchanged.
				current_value = n.GetStatus(id_type);
				// Query takes the node by ref and may refresh its status in place, which the
				// comparison below depends on.
				if (m_isy_info.Query(ref n)) {
					dbg = n.ToString(id_type);
					if (n.GetStatus(id_type) == current_value) {
						dbg += "  - [unchanged]";
					}
				} else {
					// dbg is still empty here, so a failed query returns just "  - [not queried]".
					dbg += "  - [not queried]";
				}
				return dbg;
			}
			return "Failed to find device " + DeviceFullName(d);
		}

		#region "HelperFunctions"
		/// <summary>
		/// Mirrors an ISY scene level onto its HomeSeer device. Ids of 0 or below and unknown refs
		/// are ignored. The status graphic is chosen from the level: 0 gives 3, 255 gives 2, and
		/// any other level, e.g. 128, gives 4.
		/// </summary>
		private void SetSceneValue(int id, int level)
		{
			if (id > 0) {
				DeviceClass scene_device = hs.GetDeviceByRef(id);
				if (scene_device != null) {
					SetDeviceWrapper(scene_device.hc + scene_device.dc, level, 2); // Update, but don't pass back to ISY
					int keep_misc = scene_device.misc;		// Save MISC
					scene_device.misc &= ~0xC000;  // Temporarily remove standard insteon handling to avoid command loop
					// Update Status graphics
					if (level == 0) {
						hs.SetDeviceStatus(scene_device.hc + scene_device.dc, 3);
					} else if (level == 255) {
						hs.SetDeviceStatus(scene_device.hc + scene_device.dc, 2);
					} else {
						hs.SetDeviceStatus(scene_device.hc + scene_device.dc, 4);
					}
					scene_device.misc = keep_misc;								// Restore MISC
				}
			}
		}
		/// <summary>
		/// Translates a HomeSeer command number to an ISY command string. Only 13 ("DON"), 14
		/// ("DOF") and 19 ("DON") produce text. Every other number, including unlisted ones, yields
		/// "".
		/// </summary>
		private string HS_cmd_to_ISY(short command, node.insteon_type_t category)
		{
			// convert Homeseer commands to ISY equivalents
			string ret_str = "";
			switch (command) {
				// 'ALL OFF
				case 0:
					return "";
				// 'ALL ON
				case 1:
					ret_str = "";
					break;
				// 'BRIGHTEN
				case 2:
					return "";
				// 'DIM
				case 3:
					return "";
				// 'OFF
				case 4:
					return "";
				// 'ON
				case 5:
					ret_str = "";
					break;
				// 'BRIGHTEN 1 STEP
				case 6:
					ret_str = "";
					break;
				// 'DIM 1 STEP
				case 7:
					ret_str = "";
					break;
				// 'BRIGHTEN 1 HEARTBEAT
				case 8:
					// do nothing, insteon keypadlinc dimmer does not support brighten step
					ret_str = "";
					break;
				// 'DIM 1 HEARTBEAT
				case 9:
					// do nothing, insteon keypadlinc dimmer does not support dim step
					ret_str = "";
					break;
				// 'BRIGHTEN 1 SEC
				case 10:
					// do nothing, insteon keypadlinc dimmer does not support brighten step
					ret_str = "";
					break;
				// 'DIM 1 SEC
				case 11:
					// do nothing, insteon keypadlinc dimmer does not support dim step
					ret_str = "";
					break;
				// 'SCENE ON
				case 13:
					ret_str = "DON";
					break;
				// 'SCENE OFF
				case 14:
					ret_str = "DOF";
					break;
				// 'BEEP
				case 15:
					// do nothing, there is no support for pc speaker
					ret_str = "";
					break;
				// 'BRIGHTEN .5 SEC
				case 16:
					// do nothing, insteon keypadlinc dimmer does not support brighten step
					ret_str = "";
					break;
				// 'BRIGHTEN .25 SEC
				case 17:
					// do nothing, insteon keypadlinc dimmer does not support brighten step
					ret_str = "";
					break;
				// 'BRIGHTEN .2 SEC
				case 18:
					// do nothing, insteon keypadlinc dimmer does not support brighten step
					ret_str = "";
					break;
				// 'BRIGHTEN .1 SEC
				case 19:
					ret_str = "DON";
					break;
				// 'DIM .5 SEC
				case 20:
					// do nothing, insteon keypadlinc dimmer does not support dim step
					ret_str = "";
					break;
				// 'DIM .25 SEC
				case 21:
					// do nothing, insteon keypadlinc dimmer does not support dim step
					ret_str = "";
					break;
				// 'DIM .2 SEC
				case 22:
					// do nothing, insteon keypadlinc dimmer does not support dim step
					ret_str = "";
					break;
				// 'DIM .1 SEC
				case 23:
					// do nothing, insteon keypadlinc dimmer does not support dim step
					ret_str = "";
					break;
				// 'QUERY
				case 24:
					ret_str = "";
					break;
				default:
					ret_str = "";
					break;
			}

			// Cases 0, 2, 3 and 4 return before reaching this check, so only the other empty
			// results are logged as untranslatable.
			if (ret_str == "") {
				isy_logger.WriteEntry(ERROR, "ISY unable to translate command " + command.ToString() + ".");
			}
			return ret_str;
		}

		#endregion

		#region "Properties"
		/// <summary>
		/// Reads the address from the shared static m_isy_info object.
		/// </summary>
		internal static string ISYIPAddr {
			get { return m_isy_info.IPAddr; }
		}
		#endregion
		/// <summary>
		/// Builds one 7-element string array per ISY node, in index order. The fields are name,
		/// parent folder, folder, location, address, device type and the enabled flag as text. With
		/// no nodes the list is empty.
		/// </summary>
		internal static ArrayList NodeList()
		{
			int node_count;
			node n;
			int[] node_state;

			ArrayList ret = new ArrayList();
			node_count = m_isy_info.Count();
			for (int i = 0; i < node_count; i++) {
				string[] s = new string[7];
				n = m_isy_info.GetNodeByIndex(i);
				s[0] = n.Name;
				s[1] = n.ParentFolder;
				s[2] = n.Folder;
				s[3] = n.Location;
				s[4] = n.Address;
				s[5] = m_isy_info.DeviceType(n);
				s[6] = n.Enabled.ToString();
				ret.Add(s);
			}
			return ret;
		}
		/// <summary>
		/// Cleans a username or password. It trims the string, keeps at most the first 10
		/// characters, and drops each '&lt;', '&gt;', '/', ';' or '&amp;' with a warning for each
		/// one. The result is returned even when it is shorter than 3, which only logs an error.
		/// For example, "  ab&amp;cd " trims to "ab&amp;cd" and returns "abcd".
		/// </summary>
		private static string SanatizeInput(string s)
		{
			string re;
			char[] cs;
			char[] cn;
			int ci, i, j;

			i = 0;
			j = 0;
			re = s.Trim();
			ci = re.Length;
			if (ci > 10) {
				isy_logger.WriteEntry(HSPI.WARNING, "ISY initialization Username or Password string to long. Value is greater than 10 characters.");
				// Truncation limits the loop to 10 characters; the rest of the trimmed string is
				// never examined.
				ci = 10;
			}
			cs = re.ToCharArray();
			cn = new char[ci];
			for (int x = 0; x < ci; x += 1) {
				if (cs[x] == '<' || cs[x] == '>' || cs[x] == '/' || cs[x] == ';' || cs[x] == '&') {
					isy_logger.WriteEntry(HSPI.WARNING, "ISY initialization Username or Password string contains an illegal character.");
				} else {
					if (cs[x] >= '!' || cs[x] <= '~') {
						cn[j] = cs[x];
						j += 1;
					}
				}
			}
			// Only the first j slots of cn hold kept characters, so the string is built from
			// exactly those.
			re = new string(cn, 0, j);
			if (j < 3) {
				isy_logger.WriteEntry(HSPI.ERROR, "ISY initialization Username or Password string is too short.");
			}
			return re;
		}

		//**** Device Update Event Handling ****//
		internal void LogOutput(string msg)
		{
			// Writes straight to the HomeSeer log under the interface name, without going through
			// isy_logger's levels.
			hs.WriteLog(HSPI.IFACE_NAME, msg);
		}
		/// <summary>
		/// Blocks until DeviceEventSet posts this device, or gives up. It registers as a waiter by
		/// raising DeviceEventCount, which DeviceEventSet needs before it will post anything. It
		/// then makes up to 5 waits of 5 s each, about 25 s in all. The count is lowered on both
		/// exits.
		/// </summary>
		private void DeviceEventWait(string address, string device)
		{
			int cnt = 5;
			HSPI.DeviceEventCount += 1;
			while (cnt-- > 0) {
				// The wait's result is ignored, so after a timeout the slot is still checked as it
				// stands.
				HSPI.DeviceEvents.WaitOne(5000, false);
				// A match means the notice was for this device. The slot is cleared and the waiter
				// unregisters.
				if (HSPI.DeviceEventAddress == device) {
					HSPI.DeviceEventAddress = "";
					HSPI.DeviceEventCount -= 1;
					isy_logger.WriteEntry(HSPI.DEBUG, "--> Clearing " + device);
					return;
				}
				// Nope, not for me. Clear and wait
				isy_logger.WriteEntry(HSPI.DEBUG, "--> Waiting for notice on " + device);
				// A notice for another device is discarded so that the slot becomes empty and
				// DeviceEventSet can post the next one.
				HSPI.DeviceEventAddress = "";
			}
			HSPI.DeviceEventAddress = "";
			HSPI.DeviceEventCount -= 1;
			isy_logger.WriteEntry(HSPI.DEBUG, "--> Aborting wait for " + device);
		}
		/// <summary>
		/// Posts a device notice to waiters. It does this only while at least one waiter is
		/// registered. It tries 5 times, 100 ms apart (about 0.5 s), to find the slot empty, then
		/// writes the device and signals.
		/// </summary>
		private void DeviceEventSet(string address, string device)
		{
			if (DeviceEventCount > 0) {
				for (int cnt = 0; cnt < 5; cnt++) {
					// Wait for channel to be available
					if (HSPI.DeviceEventAddress == "") {
						HSPI.DeviceEventAddress = device;
						isy_logger.WriteEntry(HSPI.DEBUG, "--> Sending notice for " + DeviceEventAddress);
						// The auto-reset event releases one waiting thread per Set.
						HSPI.DeviceEvents.Set();
						return;
					} else {
						isy_logger.WriteEntry(HSPI.DEBUG, "--> Waiting for " + DeviceEventAddress + " to be cleard.");
						System.Threading.Thread.Sleep(100);
					}
				}
			}
			// Reached when there is no waiter or the slot stayed busy. Clearing it discards any
			// notice still pending there.
			HSPI.DeviceEventAddress = "";
		}

		#region "Thermostat Functions"
		/// <summary>
		/// HomeSeer thermostat number n refers to thermostats[n-1] throughout this region.
		/// </summary>
		public short NThermostats()
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__NThermostats() Enter");
			return (short)thermostats.Length;
		}
		/// <summary>
		/// Each thermostat reports a single sensor, and the sensor argument of the other methods is
		/// not used to pick a value.
		/// </summary>
		public short NTemps(int thermostat)
		{
			isy_logger.WriteEntry(DEBUG1, "__NTemps() Enter");
			return 1;
		}
		/// <summary>
		/// A number above the thermostat count returns "".
		/// </summary>
		public string ThermName(int thermostat)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__ThermName() Enter");
			if (thermostat <= thermostats.Length) {
				return thermostats[thermostat-1].Name;
			}
			return "";
		}
		public string ThermLoc(int thermostat)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__ThermLoc() Enter");
			if (thermostat <= thermostats.Length) {
				return thermostats[thermostat - 1].Location;
			}
			return "";
		}
		/// <summary>
		/// A fixed 2 is reported for every thermostat.
		/// </summary>
		public short NumSetbacks(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__NumSetbacks() Enter -> 2");
			return 2;
		}
		/// <summary>
		/// This and the other one-argument overloads forward with sensor 1.
		/// </summary>
		public short NumSetbacks(int thermostat)
		{
			return NumSetbacks(thermostat, 1);
		}
		public bool SupportsStat(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsStat() Enter -> true");
			return true;	//HS thermostats need this (I think that dimmer class would need override in the virtual functions)
		}
		public bool SupportsStat(int thermostat)
		{
			return SupportsStat(thermostat, 1);
		}
		public bool SupportsCoolSet(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsCoolSet() Enter -> true");
			return true;	// support for cooling temperature set points
		}
		public bool SupportsCoolSet(int thermostat)
		{
			return SupportsCoolSet(thermostat, 1);
		}
		public bool SupportsDirect(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsDirect() Enter -> true");
			return true;	// support for directly setting the temperature
		}
		public bool SupportsDirect(int thermostat)
		{
			return SupportsDirect(thermostat, 1);
		}
		/// <summary>
		/// Hold is reported unsupported, which matches CmdSetHold sending nothing.
		/// </summary>
		public bool SupportsHold(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsHold() Enter -> false");
			return false;	// Insteon thermostat does not support locking the thermostat
		}
		public bool SupportsHold(int thermostat)
		{
			return SupportsHold(thermostat, 1);
		}
		/// <summary>
		/// Hold override is reported unsupported for every thermostat.
		/// </summary>
		public bool SupportsHoldOverride(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsHoldOverride() Enter -> false");
			return false;
		}
		public bool SupportsHoldOverride(int thermostat)
		{
			return SupportsHoldOverride(thermostat, 1);
		}
		/// <summary>
		/// Auxiliary heat is reported unsupported.
		/// </summary>
		public bool SupportsAux(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsAux() Enter -> false");
			// auxillary heat?? Insteon device doesn't support it
			return false;
		}
		public bool SupportsAux(int thermostat)
		{
			return SupportsAux(thermostat, 1);
		}
		public bool SupportsOperating(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__SupportsOperating() Enter -> true");
			// The Insteon thermostat device does support knowledge of being heating or cooling state
			return true;
		}
		public bool SupportsOperating(int thermostat)
		{
			return SupportsOperating(thermostat, 1);
		}

		/// <summary>
		/// Returns the node's Value(0) as a whole-number double. Numbers past the count return 0.0.
		/// </summary>
		public double GetTemp(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetTemp(" + thermostat.ToString() + ") Enter");
			if (thermostat <= thermostats.Length) {
				int temp =  thermostats[thermostat - 1].Value(0);	// ISY should be returning value as is (old code did some conversion for value)
				return temp;
			}
			return 0.0;
		}
		public double GetTemp(int thermostat)
		{
			isy_logger.WriteEntry(DEBUG1, "__GetTemp(" + thermostat.ToString() + ") Enter 1 parameter");
			return GetTemp(thermostat, 1);
		}
		/// <summary>
		/// Returns the node's Humidity, or 0 for numbers past the count. The one-argument overload
		/// widens it to double.
		/// </summary>
		public int GetHumidity(int thermostat,int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetHumidity(" + thermostat.ToString() + ") Enter");
			if (thermostat <= thermostats.Length) {
				return thermostats[thermostat - 1].Humidity;
			}
			return 0;
		}
		public double GetHumidity(int thermostat)
		{
			return GetHumidity(thermostat, 1);
		}
		/// <summary>
		/// Returns the node's HeatSetPoint as a double, or 0.0 for numbers past the count.
		/// </summary>
		public double GetHeatSet(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetHeatSet(" + thermostat.ToString() + ") Enter");
			if (thermostat <= thermostats.Length) {
				return (double)thermostats[thermostat - 1].Thermostat.HeatSetPoint;
			}
			return 0.0;
		}
		public double GetHeatSet(int thermostat)
		{
			return GetHeatSet(thermostat, 1);
		}
		/// <summary>
		/// Reads CoolSetPoint from thermostats[n-1].
		/// </summary>
		public double GetCoolSet(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetCoolSet(" + thermostat.ToString() + ") Enter");
			return (double)thermostats[thermostat - 1].Thermostat.CoolSetPoint;
		}
		public double GetCoolSet(int thermostat)
		{
			return GetCoolSet(thermostat, 1);
		}
		/// <summary>
		/// Maps the ISY thermostat mode onto HomeSeer's set mode. 1 and 6 map to Heat, 2 and 7 to
		/// Cool, 3 and 5 to Auto, and 0, 4 and any other value to Off. For example, ISY mode 6
		/// reports Heat.
		/// </summary>
		public short GetModeSet(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetModeSet(" + thermostat.ToString() + ") Enter");
			if (thermostat <= thermostats.Length) {
				switch ( thermostats[thermostat-1].ThermostatMode ) {
					case 0:
						return (int)THERM_IsmHEATCOOL.Off;
					case 1:
						return (int)THERM_IsmHEATCOOL.Heat;		// Isy 1 == Heat
					case 2:
						return (int)THERM_IsmHEATCOOL.Cool;		// Isy 2 == Cool
					case 3:
						return (int)THERM_IsmHEATCOOL.Auto;		// Isy 3 == Auto
					case 5:
						return (int)THERM_IsmHEATCOOL.Auto;		// Isy 5 == Program Mode Auto, don't care, cool, heat, or program
					case 6:
						return (int)THERM_IsmHEATCOOL.Heat;		// Isy 6 == Program Mode Heat, don't care, show as heat to be safe
					case 7:
						return (int)THERM_IsmHEATCOOL.Cool;		// Isy 7 == Program Mode Cool, don't care, show as cool to be safe
					default:
						return (int)THERM_IsmHEATCOOL.Off;		// Undefined - return "off"
				}
			}
			return (int)THERM_IsmHEATCOOL.Off;
		}
		public short GetModeSet(int thermostat)
		{
			return GetModeSet(thermostat, 1);
		}
		/// <summary>
		/// ISY fan value 7 reports On. 8 and any other value report Auto. This is the inverse of
		/// CmdSetFan, which sends "7" for HomeSeer mode 1 and "8" otherwise.
		/// </summary>
		public short GetFanMode(int thermostat,int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetFanMode(" + thermostat.ToString() + ") Enter");
			if (thermostat <= thermostats.Length) {
				if (thermostats[thermostat - 1].FanMode == 8) {
					
					return (int)THERM_IsmFAN.Auto;
				} else if (thermostats[thermostat - 1].FanMode == 7) {
					
					return (int)THERM_IsmFAN.On;
				} else {
					return (int)THERM_IsmFAN.Auto;
				}
			}
			return (int)THERM_IsmFAN.Auto; // auto or on
		}
		public short GetFanMode(int thermostat)
		{
			return GetFanMode(thermostat, 1);
		}
		/// <summary>
		/// Reports the same value as GetFanMode, i.e. the fan setting.
		/// </summary>
		public short CurrentFan(int thermostat)
		{
			isy_logger.WriteEntry("******** In CurrentFan");
			return GetFanMode(thermostat);
		}
		public short CurrentFan(int thermostat, int sensor)
		{
			isy_logger.WriteEntry("******** In CurrentFan");
			return GetFanMode(thermostat,sensor);
		}
		/// <summary>
		/// Always reports TL_CYCLE, whatever the thermostat.
		/// </summary>
		public short GetHoldMode(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetHoldMode(" + thermostat.ToString() + ") Enter");
			return (int)THERM_IsmTL.TL_CYCLE;
		}
		public short GetHoldMode(int thermostat)
		{
			return GetHoldMode(thermostat, 1);
		}
		/// <summary>
		/// In Auto (3) or program Auto (5), the reported mode comes from HeatCoolState: 1 gives H,
		/// 2 gives C, anything else gives OFF. In other modes a nonzero HeatCoolState returns the
		/// raw ISY mode number, so mode 1 while running returns 1. A zero HeatCoolState gives OFF.
		/// </summary>
		public short GetCurrentMode(int thermostat, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(DEBUG1, "__GetCurrentMode(" + thermostat.ToString() + ") Enter");
			if (thermostat <= thermostats.Length) {
				node t = thermostats[thermostat - 1];

				if (t.ThermostatMode == 3 || t.ThermostatMode == 5 ) {
					if (t.Thermostat.HeatCoolState == 1) {
						return (int)THERM_IsmHG.H;
					} else if (t.Thermostat.HeatCoolState == 2) {
						return (int)THERM_IsmHG.C;
					} else {
						return (int)THERM_IsmHG.OFF;
					}
				} else {
					if (t.Thermostat.HeatCoolState != 0) {
						return (short)t.ThermostatMode;	// not Auto, Program Auto - other modes match up with Insteon
					} else {
						return (int)THERM_IsmHG.OFF;
					}
				}
			}
			return (int)THERM_IsmHG.OFF;
		}
		public short GetCurrentMode(int thermostat)
		{
			return GetCurrentMode(thermostat,1);
		}
		/// <summary>
		/// The thermostat counts as operating whenever HeatCoolState is nonzero. Numbers past the
		/// count give false.
		/// </summary>
		public bool GetOperating(int thermostat,int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			if (thermostat <= thermostats.Length) {
				isy_logger.WriteEntry(DEBUG1, "__GetOperating(" + thermostat.ToString() + ") Enter");
				if (thermostats[thermostat - 1].Thermostat.HeatCoolState == 0) {
					return false;
				} else {
					return true;
				}
			} else {
				return false;
			}
		}
		public bool GetOperating(int thermostat)
		{
			return GetOperating(thermostat,1);
		}
		/// <summary>
		/// Same result as GetOperating.
		/// </summary>
		public bool IsOperating(int thermostat)
		{
			isy_logger.WriteEntry("******** In IsOperating");
			return GetOperating(thermostat);
		}
		public bool IsOperating(int thermostat, int sensor)
		{
			isy_logger.WriteEntry("******** In IsOperating");
			return GetOperating(thermostat, sensor);
		}

		/// <summary>
		/// Sends the heat setpoint as property CLISPH. The value is temp.ToString() in the current
		/// culture, so 68.5 is sent as "68.5" where the decimal separator is a period. The result
		/// is always 0, whether or not the completion arrived within 15 s.
		/// </summary>
		public short CmdSetHeat(int thermostat, double temp, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			string prop = "CLISPH";
			isy_logger.WriteEntry(HSPI.DEBUG1, "__CmdSetHeat() Enter");

			string value = temp.ToString();
			if (thermostat <= thermostats.Length) {
				// The reset must come before Control, so that a completion left over from an
				// earlier command cannot end this wait early.
				m_isy_info.CommandCompleteEvent.Reset();
				m_isy_info.Control(ref thermostats[thermostat - 1], ref prop, ref value);
				m_isy_info.CommandCompleteEvent.WaitOne(15000, false);	// Wait for notice from isy event handling that the command is finished
			} else {
				isy_logger.WriteEntry(HSPI.ERROR, "CmdSetHeat: Called with invalid thermostat number " + thermostat.ToString());
			}
			return 0;
		}
		public short CmdSetHeat(int thermostat, double temp)
		{
			return CmdSetHeat(thermostat, temp, 1);
		}
		/// <summary>
		/// Same sequence as CmdSetHeat, but with property CLISPC for the cool setpoint.
		/// </summary>
		public short CmdSetCool(int thermostat, double temp, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			string prop = "CLISPC";
			isy_logger.WriteEntry(HSPI.DEBUG1, "__CmdSetCool() Enter");
			string value = temp.ToString();
			if (thermostat <= thermostats.Length) {
				m_isy_info.CommandCompleteEvent.Reset();
				m_isy_info.Control(ref thermostats[thermostat-1], ref prop, ref value);
				m_isy_info.CommandCompleteEvent.WaitOne(15000, false);	// Wait for notice from isy event handling that the command is finished
			} else {
				isy_logger.WriteEntry(HSPI.ERROR, "CmdSetCool: Called with invalid thermostat number " + thermostat.ToString());
			}
			return 0;
		}
		public short CmdSetCool(int thermostat, double temp)
		{
			return CmdSetCool(thermostat,temp,1);
		}
		/// <summary>
		/// Sends the mode as property CLIMD. HomeSeer modes 0 to 3 and 5 to 7 are sent as the same
		/// digit; 4 and any other number send "0". The wait result is stored but the method still
		/// returns 0.
		/// </summary>
		public short CmdSetMode(int thermostat, int mode, int sensor)
		{
			bool result;
			node[] thermostats = m_isy_info.GetThermostatNodes();
			string prop = "CLIMD";
			isy_logger.WriteEntry(HSPI.DEBUG1, "__CmdSetMode() Enter");
			string value;
			switch (mode) {
				case 0:     //off
					value = "0";
					break;
				case 1:     //"heat":
					value = "1";
					break;
				case 2:     // "cool":
					value = "2";
					break;
				case 3:     // auto
					value = "3";
					break;
				case 5:     // auto
					value = "5";
					break;
				case 6:     // auto
					value = "6";
					break;
				case 7:     // auto
					value = "7";
					break;
				default:    // unknown/not supported
					value = "0";
					break;
			}
			if (thermostat <= thermostats.Length) {
				m_isy_info.CommandCompleteEvent.Reset();
				m_isy_info.Control(ref thermostats[thermostat - 1], ref prop, ref value);
				result = m_isy_info.CommandCompleteEvent.WaitOne(15000, false);	// Wait for notice from isy event handling that the command is finished
			} else {
				isy_logger.WriteEntry(HSPI.ERROR, "CmdSetMode: Called with invalid thermostat number " + thermostat.ToString());
			}

			return 0;
		}
		public short CmdSetMode(int thermostat, int mode)
		{
			return CmdSetMode(thermostat, mode, 1);
		}
		/// <summary>
		/// Sends the fan setting as property CLIFS. Mode 1 sends "7"; 0 and every other mode send
		/// "8", the values GetFanMode reads back.
		/// </summary>
		public short CmdSetFan(int thermostat, int mode, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			string prop = "CLIFS";
			isy_logger.WriteEntry(HSPI.DEBUG1, "__CmdSetFan() Enter");

			string value;
			switch (mode) {
				case 0:     // auto
					value = "8";
					break;
				case 1:
					value = "7";
					break;
				default:    // auto
					value = "8";
					break;
			}
			if (thermostat <= thermostats.Length) {
				m_isy_info.CommandCompleteEvent.Reset();
				m_isy_info.Control(ref thermostats[thermostat-1], ref prop, ref value);
				m_isy_info.CommandCompleteEvent.WaitOne(15000, false);	// Wait for notice from isy event handling that the command is finished
			} else {
				isy_logger.WriteEntry(HSPI.ERROR, "CmdSetFan: Called with invalid thermostat number " + thermostat.ToString());
			}
			return 0;
		}
		public short CmdSetFan(int thermostat, int mode)
		{
			return CmdSetFan(thermostat, mode, 1);
		}
		/// <summary>
		/// Accepts the call and returns 0 without sending any command.
		/// </summary>
		public short CmdSetHold(int thermostat, int mode, int sensor)
		{
			node[] thermostats = m_isy_info.GetThermostatNodes();
			isy_logger.WriteEntry(HSPI.DEBUG1, "__CmdSetHold() Enter");
			if (thermostat <= thermostats.Length) {
				// thermostat does not have hold function
			}
			return 0;
		}
		public short CmdSetHold(int thermostat, int mode)
		{
			return CmdSetHold(thermostat, mode, 1);
		}
		#endregion
		private static SortedDictionary<string, int> DStatsCount = new SortedDictionary<string, int>();
		private static Dictionary<string, string> DStatsType = new Dictionary<string, string>();
		
		//	*** Configuration parameters: ***
		internal static string VERSION = "n/a";
		internal static DateTime expire = new DateTime(2010, 8, 15, 1, 0, 0, 0);
		private static string username = "";
		private static string password = "";
		private static int scene_device_activated = 0;
		private static int DeviceVersion = 3;
		private static int FileVersion = 0;
		private static bool DevicesNeedUpdate = false;
		private static short plugin_status = 2;
		private static bool m_auto_add_devices = true;
		private static int m_debug_level = 1;
		//	********************************
		private static class hc_list
		{
			// where hc = ascii character of HC
			// count = number of device codes (dc) used
			private class hcs
			{
				/// <summary>
				/// hcs is a class, so the entries in hclist are references. Changing st changes the
				/// stored entry, and the write-back in Increment stores the same object again.
				/// </summary>
				internal short hc;
				internal short count;
			}

			/// <summary>
			/// Init must run before any other hc_list method, since each one reads hclist.
			/// </summary>
			internal static ArrayList hclist;
			internal static void Init()
			{
				hclist = new ArrayList();
			}
			/// <summary>
			/// Counts one more used device code for a house code. A linear search raises the count
			/// on a match; otherwise a new entry with count 1 is appended and logged.
			/// </summary>
			internal static void Increment(short new_hc)
			{
				short i = 0;
				while (i < hclist.Count) {
					hcs st = (hcs)hclist[i];
					if (st.hc == new_hc) {
						st.count++;
						hclist[i] = st;
						return;
					}
					i++;
				}
				hcs l = new hcs();
				l.hc = new_hc;
				l.count = 1;
				hclist.Add(l);
				isy_logger.WriteEntry(NOTICE, "Adding new HC, " + new_hc.ToString() + ", to list.");
			}
			// Find the first available device address
			internal static short Unused()
			{
				// The first pass trusts the cached counts and returns the first house code outside
				// 'A'..'P' with fewer than 99 used codes. The second pass recounts each such code
				// by probing addresses 1 to 99 and stores the fresh count. For example, a 'Q'
				// cached at 99 with three devices since deleted recounts to 96 and is returned.
				// The result is 0 when none has room.
				short i = 0;
				while (i < hclist.Count) {
					hcs hcstate = (hcs)hclist[i];
					// House codes 'A' to 'P' are never handed out by this method.
					if (hcstate.hc < 'A' || hcstate.hc > 'P') {
						if (hcstate.count < 99) {
							return hcstate.hc;
						}
					}
					i++;
				}
				i = 0;
				while (i < hclist.Count) {
					hcs hcstate = (hcs)hclist[i];
					if (hcstate.hc < 'A' || hcstate.hc > 'P') {
						hcstate.count = 0;
						for (short j = 1; j <= 99; j++) {
							if (hs.DeviceExistsRef(((char)hcstate.hc).ToString() + j.ToString()) != -1) {
								hcstate.count++;
							}
						}
						if (hcstate.count < 99) {
							return hcstate.hc;
						}
					}
					i++;
				}
				return 0;
			}
			/// <summary>
			/// Debug dump that logs each house code's cached count and the lookup result for all 99
			/// device codes.
			/// </summary>
			internal static void List()
			{
				short i = 0;
				long dc;
				while (i < hclist.Count) {
					hcs hcstate = (hcs)hclist[i];
					isy_logger.WriteEntry(DEBUG1, "HC " + hcstate.hc.ToString() + " (" + ((char)hcstate.hc).ToString() + ") has " + hcstate.count.ToString() + " items.");
					int j = 1;
					while (j <= 99) {
						dc = hs.DeviceExistsRef(((char)hcstate.hc).ToString() + j.ToString());
						isy_logger.WriteEntry(DEBUG1, "   DC " + j.ToString("##") + " is " + dc.ToString());
						j++;
					}
					i++;
				}
			}
			/// <summary>
			/// Returns the first device code from 1 to 99 with no existing device at that house
			/// code, and bumps the cached count. For example, with Q1 and Q2 taken it returns 3. A
			/// full house code returns 0 and leaves the count unchanged.
			/// </summary>
			internal static short UnusedDC(short hc)
			{
				long ret;
				for (short i = 1; i <= 99; i++) {
					ret = hs.DeviceExistsRef(((char)hc).ToString() + i.ToString());
					if (ret == -1) {
						Increment(hc);
						return i;
					}
				}
				return 0;
			}
		}

		internal static string Location = "0";
		internal static string Location2 = "0";
		internal static string TypeDescriptions = "Short";
		/// <summary>
		/// Severity codes passed to isy_logger.WriteEntry, from ERROR down to DUMP.
		/// </summary>
		private static uint ERROR = 0x0101;
		private static uint WARNING = 0x0102;
		private static uint NOTICE = 0x0104;
		private static uint DEBUG1 = 0x0105;
		private static uint DEBUG = 0x0106;
		private static uint DUMP = 0x0108;
		/// <summary>
		/// The event starts unsignalled. Together with DeviceEventAddress and DeviceEventCount it
		/// forms the handoff between DeviceEventSet and DeviceEventWait.
		/// </summary>
		private static System.Threading.EventWaitHandle DeviceEvents = new System.Threading.EventWaitHandle(false, EventResetMode.AutoReset);
		private static string DeviceEventAddress = "";
		private static int DeviceEventCount = 0;
		//*******************
		internal static class ConditionStates
		{
			/// <summary>
			/// Maps condition states 1 to 40 to display phrases. Any other number returns "state N
			/// is unknown.".
			/// </summary>
			internal static string StateString(int state)
			{
				switch (state) {
					case 1:
						return "is OFF";
					case 2:
						return "is DIM";
					case 3:
						return "is ON";
					case 4:
						return "has been OFF for exactly";
					case 5:
						return "has been DIM for exactly";
					case 6:
						return "has been ON for exactly";
					case 7:
						return "changed to OFF";
					case 8:
						return "changed to DIM";
					case 9:
						return "changed to ON";
					case 10:
						return "has been OFF for at least";
					case 11:
						return "has been DIM for at least";
					case 12:
						return "has been ON for at least";
					case 13:
						return "value equals";
					case 14:
						return "value does not equal";
					case 15:
						return "value is within range";
					case 16:
						return "temperature is at least";
					case 17:
						return "temperature is at most";
					case 18:
						return "humidity is at least";
					case 19:
						return "humidity is at most";
					case 20:
						return "heat setpoint is at least";
					case 21:
						return "heat setpoint is at most";
					case 22:
						return "cool setpoint is at least";
					case 23:
						return "cool setpoint is at most";
					case 24:
						return "mode has been heat for at least";
					case 25:
						return "mode has been cool for at least";
					case 26:
						return "mode has been off for at least";
					case 27:
						return "mode is";
					case 28:
						return "fan mode is";
					case 29:
						return "is Low";
					case 30:
						return "is Medium";
					case 31:
						return "is High";
					case 32:
						return "has been Low for exactly";
					case 33:
						return "has been is Medium for exactly";
					case 34:
						return "has been is High for exactly";
					case 35:
						return "changed to Low";
					case 36:
						return "changed to Medium";
					case 37:
						return "changed to High";
					case 38:
						return "has been Low for at least";
					case 39:
						return "has been is Medium for at least";
					case 40:
						return "has been is High for at least";
					default:
						return "state " + state.ToString() + " is unknown.";
				}
			}
		}
		internal static partial class ConditionDimmers
		{
			private static string s_address;
			private static string s_level;
			/// <summary>
			/// Stores the device and minutes values from a form and marks which state option is
			/// selected. Exactly the entry whose index equals the parsed state gets the selected
			/// attribute, across indexes 0 to CA_THERM-1. A state at or above CA_THERM selects
			/// none.
			/// </summary>
			internal static void SetValues(Dictionary<string, string> data)
			{
				string st_state;
				int st = 0;

				// A missing key sets the out value to null. For a missing or non-numeric state,
				// int.TryParse leaves st at 0, so option 0 ends up selected.
				data.TryGetValue("device", out s_address);
				data.TryGetValue("state", out st_state);
				data.TryGetValue("minutes", out s_level);
				int.TryParse(st_state, out st);
				for (int i = 0; i < CA_THERM; i++) {
					if (i == st) {
						s_checked[i] = " selected=\"yes\"";
					} else {
						s_checked[i] = "";
					}
				}
			}
		}
	}
}
