/*
 * Builds the condition forms, one-line summaries and true/false checks for thermostat, program,
 * Flex Your Power, weather and energy conditions, as nested static classes of HSPI. Each form
 * class keeps the last values it was given in static fields. SetValues copies them from a string
 * dictionary and marks the matching option in a checked array, and ConditionHTML reads those
 * fields to render the form. The form field names (device, state, minutes, attribute, value,
 * channel) are the same dictionary keys that FormattedHTML and CheckCondition read back. The
 * CheckCondition methods turn the minutes text into a numeric threshold, resolve a node through
 * m_isy_info, take an elapsed time from the host device record for that node, and switch on the
 * posted state code. Because the form fields are static, every caller shares them, and a rendered
 * form reflects whichever SetValues call ran last.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Scheduler;
using Scheduler.Classes;
using Microsoft.Win32;
using ISYCommon;

namespace HSPI_ISYINSTEON
{
    public partial class HSPI : MarshalByRefObject
    {
        /// <summary>
        /// Conditions for thermostats
        /// </summary>
        static internal partial class ConditionThermostat
        {
            static string[] s_checked = new string[29];

            /// <summary>
            /// Evaluates one saved thermostat condition from its dictionary. The minutes entry
            /// becomes a numeric threshold, the device entry selects the node, and the state code
            /// picks which reading or mode is tested. The method returns true only from inside a
            /// matching case; every other path, including a state code with no case, ends in false.
            /// </summary>
            static internal bool CheckCondition(Dictionary<string, string> data)
            {
                string adrs, sState, sMinutes;
                int state;

                ISYCommon.node node;

                int minutes = 0;
                int hours = 0;
                int elapsed = 0;

                data.TryGetValue("device", out adrs);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out sMinutes);

                // The minutes entry is expected to be present; an empty string skips parsing and
                // leaves the threshold at 0.
                if (sMinutes != "")
                {
                    // Hours:minutes form. "1:30" gives hours 1 and minutes 30, then 30 + 1*60 =
                    // 90. Only the first two parts are read, so "1:30:15" also gives 90. A part
                    // that does not parse stays 0, so ":45" gives 45 and "2:" gives 120.
                    if (sMinutes.Contains(":"))
                    {
                        int.TryParse(sMinutes.Split(':')[0], out hours);
                        int.TryParse(sMinutes.Split(':')[1], out minutes);
                        minutes += hours * 60;
                    }
                    else if (sMinutes.Contains("..."))
                    {
                        int.TryParse(sMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(sMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        // A plain number is taken as minutes, so "45" gives 45; text that does not
                        // parse, such as "abc", leaves 0.
                        int.TryParse(sMinutes, out minutes);
                    }
                }

                // A missing or non-numeric state parses to 0, and 0 reaches the switch like any
                // other code.
                int.TryParse(sState, out state);

                // The node found here supplies the readings for the value cases; the mode cases
                // below replace it with a child node.
                node = m_isy_info.FindNode(adrs);

                // Minutes since the node's timestamp, rounded up, so 61 seconds counts as 2. Only
                // the heating, cooling and off cases replace this value; the other cases use it
                // only in the log line.
                elapsed = (int)Math.Ceiling(DateTime.Now.Subtract(node.TimeStamp).TotalMinutes);

                // Logged before the switch so that every evaluation is traced, whichever case
                // decides the result.
                isy_logger.WriteEntry(DEBUG, "Thermostat Condition: " + sState + ", h = " + hours + " m = " + minutes);
                isy_logger.WriteEntry(DEBUG, "      Current value = " + node.CurrentValue);
                isy_logger.WriteEntry(DEBUG, "      Time at value = " + elapsed + " minutes.");

                // The parsed minutes value serves as the numeric threshold for the temperature,
                // humidity and set-point cases, and as a duration only in the mode cases.
                switch(state)
                {

                    case CO_TEMP_LESS_OR_EQUAL:
                        if (node.Thermostat.Temperature >= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_TEMP_GREATER_OR_EQUAL:
                        if (node.Thermostat.Temperature <= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_HUMIDITY_LESS_OR_EQUAL:
                        if (node.Thermostat.Humidity >= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_HUMIDITY_GREATER_OR_EQUAL:
                        if (node.Thermostat.Humidity <= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_HEAT_LESS_OR_EQUAL:
                        if (node.Thermostat.HeatSetPoint >= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_HEAT_GREATER_OR_EQUAL:
                        if (node.Thermostat.HeatSetPoint <= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_COOL_LESS_OR_EQUAL:
                        if (node.Thermostat.CoolSetPoint >= minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_COOL_GREATER_OR_EQUAL:
                        if (node.Thermostat.CoolSetPoint <= minutes)
                        {
                            return true;
                        }
                        break;
                    // The mode cases move node to the thermostat's heat, cool or off child before
                    // reading, so HeatCoolState and the device time both come from that child
                    // rather than from the node named by the device entry.
                    case CO_HEATING_FOR_MINUTES:
                        node = m_isy_info.FindNode(node.Thermostat.HeatAddress);
                        // The device record is found by reference from the child node's ID for the
                        // capability parsed from the original address, not from the child's own
                        // address.
                        DeviceClass dc2 = hs.GetDeviceByRef(node.GetID(ParseCapability(adrs)));
                        elapsed = hs.DeviceTime(dc2.hc + dc2.dc);
                        // Both the mode and the time must agree, and elapsed must strictly exceed
                        // the threshold: with "0:30", an elapsed of 30 fails and 31 passes.
                        if (node.Thermostat.HeatCoolState == THERM_MODE_HEAT && elapsed > minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_COOLING_FOR_MINUTES:
                        // Same lookup as the heating case, keyed on CoolAddress and requiring cool
                        // mode.
                        node = m_isy_info.FindNode(node.Thermostat.CoolAddress);
                        dc2 = hs.GetDeviceByRef(node.GetID(ParseCapability(adrs)));
                        elapsed = hs.DeviceTime(dc2.hc + dc2.dc);
                        if (node.Thermostat.HeatCoolState == THERM_MODE_COOL && elapsed > minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_OFF_FOR_MINUTES:
                        // Same lookup as the heating case, keyed on OffAddress and requiring the
                        // off mode.
                        node = m_isy_info.FindNode(node.Thermostat.OffAddress);
                        dc2 = hs.GetDeviceByRef(node.GetID(ParseCapability(adrs)));
                        elapsed = hs.DeviceTime(dc2.hc + dc2.dc);
                        if (node.Thermostat.HeatCoolState == THERM_MODE_OFF && elapsed > minutes)
                        {
                            return true;
                        }
                        break;
                    case CO_FAN_ON_FOR_MINUTES:
                        break;
                    case CO_FAN_OFF_FOR_MINUTES:
                        break;
                }
                // Reached whenever no case returned true.
                return false;
            }
        }

        /// <summary>
        /// Conditions for programs
        /// </summary>
        static internal class ConditionPrograms
        {
            /// <summary>
            /// The last device address and offset text given to SetValues. ConditionHTML reads them
            /// to refill the form, and because they are static, every caller shares them.
            /// </summary>
            static string s_address;
            static string s_level;
            /// <summary>
            /// One entry for each program state code from 0 to 6. The entry for the selected code
            /// holds a selected attribute and the rest are empty. The CO_PROG constants index this
            /// array directly, so each must stay below 7.
            /// </summary>
            static string[] s_checked = new string[7];

            /// <summary>
            /// Maps a program state code to the wording used in the form options and in
            /// FormattedHTML; any other code gets readable unknown text instead of an exception.
            /// </summary>
            static internal string StateString(int state)
            {
                switch (state)
                {
                    case CO_PROG_IS_TRUE:
                        return "true";
                    case CO_PROG_IS_NOT_TRUE:
                        return "false";
                    case CO_PROG_HAS_BEEN_TRUE:
                        return "has been true for at least";
                    case CO_PROG_HAS_BEEN_NOT_TRUE:
                        return "has been false for at least";
                    case CO_PROG_IS_ENABLED:
                        return "enabled";
                    case CO_PROG_IS_DISABLED:
                        return "disabled";
                    default:
                        return "state " + state + " is unknown.";
                }
            }

            /// <summary>
            /// Copies the device, state and minutes of a saved condition into the static fields and
            /// rebuilds s_checked, so the next ConditionHTML preselects the same state. A state
            /// that does not parse becomes 0, and a state outside 0 to 6 leaves every entry empty,
            /// so no option is marked.
            /// </summary>
            static internal void SetValues(Dictionary<string, string> data)
            {
                string sState;
                int state = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out s_level);

                int.TryParse(sState, out state);

                for (int i = 0; i < 7; i++)
                {
                    if (i == state)
                    {
                        s_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        s_checked[i] = "";
                    }
                }
            }

            /// <summary>
            /// Renders the program-condition form from the static fields. Until SetValues has run,
            /// the s_checked entries are null, which string concatenation treats as empty text, so
            /// no state is preselected.
            /// </summary>
            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    // Character code 9 is the tab character, appended directly after the heading
                    // text.
                    char q = Convert.ToChar(9);

                    html = "<b>ISY Program Conditions</b>" + q;
                    html += "<div>";
                    // The hidden ISYInsteon field posts 5 with this form; the other condition
                    // forms here post 6, 7 and 8.
                    html += HTMLPublic.AddHidden("ISYInsteon","5");
                    html += "<table border=\"1\">";
                    html += "<tr><td>";
                    html += "Program Device:<br>";
                    html += "<select name=\"device\">";
                    // Lists each program node that GetNodes returns for the program type and marks
                    // the one whose address equals s_address. A null or stale s_address matches
                    // none, and the select then shows its first option.
                    foreach (ISYCommon.node node in m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_PROGRAM, true))
                    {
                        if (node.Address == s_address)
                            html += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        else
                            html += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                    }
                    html += "</select>";
                    html += "</td></tr>";
                    html += "<tr><td>";
                    html += "Condition:<br>";
                    html += "<select name=\"state\">";
                    // The option values are the state constants themselves, so the posted state
                    // field parses back to the same code in SetValues and CheckCondition.
                    html += "<option value=\"" + CO_PROG_IS_TRUE + "\"" + s_checked[CO_PROG_IS_TRUE] + ">" + StateString(CO_PROG_IS_TRUE) + "</option>";
                    html += "<option value=\"" + CO_PROG_IS_NOT_TRUE + "\"" + s_checked[CO_PROG_IS_NOT_TRUE] + ">" + StateString(CO_PROG_IS_NOT_TRUE) + "</option>";
                    html += "<option value=\"" + CO_PROG_HAS_BEEN_TRUE + "\"" + s_checked[CO_PROG_HAS_BEEN_TRUE] + ">" + StateString(CO_PROG_HAS_BEEN_TRUE) + "</option>";
                    html += "<option value=\"" + CO_PROG_HAS_BEEN_NOT_TRUE + "\"" + s_checked[CO_PROG_HAS_BEEN_NOT_TRUE] + ">" + StateString(CO_PROG_HAS_BEEN_NOT_TRUE) + "</option>";
                    html += "<option value=\"" + CO_PROG_IS_ENABLED + "\"" + s_checked[CO_PROG_IS_ENABLED] + ">" + StateString(CO_PROG_IS_ENABLED) + "</option>";
                    html += "<option value=\"" + CO_PROG_IS_DISABLED + "\"" + s_checked[CO_PROG_IS_DISABLED] + ">" + StateString(CO_PROG_IS_DISABLED) + "</option>";
                    html += "</select>";
                    html += "</td><td>";
                    html += "Offset (hours:minutes)<br>";
                    // HtmlAttributeEncode escapes quotes and ampersands in the saved offset text
                    // so that the text stays inside the value attribute; a null s_level yields an
                    // empty value.
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td></tr>";
                    html += "</table>";
                    html += "</div>";
                    return html;
                }
            }

            /// <summary>
            /// Builds the one-line summary of a saved program condition from the node's FullName,
            /// the state wording and the HTML-encoded minutes text. For example, a program named
            /// Lights with the has-been-true state and "0:10" reads "Device: Lights has been true
            /// for at least 0:10".
            /// </summary>
            static internal string FormattedHTML(Dictionary<string,string> data)
            {
                string adrs, sState, sMinutes;
                int state;
                data.TryGetValue("device", out adrs);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out sMinutes);
                int.TryParse(sState, out state);

                ISYCommon.node node = m_isy_info.FindNode(adrs);

                return "Device: " + node.FullName + " " + StateString(state) + " " + HttpUtility.HtmlEncode(sMinutes);
            }

            /// <summary>
            /// Evaluates a program condition. It parses the threshold like the other CheckCondition
            /// methods, resolves the program node, takes that node's device time, and then tests
            /// the state code against the node's CurrentValue or its Enabled flag.
            /// </summary>
            static internal bool CheckCondition(Dictionary<string, string> data)
            {
                string adrs, sState, sMinutes;
                int state;
                bool currentBool = false;
                ISYCommon.node node;

                int minutes = 0;
                int hours = 0;
                int elapsed=0;

                data.TryGetValue("device", out adrs);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out sMinutes);

                // Same threshold parsing as the thermostat check: "0:45" and "45" both give 45
                // minutes, and an empty string gives 0.
                if (sMinutes != "")
                {
                    if (sMinutes.Contains(":"))
                    {
                        int.TryParse(sMinutes.Split(':')[0], out hours);
                        int.TryParse(sMinutes.Split(':')[1], out minutes);
                        minutes += hours*60;
                    }
                    else if (sMinutes.Contains("..."))
                    {
                        int.TryParse(sMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(sMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        int.TryParse(sMinutes, out minutes);
                    }
                }

                int.TryParse(sState, out state);

                node = m_isy_info.FindNode(adrs);

                elapsed = (int)Math.Ceiling(DateTime.Now.Subtract(node.TimeStamp).TotalMinutes);

                // The host device record is found through the node's ID for the capability parsed
                // from the address. Its DeviceTime replaces the timestamp-based value, so the
                // has-been cases compare the host's time rather than the node timestamp.
                DeviceClass dc = hs.GetDeviceByRef(node.GetID(ParseCapability(adrs)));
                elapsed = hs.DeviceTime(dc.hc + dc.dc);

                isy_logger.WriteEntry(DEBUG, "Program Condition: " + sState + ", h = " + hours + " m = " + minutes);
                isy_logger.WriteEntry(DEBUG, "      Current value = " + node.CurrentValue);
                isy_logger.WriteEntry(DEBUG, "      Time at value = " + elapsed + " minutes.");

                // A CurrentValue of 21 or 22 counts as the program being true, and any other
                // value, including 0, counts as false. The is-true, is-not-true and both has-been
                // cases all test this flag.
                if ((node.CurrentValue == 21)||(node.CurrentValue == 22))
                    currentBool = true;
                else
                    currentBool = false;

                switch (state)
                {
                    case CO_PROG_IS_TRUE:
                        if (currentBool)
                        {
                            return true;
                        }
                        break;
                    case CO_PROG_IS_NOT_TRUE:
                        if (!currentBool)
                        {
                            return true;
                        }
                        break;
                    // Requires the true flag and an elapsed time of at least the threshold,
                    // inclusive, so a threshold of 30 passes at 30. An empty offset gives 0, and
                    // the case then matches whenever the program is true.
                    case CO_PROG_HAS_BEEN_TRUE:
                        if (currentBool)
                        {
                            if (elapsed >= minutes)
                            {
                                return true;
                            }
                        }
                        break;
                    // The mirror of the case above: the program must be false for at least the
                    // threshold.
                    case CO_PROG_HAS_BEEN_NOT_TRUE:
                        if (!currentBool)
                        {
                            if (elapsed >= minutes)
                            {
                                return true;
                            }
                        }
                        break;
                    // The enabled and disabled cases ignore CurrentValue and the threshold, and
                    // read only node.Enabled.
                    case CO_PROG_IS_ENABLED:
                        if (node.Enabled)
                        {
                            return true;
                        }
                        break;
                    case CO_PROG_IS_DISABLED:
                        if (!node.Enabled)
                        {
                            return true;
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Conditions for Flex Your Power
        /// </summary>
        static internal class ConditionFlex
        {
            /// <summary>
            /// The last device and offset text given to SetValues, shared statically with
            /// ConditionHTML in the same way as the program form.
            /// </summary>
            static string s_address;
            static string s_level;
            /// <summary>
            /// One entry for each Flex state code from 0 to 4. SetValues rewrites all five entries,
            /// and the CO_FLEXYOURPOWER constants must stay below 5 to index them.
            /// </summary>
            static string[] s_checked = new string[5];

            static internal string StateString(int state)
            {
                switch (state)
                {
                    case CO_FLEXYOURPOWER_IS_ON:
                        return "is On";
                    case CO_FLEXYOURPOWER_IS_OFF:
                        return "is Off";
                    case CO_FLEXYOURPOWER_HAS_BEEN_ON:
                        return "has been on for at least";
                    case CO_FLEXYOURPOWER_HAS_BEEN_OFF:
                        return "has been off for at least";
                    default:
                        return "state " + state + " is unknown.";
                }
            }

            /// <summary>
            /// Stores the saved values and marks the matching state entry. A state that does not
            /// parse marks index 0, and one above 4 marks nothing.
            /// </summary>
            static internal void SetValues(Dictionary<string, string> data)
            {
                string sState;
                int state = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out s_level);

                int.TryParse(sState, out state);

                for (int i = 0; i < 5; i++)
                {
                    if (i == state)
                    {
                        s_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        s_checked[i] = "";
                    }
                }
            }

            /// <summary>
            /// Unlike the program form, this form has no device picker. A hidden device field fixes
            /// the device at 21010, and the hidden ISYInsteon field posts 6.
            /// </summary>
            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    char q = Convert.ToChar(9);

                    html = "<b>ISY Flex Your Power Conditions</b>" + q;
                    html += "<div>";
                    html += HTMLPublic.AddHidden("ISYInsteon","6");
                    // Because the device field is hidden, FormattedHTML and CheckCondition receive
                    // this fixed address as the device entry.
                    html += HTMLPublic.AddHidden("device", "21010");
                    html += "<table border=\"1\">";
                    html += "<tr><td>";
                    html += "Flex Your Power ";
                    html += "<select name=\"state\">";
                    html += "<option value=\"" + CO_FLEXYOURPOWER_IS_ON + "\"" + s_checked[CO_FLEXYOURPOWER_IS_ON] + ">" + StateString(CO_FLEXYOURPOWER_IS_ON) + "</option>";
                    html += "<option value=\"" + CO_FLEXYOURPOWER_IS_OFF + "\"" + s_checked[CO_FLEXYOURPOWER_IS_OFF] + ">" + StateString(CO_FLEXYOURPOWER_IS_OFF) + "</option>";
                    html += "<option value=\"" + CO_FLEXYOURPOWER_HAS_BEEN_ON + "\"" + s_checked[CO_FLEXYOURPOWER_HAS_BEEN_ON] + ">" + StateString(CO_FLEXYOURPOWER_HAS_BEEN_ON) + "</option>";
                    html += "<option value=\"" + CO_FLEXYOURPOWER_HAS_BEEN_OFF + "\"" + s_checked[CO_FLEXYOURPOWER_HAS_BEEN_OFF] + ">" + StateString(CO_FLEXYOURPOWER_HAS_BEEN_OFF) + "</option>";
                    html += "</select>";
                    html += "</td><td>";
                    html += "Offset (hours:minutes)<br>";
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td></tr>";
                    html += "</table>";
                    html += "</div>";
                    return html;
                }
            }

            /// <summary>
            /// Summary for a Flex condition: the FullName of the node at the posted device address,
            /// then the state wording, then the HTML-encoded minutes text.
            /// </summary>
            static internal string FormattedHTML(Dictionary<string, string> data)
            {
                string adrs, sState, sMinutes;
                int state;
                data.TryGetValue("device", out adrs);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out sMinutes);
                int.TryParse(sState, out state);

                ISYCommon.node node = m_isy_info.FindNode(adrs);

                return "Device: " + node.FullName + " " + StateString(state) + " " + HttpUtility.HtmlEncode(sMinutes);
            }

            /// <summary>
            /// Evaluates a Flex condition. It parses the threshold the same way as the other
            /// checks, takes the device time for the node, and compares the node's Status text.
            /// </summary>
            static internal bool CheckCondition(Dictionary<string, string> data)
            {
                string adrs, sState, sMinutes;
                int state;
                ISYCommon.node node;

                int minutes = 0;
                int hours = 0;
                int elapsed = 0;

                data.TryGetValue("device", out adrs);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out sMinutes);

                if (sMinutes != "")
                {
                    if (sMinutes.Contains(":"))
                    {
                        int.TryParse(sMinutes.Split(':')[0], out hours);
                        int.TryParse(sMinutes.Split(':')[1], out minutes);
                        minutes += hours*60;
                    }
                    else if (sMinutes.Contains("..."))
                    {
                        int.TryParse(sMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(sMinutes.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        int.TryParse(sMinutes, out minutes);
                    }
                }

                int.TryParse(sState, out state);

                node = m_isy_info.FindNode(adrs);

                elapsed = (int)Math.Ceiling(DateTime.Now.Subtract(node.TimeStamp).TotalMinutes);

                // As in the program check, the host DeviceTime replaces the timestamp-based
                // elapsed value before any case reads it.
                DeviceClass dc = hs.GetDeviceByRef(node.GetID(ParseCapability(adrs)));
                elapsed = hs.DeviceTime(dc.hc + dc.dc);

                isy_logger.WriteEntry(DEBUG, "Flex Your Power Condition: " + sState + ", h = " + hours + " m = " + minutes);
                isy_logger.WriteEntry(DEBUG, "      Current value = " + node.CurrentValue);
                isy_logger.WriteEntry(DEBUG, "      Time at value = " + elapsed + " minutes.");

                switch (state)
                {
                    case CO_FLEXYOURPOWER_IS_ON:
                        // Status is compared as exact text, so only "True" and "False" match. Any
                        // other status, including a difference in letter case, makes all four
                        // cases false.
                        if (node.Status == "True")
                        {
                            return true;
                        }
                        break;
                    case CO_FLEXYOURPOWER_IS_OFF:
                        if (node.Status == "False")
                        {
                            return true;
                        }
                        break;
                    // The has-been cases also need an elapsed time of at least the threshold, so
                    // "1:00" needs 60 or more.
                    case CO_FLEXYOURPOWER_HAS_BEEN_ON:
                        if (node.Status == "True")
                        {
                            if (elapsed >= minutes)
                            {
                                return true;
                            }
                        }
                        break;
                    case CO_FLEXYOURPOWER_HAS_BEEN_OFF:
                        if (node.Status == "False")
                        {
                            if (elapsed >= minutes)
                            {
                                return true;
                            }
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Conditions for Weather Underground
        /// </summary>
        static internal class ConditionWeather
        {
            /// <summary>
            /// In this class s_address holds the weather attribute code, not a device address.
            /// s_level holds the comparison value and s_interval the duration text.
            /// </summary>
            static string s_address;
            static string s_level;
            static string s_interval; //now minutes
            /// <summary>
            /// s_checked marks the comparison state and a_checked the attribute. a_checked has room
            /// for 20 entries, but SetValues fills only indexes 0 to 4.
            /// </summary>
            static string[] s_checked = new string[6];
            static string[] a_checked = new string[20];

            /// <summary>
            /// Comparison wording shared by the form options 1 to 5 and by FormattedHTML. The CO_
            /// constants need to fall within 1 to 5 for the form loop to show their names.
            /// </summary>
            static internal string StateString(int state)
            {
                switch (state)
                {
                    case CO_EQUAL:
                        return "equals";
                    case CO_NOT_EQUAL:
                        return "not equal";
                    case CO_LESS_THAN:
                        return "less than";
                    case CO_GREATER_THAN:
                        return "greater than";
                    case CO_HAS_BEEN:
                        return "has been";
                    default:
                        return "state " + state + " is unknown.";
                }
            }

            /// <summary>
            /// Maps a WA_ attribute code to display text. The form lists only codes 1 to 4, while
            /// CheckCondition passes any posted code to Weather.GetValue.
            /// </summary>
            static internal string AttributeString(int attr)
            {
                switch (attr)
                {
                    case WA_TEMP:
                        return "Temperature";
                    case WA_HI_TEMP:
                        return "High Temperature";
                    case WA_LOW_TEMP:
                        return "Low Temperature";
                    case WA_FEELS_LIKE:
                        return "Feels like";
                    case WA_TEMP_RATE:
                        return "Temperature rate";
                    case WA_HUMIDITY:
                        return "Humidity";
                    case WA_HUMIDITY_RATE:
                        return "Humidity rate";
                    case WA_PRESSURE:
                        return "Pressure";
                    case WA_PRESSURE_RATE:
                        return "Pressure rate";
                    case WA_DEW_POINT:
                        return "Dew point";
                    case WA_WIND_SPEED:
                        return "Wind speed";
                    case WA_WIND_SPEED_AVERAGE:
                        return "Average wind speed";
                    case WA_WIND_DIRECTION:
                        return "Wind direction";
                    case WA_WIND_DIRECTION_AVERAGE:
                        return "Average wind direction";
                    case WA_WIND_GUST:
                        return "Gust";
                    case WA_WIND_GUST_DIRECTION:
                        return "Gust direction";
                    case WA_RAIN:
                        return "Rain";
                    case WA_LIGHT:
                        return "Light";
                    case WA_LIGHT_RATE:
                        return "Light rate";
                    case WA_RAIN_RATE:
                        return "Rain rate";
                    case WA_RAIN_RATE_MAX:
                        return "Max rain rate";
                    case WA_EVAPORATION:
                        return "Evapotranspiration";
                    case WA_IRRIGATION:
                        return "Irrigation requirement";
                    case WA_WATER_DEFICIT:
                        return "Water deficit yesterday";
                    default:
                        return "attribute " + attr + " is unknown.";
                }
            }
            /// <summary>
            /// Reads the attribute, state, value and minutes entries. The attribute and the state
            /// each parse to an int, or 0 on failure, and that number chooses the marked entry in
            /// a_checked and in s_checked.
            /// </summary>
            static internal void SetValues(Dictionary<string, string> data)
            {
                string sState;
                int state = 0;

                data.TryGetValue("attribute", out s_address);
                data.TryGetValue("state", out sState);
                data.TryGetValue("value", out s_level);
                data.TryGetValue("minutes", out s_interval);

                // state is reused: first it holds the attribute code for a_checked, then it is
                // overwritten with the comparison code for s_checked.
                int.TryParse(s_address, out state);

                for (int i = 0; i < 5; i++)
                {
                    if (i == state)
                    {
                        a_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        a_checked[i] = "";
                    }
                }

                int.TryParse(sState, out state);

                for (int i = 0; i < 6; i++)
                {
                    if (i == state)
                    {
                        s_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        s_checked[i] = "";
                    }
                }
            }

            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    char q = Convert.ToChar(9);

                    html = "<b>ISY Weather Conditions</b>" + q;
                    html += "<div>";
                    html += HTMLPublic.AddHidden("ISYInsteon","7");
                    html += HTMLPublic.AddHidden("module", "21010");
                    html += "<table border=\"1\">";
                    html += "<tr><td valign=\"bottom\">";
                    html += "Weather attribute<br>";
                    html += "<select name=\"attribute\">";
                    // The attribute options are codes 1 to 4 only, so a saved attribute of 0 or of
                    // more than 4 leaves no option marked.
                    for (int i = 1; i < 5; i++)
                        html += "<option value=\"" + i + "\"" + a_checked[i] + ">" + AttributeString(i) + "</option>";
                    html += "</select>";
                    html += "</td><td valign=\"bottom\">";
                    html += "<select name=\"state\">";
                    // The state options run from 1 to 5; SetValues fills index 0 of s_checked, but
                    // the form never shows it.
                    for (int i = 1; i < 6; i++)
                        html += "<option value=\"" + i + "\"" + s_checked[i] + ">" + StateString(i) + "</option>";
                    html += "</select>";
                    html += "</td><td valign=\"bottom\">";
                    html += "Value (numeric)<br>";
                    html += "<input type=text name=\"value\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td><td valign=\"bottom\">";
                    html += "for at least (hours:minutes)<br>";
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_interval) + "\" />";
                    html += "</td></tr>";
                    html += "</table>";
                    html += "</div>";
                    return html;
                }
            }

            /// <summary>
            /// Summary of a weather condition. The "for at least" clause is added only when the
            /// minutes text is non-empty. For example, value 70 with minutes "0:30" ends in "70 for
            /// at least 0:30"; with empty minutes it ends in "70".
            /// </summary>
            static internal string FormattedHTML(Dictionary<string, string> data)
            {
                string attr, sState, sValue, sMinutes;
                int state, astate;
                data.TryGetValue("attribute", out attr);
                data.TryGetValue("state", out sState);
                data.TryGetValue("value", out sValue);
                data.TryGetValue("minutes", out sMinutes);

                int.TryParse(sState, out state);
                int.TryParse(attr, out astate);

                if (sMinutes != "")
                    return "Weather: " + AttributeString(astate) + " " + StateString(state) + " " + HttpUtility.HtmlEncode(sValue) + " for at least " + HttpUtility.HtmlEncode(sMinutes);
                else
                    return "Weather: " + AttributeString(astate) + " " + StateString(state) + " " + HttpUtility.HtmlEncode(sValue);
            }

            /// <summary>
            /// Evaluates a weather condition. It parses the duration threshold, reads the chosen
            /// attribute's current value from the weather node, and compares that value with the
            /// target as text or as a number, depending on the attribute. It then applies the state
            /// code, using the host device time for the has-been case.
            /// </summary>
            static internal bool CheckCondition(Dictionary<string, string> data)
            {
                string attr, sState, sTime, sValue, wValue;
                int state, elapsed = 0;
                int minutes = 0;
                int hours = 0;
                int wAttr;
                bool currentBool;
                ISYCommon.node wWeather;
                double wDouble = 0, dValue = 0;

                data.TryGetValue("attribute", out attr);
                data.TryGetValue("state", out sState);
                data.TryGetValue("minutes", out sTime);
                data.TryGetValue("value", out sValue);

                // The same three duration forms as the other checks, here read from the minutes
                // entry, while the comparison target comes from the value entry.
                if (sTime != "")
                {
                    if (sTime.Contains(":"))
                    {
                        int.TryParse(sTime.Split(':')[0], out hours);
                        int.TryParse(sTime.Split(':')[1], out minutes);
                        minutes += hours*60;
                    }
                    else if (sTime.Contains("..."))
                    {
                        int.TryParse(sTime.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(sTime.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        int.TryParse(sTime, out minutes);
                    }
                }

                int.TryParse(sState, out state);
                int.TryParse(attr, out wAttr);

                // Every weather attribute is read from the one node found at address 21020,
                // whatever attribute is chosen.
                wWeather = m_isy_info.FindNode("21020");

                // GetValue returns the attribute's current reading as text, and that text is kept
                // for the string comparisons below.
                wValue = wWeather.Weather.GetValue(wAttr);

                // Wind and gust direction attributes are compared as text, so the target must
                // match the stored reading exactly, including letter case. All other attributes
                // are parsed as doubles.
                if (wAttr == WA_WIND_DIRECTION || wAttr == WA_WIND_DIRECTION_AVERAGE || wAttr == WA_WIND_GUST_DIRECTION)
                {
                    currentBool = true;
                }
                else
                {
                    // A reading or target that does not parse becomes 0, so two unparsable values
                    // compare as equal.
                    double.TryParse(wValue, out wDouble);
                    double.TryParse(sValue, out dValue);
                    currentBool = false;
                }

                elapsed = (int)Math.Ceiling(DateTime.Now.Subtract(wWeather.TimeStamp).TotalMinutes);

                // The device time comes from the record found through the weather node's ID for
                // the capability parsed from the attribute text.
                DeviceClass dc = hs.GetDeviceByRef(wWeather.GetID(ParseCapability(attr)));
                elapsed = hs.DeviceTime(dc.hc + dc.dc);

                isy_logger.WriteEntry(DEBUG, "Weather Condition: " + sState + ", h = " + hours + " m = " + minutes);
                isy_logger.WriteEntry(DEBUG, "      Current value = " + wWeather.CurrentValue);
                isy_logger.WriteEntry(DEBUG, "      Time at value = " + elapsed + " minutes.");

                switch (state)
                {
                    // For numeric attributes, equality is an exact double comparison: 70 and 70.0
                    // match, but 70.01 does not.
                    case CO_EQUAL:
                        if (currentBool)
                        {
                            if (sValue == wValue)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (dValue == wDouble)
                            {
                                return true;
                            }
                        }
                        break;
                    case CO_NOT_EQUAL:
                        if (currentBool)
                        {
                            if (sValue != wValue)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (dValue != wDouble)
                            {
                                return true;
                            }
                        }
                        break;
                    case CO_LESS_THAN:
                        if (currentBool)
                        {
                            return true;
                        }
                        if (wDouble <= dValue)
                        {
                            return true;
                        }
                        break;
                    case CO_GREATER_THAN:
                        if (currentBool)
                        {
                            return true;
                        }
                        if (wDouble >= dValue)
                        {
                            return true;
                        }
                        break;
                    // Has-been requires the current value to equal the target and the elapsed time
                    // to strictly exceed the threshold. With "0:30" the case holds from 31 onward;
                    // with empty minutes the threshold is 0, so any positive elapsed time passes.
                    case CO_HAS_BEEN:
                        if (currentBool)
                        {
                            if ((sValue == wValue)&&(elapsed > minutes))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if ((dValue == wDouble)&&(elapsed > minutes))
                            {
                                return true;
                            }
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Conditions for energy channels
        /// </summary>
        static internal partial class ConditionEnergy
        {
            /// <summary>
            /// As in the weather form, s_address holds the attribute code, while s_channel holds
            /// the channel number as text.
            /// </summary>
            static string s_address;
            static string s_level;
            static string s_interval;
            static string s_channel;
            /// <summary>
            /// SetValues fills indexes 0 to 5 of s_checked and a_checked and indexes 0 to 7 of
            /// c_checked. Index 0 of each array is never shown by the form.
            /// </summary>
            static string[] s_checked = new string[6];
            static string[] a_checked = new string[20];
            static string[] c_checked = new string[8];

            /// <summary>
            /// Same codes and wording as the weather comparison states, so both forms post matching
            /// state values.
            /// </summary>
            static internal string StateString(int state)
            {
                switch (state)
                {
                    case CO_EQUAL:
                        return "equals";
                    case CO_NOT_EQUAL:
                        return "not equal";
                    case CO_LESS_THAN:
                        return "less than";
                    case CO_GREATER_THAN:
                        return "greater than";
                    case CO_HAS_BEEN:
                        return "has been";
                    default:
                        return "state " + state + " is unknown.";
                }
            }

            /// <summary>
            /// Channels 1 to 7 get fixed labels; any other number, including 0, returns unknown
            /// text instead of throwing.
            /// </summary>
            static internal string ChannelString(int ch)
            {
                switch (ch)
                {
                    case 1:
                        return "Channel 1";
                    case 2:
                        return "Channel 2";
                    case 3:
                        return "Channel 3";
                    case 4:
                        return "Channel 4";
                    case 5:
                        return "Channel 5";
                    case 6:
                        return "Channel 6";
                    case 7:
                        return "Channel 7";
                    default:
                        return "Channel " + ch + " is unknown.";
                }
            }

            /// <summary>
            /// Maps an EC_ attribute code to display text; the form lists codes 1 to 5, so the EC
            /// constants are expected to fall in that range.
            /// </summary>
            static internal string AttributeString(int attr)
            {
                switch (attr)
                {
                    case EC_UTILIZATION:
                        return "Utilization";
                    case EC_POLARIZED_UTILIZATION:
                        return "Polarized Utilization";
                    case EC_TOTAL_UTILIZATION:
                        return "Total Utilization";
                    case EC_VOLTAGE:
                        return "Voltage";
                    case EC_CURRENT:
                        return "Current";
                    default:
                        return "attribute " + attr + " is unknown.";
                }
            }

            /// <summary>
            /// Parses the attribute, the state and the channel in turn into the single state
            /// variable, marking the matching entry each time. A value that does not parse becomes
            /// 0, which marks only the unused index 0, so that select shows no preselected option.
            /// </summary>
            static internal void SetValues(Dictionary<string, string> data)
            {
                string sState;
                int state = 0;

                data.TryGetValue("channel", out s_channel);
                data.TryGetValue("attribute", out s_address);
                data.TryGetValue("state", out sState);
                data.TryGetValue("value", out s_level);
                data.TryGetValue("minutes", out s_interval);

                int.TryParse(s_address, out state);

                for (int i = 0; i < 6; i++)
                {
                    if (i == state)
                    {
                        a_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        a_checked[i] = "";
                    }
                }

                int.TryParse(sState, out state);

                for (int i = 0; i < 6; i++)
                {
                    if (i == state)
                    {
                        s_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        s_checked[i] = "";
                    }
                }

                // A channel above 7 matches no index, which leaves every channel option unmarked.
                int.TryParse(s_channel, out state);

                for (int i = 0; i < 8; i++)
                {
                    if (i == state)
                    {
                        c_checked[i] = " selected=\"yes\"";
                    }
                    else
                    {
                        c_checked[i] = "";
                    }
                }
            }

            /// <summary>
            /// Renders the energy form. Its hidden fields post ISYInsteon 8 and module 21011,
            /// followed by channel, attribute and state selects and two encoded text inputs.
            /// </summary>
            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    char q = Convert.ToChar(9);

                    html = "<b>ISY Energy Conditions</b>" + q;
                    html += "<div>";
                    html += HTMLPublic.AddHidden("ISYInsteon","8");
                    html += HTMLPublic.AddHidden("module", "21011");
                    html += "<table border=\"1\">";
                    html += "<tr><td valign=\"bottom\">";
                    html += "Energy Channel:<br>";
                    html += "<select name=\"channel\">";
                    // Channel options 1 to 7 map one-to-one onto c_checked indexes, which
                    // SetValues fills from 0 to 7.
                    for (int i = 1; i <= 7; i++)
                        html += "<option value=\"" + i + "\"" + c_checked[i] + ">" + ChannelString(i) + "</option>";
                    html += "</select>";
                    html += "</td><td valign=\"bottom\">";
                    html += "<tr><td valign=\"bottom\">";
                    html += "Channel Attribute:<br>";
                    html += "<select name=\"attribute\">";
                    // Attribute options 1 to 5 match the a_checked indexes that SetValues fills.
                    for (int i = 1; i <= 5; i++)
                        html += "<option value=\"" + i + "\"" + a_checked[i] + ">" + AttributeString(i) + "</option>";
                    html += "</select>";
                    html += "</td><td valign=\"bottom\">";
                    html += "<select name=\"state\">";
                    for (int i = 1; i < 6; i++)
                        html += "<option value=\"" + i + "\"" + s_checked[i] + ">" + StateString(i) + "</option>";
                    html += "</select>";
                    html += "</td><td valign=\"bottom\">";
                    html += "Value (numeric)<br>";
                    // The saved value and duration texts are attribute-encoded before they are
                    // placed back into the inputs, as in the other forms.
                    html += "<input type=text name=\"value\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td><td valign=\"bottom\">";
                    html += "for at least (hours:minutes)<br>";
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_interval) + "\" />";
                    html += "</td></tr>";
                    html += "</table>";
                    html += "</div>";
                    return html;
                }
            }
        }
    }
}
