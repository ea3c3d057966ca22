/*
 * Builds and refreshes HomeSeer device records for ISY nodes and runs the plugin's connection
 * lifecycle. start_isy connects through m_isy_info and, once the connection status is high enough,
 * revalidates devices using the location delimiter. Pause and Resume toggle the shared PauseResume
 * flag, and Resume repeats that validation. setup_device writes a node's name, type string,
 * buttons and value/label table into a DeviceClass, and stores "address::capability" in iomisc.
 * UpdateHomeSeerRecord later reads that iomisc back to find the node and capability, pushes the
 * node's value, and uses SetDeviceString to turn the value into a label from the same table.
 */
using System;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;
using Scheduler;
using ISYCommon;
using Scheduler.Classes;

namespace HSPI_ISYINSTEON
{
	public partial class HSPI : MarshalByRefObject
	{
		/// <summary>
		/// Syncs one HomeSeer device with one capability of an ISY node. Name, location and type
		/// string are refreshed on every call; interface, flags, buttons, value labels and initial
		/// value are rebuilt only for a new device or when DevicesNeedUpdate is set. Value tables
		/// are strings where char 1 separates entries and char 2 separates a label from its number.
		/// For example, "Off",2,"0",1,"On",2,"255" maps 0 to Off and 255 to On.
		/// </summary>
		static void setup_device(
			ref DeviceClass dv,
			node a_node,
			int capability,
			string delim,
			bool new_device)
		{
			bool isdimmable;
			bool usegraphics = false;

			string vals = "";
			string old_dispref = "";
			int value;

			// The converted name is written back into the node, so callers see the changed name
			// after this returns.
			a_node.Name = ConvertName(a_node.Name);

			// The comparison uses DisplayName for the given capability rather than the bare node
			// name, so the expected device name depends on which capability is being set up.
			if (dv.Name != a_node.DisplayName(capability))
			{
				isy_logger.WriteEntry(WARNING, "HomeSeer/ISY device name differ.");
				isy_logger.WriteEntry(WARNING, "   Updating " + DeviceFullName(dv) + " to " + a_node.FullName);
				dv.Name = a_node.DisplayName(capability);
			}
			// Both forms of the location are set before the early return, so location changes
			// reach existing devices even when no full update is requested.
			SetLocation(a_node, false, capability);
			SetLocation(a_node, true, capability);

			// The long_names INI setting picks where the type string comes from. "1" uses the
			// node's own DeviceString; any other value, including a missing setting returned as
			// "", uses the DeviceType lookup on the ISY info object.
			old_dispref = hs.GetINISetting("isy settings","long_names","","isy_settings.ini");
			if (old_dispref == "1")
			{
				if (dv.dev_type_string != a_node.DeviceString())
				{
					dv.dev_type_string = a_node.DeviceString();
				}
			}
			else
			{
				if (dv.dev_type_string != m_isy_info.DeviceType(a_node))
				{
					dv.dev_type_string = m_isy_info.DeviceType(a_node);
				}

			}

			// Everything below rewrites the device's configuration. Existing devices skip it
			// unless the global DevicesNeedUpdate flag is set.
			if (!(DevicesNeedUpdate || new_device))
			{
				return;
			}

			dv.@interface = IFACE_NAME;

			dv.status_support = true;
			// Masks misc with a fixed bit pattern so only those bits survive from the previous
			// setup. The category switch then ORs in its own bits, or in some cases overwrites
			// misc outright.
			dv.misc = dv.misc & 133032;
			// UpdateHomeSeerRecord passes this key to FindNode and ParseCapability. For example,
			// capability 3 on a node at address A gives "A::3".
			dv.iomisc = a_node.Address + "::" + capability.ToString();
			// Buttons are cleared before the switch so categories that build a button string start
			// empty; Toggle buttons are added separately through DeviceButtonAdd.
			dv.buttons = "";

			isy_logger.WriteEntry(DEBUG, "Device " + a_node.Name + "(" + a_node.Address + ") is type " + a_node.Category);

			// Each category sets can_dim, iotype, misc bits, buttons and the value table together.
			// The iotype chosen here also decides the initial status string for a new device
			// further down.
			switch (a_node.Category)
			{
				case node.insteon_type_t.TYPE_DIMMER:
					dv.can_dim = true; 
					dv.misc = dv.misc | 8192;
					isdimmable = true;
					dv.iotype = 1;
					hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					break;
				case node.insteon_type_t.TYPE_FAN_SWITCH:
					// A fan node that isKPLoad accepts is set up like a dimmer. Otherwise it
					// becomes a four-speed device with fixed levels 0, 25, 75 and 100, and misc is
					// reset to 0 instead of keeping the masked bits.
					if (isKPLoad(a_node))
					{
						dv.can_dim = true; 
						dv.misc = dv.misc | 8192;
						isdimmable = true;
						dv.iotype = 1;
						hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					}
					else
					{
						dv.can_dim = false; 
						dv.iotype = 4;

						dv.misc = 0;
						isdimmable = false;
						dv.buttons = IFACE_NAME + 
							(char)2 + "Off";
						dv.buttons = dv.buttons + (char)1 + IFACE_NAME + 
							(char)2 + "Low";
						dv.buttons = dv.buttons + (char)1 + IFACE_NAME + 
							(char)2 + "Med";
						dv.buttons = dv.buttons + (char)1 + IFACE_NAME + 
							(char)2 + "High";	
						vals = "Off" + (char)2 + "0";
						vals = vals + (char)1 + "Low" + (char)2 + "25";
						vals = vals + (char)1 + "Med" + (char)2 + "75";
						vals = vals + (char)1 + "High" + (char)2 + "100";
					}
					break;
				case node.insteon_type_t.TYPE_RELAY:
					dv.can_dim = false;
					dv.iotype = 1;

					dv.misc = dv.misc | 65536;
					isdimmable = false;
					hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					break;

				case node.insteon_type_t.TYPE_SCENE:
					dv.can_dim = false;
					dv.iotype = 1;

					dv.misc = dv.misc | 256;
					vals = "Off" + (char)2 + "0";
					vals = vals + (char)1 + "On" + (char)2 + "100";
					dv.buttons = IFACE_NAME + (char)2 + "On";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Off";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Bright";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Dim";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Toggle";
					isdimmable = false;
					break;

				case node.insteon_type_t.TYPE_ENERGY_MGMT:
					dv.can_dim = false;
					dv.iotype = 1;

					dv.misc = dv.misc | 65536;
					hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					isdimmable = true;
					break;

				case node.insteon_type_t.TYPE_CONTROLLER:
				case node.insteon_type_t.TYPE_BRIDGE:
				case node.insteon_type_t.TYPE_SENSOR:
				case node.insteon_type_t.TYPE_SECURITY:
					dv.can_dim = false;
					dv.iotype = 4;

					dv.misc = dv.misc | CA_THERM;
					vals = "Off" + (char)2 + "0";
					vals = vals + (char)1 + "On" + (char)2 + "255";
					isdimmable = false;
					dv.buttons = "";
					break;

				case node.insteon_type_t.TYPE_KEYPAD:
					if (isKPLoad(a_node))
					{
						dv.can_dim = true; 
						dv.iotype = 1;

						dv.misc = dv.misc | 8192;
						hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
						isdimmable = true;
					}
					else
					{
						dv.can_dim = false;
						dv.iotype = 1;

						dv.misc = dv.misc | CA_THERM;
						isdimmable = false;
						dv.buttons = "";
					}
					break;

				case node.insteon_type_t.TYPE_KEYPAD_RELAY:
					dv.can_dim = false;
					if (isKPLoad(a_node))
					{
						dv.iotype = 1;

						dv.misc = dv.misc | 65536;
						hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					}
					else
					{
						dv.iotype = 1;

						dv.misc = dv.misc | CA_THERM;
						dv.buttons = "";
					}
					isdimmable = false;
					break;

				case node.insteon_type_t.TYPE_ACCESS_CONTROL:
					dv.can_dim = false;
					dv.iotype = 4;

					dv.misc = dv.misc | 65536;
					isdimmable = false;
					vals = "Unlock" + (char)2 + "0";
					vals = vals + (char)1 + "Lock" + (char)2 + "100";

					dv.buttons = IFACE_NAME + (char)2 + "Lock";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + 
						(char)2 + "Unlock";
					break;

				case node.insteon_type_t.TYPE_CLIMATE:
					dv.can_dim = false; 
					dv.iotype = 4;

					isdimmable = false;
					usegraphics = true; 
					// Only the primary thermostat node is split by capability; a non-primary
					// climate node gets a plain Off/On table.
					if (a_node.Thermostat.Primary)
					{

						// The capability argument is read as a thermostat capability here. Each
						// case assigns misc outright instead of OR-ing it, and a capability with
						// no case keeps the masked misc and an empty value table.
						switch ((node.isy_thermostat_cap_t)capability)
						{
							case node.isy_thermostat_cap_t.ISY_TH_MODE :
								dv.misc = 0x8010;
								vals = "Off" + (char)2 + "0";
								vals = vals + (char)1 + "Heat" + (char)2 + "1";
								vals = vals + (char)1 + "Cool" + (char)2 + "2";
								vals = vals + (char)1 + "Auto" + (char)2 + "3";
								vals = vals + (char)1 + "Fan" + (char)2 + "4";
								vals = vals + (char)1 + "Pgrm Auto" + (char)2 + "5";
								vals = vals + (char)1 + "Pgrm Heat" + (char)2 + "6";
								vals = vals + (char)1 + "Pgrm Cool" + (char)2 + "7";
								isdimmable = true;
								break;

							case node.isy_thermostat_cap_t.ISY_TH_HEATSETPOINT :
							case node.isy_thermostat_cap_t.ISY_TH_COOLSETPOINT :
								dv.iotype = CA_THERM;
								dv.misc = CA_THERM;
								isdimmable = false;
								break;
							case node.isy_thermostat_cap_t.ISY_TH_CALL:
								dv.misc = 0x8010;
								vals = "Off" + (char)2 + "0";
								vals = vals + (char)1 + "<red>Heating</red>" + (char)2 + "1";
								vals = vals + (char)1 + "<blue>Cooling</blue>" + (char)2 + "2";
								isdimmable = true;
								break;

							case node.isy_thermostat_cap_t.ISY_TH_TEMPERATURE:
								dv.misc = 64;
								dv.buttons = IFACE_NAME + (char)2 + "Up";
								dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Down";
								isdimmable = false;
								break;

							case node.isy_thermostat_cap_t.ISY_TH_FAN :
								dv.misc = 0x8010;
								dv.buttons = IFACE_NAME + (char)2 + "Auto";
								dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "On";
								// With this table, SetDeviceString shows "Auto" when the device
								// value is 8 and "On" when it is 7.
								vals = "Auto" + (char)2 + "8";
								vals = vals + (char)1 + "On" + (char)2 + "7";
								isdimmable = true;
								break;

							case node.isy_thermostat_cap_t.ISY_TH_UNIT:
								dv.misc = 0x8010;
								vals = "Celsius" + (char)2 + "1";
								vals = vals + (char)1 + "Fahrenheit" + (char)2 + "2";
								isdimmable = false;
								break;
						}
					}
					else
					{
						vals = "Off" + (char)2 + "0";
						vals = vals + (char)1 + "On" + (char)2 + "255";
						isdimmable = false;
					}
					break;

				case node.insteon_type_t.TYPE_CLIMATE_SUB:
					dv.can_dim = false; 
					dv.iotype = 4;

					isdimmable = false;
					usegraphics = true; 
					vals = "Off" + (char)2 + "0";
					vals = vals + (char)1 + "On" + (char)2 + "100";
					break;

				case node.insteon_type_t.TYPE_IRRIGATION: 
					dv.can_dim = false; 
					dv.iotype = 1;

					dv.misc = dv.misc | 65536;
					isdimmable = false;
					break;

				case node.insteon_type_t.TYPE_PROGRAM :
					dv.can_dim = false; 
					dv.iotype = 4;

					isdimmable = false;
					vals = "False" + (char)2 + "31";
					vals = vals + (char)1 + "True" + (char)2 + "21";
					vals = vals + (char)1 + "Running False" + (char)2 + "33";
					vals = vals + (char)1 + "Running True" + (char)2 + "22";
					dv.buttons = IFACE_NAME + (char)2 + "If";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Then";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Else";	
					break;

				case node.insteon_type_t.TYPE_WEATHER_MOD:
				case node.insteon_type_t.TYPE_FLEX_MOD:
					dv.can_dim = false;
					dv.iotype = 4;
					dv.misc = dv.misc | CA_THERM;
					isdimmable = false;
					break;

				case node.insteon_type_t.TYPE_ENERGY_MOD:
				case node.insteon_type_t.TYPE_WEB_MOD:
				case node.insteon_type_t.TYPE_A10_MOD:
				case node.insteon_type_t.TYPE_IRRIGATION_MOD:
				case node.insteon_type_t.TYPE_ELK_MOD:
					dv.can_dim = false;
					dv.iotype = 4;
					dv.misc = dv.misc | CA_THERM;
					vals = "Installed" + (char)2 + "0";
					isdimmable = false; 
					break;

				case node.insteon_type_t.TYPE_IMETER_SOLO: 
					dv.can_dim = false; 
					dv.iotype = 4;
					isdimmable = false;
					dv.buttons = IFACE_NAME + (char)2 + "Reset";
					dv.buttons = dv.buttons + (char)1 + IFACE_NAME + (char)2 + "Query";
					break;

				case node.insteon_type_t.TYPE_IO:
					// For I/O nodes the last character of the address decides the role. Matching
					// addresses become status devices with an Off/On table and no buttons; the
					// rest get a Toggle button.
					if (a_node.Address.EndsWith("1")) 
					{
						dv.iotype = 4;
						dv.misc = dv.misc | CA_THERM;
						vals = "Off" + (char)2 + "0";
						vals = vals + (char)1 + "On" + (char)2 + "255";
						dv.buttons = "";
					}
					else
					{
						dv.iotype = 1;
						dv.misc = dv.misc | 65536;
						hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					}
					dv.can_dim = false;
					isdimmable = false;
					break;

				case node.insteon_type_t.TYPE_EZIO8T:
					// Same scheme as TYPE_IO: addresses ending in 1, 2 or 3 become status devices,
					// and any other ending gets a Toggle button.
					if (a_node.Address.EndsWith("1") ||
						a_node.Address.EndsWith("2") ||
						a_node.Address.EndsWith("3")) 
					{
						dv.iotype = 4;
						dv.misc = dv.misc | CA_THERM;
						vals = "Off" + (char)2 + "0";
						vals = vals + (char)1 + "On" + (char)2 + "255";
						dv.buttons = "";
					}
					else
					{
						dv.iotype = 1;
						dv.misc = dv.misc | 65536;
						hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					}
					dv.can_dim = false;
					isdimmable = false;
					break;

				case node.insteon_type_t.TYPE_EZIO8SA:
					// Here the sense is reversed compared with the other EZIO cases: endings 1 to
					// 8 get a Toggle button, and any other ending becomes an Off/On status device.
					if (a_node.Address.EndsWith("1") ||
						a_node.Address.EndsWith("2") ||
						a_node.Address.EndsWith("3") ||
						a_node.Address.EndsWith("4") ||
						a_node.Address.EndsWith("5") ||
						a_node.Address.EndsWith("6") ||
						a_node.Address.EndsWith("7") ||
						a_node.Address.EndsWith("8"))
					{
					    dv.iotype = 1;
					    dv.misc = dv.misc | 65536;
					    hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					}
					else
					{
						dv.iotype = 4;
						dv.misc = dv.misc | CA_THERM;
						vals = "Off" + (char)2 + "0";
						vals = vals + (char)1 + "On" + (char)2 + "255";
						dv.buttons = "";
					}
					dv.can_dim = false;
					isdimmable = false;
					break;
				case node.insteon_type_t.TYPE_EZIO2X4:
					if (a_node.Address.EndsWith("1") ||
						a_node.Address.EndsWith("2") ||
						a_node.Address.EndsWith("3") ||
						a_node.Address.EndsWith("4")) 
					{
						dv.iotype = 4;
						dv.misc = dv.misc | CA_THERM;
						vals = "Off" + (char)2 + "0";
						vals = vals + (char)1 + "On" + (char)2 + "255";
						dv.buttons = "";
					}
					else
					{
						dv.iotype = 1;
						dv.misc = dv.misc | 65536;
						hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					}
					dv.can_dim = false;
					isdimmable = false;
					break;
				case node.insteon_type_t.TYPE_EZO4:
					dv.iotype = 1;
					dv.misc = dv.misc | 65536;
					dv.can_dim = false;
					hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					isdimmable = false;
					break;
		
				case node.insteon_type_t.TYPE_NETWORK:
					dv.can_dim = false;
					dv.iotype = 4;
					// misc is assigned a fixed value here rather than OR-ed into the masked one.
					dv.misc = 0x30008;
					isdimmable = false;
					dv.buttons = IFACE_NAME + (char)2 + "Run";
					vals = "Available" + (char)2 + "0";
					vals = vals + (char)1 + "Unavailable" + (char)2 + "1";
					break;

				case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
				case node.insteon_type_t.TYPE_STATE_VARIABLE:
					dv.can_dim = false;
					dv.iotype = 4;
					dv.misc = dv.misc | 32768;
					isdimmable = false; 
					break;

				case node.insteon_type_t.TYPE_X10:
				case node.insteon_type_t.TYPE_A10:
					dv.can_dim = true;  
					// X10 and A10 devices are dimmable and have misc cleared.
					dv.misc = 0;
					dv.iotype = 1;
					hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					isdimmable = true;
					break;

				default:
					dv.can_dim = false;
					dv.iotype = 1;
					dv.misc = dv.misc | 65536;
					hs.DeviceButtonAdd(dv.hc + dv.dc, IFACE_NAME, "Toggle");
					isdimmable = false; 
					break;
			}

			// Called for every fully updated device, with an empty table for categories that set
			// no vals.
			hs.DeviceValuesAdd(dv.hc + dv.dc, vals, isdimmable);
			if (usegraphics)
			{
				// Only the two climate categories set usegraphics.
				hs.DeviceValuesGraphicsAdd(dv.hc + dv.dc, "");
			}

			if (new_device)
			{
				// Sets a new device's first status string. iotype 4 uses the node's text for this
				// capability, passed with true unlike the other branches; any other iotype gets an
				// empty string.
				switch (dv.iotype)
				{
					case 1:
						hs.SetDeviceString(dv.hc + dv.dc, "", false);
						break;
					case 4:
						hs.SetDeviceString(dv.hc + dv.dc, a_node.ToString(capability), true);

						break;
					default:
						hs.SetDeviceString(dv.hc + dv.dc, "", false);
						break;
				}
				try
				{
					// Scene and dimmer statuses are raw levels converted to percent through
					// Level2Percent, and a failed parse falls back to 0. Any other category must
					// report a number, or int.Parse throws, the outer catch logs it, and no value
					// is set.
					if (a_node.Category == node.insteon_type_t.TYPE_SCENE ||
						a_node.Category == node.insteon_type_t.TYPE_DIMMER)
					{
						try
						{
							value = m_isy_info.Level2Percent(
								int.Parse(a_node.GetStatus(capability)));
						}
						catch 
						{
							value = 0;
						}
					}
					else
					{
						value = int.Parse(a_node.GetStatus(capability));
					}
					hs.SetDeviceValueEX(dv.hc + dv.dc, value, false);
				}
				catch
				{
					isy_logger.WriteEntry(DEBUG,"Attempted to set the device value to an undefined status.");
				}
			}

			// This bit is OR-ed after the switch on every full update, so no category case can
			// leave it clear.
			dv.misc = dv.misc | 16384;

		}
		/// <summary>
		/// Connects to the ISY and prepares HomeSeer devices. logging must be numeric, because
		/// int.Parse throws otherwise and Initialize is never reached. With restart set,
		/// Restart(ip) runs before initialization. Device validation and the status 5 report only
		/// happen when CurrentConnectionStatus is at least 4 after Initialize.
		/// </summary>
		internal static void start_isy(string uname,
			string pword,
			string ip,
			string logging,
			bool restart)
		{
			string thermostat_fixed = "";
			// Any value other than the exact string "True", including a missing setting, makes a
			// successful start call FixThermostats.
			thermostat_fixed = hs.GetINISetting("isy settings","ThermostatFixed","","isy_settings.ini");

			if (restart)
			{
				m_isy_info.Restart(ip);
			}

			DebugLevel = int.Parse(logging);
			
			// Credentials go through SanatizeInput before they are passed on.
			m_isy_info.Initialize(SanatizeInput(uname), 
				SanatizeInput(pword));

			// If we've managed to connect, deal with connect
			// and HomeSeer re-init
			if (m_isy_info.CurrentConnectionStatus >= 4)
			{
				if (thermostat_fixed != "True")
				{
					FixThermostats();
				}
				validate_devices(LocationDelimiter());
				hc_list.List();
				m_isy_info.ConnectionStatus(5);
			}
		}
		
