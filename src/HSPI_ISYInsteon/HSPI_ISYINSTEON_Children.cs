/*
 * Builds and evaluates two kinds of event conditions for ISY devices from a dictionary of form
 * fields. ConditionEnergy takes one electric-meter reading, chosen by channel and attribute, from
 * the node found by FindNode("21011"). It compares that reading with a user value, optionally
 * together with how long the device has held its value. ConditionEnergyManagement renders a form
 * for energy-management devices, keeps the last submitted fields in static state for that form,
 * and checks a device's current value, status or time at value. In both classes FormattedHTML
 * turns the same dictionary into a one-line description, and CheckCondition parses the "minutes"
 * field into a minute count before comparing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Web;
using Scheduler;
using Scheduler.Classes;
using ISYCommon;


namespace HSPI_ISYINSTEON
{
    public partial class HSPI : MarshalByRefObject
    {
        internal static partial class ConditionEnergy
        {
            static string[] s_checked = new string[6];
            static string[] a_checked = new string[20];
            static string[]  c_checked = new string[20];

            /// <summary>
            /// Builds a one-line description from the channel, attribute, state and value fields.
            /// The numeric fields fall back to 0 when absent or not integers, and the codes are
            /// turned into text by ChannelString, AttributeString and StateString.
            /// </summary>
            internal static string FormattedHTML(Dictionary<string, string> data)
            {
                string sz;
                string szAttibute;
                string szState;
                string szValue;
                string szMinutes;

                int iState, iAttribute, iInsteonChannel;

                data.TryGetValue("channel", out sz);
                data.TryGetValue("attribute", out szAttibute); // check enumerated values...
                data.TryGetValue("state", out szState);
                data.TryGetValue("value", out szValue);    // floating point value
                data.TryGetValue("minutes", out szMinutes);

                int.TryParse(szState, out iState);
                int.TryParse(szAttibute, out iAttribute);
                int.TryParse(sz, out iInsteonChannel);
                // Only an explicitly empty "minutes" field drops the duration suffix. A missing
                // key leaves szMinutes null, which differs from "", so the "for at least" form is
                // used with nothing after it.
                if (szMinutes != "")
                    return (string)("Energy: " + ConditionEnergy.ChannelString(iInsteonChannel) + " " + ConditionEnergy.AttributeString(iAttribute) + " " + StateString(iState) + " " + szValue + " for at least " + szMinutes);
                else
                    return (string)("Energy: " + ConditionEnergy.ChannelString(iInsteonChannel) + " " + ConditionEnergy.AttributeString(iAttribute) + " " + StateString(iState) + " " + szValue);
            }

            /// <summary>
            /// Returns true when the chosen meter reading stands in the chosen relation to the
            /// "value" field. The reading is picked by attribute code 1 to 5 from the ElectricMeter
            /// of the node found by FindNode("21011") for the given channel; any other attribute
            /// leaves the reading at 0.
            /// </summary>
            internal static bool CheckCondition(Dictionary<string, string> data)
            {
                string szChannel, szAttribute, szState, szMinutes, szValue;
                int iState, iAttribute, iMinutes = 0;
                int iInsteonChannel;
                int iHours = 0;
                int iElapsedMinutes = 0;
                double dbElectricMeterValue = 0;
                double dbValue = 0;

                data.TryGetValue("channel", out szChannel);
                data.TryGetValue("attribute", out szAttribute); // check enumerated values...
                data.TryGetValue("state", out szState); // compare with szStates
                data.TryGetValue("minutes", out szMinutes);
                data.TryGetValue("value", out szValue);    // floating point value

                // Minutes may be "h:m", "h...m" or a plain count. "1:30" gives 1 hour folded into
                // iMinutes = 90. "2...15" sets iHours to 2 and iMinutes to 15, and only iMinutes
                // takes part in the comparisons. "45" gives 45. Unparsable parts become 0 because
                // TryParse sets its result to 0 on failure.
                if (szMinutes != "")
                {
                    if (szMinutes.Contains(":"))
                    {
                        int.TryParse(szMinutes.Split(':')[0], out iHours);
                        int.TryParse(szMinutes.Split(':')[1], out iMinutes);
                        iMinutes += (iHours * 60);
                    } else if (szMinutes.Contains("...")) {
                        int.TryParse(szMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[0], out iHours);
                        int.TryParse(szMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[1], out iMinutes);
                    } else {
                        int.TryParse(szMinutes, out iMinutes);
                    }
                }

                // A non-numeric state parses as 0, which matches no state case, so the check
                // returns false. A non-numeric attribute parses as 0 and leaves the reading at 0.
                Int32.TryParse(szChannel, out iInsteonChannel);
                Int32.TryParse(szState, out iState);
                Int32.TryParse(szAttribute, out iAttribute);

                node energy_node = m_isy_info.FindNode("21011");
                switch (iAttribute)
                {
                    case 1:
                        dbElectricMeterValue = energy_node.ElectricMeter.GetUtilization(iInsteonChannel);
                        break;
                    case 2:
                        dbElectricMeterValue = energy_node.ElectricMeter.GetPolarized(iInsteonChannel);
                        break;
                    case 3:
                        dbElectricMeterValue = energy_node.ElectricMeter.GetTotal(iInsteonChannel);
                        break;
                    case 4:
                        dbElectricMeterValue = energy_node.ElectricMeter.GetVoltage(iInsteonChannel);
                        break;
                    case 5:
                        dbElectricMeterValue = energy_node.ElectricMeter.GetCurrent(iInsteonChannel);
                        break;
                }

                Double.TryParse(szValue, out dbValue);
                
                iElapsedMinutes = (int)System.Math.Ceiling(DateTime.Now.Subtract(energy_node.TimeStamp).TotalMinutes);
                DeviceClass device = hs.GetDeviceByRef(energy_node.GetID(ParseCapability(szAttribute)));
                // The time compared below is hs.DeviceTime for the HomeSeer device whose ref GetID
                // returns for this capability, addressed by hc + dc. The cast to int drops any
                // fraction.
                iElapsedMinutes = (int)hs.DeviceTime(device.hc + device.dc);

                isy_logger.WriteEntry(DEBUG, "Energy Condition: " + szState + ", h = " + iHours.ToString() + " m = " + iMinutes.ToString());
                isy_logger.WriteEntry(DEBUG, "      Channel       = " + iInsteonChannel);
                isy_logger.WriteEntry(DEBUG, "      Channel value = " + ConditionEnergy.AttributeString(iAttribute));
                isy_logger.WriteEntry(DEBUG, "      Current value = " + energy_node.CurrentValue.ToString());
                isy_logger.WriteEntry(DEBUG, "      Time at value = " + iElapsedMinutes.ToString() + " minutes.");

                // State codes: 1 equal, 2 not equal, 3 reading at or below the value, 4 reading at
                // or above it, 5 equal for longer than iMinutes. With a value of 5.0 and a reading
                // of 5.0, codes 1, 3 and 4 all pass. Code 5 with iMinutes 90 also needs a time at
                // value of 91 or more. Doubles are compared exactly, so 5.0 and 5.00001 count as
                // unequal.
                switch (iState)
                {
                    case 1: // =
                        if (dbValue == dbElectricMeterValue)
                            return true;
                        break;
                    case 2: // !=
                        if (dbValue != dbElectricMeterValue)
                            return true;
                        break;
                    case 3: // <
                        if (dbElectricMeterValue <= dbValue)
                            return true;
                        break;
                    case 4: // >
                        if (dbElectricMeterValue >= dbValue)
                            return true;
                        break;
                    case 5: // Time at...
                        if ((dbValue == dbElectricMeterValue) &&
                            (iElapsedMinutes > iMinutes))
                            return true;
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Serves the energy-management condition. SetValues stores the last submitted fields in
        /// static state, and ConditionHTML reads that state to preselect the form. FormattedHTML
        /// and CheckCondition work only from the dictionary passed in. The static fields are shared
        /// by every caller, so the form reflects whichever SetValues call ran last.
        /// </summary>
        internal static class ConditionEnergyManagement
        {
            /// <summary>
            /// s_address, s_level and s_checked hold the "device" value, the "minutes" value and
            /// the selected-state markup from the latest SetValues call, for use by ConditionHTML.
            /// </summary>
            static string s_address;
            static string s_level;
            static string[] s_checked = new string[16];

            /// <summary>
            /// Copies the device and minutes fields into static state. For indices below CA_THERM,
            /// it marks the index equal to the submitted state code as selected and clears the
            /// rest. A missing key leaves a field null, which renders as an empty input and selects
            /// no device. A non-numeric state parses as 0, an index the form never offers.
            /// </summary>
            internal static void SetValues(Dictionary<string, string> data)
            {
                string szState;
                int iState = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out szState);
                data.TryGetValue("minutes", out s_level); // or offset

                Int32.TryParse(szState, out iState);

                for (int i = 0; i < CA_THERM; i++)
                {
                    if (i == iState)
                        s_checked[i] = " selected=\"yes\"";
                    else
                        s_checked[i] = "";
                }
            }

            /// <summary>
            /// Renders the form from the static state, so SetValues must run first for the stored
            /// device, state and offset to be preselected. Before any SetValues call the s_checked
            /// entries are null and concatenate as empty text.
            /// </summary>
            internal static string ConditionHTML
            {
                get
                {
                    string html;
                    // nl is the tab character, code 9, appended after the heading.
                    char nl = Convert.ToChar(9);
                    html = (string)("<b>ISY Energy Managment Conditions</b>" + nl);

                    html += "<div>";
                    html += HTMLPublic.AddHidden("ISYInsteon", "9");

                    html += "<table border=\"1\">";

                    html += "<tr><td>";

                        html += "Energy Management Device:<br>";
                        html += "<select name=\"device\">";

                        node.insteon_type_t[] types2 = new node.insteon_type_t[]{node.insteon_type_t.TYPE_ENERGY_MGMT};
                        // Lists nodes of the energy-management type. The node whose Address equals
                        // s_address is marked selected, so the saved choice reappears.
                        foreach (node n in m_isy_info.GetNodes(types2, true))
                        {
                            if (n.Address == s_address)
                                html += (string)("<option selected=\"yes\" value=\"" + n.Address + "\">" + n.FullName + "</option>");
                            else
                                html += "<option value=\"" + n.Address + "\">" + n.FullName + "</option>";
                        }

                        html += "</select>";
                    html += "</td></tr>";

                    html += "<tr><td>";

                        html += "Condition:<br>";

                        html += "<select name=\"state\">";
                            // The offered codes 1, 3, 4, 6, 7, 9, 10 and 12 are exactly the cases
                            // CheckCondition handles. Each option reads s_checked at its own code,
                            // so the stored state is reselected.
                            html += "<option value=\"1\"" + s_checked[1]  + ">" + ConditionStates.StateString(1) + "</option>";

                            html += "<option value=\"3\"" + s_checked[3]   + ">" + ConditionStates.StateString(3) + "</option>";
                            html += "<option value=\"4\"" + s_checked[4] + ">" + ConditionStates.StateString(4) + "</option>";
                            html += "<option value=\"6\"" + s_checked[6] + ">" + ConditionStates.StateString(6) + "</option>";

                            html += "<option value=\"7\"" + s_checked[7] + ">" + ConditionStates.StateString(7) + "</option>";
                            html += "<option value=\"9\"" + s_checked[9] + ">" + ConditionStates.StateString(9) + "</option>";
                            html += "<option value=\"10\"" + s_checked[10] + ">" + ConditionStates.StateString(10) + "</option>";

                            html += "<option value=\"12\"" + s_checked[12] + ">" + ConditionStates.StateString(12) + "</option>";
                        html += "</select>";
                    html += "</td><td>";
                        html += "Offset (hours:minutes)<br>";
                        // The offset text is echoed back as stored. CheckCondition parses it as
                        // "h:m", "h...m" or a plain minute count.
                        html += "<input type=text name=\"minutes\" value=\"" + s_level + "\" />";
                    html += "</td></tr>";

                    html += "</table>";

                    html += "</div>";

                    return html;
                }
            }

            /// <summary>
            /// Describes the condition as the device's FullName, the state text from
            /// ConditionStates and the raw minutes text. The device is looked up by the address
            /// held in "device".
            /// </summary>
            internal static string FormattedHTML(Dictionary<string, string> data)
            {
                string szDevice;
                string szState;
                string szMinutes;

                int iState = 0;

                data.TryGetValue("device", out szDevice);
                data.TryGetValue("state", out szState);
                data.TryGetValue("minutes", out szMinutes); // or offset

                Int32.TryParse(szState, out iState);

                node n = m_isy_info.FindNode(szDevice);

                return (string)("Device: " + n.FullName + " " + ConditionStates.StateString(iState) + " " + szMinutes);
            }

            /// <summary>
            /// Returns true when the device found by the "device" address is in the chosen state.
            /// Time conditions are measured against hs.DeviceTime for its HomeSeer device. Minutes
            /// are parsed the same way as in ConditionEnergy.CheckCondition, and a non-numeric or
            /// unlisted state code returns false.
            /// </summary>
            internal static bool CheckCondition(Dictionary<string, string> data)
            {
                string szDevice, szState, szMinutes;
                int iState, iMinutes = 0;

                int iHours = 0;
                int iElapsedMinutes = 0;

                data.TryGetValue("device", out szDevice);
                data.TryGetValue("state", out szState); // compare with szStates
                data.TryGetValue("minutes", out szMinutes);

                if (szMinutes != "")
                {
                    if (szMinutes.Contains(":"))
                    {
                        int.TryParse(szMinutes.Split(':')[0], out iHours);
                        int.TryParse(szMinutes.Split(':')[1], out iMinutes);
                        iMinutes += (iHours * 60);
                    }
                    else if (szMinutes.Contains("..."))
                    {
                        int.TryParse(szMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[0], out iHours);
                        int.TryParse(szMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[1], out iMinutes);
                    }
                    else
                    {
                        Int32.TryParse(szMinutes, out iMinutes);
                    }
                }

                Int32.TryParse(szState, out iState);

                node energy_manager_node = m_isy_info.FindNode(szDevice);

                iElapsedMinutes = (int)System.Math.Ceiling(DateTime.Now.Subtract(energy_manager_node.TimeStamp).TotalMinutes);
                DeviceClass device = hs.GetDeviceByRef(energy_manager_node.GetID(ParseCapability(szDevice)));
                // The time at value comes from hs.DeviceTime for the device reached through GetID
                // and its hc + dc, cast to int.
                iElapsedMinutes = (int)hs.DeviceTime(device.hc + device.dc);

                isy_logger.WriteEntry(DEBUG1, "Energy Management Condition: " + szState + ", h = " + iHours.ToString() + " m = " + iMinutes.ToString());
                isy_logger.WriteEntry(DEBUG1, "      Current value = " + energy_manager_node.CurrentValue.ToString());
                isy_logger.WriteEntry(DEBUG1, "      Time at value = " + iElapsedMinutes.ToString() + " minutes.");

                // The two levels tested are 0 and 255. Code 1 tests CurrentValue alone, and code 3
                // tests the Status text "255". Codes 4 and 6 need the time at value to equal
                // iMinutes exactly, so "0:30" passes only at 30. Codes 7 and 9 need the node's
                // TimeStamp within the last 60 seconds. Codes 10 and 12 need a time strictly above
                // iMinutes, at least 31 for "0:30".
                switch (iState)
                {
                    case 1:
                        if (energy_manager_node.CurrentValue == 0)
                            return true;
                        break;
                    case 3:
                        if (energy_manager_node.Status == "255")
                            return true;
                        break;
                    case 4:
                        if ((energy_manager_node.CurrentValue == 0) &&
                                (iMinutes == iElapsedMinutes))
                            return true;
                        break;
                    case 6:
                        if ((energy_manager_node.CurrentValue == 255) &&
                            (iMinutes == iElapsedMinutes))
                            return true;
                        break;
                    case 7:
                        if ((energy_manager_node.CurrentValue == 0) &&
                            (DateTime.Now.Subtract(energy_manager_node.TimeStamp).TotalSeconds <= 60))
                            return true;
                        break;
                    case 9:
                        if ((energy_manager_node.CurrentValue == 255) &&
                            (DateTime.Now.Subtract(energy_manager_node.TimeStamp).TotalSeconds <= 60))
                            return true;
                        break;
                    case 10:
                        if ((energy_manager_node.CurrentValue == 0) &&
                            (iElapsedMinutes > iMinutes))
                            return true;
                        break;
                    case 12:
                        if ((energy_manager_node.CurrentValue == 255) &&
                            (iElapsedMinutes > iMinutes))
                            return true;
                        break;
                }

                return false;
            }

        }
    }

}
