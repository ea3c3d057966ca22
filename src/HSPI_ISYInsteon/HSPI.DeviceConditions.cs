/*
 * Builds the condition forms, summaries and checks that the plugin offers for ISY scene, relay,
 * I/O and thermostat devices, all inside the HSPI partial class. Each class reads the same three
 * keys from a condition's data dictionary: "device" (node address), "state" (numeric condition
 * code) and "minutes" (offset, level or range text). SetValues copies a saved condition into
 * static fields, and ConditionHTML then rebuilds the editing form with those choices preselected,
 * so SetValues has to run first. FormattedHTML turns the data into a one-line description.
 * CheckCondition tests the code against the node's current value, its change timestamp and the
 * time HomeSeer reports for the matching device.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using Scheduler.Classes;

namespace HSPI_ISYINSTEON
{
    public partial class HSPI : MarshalByRefObject
    {

        internal static partial class ConditionScenes
        {
            /// <summary>
            /// One selection-marker string per condition code, indexed by the code itself, so the
            /// array covers codes 0 through 15.
            /// </summary>
            static string[] s_checked = new string[16];
            /// <summary>
            /// Builds the readable summary "Device: &lt;node name&gt; &lt;condition text&gt;
            /// &lt;offset text&gt;". For example, device "Hall", state "3" and minutes "1:30" give
            /// the node's full name, StateString(3) and "1:30". Only the offset text is
            /// HTML-encoded.
            /// </summary>
            internal static string FormattedHTML(Dictionary<string, string> data)
            {
                string s;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int state = 0;
                // A missing or non-numeric state leaves 0, so the summary shows StateString(0).
                int.TryParse(d, out state);

                ISYCommon.node n = m_isy_info.FindNode(s);
                return "Device: " + n.FullName + " " + ConditionStates.StateString(state) + " " + WebUtility.HtmlEncode(m);
            }
            /// <summary>
            /// Decides whether a scene condition holds now. It parses the offset text into hours
            /// and minutes, looks up the node and its HomeSeer device, logs the inputs, and then
            /// tests the node value for the selected code. Any code without a case returns false.
            /// </summary>
            internal static bool CheckCondition(Dictionary<string, string> data)
            {
                string s;
                int state = 0;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int minutes = 0;
                int hours = 0;
                int current = 0;
                // The offset text takes one of three forms: "h:m" becomes total minutes,
                // "low...high" gives a range in hours and minutes, and a bare number is used as
                // is. Parts that fail to parse stay 0.
                if (m != "")
                {
                    if (m.Contains(":"))
                    {
                        // For "1:30", hours = 1 and minutes = 30, which become 30 + 1 * 60 = 90.
                        int.TryParse(m.Split(':')[0], out hours);
                        int.TryParse(m.Split(':')[1], out minutes);
                        minutes = minutes + (hours * 60);
                    }
                    else if (m.Contains("..."))
                    {
                        // For "20...80", hours = 20 and minutes = 80. They are not combined here,
                        // because case 15 reads them as the low and high bounds of a level range.
                        int.TryParse(m.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(m.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        // "45" gives 45, and non-numeric text leaves 0.
                        int.TryParse(m, out minutes);
                    }
                }
                int.TryParse(d, out state);
                // The node lookup uses the raw device string, and the HomeSeer lookup below passes
                // that same string through ParseCapability.
                ISYCommon.node n = m_isy_info.FindNode(s);

                // Minutes since the node's TimeStamp, rounded up, so 90 seconds gives 2.
                current = Convert.ToInt32(Math.Ceiling(DateTime.Now.Subtract(n.TimeStamp).TotalMinutes));

                DeviceClass dev = hs.GetDeviceByRef(n.GetID(ParseCapability(s)));
                // current is replaced here by hs.DeviceTime for the HomeSeer device found above.
                // Every timed comparison below (codes 4 to 6 and 10 to 12) uses this value.
                current = hs.DeviceTime(dev.hc + dev.dc);

                // Logs the raw state text and the parsed hours and minutes at DEBUG1, so an offset
                // that parsed to 0 shows up here.
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG1, "Scene Condition: " + d + ", h = " + hours.ToString() + " m = " + minutes.ToString());
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG1, "      Current value = " + n.CurrentValue.ToString());
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG1, "      Time at value = " + current.ToString() + " minutes.");
                // Codes 1 to 12 come in threes: off (value 0), partial (1 to 254) and full on
                // (255), for "is", "is for exactly", "just changed" and "for more than". Codes 13
                // to 15 compare the value itself.
                switch (state)
                {
                    case 1:
                        if (n.CurrentValue == 0)
                        {
                            return true;
                        }
                        break;
                    case 2:
                        // Partial means strictly between 0 and 255, so neither off nor full on
                        // matches here.
                        if (n.CurrentValue > 0 && n.CurrentValue < 255)
                        {
                            return true;
                        }
                        break;
                    case 3:
                        // Full on is tested against the Status text "255", while codes 6, 9 and 12
                        // test the numeric CurrentValue.
                        if (n.Status == "255") //full on
                        {
                            return true;
                        }
                        break;
                    case 4:
                        // Equality holds only while the device time equals the offset. With an
                        // offset of 90, the check is true when current is 90 and false again at
                        // 91.
                        if (n.CurrentValue == 0 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 5:
                        if (n.CurrentValue > 0 && n.CurrentValue < 255 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 6:
                        if (n.CurrentValue == 255 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 7:
                        // "Just changed" means the node TimeStamp lies within the last 60 seconds.
                        // This uses the node's own timestamp, not the HomeSeer device time, and
                        // ignores the offset.
                        if (n.CurrentValue == 0 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 8:
                        if (n.CurrentValue > 0 && n.CurrentValue < 255 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 9:
                        if (n.CurrentValue == 255 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 10:
                        // The comparison is strict, so an offset of 90 becomes true only once
                        // current reaches 91.
                        if (n.CurrentValue == 0 && current > minutes)
                        {
                            return true;
                        }
                        break;
                    case 11:
                        if (n.CurrentValue > 0 && n.CurrentValue < 255 && current > minutes)
                        {
                            return true;
                        }
                        break;
                    case 12:
                        if (n.CurrentValue == 255 && current > minutes)
                        {
                            return true;
                        }
                        break;
                    case 13:
                        // Here "minutes" carries a level to match, not a time. An offset written
                        // as "1:30" would therefore compare the value against 90.
                        if (n.CurrentValue == minutes)
                        {
                            return true;
                        }
                        break;
                    case 14:
                        if (n.CurrentValue != minutes)
                        {
                            return true;
                        }
                        break;
                    case 15:
                        // The range is inclusive: with "20...80", a value of 20, 50 or 80 passes
                        // and 81 fails.
                        if (n.CurrentValue >= hours && n.CurrentValue <= minutes)
                        {
                            return true;
                        }
                        break;
                }
                // Reached for codes without a case, including 0 from a missing or non-numeric
                // state, and for any test above that fails.
                return false;
            }
        }

        /// <summary>
        /// Condition support for on/off relay nodes. It offers only the off and full-on codes,
        /// because a relay has no partial level.
        /// </summary>
        internal static class ConditionRelays
        {
            /// <summary>
            /// Selection markers indexed by condition code and written by SetValues. They stay in
            /// place until the next SetValues call.
            /// </summary>
            static string[] s_checked = new string[16];
            /// <summary>
            /// Address of the saved device. ConditionHTML compares it with each node to preselect
            /// the saved device.
            /// </summary>
            static string s_address;
            /// <summary>
            /// Raw offset text of the saved condition, shown again in the form's text box.
            /// </summary>
            static string s_level;

            /// <summary>
            /// Loads a saved condition into the static fields. It must run before ConditionHTML, or
            /// the form shows the values left by the previous call.
            /// </summary>
            internal static void SetValues(Dictionary<string, string> data)
            {
                string state;
                int st = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out state);
                data.TryGetValue("minutes", out s_level);
                int.TryParse(state, out st);

                // Marks only the saved code. If the state is missing or non-numeric, index 0 is
                // marked, and the form has no option for 0, so no condition appears selected.
                for (int i = 0; i < CA_THERM; i++)
                {
                    if (i == st)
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
            /// Rebuilds the relay condition form from the static fields. The form has a device
            /// list, a condition list and an offset text box, whose names match the keys the other
            /// methods read.
            /// </summary>
            internal static string ConditionHTML
            {
                get
                {
                    string sRet = "";
                    // Character code 9 is a tab, placed right after the title.
                    char TAB = Convert.ToChar(9);

                    sRet = "<b>ISY Relay Conditions</b>" + TAB;
                    sRet += "<div>";
                    // Hidden field "ISYInsteon" = "2" tags the submitted form as the relay
                    // condition type. The I/O and thermostat forms use "3" and "4".
                    sRet += HTMLPublic.AddHidden("ISYInsteon", "2");
                    sRet += "<table border=\"1\">";
                    sRet += "<tr><td>";
                    sRet += "Relay Device:<br>";
                    sRet += "<select name=\"device\">";

                    // Only nodes of the two relay types are listed.
                    ISYCommon.node.insteon_type_t[] t = new ISYCommon.node.insteon_type_t[2];
                    t[0] = ISYCommon.node.insteon_type_t.TYPE_RELAY;
                    t[1] = ISYCommon.node.insteon_type_t.TYPE_KEYPAD_RELAY;


                    ISYCommon.node[] nArray = m_isy_info.GetNodes(t, true);
                    for (int i = 0; i < nArray.Length; i++)
                    {
                        ISYCommon.node node = nArray[i];
                        // Preselects the saved device by comparing its address with each node.
                        if (node.Address == s_address)
                        {
                            sRet += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                        else
                        {
                            sRet += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                    }
                    sRet += "</select>";
                    sRet += "</td></tr>";
                    sRet += "<tr><td>";
                    sRet += "Condition:<br>";
                    sRet += "<select name=\"state\">";
                    // Offers only the codes that the relay CheckCondition handles. The
                    // partial-level codes 2, 5, 8 and 11 and the value codes 13 to 15 are left
                    // out.
                    sRet += "<option value=\"1\"" + s_checked[1] + ">" + ConditionStates.StateString(1) + "</option>";
                    sRet += "<option value=\"3\"" + s_checked[3] + ">" + ConditionStates.StateString(3) + "</option>";
                    sRet += "<option value=\"4\"" + s_checked[4] + ">" + ConditionStates.StateString(4) + "</option>";
                    sRet += "<option value=\"6\"" + s_checked[6] + ">" + ConditionStates.StateString(6) + "</option>";
                    sRet += "<option value=\"7\"" + s_checked[7] + ">" + ConditionStates.StateString(7) + "</option>";
                    sRet += "<option value=\"9\"" + s_checked[9] + ">" + ConditionStates.StateString(9) + "</option>";
                    sRet += "<option value=\"10\"" + s_checked[10] + ">" + ConditionStates.StateString(10) + "</option>";
                    sRet += "<option value=\"12\"" + s_checked[12] + ">" + ConditionStates.StateString(12) + "</option>";
                    sRet += "</select>";
                    sRet += "</td><td>";
                    sRet += "Offset (hours:minutes)<br>";
                    // The saved offset text is HTML-encoded before it goes into the value
                    // attribute.
                    sRet += "<input type=text name=\"minutes\" value=\"" + WebUtility.HtmlEncode(s_level) + "\" />";
                    sRet += "</td></tr>";
                    sRet += "</table>";
                    sRet += "</div>";
                    return sRet;
                }
            }
            /// <summary>
            /// Same summary format as the scene version: node name, condition text and encoded
            /// offset.
            /// </summary>
            internal static string FormattedHTML(Dictionary<string, string> data)
            {
                string s;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int state = 0;
                int.TryParse(d, out state);

                ISYCommon.node n = m_isy_info.FindNode(s);
                return "Device: " + n.FullName + " " + ConditionStates.StateString(state) + " " + WebUtility.HtmlEncode(m);
            }
            /// <summary>
            /// Uses the same parsing and device-time lookup as the scene check, but has cases only
            /// for the codes the relay form offers. Any other code returns false.
            /// </summary>
            internal static bool CheckCondition(Dictionary<string, string> data)
            {
                string s;
                int state = 0;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int minutes = 0;
                int hours = 0;
                int current = 0;
                // Same three offset formats: "h:m" to total minutes, "low...high" to two parts, or
                // a bare number.
                if (m != "")
                {
                    if (m.Contains(":"))
                    {
                        int.TryParse(m.Split(':')[0], out hours);
                        int.TryParse(m.Split(':')[1], out minutes);
                        // For "2:15", this gives 15 + 2 * 60 = 135 minutes.
                        minutes = minutes + (hours * 60);
                    }
                    else if (m.Contains("..."))
                    {
                        int.TryParse(m.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(m.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        int.TryParse(m, out minutes);
                    }
                }
                int.TryParse(d, out state);
                ISYCommon.node n = m_isy_info.FindNode(s);
                current = Convert.ToInt32(Math.Ceiling(DateTime.Now.Subtract(n.TimeStamp).TotalMinutes));

                DeviceClass dev = hs.GetDeviceByRef(n.GetID(ParseCapability(s)));
                // The timed cases below compare against this HomeSeer device time, not the
                // timestamp-based value computed just above.
                current = hs.DeviceTime(dev.hc + dev.dc);
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG1, "Relay Condition: " + d + ", h = " + hours.ToString() + " m = " + minutes.ToString());
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG1, "      Current value = " + n.CurrentValue.ToString());
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG1, "      Time at value = " + current.ToString() + " minutes.");
                switch (state)
                {
                    case 1: //relay is off
                        if (n.CurrentValue == 0)
                        {
                            return true;
                        }
                        break;
                    case 3: //relay is on
                        // On is tested against the Status text "255", while codes 6, 9 and 12 use
                        // the numeric CurrentValue.
                        if (n.Status == "255") //full on
                        {
                            return true;
                        }
                        break;
                    case 4: //relay is off for...
                        // True only during the one minute when the device time equals the offset.
                        if (n.CurrentValue == 0 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 6: //relay is on for...
                        if (n.CurrentValue == 255 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 7: //relay just went off
                        // Matches only if the node's TimeStamp is no more than 60 seconds old. The
                        // offset is ignored.
                        if (n.CurrentValue == 0 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 9:
                        if (n.CurrentValue == 255 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 10:
                        // Strictly greater, so an offset of 0 matches from the first minute after
                        // the change.
                        if (n.CurrentValue == 0 && current > minutes)
                        {
                            return true;
                        }
                        break;
                    case 12:
                        if (n.CurrentValue == 255 && current > minutes)
                        {
                            return true;
                        }
                        break;
                }
                // Unlisted codes and failed tests end here.
                return false;
            }
        }
        /// <summary>
        /// I/O condition support that mirrors the relay class: the same fields, the same node types
        /// and the same codes. It differs only in its hidden form tag "3" and its logging level.
        /// </summary>
        internal static class ConditionIO
        {
            /// <summary>
            /// Selection markers by condition code, kept separate from the relay class's array.
            /// </summary>
            static string[] s_checked = new string[16];
            static string s_address;
            static string s_level;

            internal static void SetValues(Dictionary<string, string> data)
            {
                string state;
                int st = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out state);
                data.TryGetValue("minutes", out s_level);
                int.TryParse(state, out st);
                // Marks only the saved code, and only for indices below CA_THERM.
                for (int i = 0; i < CA_THERM; i++)
                {
                    if (i == st)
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
            /// Rebuilds the I/O condition form. Its device and condition lists are the same as in
            /// the relay form.
            /// </summary>
            internal static string ConditionHTML
            {
                get
                {
                    string sRet = "";
                    char TAB = Convert.ToChar(9);

                    sRet = "<b>ISY I/O Conditions</b>" + TAB;
                    sRet += "<div>";
                    // The hidden tag "3" distinguishes this form from the relay form, which lists
                    // the same nodes.
                    sRet += HTMLPublic.AddHidden("ISYInsteon", "3");
                    sRet += "<table border=\"1\">";
                    sRet += "<tr><td>";
                    sRet += "I/O Device:<br>";
                    sRet += "<select name=\"device\">";

                    // Uses the same relay and keypad-relay types as the relay form, so both forms
                    // offer the same devices.
                    ISYCommon.node.insteon_type_t[] t = new ISYCommon.node.insteon_type_t[2];
                    t[0] = ISYCommon.node.insteon_type_t.TYPE_RELAY;
                    t[1] = ISYCommon.node.insteon_type_t.TYPE_KEYPAD_RELAY;

                    ISYCommon.node[] nArray = m_isy_info.GetNodes(t, true);
                    for (int i = 0; i < nArray.Length; i++)
                    {
                        ISYCommon.node node = nArray[i];
                        // Preselects the node whose address matches the saved one.
                        if (node.Address == s_address)
                        {
                            sRet += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                        else
                        {
                            sRet += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                        }
                    }
                    sRet += "</select>";
                    sRet += "</td></tr>";
                    sRet += "<tr><td>";
                    sRet += "Condition:<br>";
                    sRet += "<select name=\"state\">";
                    // The same eight off/on codes as the relay form, matching the cases handled
                    // below.
                    sRet += "<option value=\"1\"" + s_checked[1] + ">" + ConditionStates.StateString(1) + "</option>";
                    sRet += "<option value=\"3\"" + s_checked[3] + ">" + ConditionStates.StateString(3) + "</option>";
                    sRet += "<option value=\"4\"" + s_checked[4] + ">" + ConditionStates.StateString(4) + "</option>";
                    sRet += "<option value=\"6\"" + s_checked[6] + ">" + ConditionStates.StateString(6) + "</option>";
                    sRet += "<option value=\"7\"" + s_checked[7] + ">" + ConditionStates.StateString(7) + "</option>";
                    sRet += "<option value=\"9\"" + s_checked[9] + ">" + ConditionStates.StateString(9) + "</option>";
                    sRet += "<option value=\"10\"" + s_checked[10] + ">" + ConditionStates.StateString(10) + "</option>";
                    sRet += "<option value=\"12\"" + s_checked[12] + ">" + ConditionStates.StateString(12) + "</option>";
                    sRet += "</select>";
                    sRet += "</td><td>";
                    sRet += "Offset (hours:minutes)<br>";
                    // The offset text is HTML-encoded before it is placed in the input's value.
                    sRet += "<input type=text name=\"minutes\" value=\"" + WebUtility.HtmlEncode(s_level) + "\" />";
                    sRet += "</td></tr>";
                    sRet += "</table>";
                    sRet += "</div>";
                    return sRet;
                }
            }
            /// <summary>
            /// Same summary format as the other classes.
            /// </summary>
            internal static string FormattedHTML(Dictionary<string, string> data)
            {
                string s;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int state = 0;
                int.TryParse(d, out state);

                ISYCommon.node n = m_isy_info.FindNode(s);
                return "Device: " + n.FullName + " " + ConditionStates.StateString(state) + " " + WebUtility.HtmlEncode(m);
            }
            /// <summary>
            /// Evaluates I/O conditions with the same parsing, lookups and cases as the relay
            /// check.
            /// </summary>
            internal static bool CheckCondition(Dictionary<string, string> data)
            {
                string s;
                int state = 0;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int minutes = 0;
                int hours = 0;
                int current = 0;
                // "h:m" gives total minutes, "low...high" gives two separate parts, and a bare
                // number is used directly.
                if (m != "")
                {
                    if (m.Contains(":"))
                    {
                        int.TryParse(m.Split(':')[0], out hours);
                        int.TryParse(m.Split(':')[1], out minutes);
                        minutes = minutes + (hours * 60);
                    }
                    else if (m.Contains("..."))
                    {
                        int.TryParse(m.Split(new string[] { "..." }, StringSplitOptions.None)[0], out hours);
                        int.TryParse(m.Split(new string[] { "..." }, StringSplitOptions.None)[1], out minutes);
                    }
                    else
                    {
                        int.TryParse(m, out minutes);
                    }
                }
                int.TryParse(d, out state);
                ISYCommon.node n = m_isy_info.FindNode(s);
                current = Convert.ToInt32(Math.Ceiling(DateTime.Now.Subtract(n.TimeStamp).TotalMinutes));

                DeviceClass dev = hs.GetDeviceByRef(n.GetID(ParseCapability(s)));
                // The timed comparisons use this HomeSeer device time.
                current = hs.DeviceTime(dev.hc + dev.dc);

                // Logs at DEBUG rather than DEBUG1, unlike the scene and relay checks.
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG, "I/O Condition: " + d + ", h = " + hours.ToString() + " m = " + minutes.ToString());
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG, "      Current value = " + n.CurrentValue.ToString());
                ISYCommon.isy_logger.WriteEntry(HSPI.DEBUG, "      Time at value = " + current.ToString() + " minutes.");
                switch (state)
                {
                    case 1: //relay is off
                        if (n.CurrentValue == 0)
                        {
                            return true;
                        }
                        break;
                    case 3: //relay is on
                        // Status text "255" is compared here, but the numeric value 255 in cases
                        // 6, 9 and 12.
                        if (n.Status == "255") //full on
                        {
                            return true;
                        }
                        break;
                    case 4: //relay is off for...
                        // Requires the device time to equal the offset exactly, so this is true
                        // for only one minute.
                        if (n.CurrentValue == 0 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 6: //relay is on for...
                        if (n.CurrentValue == 255 && minutes == current)
                        {
                            return true;
                        }
                        break;
                    case 7: //relay just went off
                        // True only within 60 seconds of the node's TimeStamp.
                        if (n.CurrentValue == 0 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 9:
                        if (n.CurrentValue == 255 && (DateTime.Now.Subtract(n.TimeStamp).TotalSeconds) <= 60)
                        {
                            return true;
                        }
                        break;
                    case 10:
                        // Strict comparison: an offset of 30 needs a device time of at least 31.
                        if (n.CurrentValue == 0 && current > minutes)
                        {
                            return true;
                        }
                        break;
                    case 12:
                        if (n.CurrentValue == 255 && current > minutes)
                        {
                            return true;
                        }
                        break;
                }
                // Codes without a case, such as 0 from a missing state, return false.
                return false;
            }
        }
        internal static partial class ConditionThermostat
        {
            /// <summary>
            /// Saved device address and raw level text, set by SetValues and read by ConditionHTML.
            /// </summary>
            static string s_address;
            static string s_level;

            /// <summary>
            /// Thermostat codes run from 16 upward, so selection markers are set for indices 0
            /// through 28 here.
            /// </summary>
            internal static void SetValues(Dictionary<string, string> data)
            {
                string state;
                int st = 0;

                data.TryGetValue("device", out s_address);
                data.TryGetValue("state", out state);
                data.TryGetValue("minutes", out s_level);
                int.TryParse(state, out st);
                // If the saved code is 20, only index 20 gets the selected marker, and every other
                // index from 0 to 28 is cleared.
                for (int i = 0; i <= 28; i++)
                {
                    if (i == st)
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
            /// Rebuilds the thermostat condition form with a device list, codes 16 to 28 and one
            /// text box.
            /// </summary>
            internal static string ConditionHTML
            {
                get
                {
                    string sRet = "";
                    char TAB = Convert.ToChar(9);

                    sRet = "<b>ISY Thermostat Conditions</b>" + TAB;
                    sRet += "<div>";
                    // Hidden tag "4" marks the form as the thermostat condition type.
                    sRet += HTMLPublic.AddHidden("ISYInsteon", "4");
                    sRet += "<table border=\"1\">";
                    sRet += "<tr><td>";
                    sRet += "Thermostat Device:<br>";
                    sRet += "<select name=\"device\">";

                    // Lists only climate nodes.
                    ISYCommon.node.insteon_type_t[] t = new ISYCommon.node.insteon_type_t[1];
                    t[0] = ISYCommon.node.insteon_type_t.TYPE_CLIMATE;

                    ISYCommon.node[] nArray = m_isy_info.GetNodes(t, true);
                    for (int i = 0; i < nArray.Length; i++)
                    {
                        ISYCommon.node node = nArray[i];
                        // Skips climate nodes whose Thermostat.Primary is false, so each device
                        // list entry is a primary thermostat node.
                        if (node.Thermostat.Primary)
                        {
                            if (node.Address == s_address)
                            {
                                sRet += "<option selected=\"yes\" value=\"" + node.Address + "\">" + node.FullName + "</option>";
                            }
                            else
                            {
                                sRet += "<option value=\"" + node.Address + "\">" + node.FullName + "</option>";
                            }
                        }
                    }
                    sRet += "</select>";
                    sRet += "</td></tr>";
                    sRet += "<tr><td>";
                    sRet += "Condition:<br>";
                    sRet += "<select name=\"state\">";
                    // The option value is written as "16", while its marker and label come from
                    // CA_THERM. The two must stay equal for a saved code 16 to be shown as
                    // selected.
                    sRet += "<option value=\"16\"" + s_checked[CA_THERM] + ">" + ConditionStates.StateString(CA_THERM) + "</option>";
                    sRet += "<option value=\"17\"" + s_checked[17] + ">" + ConditionStates.StateString(17) + "</option>";
                    sRet += "<option value=\"18\"" + s_checked[18] + ">" + ConditionStates.StateString(18) + "</option>";
                    sRet += "<option value=\"19\"" + s_checked[19] + ">" + ConditionStates.StateString(19) + "</option>";
                    sRet += "<option value=\"20\"" + s_checked[20] + ">" + ConditionStates.StateString(20) + "</option>";
                    sRet += "<option value=\"21\"" + s_checked[21] + ">" + ConditionStates.StateString(21) + "</option>";
                    sRet += "<option value=\"22\"" + s_checked[22] + ">" + ConditionStates.StateString(22) + "</option>";
                    sRet += "<option value=\"23\"" + s_checked[23] + ">" + ConditionStates.StateString(23) + "</option>";
                    sRet += "<option value=\"24\"" + s_checked[24] + ">" + ConditionStates.StateString(24) + "</option>";
                    sRet += "<option value=\"25\"" + s_checked[25] + ">" + ConditionStates.StateString(25) + "</option>";
                    sRet += "<option value=\"26\"" + s_checked[26] + ">" + ConditionStates.StateString(26) + "</option>";
                    sRet += "<option value=\"27\"" + s_checked[27] + ">" + ConditionStates.StateString(27) + "</option>";
                    sRet += "<option value=\"28\"" + s_checked[28] + ">" + ConditionStates.StateString(28) + "</option>";
                    sRet += "</select>";
                    sRet += "</td><td>";
                    // The one "minutes" text box holds a temperature, a humidity or a time offset,
                    // depending on the selected code.
                    sRet += "Temperature (degrees)<br>";
                    sRet += "Humidity (percent)<br>";
                    sRet += "Offset (hours:minutes)<br>";
                    sRet += "<input type=text name=\"minutes\" value=\"" + WebUtility.HtmlEncode(s_level) + "\" />";
                    sRet += "</td></tr>";
                    sRet += "</table>";
                    sRet += "</div>";
                    return sRet;
                }
            }
            /// <summary>
            /// Same summary format as the other classes: node name, condition text and encoded
            /// value text.
            /// </summary>
            internal static string FormattedHTML(Dictionary<string, string> data)
            {
                string s;
                data.TryGetValue("device", out s);
                string d;
                data.TryGetValue("state", out d);
                string m;
                data.TryGetValue("minutes", out m);
                int state = 0;
                int.TryParse(d, out state);

                ISYCommon.node n = m_isy_info.FindNode(s);
                return "Device: " + n.FullName + " " + ConditionStates.StateString(state) + " " + WebUtility.HtmlEncode(m);
            }
        }

    }
}