		/// <summary>
		/// Sets the shared PauseResume flag that Resume checks; nothing else happens here.
		/// </summary>
		static internal void Pause()
		{
			m_isy_info.PauseResume = true;
		}
		
		/// <summary>
		/// Does nothing unless Pause ran first. It then clears the flag, revalidates devices and
		/// reports connection status 5, the same steps start_isy takes after connecting.
		/// </summary>
		static internal void Resume()
		{
			// Resume only if running already
			if (m_isy_info.PauseResume)
			{
 				m_isy_info.PauseResume = false;
				validate_devices(LocationDelimiter());
				m_isy_info.ConnectionStatus(5);
			}
		}

		/// <summary>
		/// Delegates to FlushEvents on the ISY info object.
		/// </summary>
		static internal void Flush()
		{
			m_isy_info.FlushEvents();
		}

		/// <summary>
		/// Sets a device's status text from its value. With a value table, the entry whose number
		/// equals the current HomeSeer device value supplies the label; for example, value 25 on
		/// the fan table gives "Low". No match leaves the string unchanged, and with duplicates the
		/// last match wins. Every entry must contain a char 2 separator, because istr[1] is always
		/// read. Without a table, a device whose iotype has bit 1 clear (such as iotype 4) shows
		/// current_value, or the numeric value if that is empty; other devices get an empty string.
		/// </summary>
		private static void SetDeviceString(DeviceClass dv, string current_value)
		{

			if (dv.values != "")
			{
				string [] strstr = dv.values.Split(System.Convert.ToChar(1));
				
				foreach (string str in strstr)
				{
					string [] istr = str.Split(System.Convert.ToChar(2));
					// The match is a string comparison, so table numbers must be written exactly
					// as the integer's ToString form.
					if (istr[1] == hs.DeviceValue(dv.hc + dv.dc).ToString())
					{
						hs.SetDeviceString(dv.hc + dv.dc, istr[0], false);
					}
				}
			}
			else
			{
				if ((dv.iotype & 1) == 0)
				{
					if (current_value != "")
					{
						hs.SetDeviceString(dv.hc + dv.dc, current_value, false);
					}
					else
					{
						hs.SetDeviceString(dv.hc + dv.dc, hs.DeviceValue(dv.hc + dv.dc).ToString(), false);
					}
				}
				else
				{
					hs.SetDeviceString(dv.hc + dv.dc, "", false);
				}
					
			}

			
		}
		
		/// <summary>
		/// Refreshes a HomeSeer device from the node and capability that setup_device encoded in
		/// its iomisc. A configured node supplies both the value and the text. An unconfigured one
		/// only gets a status string when its HomeSeer status is 17 and its string is empty;
		/// otherwise its string is cleared with the final argument set to true. FindNode must
		/// return a node for the key, since a_node is used right away.
		/// </summary>
		private static void UpdateHomeSeerRecord(DeviceClass dv)
		{
			node a_node;
			int capability = 0;

			a_node = m_isy_info.FindNode(dv.iomisc);
			capability = ParseCapability(dv.iomisc);

			// Only set this device's value if it's been configured
			if (a_node.Configured)
			{
				hs.SetDeviceValueEX(dv.hc + dv.dc,a_node.Value(capability),false);
				SetDeviceString(dv,a_node.ToString(capability));
			}
			else if (hs.DeviceStatus(dv.hc + dv.dc) == 17 &&
				hs.DeviceString(dv.hc + dv.dc) == "")
			{
				SetDeviceString(dv,a_node.ToString(capability));
			}
			else 
			{
				hs.SetDeviceString(dv.hc + dv.dc,"",true);
			}
		}
	} //HSPI()
} // namespace
