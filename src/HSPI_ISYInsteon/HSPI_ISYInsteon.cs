/*
 * Turns action strings into HTML text for display (ActionUIFormat) or carries them out through
 * m_isy_info (TriggerAction), after splitting each string on the character with code 2. Field 0
 * names the action kind and is matched by substring, so the order of the if/else tests decides
 * which branch wins. X10 actions carry an address in field 2 and a value in field 3. FanLinc,
 * access and generic actions put the command in field 2 and the node address in field 3, while
 * thermostat actions swap those two. Both methods look nodes up with m_isy_info.FindNode.
 */
namespace HSPI_ISYINSTEON
{
public partial class HSPI : System.MarshalByRefObject
{
	public string ActionUIFormat(System.String action)
	{
		// Fields are separated by the control character with code 2, the same delimiter used by
		// the other methods here.
		char delim1 = System.Convert.ToChar(2);
		string str;
	
		ISYCommon.isy_logger.WriteEntry(DEBUG, "in ActionUIFormat - " + action);
	
		//don't do any anything if action is nil or empty
		if (action == null || action == "")
		{
			return "Bad action string passed to ActionUIFormat.";
		}
	
		string[] cmd = action.Split(delim1);
		if (cmd[0].Contains("Thermostat Control") && cmd.Length < 3)
		{
			return "Bad action string passed to ActionUIFormat.";
		}
	
		// Every branch below reads fields 0 to 3 without further checks, so fewer than four fields
		// is rejected here; for example "X10", "x", "A1", "3" is the shortest accepted form.
		if (cmd.Length < 4)
		{
			return "Bad action string passed to ActionUIFormat.";
		}
	
		foreach (string i in cmd)
		{
			ISYCommon.isy_logger.WriteEntry(DEBUG, "ActionFormat: " + i);
		}
	
		ISYCommon.node n;
		// Kinds that match none of the named tests fall through to the generic device and program
		// branch at the end.
		if (cmd[0].Contains("X10"))
		{
			str = "Send <b>";
			// Only "2" and "3" get names; any other value is shown as given, so "A1" with "3"
			// yields "Send <b>On</b> to A1".
			if (cmd[3] == "2")
			{
				str += ("Off</b> to " + cmd[2]);
			}
			else if (cmd[3] == "3")
			{
				str += ("On</b> to " + cmd[2]);
			}
			else
			{
				str += cmd[3] + "</b> to " + cmd[2];
			}
		}
		else if (cmd[0].Contains("FanLinc"))
		{
			// A speed keyword outside the four cases appends nothing, leaving "Set fan speed to
			// <b>" directly followed by the target.
			n = m_isy_info.FindNode(cmd[3]);
			str = "Set fan speed to <b>";
			switch (cmd[2])
			{
			case "DOF":
				str += "Off";
				break;
			case "low":
				str += "Low";
				break;
			case "medium":
				str += "Medium";
				break;
			case "high":
				str += "High";
				break;
			}
			// A node with an empty name is shown by its raw address from field 3 instead of its
			// location and name.
			if (n.Name != "")
			{
				str += "</b> on <b>" + n.Location + " " + n.Name + "</b>";
			}
			else
			{
				str += "</b> on <b>" + cmd[3] + "</b>";
			}
		}
		else if (cmd[0].Contains("Thermostat"))
		{
			// Thermostat strings hold the node address in field 2 and the command keyword in field
			// 3, the reverse of the other branches.
			n = m_isy_info.FindNode(cmd[2]);
			str = "Send <b>";
			switch (cmd[3])
			{
			case "mode_off":
				str += "Set Mode Off";
				break;
			case "mode_heat":
				str += "Set Mode Heat";
				break;
			case "mode_cool":
				str += "Set Mode Cool";
				break;
			case "mode_auto":
				str += "Set Mode Auto";
				break;
			case "mode_fan":
				str += "Set Mode Fan";
				break;
			case "mode_pgm_auto":
				str += "Set Mode Program Auto";
				break;
			case "mode_pgm_heat":
				str += "Set Mode Program Heat";
				break;
			case "mode_pgm_cool":
				str += "Set Mode Program Cool";
				break;
			case "fan_on":
				str += "Set Fan On";
				break;
			case "fan_auto":
				str += "Set Fan Auto";
				break;
			case "setpoint_up":
				str += "Increase Setpoints by 1&deg;";
				break;
			case "setpoint_down":
				str += "Decrease Setpoints by 1&deg;";
				break;
			case "BRT":
				str += "Increase Setpoints by 1&deg;";
				break;
			case "DIM":
				str += "Decrease Setpoints by 1&deg;";
				break;
			case "CLISP":
				str += "Set Point";
				break;
			case "CLISPH":
				str += "Heat Set Point";
				break;
			case "CLISPC":
				str += "Cool Set Point";
				break;
			case "CLIHUM":
				str += "Humidity";
				break;
			case "call_for_heat":
				str += "Heating Call";
				break;
			case "call_for_cool":
				str += "Cooling Call";
				break;
			default:
				str += cmd[3];
				break;
			}
			// The value in field 4 is shown only when there are exactly five fields; longer
			// strings use it in the "Execute" clause below instead.
			if (cmd.Length == 5)
			{
				str += " " + cmd[4];
			}
			if (n.Name != "")
			{
				str += "</b> to <b>" + n.Location + " " + n.Name + "</b>";
			}
			else
			{
				str += "</b> to <b>" + cmd[2] + "</b>";
			}
		}
		else if (cmd[0].Contains("Access Control"))
		{
			n = m_isy_info.FindNode(cmd[3]);
			str = "Send <b>";
			switch (cmd[2])
			{
			case "DON":
				str += "Open";
				break;
			case "DOF":
				str += "Close";
				break;
			case "TOGGLE":
				str += "Toggle";
				break;
			case "BEEP":
				str += "Beep";
				break;
			case "LOCK":
				str += "Lock";
				break;
			case "UNLOCK":
				str += "Unlock";
				break;
			default:
				str += cmd[2];
				break;
			}
			if (cmd.Length == 5)
			{
				str += " " + cmd[4];
			}
			str += "</b> to ";
			if (n.Name != "")
			{
				str += "<b>" + n.Location + " " + n.Name + "</b>";
			}
			else
			{
				str += "<b>" + cmd[3] + "</b>";
			}
		}
		else
		{
			n = m_isy_info.FindNode(cmd[3]);
			str = "Send <b>";
			switch (cmd[2])
			{
			case "DON":
				str += "On";
				break;
			case "DOF":
				str += "Off";
				break;
			case "DFON":
				str += "Fast On";
				break;
			case "DFOF":
				str += "Fast Off";
				break;
			case "CLISP":
				str += "Set Point";
				break;
			case "CLISPH":
				str += "Heat Set Point";
				break;
			case "CLISPC":
				str += "Cool Set Point";
				break;
			case "CLIHUM":
				str += "Humidity";
				break;
			case "BRT":
				str += "Brighten";
				break;
			case "DIM":
				str += "Dim Off";
				break;
			case "TOGGLE":
				str += "Toggle";
				break;
			case "BEEP":
				str += "Beep";
				break;
			case "runif":
				str += "Run If";
				break;
			case "runthen":
				str += "Run Then";
				break;
			case "runelse":
				str += "Run Else";
				break;
			case "enable":
				str += "Enable";
				break;
			case "disable":
				str += "Disable";
				break;
			case "runAtReboot":
				str += "Run at Reboot";
				break;
			case "notRunAtReboot":
				str += "Don't run at Reboot";
				break;
			case "stop":
				str += "Stop";
				break;
			case "QUERY":
				str += "Query";
				break;
			case "RESET":
				str += "Reset";
				break;
			default:
				str += cmd[2];
				break;
			}
			if (cmd.Length == 5)
			{
				str += " " + cmd[4];
			}
			str += "</b> to ";
			if (n.Name != "")
			{
				str += "<b>" + n.Location + " " + n.Name + "</b>";
			}
			else
			{
				str += "<b>" + cmd[3] + "</b>";
			}
		}
		// Six or more fields add an "Execute" clause built from fields 4 and 5, appended after
		// whichever branch ran.
		if (cmd.Length > 5)
		{
			ISYCommon.isy_logger.WriteEntry(DEBUG, "Adding second line");
			str += "Execute " + cmd[4] + " on " + cmd[5] + "<br>";
	
		}
		ISYCommon.isy_logger.WriteEntry(DEBUG, "Return: " + str);
		return str;
	}
	/// <summary>
	/// Returns an empty string for every input and only logs how many fields the string splits
	/// into.
	/// </summary>
	public System.String ValidateActionUI(System.String act_string)
{
	ISYCommon.isy_logger.WriteEntry(DEBUG, "in ValidateActionUI - " + act_string);
	char delim1 = System.Convert.ToChar(2);
	
	if (act_string == "")
	{
	
		return "";
	}
	
	string[] cmd = act_string.Split(delim1);
	ISYCommon.isy_logger.WriteEntry(DEBUG, "  num of items = " + cmd.Length);
		return "";
}
	/// <summary>
	/// Indexes fields 2 to 4 without checking the length, so a short string throws before any
	/// control call is made.
	/// </summary>
	public void TriggerAction(System.String action_str)
{
	char delim1 = System.Convert.ToChar(2);
	string[] cmd = action_str.Split(delim1);
	ISYCommon.node t;
	string command = "";
	string value = "";
	
	foreach (string i in cmd)
	{
		ISYCommon.isy_logger.WriteEntry(DEBUG, "TriggerAction: " + i);
	}
	
	if (cmd[0].Contains("X10"))
	{
		string ctrl = "X10";
		// X10 targets are not looked up; a new node is built from the address in field 2 with Flag
		// set to 8.
		t = new ISYCommon.node();
		t.Address = cmd[2];
		t.Flag = 8;
		value = cmd[3];
		m_isy_info.Control(ref t, ref ctrl, ref value);
	}
	else if (cmd[0].Contains("FanLinc"))
	{
		t = m_isy_info.FindNode(cmd[3]);
		switch (cmd[2])
		{
		// Named speeds become DON with levels 63, 191 and 255, or DOF with 0; any other keyword is
		// passed on as the command with field 4 as its value.
		case "DOF":
			command = "DOF";
			value = "0";
			break;
		case "low":
			command = "DON";
			value = "63";
			break;
		case "medium":
			command = "DON";
			value = "191";
			break;
		case "high":
			command = "DON";
			value = "255";
			break;
		default:
			command = cmd[2];
			value = cmd[4];
			break;
		}
		m_isy_info.Control(ref t, ref command, ref value);
	}
	else if (cmd[0].Contains("Thermostat"))
	{
		t = m_isy_info.FindNode(cmd[2]);
		// After the lookup, the node's address is overwritten with field 2, so Control receives
		// that address even if FindNode returned a node without it.
		t.Address = cmd[2];
		switch (cmd[3])
		{
		// Mode keywords map to CLIMD with 0 to 7 and fan keywords to CLIFS with 7 or 8; setpoint
		// steps send BRT or DIM with an empty value.
		case "mode_off":
			command = "CLIMD";
			value = "0";
			break;
		case "mode_heat":
			command = "CLIMD";
			value = "1";
			break;
		case "mode_cool":
			command = "CLIMD";
			value = "2";
			break;
		case "mode_auto":
			command = "CLIMD";
			value = "3";
			break;
		case "mode_fan":
			command = "CLIMD";
			value = "4";
			break;
		case "mode_pgm_auto":
			// The program modes send the plain mode number, as the other modes do.
			command = "CLIMD";
			value = "5";
			break;
		case "mode_pgm_heat":
			command = "CLIMD";
			value = "6";
			break;
		case "mode_pgm_cool":
			command = "CLIMD";
			value = "7";
			break;
		case "fan_on":
			command = "CLIFS";
			value = "7";
			break;
		case "fan_auto":
			command = "CLIFS";
			value = "8";
			break;
		case "setpoint_up":
			command = "BRT";
			value = "";
			break;
		case "setpoint_down":
			command = "DIM";
			value = "";
			break;
		default:
			command = cmd[3];
			value = cmd[4];
			break;
		}
		m_isy_info.Control(ref t, ref command, ref value);
	}
	else if (cmd[0].Contains("Access"))
	{
		t = m_isy_info.FindNode(cmd[3]);
		// The command is sent only when the node has a name; SECMD gets 1 for LOCK and 0 for any
		// other keyword, so DON, BEEP and UNLOCK all send 0.
		if (t.Name != "")
		{
			command = "SECMD";
			if (cmd[2] == "LOCK")
			{
				value = "1";
			}
			else
			{
				value = "0";
			}
			m_isy_info.Control(ref t, ref command, ref value);
		}
		else
		{
			ISYCommon.isy_logger.WriteEntry("Access control device " + cmd[3] + " not found");
		}
	}
	else
	{
		t = m_isy_info.FindNode(cmd[3]);
		if (t.Name != "")
		{
			if (t.Category == ISYCommon.node.insteon_type_t.TYPE_PROGRAM)
			{
				// Run this program
				// Use D2D command to execute
				m_isy_info.D2DCommand(t, cmd[2]);
			}
			else if (t.Category == ISYCommon.node.insteon_type_t.TYPE_NETWORK)
			{
				// The resource id is the node address without its first three characters; after it
				// is activated, the device that hs.GetDevice returns for t.GetID(0) is set to
				// value 1 and the string "Available".
				string networkRes = t.Address.Substring(3);
				m_isy_info.RESTActivateNetworkResource(networkRes);
				Scheduler.Classes.DeviceClass device_ref = hs.GetDevice(t.GetID(0));
				hs.SetDeviceValue(device_ref.hc + device_ref.dc, 1);
				hs.SetDeviceString(device_ref.hc + device_ref.dc, "Available", true);
	
			}
			else
			{// Control this device
				// The value stays empty unless a fifth field is present, and field 2 is passed by
				// reference as the command.
				if (cmd.Length > 4)
				{
					value = cmd[4];
				}
				m_isy_info.Control(ref t, ref cmd[2], ref value);
			}
		}
		else
		{
			ISYCommon.isy_logger.WriteEntry(DEBUG, "TriggerAction: Invalid device address " + cmd[3] + ".");
		}
	}
}
	/// <summary>
	/// Returning true means ActionUIFormat is used to render every action.
	/// </summary>
	public bool SupportsTriggerUI
	{
		get
		{
			//return true if this trigger action requires a custom format UI
			return true;
		}
	}
}
}
