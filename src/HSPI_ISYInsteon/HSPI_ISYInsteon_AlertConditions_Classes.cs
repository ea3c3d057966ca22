/*
 * Builds the HTML condition forms for dimmer, Fanlinc and scene devices, summarizes saved
 * conditions, and evaluates dimmer and Fanlinc conditions against current node state. Each class
 * keeps the last posted form values in static fields, and its ConditionHTML property reads them
 * back to mark the selected device and condition option. FormattedHTML and CheckCondition both
 * read the same posted keys ("device", "state", "minutes") from a dictionary and resolve the
 * device through m_isy_info.FindNode. The "minutes" text is read in one of three forms:
 * hours:minutes, from...to, or a single number. CheckCondition then tests the node's value,
 * status, timestamp or device time against the parsed numbers.
 */
using System;
using System.Collections.Generic;

using Scheduler.Classes;

namespace HSPI_ISYINSTEON
{
    using System;
    using System.Collections.Generic;
    using System.Web;

    using Scheduler;
    using Scheduler.Classes;

    public partial class HSPI
    {
        static internal partial class ConditionDimmers
        {
            /// <summary>
            /// Indexed by option value, so entry n is appended to the option whose value is n;
            /// ConditionHTML reads entries 1 to 15 and never reads entry 0. Entries that were never
            /// assigned are null, which string concatenation renders as nothing, so no state option
            /// is marked.
            /// </summary>
            static private string[] s_checked = new string[16];

            /// <summary>
            /// Rebuilt on every read from the stored s_address, s_checked and s_level, so the form
            /// shows whatever values were last stored rather than defaults.
            /// </summary>
            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    // Character code 9 is a tab, appended right after the bold title.
                    char bb = Convert.ToChar(9);

                    html = "<b>ISY Dimmer Conditions</b>" + bb;

                    html += "<div>";

                    // The hidden ISYInsteon field carries "1" on the dimmer form, while the
                    // Fanlinc form carries "11" and the scene form "10".
                    html += HTMLPublic.AddHidden("ISYInsteon", "1");

                    html += "<table border=\"1\">";

                    html += "<tr><td>";
                    html += "Dimmer Device:<br>";
                    html += "<select name=\"device\">";

                    // Both dimmer and keypad node types are offered in the same list.
                    ISYCommon.node[] nodes = m_isy_info.GetNodes(new ISYCommon.node.insteon_type_t[] { ISYCommon.node.insteon_type_t.TYPE_DIMMER, ISYCommon.node.insteon_type_t.TYPE_KEYPAD }, true);
                    foreach (ISYCommon.node node in nodes)
                    {
                        // The device whose Address matches the stored s_address is written with a
                        // selected attribute, so a saved condition reopens on its device.
                        if (node.Address == s_address)
                        {
                            html += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                        else
                        {
                            html += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                    }

                    html += "</select>";
                    html += "</td></tr>";

                    html += "<tr><td>";
                    html += "Condition:<br>";
                    html += "<select name=\"state\">";
                    // Option values run 1 to 15 and each uses the s_checked entry at the same
                    // index, so a stored state n marks the option with value n.
                    html += "<option value=\"1\"" + s_checked[1] + ">" + ConditionStates.StateString(ConditionState.attime_off) + "</option>";
                    html += "<option value=\"2\"" + s_checked[2] + ">" + ConditionStates.StateString(ConditionState.attime_on) + "</option>";
                    html += "<option value=\"3\"" + s_checked[3] + ">" + ConditionStates.StateString(ConditionState.attime_switch_on) + "</option>";
                    html += "<option value=\"4\"" + s_checked[4] + ">" + ConditionStates.StateString(ConditionState.onfortime_off) + "</option>";
                    html += "<option value=\"5\"" + s_checked[5] + ">" + ConditionStates.StateString(ConditionState.onfortime_on) + "</option>";
                    html += "<option value=\"6\"" + s_checked[6] + ">" + ConditionStates.StateString(ConditionState.onfortime_switch_on) + "</option>";
                    html += "<option value=\"7\"" + s_checked[7] + ">" + ConditionStates.StateString(ConditionState.atexacttime_off) + "</option>";
                    html += "<option value=\"8\"" + s_checked[8] + ">" + ConditionStates.StateString(ConditionState.atexacttime_on) + "</option>";
                    html += "<option value=\"9\"" + s_checked[9] + ">" + ConditionStates.StateString(ConditionState.atexacttime_switch_on) + "</option>";
                    html += "<option value=\"10\"" + s_checked[10] + ">" + ConditionStates.StateString(ConditionState.belowforat_off) + "</option>";
                    html += "<option value=\"11\"" + s_checked[11] + ">" + ConditionStates.StateString(ConditionState.belowforat_on) + "</option>";
                    html += "<option value=\"12\"" + s_checked[12] + ">" + ConditionStates.StateString(ConditionState.belowforat_switch_on) + "</option>";
                    html += "<option value=\"13\"" + s_checked[13] + ">" + ConditionStates.StateString(ConditionState.exactlevel) + "</option>";
                    html += "<option value=\"14\"" + s_checked[14] + ">" + ConditionStates.StateString(ConditionState.notequaltolevel) + "</option>";
                    html += "<option value=\"15\"" + s_checked[15] + ">" + ConditionStates.StateString(ConditionState.betweenlevels) + "</option>";
                    html += "</select>";
                    html += "</td><td>";
                    html += "Offset (hours:minutes)<br>";
                    html += "Level|Level Range (from...to)<br>";
                    // The one text box named "minutes" carries a time offset, a single level or a
                    // level range; CheckCondition tells these apart by the separator in the text.
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td></tr>";

                    html += "</table>";
                    html += "</div>";

                    return html;
                }//get
            }//ConditionHTML

