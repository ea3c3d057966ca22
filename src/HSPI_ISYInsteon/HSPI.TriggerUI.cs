/*
 * Builds one tab-delimited text description of every trigger form the plugin offers. It asks
 * m_isy_info for the current device, climate, program, weather, energy and variable nodes, so
 * those choice lists show what is known when the method runs. Each trigger section opens with the
 * name from triggerEventArgs.TriggerName and holds rows ended by bare carriage returns. Inside a
 * row, tabs separate the fields, and character 5 joins each choice's display text to its stored
 * value. A section closes with a tab, character 1 and IFACE_NAME, and the next section's name
 * follows after another tab, all appended in order to one string that is returned.
 */
using System;
using System.Net.Sockets;
using System.Web;


namespace HSPI_ISYINSTEON
{
    public partial class HSPI : MarshalByRefObject
    {
        /// <summary>
        /// Rows tagged "1" take "0" in the next field and are followed by a caption and choices.
        /// Rows tagged "2" take a "\W=" token instead and list no choices. Every section repeats
        /// this pattern, so a new section can be copied from an existing one of the same shape.
        /// </summary>
        public string TriggerUI(string trigger)
        {
            // A lone carriage return, with no line feed, ends a row inside a section. Tabs
            // separate both the fields of a row and the choices after its caption.
            const string vbTab = "\t";
            const string vbCr = "\r";
            string idVal = null;

            // Character 5 splits each choice into what is shown and what is stored. For example,
            // "Sends On" + rpad + "on" shows "Sends On" and keeps "on".
            char rpad = Convert.ToChar(5);

            // Only this first section starts without a leading tab. Every later section begins
            // with a tab so that its name is split from the character 1 + IFACE_NAME terminator of
            // the section before it.
            idVal = ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_DEVICE);
            // The first row of a section follows the trigger name with a single tab. Rows after it
            // start with two tabs instead, as the later vbTab + vbTab lines show.
            idVal = idVal + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            ISYCommon.node.insteon_type_t[] insteon_types = new ISYCommon.node.insteon_type_t[12];
            // All twelve types go into one GetNodes call, so a single query fills the general
            // device list instead of one query per type.
            insteon_types[0] = ISYCommon.node.insteon_type_t.TYPE_CONTROLLER;
            insteon_types[1] = ISYCommon.node.insteon_type_t.TYPE_KEYPAD;
            insteon_types[2] = ISYCommon.node.insteon_type_t.TYPE_KEYPAD_RELAY;
            insteon_types[3] = ISYCommon.node.insteon_type_t.TYPE_DIMMER;
            insteon_types[4] = ISYCommon.node.insteon_type_t.TYPE_RELAY;
            insteon_types[5] = ISYCommon.node.insteon_type_t.TYPE_SECURITY;
            insteon_types[6] = ISYCommon.node.insteon_type_t.TYPE_IO;
            insteon_types[7] = ISYCommon.node.insteon_type_t.TYPE_EZIO8T;
            insteon_types[8] = ISYCommon.node.insteon_type_t.TYPE_EZIO2X4;
            insteon_types[9] = ISYCommon.node.insteon_type_t.TYPE_EZIO8SA;
            insteon_types[10] = ISYCommon.node.insteon_type_t.TYPE_SENSOR;
            insteon_types[11] = ISYCommon.node.insteon_type_t.TYPE_ACCESS_CONTROL;

            // If the result is empty, the "Select Device" row keeps its caption and gets no
            // choices.
            ISYCommon.node[] nodes = m_isy_info.GetNodes(insteon_types, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                // For a node with Location "Kitchen", FullName "Lamp" and Address "A1", this
                // appends "\tKitchen Lamp" + char(5) + "A1". The user sees location and name, and
                // the address is what gets stored.
                idVal += vbTab + cur_node.Location + " " + cur_node.FullName + rpad + cur_node.Address;
            }
            // The device list must be closed before the trigger row starts; without this return,
            // the trigger choices would join the device row.
            idVal += vbCr;


