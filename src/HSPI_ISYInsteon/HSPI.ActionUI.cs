/*
 * Builds one flat, tab-delimited string describing action menus, one block per ISY device
 * category, and returns it after writing it to the debug log. Each block is a header row followed
 * by rows that begin with two tabs, and rows end with a carriage return. Most blocks pair a fixed
 * list of action labels and codes with a device list read from m_isy_info.GetNodes for the
 * relevant node types, so the menus reflect whatever nodes m_isy_info holds at call time. Before
 * every block except the first, and once more at the very end, the string gets a tab plus
 * IFACE_NAME wrapped in the SOH and EOT characters.
 */
using System;

namespace HSPI_ISYINSTEON
{
    public partial class HSPI : MarshalByRefObject
    {

        /// <summary>
        /// Reads m_isy_info and writes a log entry but changes no state. The result varies only
        /// with the node lists at call time; action_str does not enter the output.
        /// </summary>
        public string ActionUI(string action_str)
        {
            const string TAB = "\t";
            const string LF = "\r";
            // SOH and EOT wrap IFACE_NAME to open each block after the first, while SEP splits
            // every option into its visible label and the code returned for it, as in "On" SEP
            // "DON".
            char SOH = (char)1;
            char EOT = (char)4;
            char SEP = (char)5;

            string data;

            // The first block has no SOH/IFACE_NAME/EOT prefix; the string starts directly with
            // its name.
            data = "ISY Program" + TAB;
            // Rows marked "1" are followed by a list of options, while rows marked "2" carry a
            // "\W=" attribute and a label with no options, as with the Level rows further down.
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            // Each option is TAB, label, SEP, code, so a parser can split the row on TAB first and
            // then split each option on SEP.
            data += TAB + "Run If" + SEP + "runif";
            data += TAB + "Run Then" + SEP + "runthen";
            data += TAB + "Run Else" + SEP + "runelse";
            data += TAB + "Enable" + SEP + "enable";
            data += TAB + "Disable" + SEP + "disable";
            data += TAB + "Run At Reboot" + SEP + "runAtReboot";
            data += TAB + "Don't Run At Reboot" + SEP + "notRunAtReboot";
            data += TAB + "Stop" + SEP + "stop";
            // LF is a carriage return alone, not a newline, so rows are split on "\r".
            data += LF;

            // The two leading tabs mark this as a follow-on row of the current block rather than
            // the start of a new one.
            data += TAB + TAB + "1" + TAB + "0" + TAB;
            data += "Run Program:";
            // Program nodes are fetched with the single-type overload of GetNodes; most later
            // categories pass an array of types instead.
            ISYCommon.node[] nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_PROGRAM, true);
            foreach (ISYCommon.node n in nodes)
            {
                // A node with Location "Den" and Name "Lamp" yields TAB "Den Lamp" SEP followed by
                // its Address, so the device's address is the value that comes back for a chosen
                // entry.
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }
            data += LF;