            /// <summary>
            /// Returns one summary line: the device's full name, the text for the stored state, and
            /// the raw "minutes" text HTML-encoded.
            /// </summary>
            static internal string FormattedHTML(Dictionary<string, string> data)
            {
                string deviceAddress, state_str, level_range;
                data.TryGetValue("device", out deviceAddress);
                data.TryGetValue("state", out state_str);
                data.TryGetValue("minutes", out level_range);

                int state;
                // TryParse leaves state at 0 when the posted text is missing or not a number, and
                // that 0 is cast to ConditionState as is.
                Int32.TryParse(state_str, out state);

                ISYCommon.node node = m_isy_info.FindNode(deviceAddress);

                return "Device: " + node.FullName + " " + ConditionStates.StateString((ConditionState)state) + " " + HttpUtility.HtmlEncode(level_range);
            }//FormattedHTML

            /// <summary>
            /// Returns true only when the case selected by the posted state passes its test against
            /// the node; any other state, including one with no matching case, returns false.
            /// </summary>
            static internal bool CheckCondition(Dictionary<string, string> data)
            {
                string deviceAddress, state_str, level_range;
                int state;
                ISYCommon.node node;

                #region OPTIONS
                // All three start at 0, and TryParse also writes 0 on a failed parse, so a missing
                // or non-numeric part counts as 0.
                int minutes = 0, hours = 0, minutes_elapsed = 0;

                data.TryGetValue("device", out deviceAddress);
                data.TryGetValue("state", out state_str);
                data.TryGetValue("minutes", out level_range);

                // The form is chosen by separator, and ":" is tested before "...", so text holding
                // both is read as a time.
                if (level_range != "")
                {
                    if (level_range.Contains(":")) //Time format
                    {
                        Int32.TryParse(level_range.Split(':')[0], out hours);
                        Int32.TryParse(level_range.Split(':')[1], out minutes);
                        // Hours fold into the minute count, so "1:30" gives hours = 1, minutes =
                        // 30, and then minutes = 90.
                        minutes += hours * 60;
                    }
                    else if (level_range.Contains("...")) //Level Range format
                    {
                        // For "20...80", hours = 20 holds the lower bound and minutes = 80 the
                        // upper; only the between-levels case reads hours this way.
                        Int32.TryParse(level_range.Split(new string[1] { "..." }, StringSplitOptions.None)[0], out hours);
                        Int32.TryParse(level_range.Split(new string[1] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        // A plain number such as "50" lands in minutes, which the timed cases use
                        // as a minute count and the level cases use as a level.
                        Int32.TryParse(level_range, out minutes);
                    }
                }
                #endregion OPTIONS

                #region STATE
                Int32.TryParse(state_str, out state);
                node = m_isy_info.FindNode(deviceAddress);
                minutes_elapsed = (int)System.Math.Ceiling(System.DateTime.Now.Subtract(node.TimeStamp).TotalMinutes);
                DeviceClass d = hs.GetDeviceByRef(node.GetID(ParseCapability(deviceAddress)));
                // The elapsed value the timed cases compare against is what hs.DeviceTime returns
                // for the device found through node.GetID and ParseCapability of the address; the
                // debug log reports it in minutes.
                minutes_elapsed = hs.DeviceTime(d.hc + d.dc);

                // The hours and minutes logged here are the parsed values after the hours were
                // folded in, so "1:30" logs h = 1 m = 90.
                ISYCommon.isy_logger.WriteEntry(DEBUG1, "Dimmer Condition: " + state_str + ", h = " + hours.ToString() + " m = " + minutes.ToString());
                ISYCommon.isy_logger.WriteEntry(DEBUG1, "      Current value = " + node.CurrentValue.ToString());
                ISYCommon.isy_logger.WriteEntry(DEBUG1, "      Time at value = " + minutes_elapsed.ToString() + " minutes.");

                #region CHECK
                // Each case returns true as soon as its test passes; a failed test breaks out to
                // the final return false.
                switch (state)
                {
                    case (int)ConditionState.attime_off:
                        if (node.CurrentValue == 0) return true;
                        break;
                    case (int)ConditionState.attime_on:
                        // "On" here means a value from 1 to 254, so a node at 255 fails this case
                        // and is covered by the switch-on cases instead.
                        if (node.CurrentValue > 0 && node.CurrentValue < 255) return true;
                        break;
                    case (int)ConditionState.attime_switch_on:
                        // This case compares the Status string with "255", while the other
                        // switch-on cases compare CurrentValue with 255.
                        if (node.Status == "255") return true;
                        break;

                    case (int)ConditionState.onfortime_off:
                        // Equality passes only when the elapsed count equals the offset exactly:
                        // with "0:45" it holds when elapsed is 45 and fails at 44 or 46.
                        if (node.CurrentValue == 0 && minutes == minutes_elapsed) return true;
                        break;
                    case (int)ConditionState.onfortime_on:
                        if (node.CurrentValue > 0 && node.CurrentValue < 255 && minutes == minutes_elapsed) return true;
                        break;
                    case (int)ConditionState.onfortime_switch_on:
                        if (node.CurrentValue == 255 && minutes == minutes_elapsed) return true;
                        break;

                    case (int)ConditionState.atexacttime_off:
                        // Passes while the node's last timestamp is at most 60 seconds old, so the
                        // test holds only during the first minute after the node changed.
                        if (node.CurrentValue == 0 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;
                    case (int)ConditionState.atexacttime_on:
                        if (node.CurrentValue > 0 && node.CurrentValue < 255 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;
                    case (int)ConditionState.atexacttime_switch_on:
                        if (node.CurrentValue == 255 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;

                    case (int)ConditionState.belowforat_off:
                        // Strictly greater: with an offset of 30 it passes from an elapsed value
                        // of 31 upward, not at 30.
                        if (node.CurrentValue == 0 && minutes_elapsed > minutes) return true;
                        break;
                    case (int)ConditionState.belowforat_on:
                        if (node.CurrentValue > 0 && node.CurrentValue < 255 && minutes_elapsed > minutes) return true;
                        break;
                    case (int)ConditionState.belowforat_switch_on:
                        if (node.CurrentValue == 255 && minutes_elapsed > minutes) return true;
                        break;

                    case (int)ConditionState.exactlevel:
                        // Compares the level with minutes, so the "minutes" text must be a plain
                        // number such as "50"; "1:30" would be compared as level 90.
                        if (node.CurrentValue == minutes) return true;
                        break;

                    case (int)ConditionState.notequaltolevel:
                        if (node.CurrentValue != minutes) return true;
                        break;

                    case (int)ConditionState.betweenlevels:
                        // Inclusive at both ends: with "20...80" it passes for values 20 through
                        // 80. When no "..." is given, hours stays 0, so "80" passes for 0 through
                        // 80.
                        if (node.CurrentValue >= hours && node.CurrentValue <= minutes) return true;
                        break;
                }//switch
                #endregion CHECK
                #endregion STATE

                // Reached when the matched case's test failed or the state matched no case.
                return false;
            }//CheckCondition
        }//ConditionDimmers

        /// <summary>
        /// Offers fan switch nodes, and uses option values that differ from option positions, which
        /// s_values maps between.
        /// </summary>
        static internal class ConditionFanlinc
        {
            /// <summary>
            /// Address of the last posted device; ConditionHTML compares each fan switch node's
            /// Address with it to mark the selected device.
            /// </summary>
            static private string s_address;
            /// <summary>
            /// Last posted "minutes" text, written back into the text box on the next render.
            /// </summary>
            static private string s_level;
            /// <summary>
            /// Indexed by option position 1 to 18, not by option value; SetValues fills it through
            /// s_values.
            /// </summary>
            static private string[] s_checked = new string[19];
            /// <summary>
            /// Option value carried at each option position 1 to 18; position 0 is unused.
            /// </summary>
            static private int[] s_values = { 0, 1, 29, 30, 31, 4, 32, 33, 34, 7, 35, 36, 37, 10, 38, 39, 40, 13, 14 };

            /// <summary>
            /// Stores the posted form values so the next ConditionHTML render shows them. Only the
            /// entry whose option value equals the posted state is marked selected.
            /// </summary>
            static internal void SetValues(Dictionary<string, string> data)
            {
                string state_str;
                int state = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out state_str);
                data.TryGetValue("minutes", out s_level);

                // A missing or unparsable state leaves 0, which matches only position 0 whose
                // value is 0; ConditionHTML never reads position 0, so no option is marked.
                Int32.TryParse(state_str, out state);
                for (int i = 0; i < 19; i++)
                {
                    // The posted state is an option value such as 29, while these slots are option
                    // positions, so each slot is matched through its option value.
                    if (s_values[i] == state) s_checked[i] = " selected=\"yes\"";
                    else s_checked[i] = "";
                }//for
            }//SetValues

            /// <summary>
            /// Same layout as the dimmer form, but listing only fan switch nodes and the off, low,
            /// medium and high state options.
            /// </summary>
            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    char bb = Convert.ToChar(9);

                    html = "<b>ISY Fanlinc Conditions</b>" + bb;

                    html += "<div>";

                    // Hidden value "11" distinguishes this form's post from the dimmer ("1") and
                    // scene ("10") forms.
                    html += HTMLPublic.AddHidden("ISYInsteon", "11");

                    html += "<table border=\"1\">";

                    html += "<tr><td>";
                    html += "Dimmer Device:<br>";
                    html += "<select name=\"device\">";

                    // Only the fan switch node type is listed, although the label above reads
                    // "Dimmer Device".
                    ISYCommon.node[] nodes = m_isy_info.GetNodes(new ISYCommon.node.insteon_type_t[] { ISYCommon.node.insteon_type_t.TYPE_FAN_SWITCH }, true);
                    foreach (ISYCommon.node node in nodes)
                    {
                        if (node.Address == s_address)
                        {
                            html += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                        else
                        {
                            html += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                    }

                    html += "</select>";
                    html += "</td></tr>";

                    html += "<tr><td>";
                    html += "Condition:<br>";
                    html += "<select name=\"state\">";
                    html += "<option value=\"1\"" + s_checked[1] + ">" + ConditionStates.StateString(ConditionState.attime_off) + "</option>";
                    // From here the option value and the s_checked position differ: value 29 uses
                    // position 2, matching s_values[2] = 29, so both lists must change together.
                    html += "<option value=\"29\"" + s_checked[2] + ">" + ConditionStates.StateString(ConditionState.attime_low) + "</option>";
                    html += "<option value=\"30\"" + s_checked[3] + ">" + ConditionStates.StateString(ConditionState.attime_med) + "</option>";
                    html += "<option value=\"31\"" + s_checked[4] + ">" + ConditionStates.StateString(ConditionState.attime_high) + "</option>";
                    html += "<option value=\"4\"" + s_checked[5] + ">" + ConditionStates.StateString(ConditionState.onfortime_off) + "</option>";
                    html += "<option value=\"32\"" + s_checked[6] + ">" + ConditionStates.StateString(ConditionState.onfortime_low) + "</option>";
                    html += "<option value=\"33\"" + s_checked[7] + ">" + ConditionStates.StateString(ConditionState.onfortime_med) + "</option>";
                    html += "<option value=\"34\"" + s_checked[8] + ">" + ConditionStates.StateString(ConditionState.onfortime_high) + "</option>";
                    html += "<option value=\"7\"" + s_checked[9] + ">" + ConditionStates.StateString(ConditionState.atexacttime_off) + "</option>";
                    html += "<option value=\"35\"" + s_checked[10] + ">" + ConditionStates.StateString(ConditionState.atexacttime_low) + "</option>";
                    html += "<option value=\"36\"" + s_checked[11] + ">" + ConditionStates.StateString(ConditionState.atexacttime_med) + "</option>";
                    html += "<option value=\"37\"" + s_checked[12] + ">" + ConditionStates.StateString(ConditionState.atexacttime_high) + "</option>";
                    html += "<option value=\"10\"" + s_checked[13] + ">" + ConditionStates.StateString(ConditionState.belowforat_off) + "</option>";
                    html += "<option value=\"38\"" + s_checked[14] + ">" + ConditionStates.StateString(ConditionState.belowforat_low) + "</option>";
                    html += "<option value=\"39\"" + s_checked[15] + ">" + ConditionStates.StateString(ConditionState.belowforat_med) + "</option>";
                    html += "<option value=\"40\"" + s_checked[16] + ">" + ConditionStates.StateString(ConditionState.belowforat_high) + "</option>";
                    html += "<option value=\"13\"" + s_checked[17] + ">" + ConditionStates.StateString(ConditionState.exactlevel) + "</option>";
                    html += "<option value=\"14\"" + s_checked[18] + ">" + ConditionStates.StateString(ConditionState.notequaltolevel) + "</option>";
                    html += "</select>";
                    html += "</td><td>";
                    html += "Offset (hours:minutes)<br>";
                    html += "Level|Level Range (from...to)<br>";
                    // Same shared text box as the dimmer form; a level range can be typed, but the
                    // Fanlinc switch has no between-levels case to use it.
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td></tr>";

                    html += "</table>";
                    html += "</div>";

                    return html;
                }//get
            }//ConditionHTML

            /// <summary>
            /// Builds the same summary line as the dimmer version: node full name, state text and
            /// the HTML-encoded "minutes" text.
            /// </summary>
            static internal string FormattedHTML(Dictionary<string, string> data)
            {
                string deviceAddress, state_str, level_range;
                data.TryGetValue("device", out deviceAddress);
                data.TryGetValue("state", out state_str);
                data.TryGetValue("minutes", out level_range);

                int state;
                Int32.TryParse(state_str, out state);

                ISYCommon.node node = m_isy_info.FindNode(deviceAddress);

                return "Device: " + node.FullName + " " + ConditionStates.StateString((ConditionState)state) + " " + HttpUtility.HtmlEncode(level_range);
            }//FormattedHTML

            /// <summary>
            /// Same parsing and elapsed-time lookup as the dimmer check, but the level cases test
            /// fixed values 0, 63, 191 and 255 instead of ranges.
            /// </summary>
            static internal bool CheckCondition(Dictionary<string, string> data)
            {
                string deviceAddress, state_str, level_range;
                int state;
                ISYCommon.node node;

                #region OPTIONS
                int minutes = 0, hours = 0, minutes_elapsed = 0;

                data.TryGetValue("device", out deviceAddress);
                data.TryGetValue("state", out state_str);
                data.TryGetValue("minutes", out level_range);

                // "2:00" gives minutes = 120, "10...40" gives hours = 10 and minutes = 40, and
                // "63" gives minutes = 63.
                if (level_range != "")
                {
                    if (level_range.Contains(":"))
                    {
                        Int32.TryParse(level_range.Split(':')[0], out hours);
                        Int32.TryParse(level_range.Split(':')[1], out minutes);
                        minutes += hours * 60;
                    }
                    else if (level_range.Contains("..."))
                    {
                        Int32.TryParse(level_range.Split(new string[1] { "..." }, StringSplitOptions.None)[0], out hours);
                        Int32.TryParse(level_range.Split(new string[1] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        Int32.TryParse(level_range, out minutes);
                    }
                }
                #endregion OPTIONS

                #region STATE
                Int32.TryParse(state_str, out state);
                node = m_isy_info.FindNode(deviceAddress);
                minutes_elapsed = (int)System.Math.Ceiling(System.DateTime.Now.Subtract(node.TimeStamp).TotalMinutes);
                DeviceClass d = hs.GetDeviceByRef(node.GetID(ParseCapability(deviceAddress)));
                // As in the dimmer check, the timed cases compare against the value hs.DeviceTime
                // returns for the device found from the address.
                minutes_elapsed = hs.DeviceTime(d.hc + d.dc);

                ISYCommon.isy_logger.WriteEntry(DEBUG1, "Fanlinc Condition: " + state_str + ", h = " + hours.ToString() + " m = " + minutes.ToString());
                ISYCommon.isy_logger.WriteEntry(DEBUG1, "      Current value = " + node.CurrentValue.ToString());
                ISYCommon.isy_logger.WriteEntry(DEBUG1, "      Time at value = " + minutes_elapsed.ToString() + " minutes.");

                #region CHECK
                // States are matched by enum value, so a posted 29 reaches the attime_low case
                // only if that enum member carries the same number as the form's option value.
                switch (state)
                {
                    case (int)ConditionState.attime_off:
                        if (node.CurrentValue == 0) return true;
                        break;
                    case (int)ConditionState.attime_low:
                        // The low cases all test CurrentValue equal to exactly 63; no nearby value
                        // passes.
                        if (node.CurrentValue == 63) return true;
                        break;
                    case (int)ConditionState.attime_med:
                        // The at-time medium and high cases test the Status string ("191", "255"),
                        // while their timed counterparts test CurrentValue.
                        if (node.Status == "191") return true;
                        break;
                    case (int)ConditionState.attime_high:
                        if (node.Status == "255") return true;
                        break;
                    case (int)ConditionState.onfortime_off:
                        // Exact equality again: an offset of "0:10" passes only while the elapsed
                        // count is 10.
                        if (node.CurrentValue == 0 && minutes == minutes_elapsed) return true;
                        break;
                    case (int)ConditionState.onfortime_low:
                        if (node.CurrentValue == 63 && minutes == minutes_elapsed) return true;
                        break;
                    case (int)ConditionState.onfortime_med:
                        if (node.CurrentValue == 191 && minutes == minutes_elapsed) return true;
                        break;
                    case (int)ConditionState.onfortime_high:
                        if (node.CurrentValue == 255 && minutes == minutes_elapsed) return true;
                        break;
                    case (int)ConditionState.atexacttime_off:
                        // Holds only while the node's timestamp is at most 60 seconds old.
                        if (node.CurrentValue == 0 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;
                    case (int)ConditionState.atexacttime_low:
                        if (node.CurrentValue == 63 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;
                    case (int)ConditionState.atexacttime_med:
                        if (node.CurrentValue == 191 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;
                    case (int)ConditionState.atexacttime_high:
                        if (node.CurrentValue == 255 && System.DateTime.Now.Subtract(node.TimeStamp).TotalSeconds <= 60) return true;
                        break;
                    case (int)ConditionState.belowforat_off:
                        // Passes once the elapsed count is strictly greater than the offset, so
                        // "0:30" needs 31 or more.
                        if (node.CurrentValue == 0 && minutes_elapsed > minutes) return true;
                        break;
                    case (int)ConditionState.belowforat_low:
                        if (node.CurrentValue == 63 && minutes_elapsed > minutes) return true;
                        break;
                    case (int)ConditionState.belowforat_med:
                        if (node.CurrentValue == 191 && minutes_elapsed > minutes) return true;
                        break;
                    case (int)ConditionState.belowforat_high:
                        if (node.CurrentValue == 255 && minutes_elapsed > minutes) return true;
                        break;
                    case (int)ConditionState.exactlevel:
                        // With a plain "minutes" text of "191", this passes only while
                        // CurrentValue equals 191.
                        if (node.CurrentValue == minutes) return true;
                        break;
                    case (int)ConditionState.notequaltolevel:
                        if (node.CurrentValue != minutes) return true;
                        break;
                }//switch
                #endregion CHECK
                #endregion STATE

                // Also the result for a between-levels state, since this switch has no case for
                // it.
                return false;
            }//CheckCondition
        }//ConditionFanlinc

        #region CA Scenes
        static internal partial class ConditionScenes
        {
            /// <summary>
            /// Last posted scene address; ConditionHTML marks the scene node whose Address matches
            /// it.
            /// </summary>
            static private string s_address;
            static private string s_level;

            /// <summary>
            /// Unlike the Fanlinc version, option values equal option positions here, so the posted
            /// state indexes s_checked directly.
            /// </summary>
            static internal void SetValues(Dictionary<string, string> data)
            {
                string state_str;
                int state = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out state_str);
                data.TryGetValue("minutes", out s_level);

                Int32.TryParse(state_str, out state);
                // The slot whose index equals the posted state is marked and every other slot is
                // cleared; a state at or above CA_THERM marks nothing.
                for (int i = 0; i < CA_THERM; i++)
                {
                    if (i == state) s_checked[i] = " selected=\"yes\"";
                    else s_checked[i] = "";
                }//for
            }//SetValues

            /// <summary>
            /// Same condition list and text box as the dimmer form, filled from the stored scene
            /// address, s_checked entries and s_level.
            /// </summary>
            static internal string ConditionHTML
            {
                get
                {
                    string html;
                    char bb = Convert.ToChar(9);

                    html = "<b>ISY Scene Conditions</b>" + bb;

                    html += "<div>";

                    html += HTMLPublic.AddHidden("ISYInsteon", "10");

                    html += "<table border=\"1\">";

                    html += "<tr><td>";
                    html += "Scene Device:<br>";
                    html += "<select name=\"device\">";

                    // Only scene nodes are listed, so a scene condition stores a scene address in
                    // "device".
                    ISYCommon.node[] nodes = m_isy_info.GetNodes(new ISYCommon.node.insteon_type_t[] { ISYCommon.node.insteon_type_t.TYPE_SCENE }, true);
                    foreach (ISYCommon.node node in nodes)
                    {
                        if (node.Address == s_address)
                        {
                            html += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                        else
                        {
                            html += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                    }

                    html += "</select>";
                    html += "</td></tr>";

                    html += "<tr><td>";
                    html += "Condition:<br>";
                    html += "<select name=\"state\">";
                    // Each option value equals its s_checked index, matching the direct index that
                    // SetValues uses.
                    html += "<option value=\"1\"" + s_checked[1] + ">" + ConditionStates.StateString(ConditionState.attime_off) + "</option>";
                    html += "<option value=\"2\"" + s_checked[2] + ">" + ConditionStates.StateString(ConditionState.attime_on) + "</option>";
                    html += "<option value=\"3\"" + s_checked[3] + ">" + ConditionStates.StateString(ConditionState.attime_switch_on) + "</option>";
                    html += "<option value=\"4\"" + s_checked[4] + ">" + ConditionStates.StateString(ConditionState.onfortime_off) + "</option>";
                    html += "<option value=\"5\"" + s_checked[5] + ">" + ConditionStates.StateString(ConditionState.onfortime_on) + "</option>";
                    html += "<option value=\"6\"" + s_checked[6] + ">" + ConditionStates.StateString(ConditionState.onfortime_switch_on) + "</option>";
                    html += "<option value=\"7\"" + s_checked[7] + ">" + ConditionStates.StateString(ConditionState.atexacttime_off) + "</option>";
                    html += "<option value=\"8\"" + s_checked[8] + ">" + ConditionStates.StateString(ConditionState.atexacttime_on) + "</option>";
                    html += "<option value=\"9\"" + s_checked[9] + ">" + ConditionStates.StateString(ConditionState.atexacttime_switch_on) + "</option>";
                    html += "<option value=\"10\"" + s_checked[10] + ">" + ConditionStates.StateString(ConditionState.belowforat_off) + "</option>";
                    html += "<option value=\"11\"" + s_checked[11] + ">" + ConditionStates.StateString(ConditionState.belowforat_on) + "</option>";
                    html += "<option value=\"12\"" + s_checked[12] + ">" + ConditionStates.StateString(ConditionState.belowforat_switch_on) + "</option>";
                    html += "<option value=\"13\"" + s_checked[13] + ">" + ConditionStates.StateString(ConditionState.exactlevel) + "</option>";
                    html += "<option value=\"14\"" + s_checked[14] + ">" + ConditionStates.StateString(ConditionState.notequaltolevel) + "</option>";
                    html += "<option value=\"15\"" + s_checked[15] + ">" + ConditionStates.StateString(ConditionState.betweenlevels) + "</option>";
                    html += "</select>";
                    html += "</td><td>";
                    html += "Offset (hours:minutes)<br>";
                    html += "Level|Level Range (from...to)<br>";
                    // The stored "minutes" text is attribute-encoded before being written back
                    // into the value attribute.
                    html += "<input type=text name=\"minutes\" value=\"" + HttpUtility.HtmlAttributeEncode(s_level) + "\" />";
                    html += "</td></tr>";

                    html += "</table>";
                    html += "</div>";

                    return html;
                }//get
            }//ConditionHTML
        }//ConditionScenes

        #endregion
    }//HSPI
}//HSPI_ISYINSTEON