            // Continuation rows of a section use this two-tab prefix. The same prefix recurs for
            // every such row below, so keep it when adding rows.
            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // The stored values are the lowercase keywords after rpad, not the "Sends ..." text,
            // so renaming a display label does not change the stored value.
            idVal += vbTab + "Sends On" + rpad + "on";
            idVal += vbTab + "Sends Fast On" + rpad + "faston";
            idVal += vbTab + "Sends Off" + rpad + "off";
            idVal += vbTab + "Sends Fast Off" + rpad + "fastoff";
            idVal += vbTab + "Sends Begin Manual Change" + rpad + "bman";
            idVal += vbTab + "Sends Stop Manual Change" + rpad + "sman";
            idVal += vbTab + "Sends Status" + rpad + "status";
            idVal += vbTab + "Sends Error" + rpad + "error";
            // The terminator follows the last choice directly, with no carriage return, so the
            // final row and the section end together.
            idVal += vbTab + "Sends Error Cleared" + rpad + "error cleared" + vbTab + Convert.ToChar(1) + IFACE_NAME;

            // Opens the fan section. Its leading tab separates the name from the terminator just
            // written above.
            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_FAN) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_FAN_SWITCH, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.Location + " " + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // The fan section uses its own value set (off, low, medium, high), which differs from
            // the device section's on and off keywords.
            idVal += vbTab + "Sends Off" + rpad + "off";
            idVal += vbTab + "Sends Low" + rpad + "low";
            idVal += vbTab + "Sends Medium" + rpad + "medium";
            idVal += vbTab + "Sends High" + rpad + "high";
            idVal += vbTab + "Sends Status" + rpad + "status";
            idVal += vbTab + "Sends Error" + rpad + "error";
            idVal += vbTab + "Sends Error Cleared" + rpad + "error cleared" + vbTab + Convert.ToChar(1) + IFACE_NAME;

            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_CLIMATE, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.Location + " " + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // The stored values mix a plain word ("temp") with the uppercase keywords that follow.
            // Each is kept exactly as written.
            idVal += vbTab + "Current Temp" + rpad + "temp";
            idVal += vbTab + "Current Humidity" + rpad + "CLIHUM";
            idVal += vbTab + "Set Point" + rpad + "CLISP";
            idVal += vbTab + "Operating Mode" + rpad + "CLIMD";
            idVal += vbTab + "Heat / Cool State" + rpad + "CLIHCS";
            idVal += vbTab + "Status changes" + rpad + "CLICHANGE";