            // ISY Dimmer control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Dimmer" + TAB + "ISY Dimmer" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB + "On" + SEP + "DON";
            data += TAB + "Off" + SEP + "DOF";
            data += TAB + "Fast On" + SEP + "DFON";
            data += TAB + "Fast Off" + SEP + "DFOF";
            data += TAB + "Dim" + SEP + "DIM";
            data += TAB + "Bright" + SEP + "BRT";
            data += TAB + "Toggle" + SEP + "TOGGLE";
            data += TAB + "Beep" + SEP + "BEEP";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";
            //  Dims
            ISYCommon.node.insteon_type_t[] ta_node_types = new ISYCommon.node.insteon_type_t[3];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_DIMMER;
            // Only index 0 of the array is set here, so the dimmer list is built from TYPE_DIMMER
            // plus whatever the untouched elements hold by default.
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }
            // Non dimming keypad loads
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_KEYPAD;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                // Keypad nodes are kept only when isKPLoad accepts them, so keypad buttons that
                // fail it stay out of the dimmer device list.
                if (isKPLoad(n))
                {
                    data += TAB + n.Location + " " + n.Name + SEP + n.Address;
                }
            }
            data += LF;

            // additional options
            data += TAB + TAB + "2" + TAB + "\\W=5" + TAB;
            // Level has no options after it, so this row ends right after its label.
            data += "Level:";
            data += LF;

            // ISY Relay control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Relay" + TAB + "ISY Relay" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            // This extra TAB puts an empty entry before "On" in the Relay action list; the
            // FanLinc, Thermostat Set and Access Control blocks do the same.
            data += TAB;
            data += TAB + "On" + SEP + "DON";
            data += TAB + "Off" + SEP + "DOF";
            data += TAB + "Toggle" + SEP + "TOGGLE";
            data += TAB + "Beep" + SEP + "BEEP";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";
            // Relays
            ta_node_types = new ISYCommon.node.insteon_type_t[2];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_RELAY;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }
            // Non relaying keypad loads
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_KEYPAD_RELAY;
            // The same two-element array is reused with index 0 now set to TYPE_KEYPAD_RELAY, and
            // isKPLoad filters these nodes just as it does the dimming keypad loads.
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                if (isKPLoad(n))
                {
                    data += TAB + n.Location + " " + n.Name + SEP + n.Address;
                }
            }
            data += LF;

            // Fan control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY FanLinc" + TAB + "ISY FanLinc" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB;
            data += TAB + "Off" + SEP + "DOF";
            // Fan speeds use lowercase word codes rather than the upper-case command codes used by
            // the Off entry and the other device blocks.
            data += TAB + "Low Speed" + SEP + "low";
            data += TAB + "Medium Speed" + SEP + "medium";
            data += TAB + "High Speed" + SEP + "high";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";
            // Fan
            ta_node_types = new ISYCommon.node.insteon_type_t[2];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_FAN_SWITCH;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;

            // Scene control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Scene" + TAB + "ISY Scene" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB + "On" + SEP + "DON";
            data += TAB + "Off" + SEP + "DOF";
            data += TAB + "Fast On" + SEP + "DFON";
            data += TAB + "Fast Off" + SEP + "DFOF";
            data += TAB + "Dim" + SEP + "DIM";
            data += TAB + "Bright" + SEP + "BRT";
            data += TAB + "Toggle" + SEP + "TOGGLE";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";
            // Scene
            ta_node_types = new ISYCommon.node.insteon_type_t[1];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_SCENE;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;

            // Thermostat Control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Thermostat Control" + TAB + "ISY Thermostat Control" + TAB;
            // The second field here holds "\N=False" instead of "0", and the thermostat list comes
            // before the action list, the reverse of the device blocks above.
            data += "1" + TAB + "\\N=False" + TAB;

            data += "Thermostat: ";
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_CLIMATE, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;
            data += TAB + TAB + "1" + TAB + "0" + TAB;

            // The trailing space after "Action: " and "Thermostat: " becomes part of the label
            // text, unlike the other blocks.
            data += "Action: ";
            // Thermostat Action
            data += TAB + "Set mode off" + SEP + "mode_off";
            data += TAB + "Set mode heat" + SEP + "mode_heat";
            data += TAB + "Set mode cool" + SEP + "mode_cool";
            data += TAB + "Set mode auto" + SEP + "mode_auto";
            data += TAB + "Set mode fan" + SEP + "mode_fan";
            data += TAB + "Set mode program auto" + SEP + "mode_pgm_auto";
            data += TAB + "Set mode program heat" + SEP + "mode_pgm_heat";
            data += TAB + "Set mode program cool" + SEP + "mode_pgm_cool";
            data += TAB + "Set fan on" + SEP + "fan_on";
            data += TAB + "Set fan auto" + SEP + "fan_auto";
            // "&deg;" is written as an HTML entity, not a literal character, so these labels
            // expect to be shown as markup.
            data += TAB + "Setpoints + 1&deg;" + SEP + "set_up";
            data += TAB + "Setpoints - 1&deg;" + SEP + "set_down";
            data += LF;

            // This Level row carries two attributes in one field, "\W=5" and "\V=False", back to
            // back with no separator between them.
            data += TAB + TAB + "2" + TAB + "\\W=5\\V=False" + TAB;
            data += "Level:";
            data += LF;

            // Thermostat Set-points
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Thermostat Set" + TAB + "ISY Thermostat Set" + TAB;
            // The field holds "0" followed directly by "\N=False", another form from the "0" or
            // "\N=False" used in other headers.
            data += "1" + TAB + "0\\N=False" + TAB;

            data += "Thermostat:";
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_CLIMATE, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;
            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB;
            // Thermostat Action
            data += TAB + "Set Point" + SEP + "CLISP";
            data += TAB + "Heat Set Point" + SEP + "CLISPH";
            data += TAB + "Cool Set Point" + SEP + "CLISPC";
            data += TAB + "Humidity" + SEP + "CLIHUM";
            // The setpoint step entries reuse the BRT and DIM codes from the dimmer block, so a
            // code alone does not say which block it came from; the block name has to be read with
            // it.
            data += TAB + "Setpoints + 1&deg;" + SEP + "BRT";
            data += TAB + "Setpoints - 1&deg;" + SEP + "DIM";
            data += LF;

            data += TAB + TAB + "2" + TAB + "\\W=5" + TAB;
            data += "Level:";
            data += LF;


            // X10 Command
            data += TAB + SOH + IFACE_NAME + EOT;
            // The X10 block puts its "2" row and "\W=4" in the header line, so the Address row has
            // no option list and Command is the only follow-on row.
            data += "ISY X10 Command" + TAB + "ISY X10 Command" + TAB + "2" + TAB + "\\W=4" + TAB;

            data += "Address:" ;
            data += LF;
            data += TAB + TAB + "1" + TAB + "0" + TAB;
            data += "Command:";
            // X10 commands return bare numbers as codes, not the text codes used in the other
            // blocks.
            data += TAB + "On" + SEP + "3";
            data += TAB + "Off" + SEP + "2";

            data += LF;

            // Network Resource control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Network Resource" + TAB + "ISY Network Resource" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB + "Run" + SEP + "Run";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";
            // ISY Network Resource
            ta_node_types = new ISYCommon.node.insteon_type_t[1];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_NETWORK;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;

            // ISY Energy Managment control
            data += TAB + SOH + IFACE_NAME + EOT;
            // The first and second name fields differ in spelling here, so the two fields are not
            // interchangeable when matching a block by name.
            data += "ISY Energy Managment" + TAB + "ISY Energy Management" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB + "On" + SEP + "DON";
            data += TAB + "Off" + SEP + "DOF";
            data += TAB + "Fast On" + SEP + "DFON";
            data += TAB + "Fast Off" + SEP + "DFOF";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";

            // Energy Manager
            ta_node_types = new ISYCommon.node.insteon_type_t[1];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_ENERGY_MGMT;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;

            // Insteon Meter control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Power Monitor" + TAB + "ISY Power Monitor" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            // The power monitor block offers Query and Reset alongside Beep, and its device list
            // holds only TYPE_IMETER_SOLO nodes.
            data += TAB + "Query" + SEP + "QUERY";
            data += TAB + "Beep" + SEP + "BEEP";
            data += TAB + "Reset" + SEP + "RESET";
            data += LF;

            // Insteon Meter
            data += TAB + TAB + "1" + TAB + "0" + TAB;
            data += "Device:";

            ta_node_types = new ISYCommon.node.insteon_type_t[1];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_IMETER_SOLO;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;

            // Sensors
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Sensors" + TAB + "ISY Sensors" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB + "Beep" + SEP + "BEEP";
            data += LF;

            // Sensors
            data += TAB + TAB + "1" + TAB + "0" + TAB;
            data += "Device:";

            // Sensor
            ta_node_types = new ISYCommon.node.insteon_type_t[1];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_SENSOR;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;

            // Access Control
            data += TAB + SOH + IFACE_NAME + EOT;
            data += "ISY Access Control" + TAB + "ISY Access Control" + TAB;
            data += "1" + TAB + "0" + TAB;

            data += "Action:";
            data += TAB;
            // The Open and Close labels map to the UNLOCK and LOCK codes, so the code returned
            // differs in wording from the label shown.
            data += TAB + "Open" + SEP + "UNLOCK";
            data += TAB + "Close" + SEP + "LOCK";
            data += LF;

            data += TAB + TAB + "1" + TAB + "0" + TAB;

            data += "Device:";

            // Access control
            ta_node_types = new ISYCommon.node.insteon_type_t[2];
            ta_node_types[0] = ISYCommon.node.insteon_type_t.TYPE_ACCESS_CONTROL;
            nodes = m_isy_info.GetNodes(ta_node_types, true);
            foreach (ISYCommon.node n in nodes)
            {
                data += TAB + n.Location + " " + n.Name + SEP + n.Address;
            }

            data += LF;
            // The string ends with this prefix and no block after it, so a reader that splits on
            // the SOH prefix gets an empty final piece.
            data += TAB + SOH + IFACE_NAME + EOT;

            // The whole string, device names and addresses included, is logged at DEBUG level on
            // every call, so the entry grows with the number of nodes.
            ISYCommon.isy_logger.WriteEntry(DEBUG, "ActionUI: " + data);

            // The same string is returned as it was logged; the only way to reach the code is
            // through a GetNodes or isKPLoad exception, which this method does not catch.
            return data;
        }
    }
}