            // This trigger row gets its own carriage return because a further row follows before
            // the section ends.
            idVal += vbCr;
            // A kind "2" row with the "\W=5" token and caption "Level:", and no choices. The
            // terminator is appended right after it.
            idVal += vbTab + vbTab + "2" + vbTab + "\\W=5" + vbTab;
            idVal += "Level:";
            idVal += vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT_MODE) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_CLIMATE, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.Location + " " + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;

            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // Only one trigger choice is offered, and it stores the same "CLIMD" value as the
            // "Operating Mode" choice in the thermostat section.
            idVal += vbTab + "Operating Mode" + rpad + "CLIMD";
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Mode:";
            // Each mode stores the digit shown after rpad. The listed values are exactly 1, 2, 3,
            // 5, 6 and 7, kept as text.
            idVal += vbTab + "Heat" + rpad + "1";
            idVal += vbTab + "Cool" + rpad + "2";
            idVal += vbTab + "Auto" + rpad + "3";
            idVal += vbTab + "Program Auto" + rpad + "5";
            idVal += vbTab + "Program Heat" + rpad + "6";
            idVal += vbTab + "Program Cool" + rpad + "7" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT_CALL) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_CLIMATE_SUB, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.Location + " " + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            idVal += vbTab + "Heat / Cool Call" + rpad + "CLIHCS";
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Mode:";
            // Unlike the thermostat mode list, this list includes "Off" with stored value "0".
            idVal += vbTab + "Off" + rpad + "0";
            idVal += vbTab + "Heat" + rpad + "1";
            idVal += vbTab + "Cool" + rpad + "2" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_PROGRAM) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_PROGRAM, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.Location + " " + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // Numeric codes and words are both stored as strings, so whatever reads the selection
            // must accept both forms.
            idVal += vbTab + "Becomes True" + rpad + "21";
            idVal += vbTab + "Running True" + rpad + "22";
            idVal += vbTab + "Becomes False" + rpad + "31";
            idVal += vbTab + "Running False" + rpad + "33";
            idVal += vbTab + "Is Enabled" + rpad + "enabled";
            idVal += vbTab + "Is Disabled" + rpad + "disabled";
            idVal += vbTab + "Starts" + rpad + "start";
            idVal += vbTab + "Stops" + rpad + "stop" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_WEATHER) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_WEATHER_MOD, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;



            // The weather section has three rows of choices plus a level row; each row before the
            // last ends with its own carriage return.
            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // Each weather reading stores its number as text, from "1" upward. The display order
            // matches the stored values as written.
            idVal += vbTab + "Temperature" + rpad + "1";
            idVal += vbTab + "High Temperature" + rpad + "2";
            idVal += vbTab + "Low Temperature" + rpad + "3";
            idVal += vbTab + "Feels Like" + rpad + "4";
            idVal += vbTab + "Temperature Rate" + rpad + "5";
            idVal += vbTab + "Humidity" + rpad + "6";
            idVal += vbTab + "Humidity Rate" + rpad + "7";
            idVal += vbTab + "Pressure" + rpad + "8";
            idVal += vbTab + "Pressure Rate" + rpad + "9";
            idVal += vbTab + "Dew Point" + rpad + "10";
            idVal += vbTab + "Wind Speed" + rpad + "11";
            idVal += vbTab + "Average Wind Speed" + rpad + "12";
            idVal += vbTab + "Wind Direction" + rpad + "13";
            idVal += vbTab + "Average Wind Direction" + rpad + "14";
            idVal += vbTab + "Gust Speed" + rpad + "15";
            idVal += vbTab + "Gust Direction" + rpad + "16";
            idVal += vbTab + "Rain Today" + rpad + "17";
            idVal += vbTab + "Light" + rpad + "18";
            idVal += vbTab + "Light Rate" + rpad + "19";
            idVal += vbTab + "Rain Rate" + rpad + "20";
            idVal += vbTab + "Max Rain Rate" + rpad + "21";
            idVal += vbTab + "Evapotranspiration" + rpad + "22";
            idVal += vbTab + "Irrigation Requirement" + rpad + "23";
            idVal += vbTab + "Water Deficit Yesterday" + rpad + "24";
            idVal += vbTab + "Elevation" + rpad + "25";
            idVal += vbTab + "Coverage" + rpad + "26";
            idVal += vbTab + "Intensity" + rpad + "27";
            idVal += vbTab + "Conditions" + rpad + "28";
            idVal += vbTab + "Cloud Conditions" + rpad + "29";
            idVal += vbTab + "Average Temperature Tomorrow" + rpad + "31";
            idVal += vbTab + "High Temperature Tomorrow" + rpad + "32";
            idVal += vbTab + "Low Temperature Tomorrow" + rpad + "33";
            idVal += vbTab + "Humidity Tomorrow" + rpad + "34";
            idVal += vbTab + "Wind Speed Tomorrow" + rpad + "35";
            idVal += vbTab + "Gust Speed Tomorrow" + rpad + "36";
            idVal += vbTab + "Rain Tomorrow" + rpad + "37";
            idVal += vbTab + "Snow Tomorrow" + rpad + "38";
            idVal += vbTab + "Coverage Tomorrow" + rpad + "39";
            idVal += vbTab + "Intensity Tomorrow" + rpad + "40";
            idVal += vbTab + "Conditions Tomorrow" + rpad + "41";
            idVal += vbTab + "Cloud Conditions Tomorrow" + rpad + "42";
            idVal += vbCr;

            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Mode:";
            // The comparison operators are stored as the single characters "=", "<", ">" and "!".
            // The energy and variable sections use the same four.
            idVal += vbTab + "Equal" + rpad + "=";
            idVal += vbTab + "Less Than" + rpad + "<";
            idVal += vbTab + "Greater Than" + rpad + ">";
            idVal += vbTab + "Not Equal" + rpad + "!";
            idVal += vbCr;

            // A level row closes the weather section. It has the same form as the thermostat level
            // row, followed by the terminator.
            idVal += vbTab + vbTab + "2" + vbTab + "\\W=5" + vbTab;
            idVal += "Level:";
            idVal += vbTab + Convert.ToChar(1) + IFACE_NAME;

            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_ENERGY_USE) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_IMETER_SOLO, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // "CPW" and "TPW" are stored values, kept as written.
            idVal += vbTab + "Utilization" + rpad + "CPW";
            idVal += vbTab + "Total Utilization" + rpad + "TPW";
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Mode:";
            idVal += vbTab + "Equal" + rpad + "=";
            idVal += vbTab + "Less Than" + rpad + "<";
            idVal += vbTab + "Greater Than" + rpad + ">";
            idVal += vbTab + "Not Equal" + rpad + "!";
            idVal += vbCr;

            idVal += vbTab + vbTab + "2" + vbTab + "\\W=5" + vbTab;
            idVal += "Level:";
            idVal += vbTab + Convert.ToChar(1) + IFACE_NAME;

            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_ENERGY) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_ENERGY_MOD, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.FullName + rpad + cur_node.Address;
            }
            idVal += vbCr;



            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Channel:";
            // For channels 1 through 7, the shown text and the stored value are the same digit.
            idVal += vbTab + "1" + rpad + "1";
            idVal += vbTab + "2" + rpad + "2";
            idVal += vbTab + "3" + rpad + "3";
            idVal += vbTab + "4" + rpad + "4";
            idVal += vbTab + "5" + rpad + "5";
            idVal += vbTab + "6" + rpad + "6";
            idVal += vbTab + "7" + rpad + "7";
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Trigger:";
            // These stored values are lowercase words, unlike the "CPW" and "TPW" codes of the
            // energy-use section above.
            idVal += vbTab + "Utilization" + rpad + "utilization";
            idVal += vbTab + "Total Utilization" + rpad + "total";
            idVal += vbTab + "Polarized Utilization" + rpad + "polarized";
            idVal += vbTab + "Voltage" + rpad + "voltage";
            idVal += vbTab + "Current" + rpad + "current";
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Mode:";
            idVal += vbTab + "Equal" + rpad + "=";
            idVal += vbTab + "Less Than" + rpad + "<";
            idVal += vbTab + "Greater Than" + rpad + ">";
            idVal += vbTab + "Not Equal" + rpad + "!";
            idVal += vbCr;

            idVal += vbTab + vbTab + "2" + vbTab + "\\W=5" + vbTab;
            idVal += "Level:";
            idVal += vbTab + Convert.ToChar(1) + IFACE_NAME;

            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_IR) + vbTab; //new line

            // The IR section starts straight with a kind "2" row, "\W=3" and caption "IR Code". No
            // node query feeds it, so it has no choice list.
            idVal += "2" + vbTab + "\\W=3" + vbTab;
            idVal += "IR Code";
            idVal += vbCr;

            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            // Here each choice stores the same text it shows.
            idVal += "Sends:";
            idVal += vbTab + "Press" + rpad + "Press";
            idVal += vbTab + "Hold" + rpad + "Hold";
            idVal += vbTab + "Release" + rpad + "Release";
            idVal += vbTab + "Double" + rpad + "Double" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_X10) + vbTab; //new line

            // The X10 section has the same shape as the IR section: a kind "2" row for the
            // address, then one row of choices.
            idVal += "2" + vbTab + "\\W=3" + vbTab;
            idVal += "X10 Address";
            idVal += vbCr;

            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Sends:";
            idVal += vbTab + "On" + rpad + "On";
            idVal += vbTab + "Off" + rpad + "Off";
            idVal += vbTab + "Dim" + rpad + "Dim";
            idVal += vbTab + "Bright" + rpad + "Bright" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_ELK) + vbTab; //new line

            // This section has a single row with no device list. Each alarm state shows and stores
            // identical text, and the terminator follows the last one.
            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "When ISY sends: ";
            idVal += vbTab + "Disconnected" + rpad + "Disconnected";
            idVal += vbTab + "Connected" + rpad + "Connected";
            idVal += vbTab + "Disarmed" + rpad + "Disarmed";
            idVal += vbTab + "Armed Away" + rpad + "Armed Away";
            idVal += vbTab + "Armed Stay" + rpad + "Armed Stay";
            idVal += vbTab + "Armed Stay Instant" + rpad + "Armed Stay Instant";
            idVal += vbTab + "Armed Night Instant" + rpad + "Armed Night Instant";
            idVal += vbTab + "Armed Vacation" + rpad + "Armed Vacation" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_FLEX) + vbTab; //new line

            // Two lowercase values, "true" and "false", are stored, and the section closes after
            // them.
            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "When ISY sends: ";
            idVal += vbTab + "True" + rpad + "true";
            idVal += vbTab + "False" + rpad + "false" + vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_NTP) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "When ISY Date & Time Setting is: ";
            // The stored values "sent", "ahead" and "behind" differ from the labels shown. Only
            // the stored words reach the saved selection.
            idVal += vbTab + "Anything" + rpad + "sent";
            idVal += vbTab + "> computer time" + rpad + "ahead";
            idVal += vbTab + "< computer time" + rpad + "behind" + vbTab + Convert.ToChar(1) + IFACE_NAME;

            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_VARIABLE) + vbTab; //new line

            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "Select Device";

            //query all nodes of certain type.
            //loop using only the ones you're querying due to performance.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_INTEGER_VARIABLE, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.FullName + rpad + cur_node.Address;
            }

            // Reusing nodes is fine because the integer list has already been written into the
            // string.
            nodes = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_STATE_VARIABLE, true);

            for (int i = 0; i < (nodes.Length); ++i)
            {
                ISYCommon.node cur_node = nodes[i];
                idVal += vbTab + cur_node.FullName + rpad + cur_node.Address;
            }
            // The row is closed only after both variable lists, so all variables appear as choices
            // of one row.
            idVal += vbCr;


            idVal += vbTab + vbTab + "1" + vbTab + "0" + vbTab;

            idVal += "Condition:";
            idVal += vbTab + "Equal" + rpad + "=";
            idVal += vbTab + "Less Than" + rpad + "<";
            idVal += vbTab + "Greater Than" + rpad + ">";
            idVal += vbTab + "Not Equal" + rpad + "!";
            idVal += vbCr;

            // This kind "2" row has no caption text before the tab that leads to the terminator.
            idVal += vbTab + vbTab + "2" + vbTab + "\\W=5" + vbTab;
            idVal += vbTab + Convert.ToChar(1) + IFACE_NAME;


            idVal += vbTab + ISYCommon.triggerEventArgs.TriggerName(ISYCommon.ISY_TRIGGERS.ISY_COMM_ERROR) + vbTab; //new line

            // A single row with one choice, whose shown and stored text are the same. Its
            // terminator ends the last section.
            idVal += "1" + vbTab + "0" + vbTab;

            idVal += "When ISY sends: ";
            idVal += vbTab + "Communication Error" + rpad + "Communication Error" + vbTab + Convert.ToChar(1) + IFACE_NAME;

            // The returned string ends with IFACE_NAME, with no trailing tab or carriage return.
            return idVal;
        }
    }
}
