/*
 * Renders the plug-in's settings form as one HTML string and applies what the user submits from
 * it. GenPage reads the public fields, which name=value pairs in its argument can overwrite. It
 * lists the event-type message filter checkboxes and a device table sorted with name_compare.
 * PagePut turns the posted form into Pair entries and acts on each pair name. When Save was
 * pressed it writes the settings to isy_settings.ini and tells HSPI about changed values, and it
 * can also store the sort order and apply the device filter. It then calls GenPage with the same
 * data to rebuild the page. The two methods share sort_by and the pairs array: GenPage sets the
 * array's size, and PagePut passes it to HTMLPublic.GetFormData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Permissions;
using Scheduler;
using Microsoft.VisualBasic;

namespace HSPI_ISYINSTEON
{
    /// <summary>
    /// Holds the form values between requests: PagePut changes sort_by directly, and GenPage reads
    /// sort_by and the other string fields each time it renders.
    /// </summary>
    class configWebPage     // Creates and handles the plug-in configuration web page
    {
        /// <summary>
        /// Passed as the first argument of the logger's WriteEntry for the entry and exit traces in
        /// this class; DEBUG2 is used only for the pair-count trace in PagePut.
        /// </summary>
        private static uint DEBUG1 = 261u;
        private static uint DEBUG2 = 262u;
        /// <summary>
        /// link is written into the form as the hidden ref_page value, so the submitted form
        /// carries it back.
        /// </summary>
        public string link;
        public string linktext;
        public string page_title;
        /// <summary>
        /// These string fields seed the form inputs; checkbox-style fields hold "yes" or something
        /// else, and the select-style fields hold the numeric option value as text.
        /// </summary>
        public string ip_address = "";
        public string username = "admin";
        public string password = "admin";
        public string delimiter = "";
        public string parse = "no";
        public string scenes = "yes";
        public string log_level = "1";
        public string type_names = "no";
        public string location = "0";
        public string location2 = "0";
        public string sort_by = "0";
        public string auto_add = "yes";
        public string user_location = "";
        public string user_location2 = "";
        /// <summary>
        /// Maps each display column to a node field index, so column 0 shows field 6 (the enabled
        /// checkbox) and columns 1 to 6 show fields 0 to 5. The header buttons and the row cells
        /// both use it, so the two stay aligned.
        /// </summary>
        public int[] order = new int[] {6, 0, 1, 2, 3, 4, 5};
        /// <summary>
        /// Filled by HTMLPublic.GetFormData in PagePut and used as the loop bound over pairs.
        /// </summary>
        public long num_pairs;
        /// <summary>
        /// GenPage allocates this array with one slot per expected form field, and PagePut hands it
        /// to GetFormData to receive the next submission.
        /// </summary>
        public Pair[] pairs;
        /// <summary>
        /// Returns the value of the first pair whose Name equals key exactly, looking only at the
        /// first cnt entries. If the key is absent it returns "", so an unchecked checkbox or a
        /// missing field clears the matching field in GenPage.
        /// </summary>
        public string ParsePairs(string key, long cnt, Pair[] tpair)
        {
            long idx;
            // Linear scan, so with duplicate names the earliest pair wins.
            for (idx = 0; idx < cnt; idx++)
            {
                if (tpair[idx].Name == key) return tpair[idx].Value;
            }
            return "";
        }

        /// <summary>
        /// Builds a submit button whose name tells PagePut which sort column was clicked. The name
        /// and value go into the markup unencoded; the callers here pass only the fixed cmds and
        /// cmds_val strings.
        /// </summary>
        private string ButtonLine(string name, string value)
        {
            string res;
            res = "<input class=\"formbutton\" type=\"submit\" name=\"" + name + "\" value=\"" + value + "\"></input>";
            return res;
        }

        /// <summary>
        /// Builds the whole form: connection and option fields, the message filter grid, then the
        /// device table with sort buttons and the Apply Filter button. It ends by resizing pairs to
        /// match the number of fields it emitted.
        /// </summary>
        public string GenPage(ref string lnk)
        {
            string sPage;
            // Reused later to hold the parsed sort column index that is passed to name_compare.
            int eventNum = 0;
            ISYCommon.isy.EventTypes eventType;
            long cnt = 0;
            // Counts expected form fields for sizing pairs: a base of 20 plus one for each message
            // filter checkbox and one for each device row.
            int pairCount = 20;
            int i;
            Pair[] tpair;
            string[] cmds;
            string[] cmds_val;
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Entered GenPage for Configuration");
            // An empty lnk leaves every field at its stored value; otherwise the submitted values
            // replace them before rendering.
            if (lnk != "")
            {
                // Counts the pieces produced by splitting on '='; "a=1&b=2" gives 3 pieces, so at
                // least one slot per '=' is available.
                i = lnk.Split(Strings.Chr(61)).Length;
                if (lnk.Contains("="))
                {
                    // Sized i + 1, so the example above gets 4 slots and GetFormData has room for
                    // every pair plus one spare.
                    tpair = new Pair[i + 1];
                    // GetFormData fills tpair and sets cnt to the number of pairs found; only
                    // those cnt entries are searched below.
                    HTMLPublic.GetFormData(ref lnk, ref cnt, ref tpair);
                    // Every listed field is overwritten, even when absent from the submission, in
                    // which case it becomes "" (see ParsePairs).
                    username = ParsePairs("username", cnt, tpair);
                    password = ParsePairs("password", cnt, tpair);
                    ip_address = ParsePairs("ip_address", cnt, tpair);
                    delimiter = ParsePairs("loc_delim", cnt, tpair);
                    parse = ParsePairs("parse_location", cnt, tpair);
                    log_level = ParsePairs("log_level", cnt, tpair);
                    type_names = ParsePairs("type_names", cnt, tpair);
                    scenes = ParsePairs("scene_status", cnt, tpair);
                    location = ParsePairs("location", cnt, tpair);
                    location2 = ParsePairs("location2", cnt, tpair);
                    auto_add = ParsePairs("auto_add", cnt, tpair);
                    user_location = ParsePairs("user_location", cnt, tpair);
                    user_location2 = ParsePairs("user_location2", cnt, tpair);
                }
            }
            // Always show the current ISY address regardless of the submitted form data
            ip_address = HSPI.ISYIPAddr;
            // The form's markup is built by plain string concatenation in display order, so moving
            // a block here moves it on the page.
            sPage = HTMLPublic.HTML_StartForm("");
            // Echoes link back as ref_page so the posted form identifies the page it came from.
            sPage = sPage + HTMLPublic.AddHidden("ref_page", link);
            sPage = sPage + "<input type=\"hidden\" name=\"pageindex\" value=\"0\">";
            sPage = sPage + HTMLPublic.HTML_StartTable(0, 0, 90, 0);
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerow", 1, 2);
            sPage = sPage + HTMLPublic.HTML_StartTable(0, 0, 40, 0);
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableheader", 2, 0);
            sPage = sPage + "Plug-in For Universal Devices Insteon ISY - Configuration";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "Enter IP Address:";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            // Text values are HTML-encoded before going into the value attribute, so a quote or
            // angle bracket in a setting cannot end the attribute early.
            sPage = sPage + "<input type=text name=\"ip_address\" value=\"" + WebUtility.HtmlEncode(ip_address) + "\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "Username:";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "<input type=text name=\"username\" value=\"" + WebUtility.HtmlEncode(username) + "\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "Password:";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "<input type=password name=\"password\" value=\"" + WebUtility.HtmlEncode(password) + "\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 2, 2);
            // The checkbox is checked only when auto_add equals "yes" ignoring case. Any other
            // value, including "" after an unchecked submission, renders it unchecked.
            if (auto_add.Equals("yes", StringComparison.CurrentCultureIgnoreCase))
                sPage = sPage + "<input type=checkbox name=\"auto_add\" value=\"yes\" checked></input>";
            else
                sPage = sPage + "<input type=checkbox name=\"auto_add\" value=\"yes\"></input>";
            sPage = sPage + "Automatically add new devices to HomeSeer";
            sPage = sPage + "</td>";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 2, 2);
            if (type_names.Equals("yes", StringComparison.CurrentCultureIgnoreCase))
                sPage = sPage + "<input type=checkbox name=\"type_names\" value=\"yes\" checked></input>";
            else
                sPage = sPage + "<input type=checkbox name=\"type_names\" value=\"yes\"></input>";
            sPage = sPage + "Display Insteon Type Descriptions";
            sPage = sPage + "</td>";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 2, 2);
            sPage = sPage + "Split Location/Name from ISY name using character ";
            // maxlength 1 limits the delimiter to one character in the browser; PagePut stores
            // whatever value is posted as location_delimiter.
            sPage = sPage + "<input type=text name=\"loc_delim\" size=\"1\" maxlength=\"1\" value=\"" + WebUtility.HtmlEncode(delimiter) + "\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "Set HomeSeer Location to:";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "<select name=\"location\">";
            // Exactly one option is marked selected, chosen by the stored value "0" to "4". Any
            // other value matches no case and adds no options.
            switch (location)
            {
                case "0":
                    sPage = sPage + "<option value=\"0\" selected=\"selected\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "1":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\" selected=\"selected\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "2":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\" selected=\"selected\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "3":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\" selected=\"selected\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "4":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\" selected=\"selected\">User Defined</option>";
                    break;
            }
            // The free-text location box sits next to the select; PagePut saves it as
            // user_location, separate from the select value saved as location.
            sPage = sPage + "<input type=text name=\"user_location\" value=\"" + WebUtility.HtmlEncode(user_location) + "\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "Set HomeSeer Location2 to:";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "<select name=\"location2\">";
            switch (location2)
            {
                case "0":
                    sPage = sPage + "<option value=\"0\" selected=\"selected\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "1":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\" selected=\"selected\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "2":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\" selected=\"selected\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "3":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\" selected=\"selected\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\">User Defined</option>";
                    break;
                case "4":
                    sPage = sPage + "<option value=\"0\">Do Not Set</option>";
                    sPage = sPage + "<option value=\"1\">Folder</option>";
                    sPage = sPage + "<option value=\"2\">Parent Folder</option>";
                    sPage = sPage + "<option value=\"3\">Parse From Name</option>";
                    sPage = sPage + "<option value=\"4\" selected=\"selected\">User Defined</option>";
                    break;
            }
            sPage = sPage + "</select>";
            sPage = sPage + "<input type=text name=\"user_location2\" value=\"" + WebUtility.HtmlEncode(user_location2) + "\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "ISY Insteon Plug-in Logging Level:";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "<select name=\"log_level\">";
            // Marks the current logging level as selected in the list. Cases "1" to "7" list
            // levels 1 to 7, and only case "0" and the default also list level 0.
            switch (log_level)
            {
                case "0":
                    sPage = sPage + "<option value=\"0\" selected=\"selected\">None</option>";
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "1":
                    sPage = sPage + "<option value=\"1\" selected=\"selected\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "2":
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\" selected=\"selected\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "3":
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\" selected=\"selected\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "4":
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\" selected=\"selected\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "5":
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\" selected=\"selected\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "6":
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\" selected=\"selected\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
                case "7":
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\" selected=\"selected\">ALL</option>";
                    break;
                // Reached for any log_level outside "0" to "7", such as "" after a submission
                // without that field; all levels are listed and none is marked selected.
                default:
                    sPage = sPage + "<option value=\"0\">None</option>";
                    sPage = sPage + "<option value=\"1\">Errors</option>";
                    sPage = sPage + "<option value=\"2\">Warnings</option>";
                    sPage = sPage + "<option value=\"3\">Status</option>";
                    sPage = sPage + "<option value=\"4\">Notices</option>";
                    sPage = sPage + "<option value=\"5\">Debug</option>";
                    sPage = sPage + "<option value=\"6\">Verbose Debug</option>";
                    sPage = sPage + "<option value=\"7\">ALL</option>";
                    break;
            }
            sPage = sPage + "</select>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 1);
            // The submit name "button" is what PagePut checks for to set setbutton and save the
            // settings.
            sPage = sPage + "<input class=\"formbutton\" type=\"submit\" name=\"button\" ";
            sPage = sPage + "value=\"Save\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "<nbsp;>";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 1);
            sPage = sPage + "<nbsp;>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "Use only to update HomeSeer device<br>";
            sPage = sPage + "records with current ISY data.";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 1);
            sPage = sPage + "<input class=\"formbutton\" type=\"submit\" ";
            // The name HSUpdate makes PagePut call HSPI.ResetDeviceInfo while it reads the pairs.
            sPage = sPage + "name=\"HSUpdate\" value=\"Update Device Types\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "Search for and remove duplicate<br>";
            sPage = sPage + "devices.";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 1);
            sPage = sPage + "<input class=\"formbutton\" type=\"submit\" ";
            // The name Duplicates makes PagePut call HSPI.FindDuplicates while it reads the pairs.
            sPage = sPage + "name=\"Duplicates\" value=\"Remove Duplicates\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "</table>\r\n";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "</table>\r\n";
            sPage = sPage + "<p>\n";
            sPage = sPage + HTMLPublic.HTML_StartTable(1, 0, 40, 0);
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableheader", 7, 0);
            sPage = sPage + "Plug-in For Universal Devices Insteon ISY - Status Message Filter";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
            sPage = sPage + "<table border=0 cellspacing=0><tr>";
            // Emits one checkbox per event type up to numeric value 39. The checkbox names MF-n
            // use the same numbers PagePut turns back into mess_flags indexes 0 to 39.
            for (eventType = ISYCommon.isy.EventTypes.NONE; (int)eventType <= 39; eventType++)
            {
                i = (int)eventType;
                // Closes the current row and opens a new one whenever the type's number is a
                // multiple of 5, giving rows of five. For 0 this puts an empty row first.
                if ((i % 5) == 0) sPage = sPage + "</tr><tr>";
                sPage = sPage + "<td style=white-space:nowrap><input type=checkbox name=\"MF-" + i.ToString() + "\"  value=\"1\"";
                // Each box is pre-checked from HSPI's current filter state for that event type,
                // not from the submitted form.
                if (HSPI.MessageFilter(eventType)) sPage = sPage + " checked=\"yes\"";
                sPage = sPage + "></input> ";
                sPage = sPage + ISYCommon.isy.EventMessageName(eventType);
                sPage = sPage + "</td>";
                // One pairs slot per checkbox; with 40 types and 10 devices pairCount ends at 20 +
                // 40 + 10 = 70.
                pairCount = pairCount + 1;
            }
            sPage = sPage + "</tr></table>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "</table>\r\n";
            sPage = sPage + "<p>\n";
            // Both arrays are indexed by node field number, so cmds[k] names the button that sorts
            // on field k and cmds_val[k] is its label. Field 6, the enabled flag, has a blank
            // label.
            cmds = new string[] {"sort_by_name", "sort_by_parent", "sort_by_folder", "sort_by_location", "sort_by_id", "sort_by_type", "sort_by_enabled"};
            cmds_val = new string[] {"Name", "Parent", "Folder", "Location", "ID", "Type", "&nbsp;"};
            sPage = sPage + HTMLPublic.HTML_StartTable(1, 0, 40, 0);
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableheader", 7, 0);
            sPage = sPage + "Plug-in For Universal Devices Insteon ISY - Device Filter";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "<tr>";
            // Header buttons follow the order mapping, so the first column's button is
            // sort_by_enabled.
            for (i = 0; i <= 6; i++)
            {
                if (i == 0)
                    sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 0);
                else
                    sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
                // Clicking a header posts that button's name, which PagePut turns into the
                // matching sort_by digit.
                sPage = sPage + ButtonLine(cmds[order[i]], cmds_val[order[i]]);
                sPage = sPage + "</td>";
            }
            sPage = sPage + "</tr>\r\n";
            // Each entry is cast to string[] below, and the code reads fields 0 to 6 of each.
            ArrayList devList = HSPI.NodeList();
            try
            {
                // sort_by is a digit string set by PagePut; parsing it gives the field index
                // name_compare sorts on.
                eventNum = int.Parse(sort_by);
            }
            catch
            {
                // A non-numeric sort_by is logged and replaced by 0, which sorts by the first
                // field (the Name column).
                ISYCommon.isy_logger.WriteEntry("sort_by invalid: " + sort_by);
                eventNum = 0;
            }
            // Sorts the list in place with a case-insensitive comparison on the chosen field.
            devList.Sort(new name_compare(eventNum));
            foreach (string[] node in devList)
            {
                sPage = sPage + "<tr>";
                for (i = 0; i <= 6; i++)
                {
                    if (i == 0)
                        sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 2);
                    else
                        sPage = sPage + HTMLPublic.HTML_StartCell("tablerowodd", 1, 0);
                    // Field 6 is shown as a checkbox instead of text; every other field is written
                    // into the cell as-is.
                    if (order[i] == 6)
                    {
                        // The checkbox name is DF- plus field 4 (the ID column), which PagePut
                        // strips back off to pass to HSPI.EnableDevice.
                        if (node[6].Equals("True", StringComparison.CurrentCultureIgnoreCase))
                            sPage = sPage + "<input type=checkbox name=\"DF-" + node[4] + "\" value=\"true\" checked=\"yes\"></input>";
                        else
                            sPage = sPage + "<input type=checkbox name=\"DF-" + node[4] + "\" value=\"true\"></input>";
                    }
                    else
                        sPage = sPage + node[order[i]];
                    sPage = sPage + "</td>";
                }
                sPage = sPage + "</tr>\r\n";
                // One expected form field per device row, for the DF- checkbox.
                pairCount = pairCount + 1;
            }
            sPage = sPage + "<tr>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "&nbsp;";
            sPage = sPage + "</td>";
            sPage = sPage + HTMLPublic.HTML_StartCell("tableroweven", 1, 2);
            sPage = sPage + "<input class=\"formbutton\" type=\"submit\" name=\"filter\" value=\"Apply Filter\"></input>";
            sPage = sPage + "</td>";
            sPage = sPage + "</tr>\r\n";
            sPage = sPage + "</table>\r\n";
            sPage = sPage + "</form>\r\n";
            // Replaces pairs with a new empty array sized for the fields just rendered, ready for
            // PagePut's next GetFormData call.
            pairs = new Pair[pairCount];
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Leaving GenPage for Configuration");
            return sPage;
        }

        /// <summary>
        /// Handles a posted form in two passes. First it reads every pair into locals and sort_by,
        /// running the Update and Duplicates actions at once. Then it applies Save, sort order and
        /// device filter, and returns a freshly rendered page.
        /// </summary>
        public string PagePut(ref string data)
        {
            object tmp;
            string loc = "", loc2 = "";
            // One flag per event type number 0 to 39. A flag stays 0 unless its MF- checkbox was
            // posted, and browsers omit unchecked boxes.
            int[] mess_flags = new int[40];
            short i;
            string username, password, ip_addr, log_lev, df_device;
            string loc_delim, user_loc, user_loc2;
            bool auto_addVar;
            string auto_add_old;
            string ip_old, username_old, password_old, delim_old;
            string log_old, parse_old, long_names_old, loc_old, loc2_old, user_loc_old, user_loc2_old;
            bool parse_name_loc, setbutton, setfilter, parse_type_names;
            // Captures sort_by before the pairs can change it; despite the name, this holds the
            // previous value and is compared after parsing.
            string sort_by_new = sort_by;
            string smf;

            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Enter PagePut");
            username = "";
            password = "";
            ip_addr = "";
            loc_delim = "";
            log_lev = "";
            // Location selects default to "0" when absent; text fields default to "".
            user_loc = "0";
            user_loc2 = "0";
            parse_name_loc = false;
            parse_type_names = false;
            setbutton = false;
            setfilter = false;
            auto_addVar = false;
            // All flags start at 0 so that, on Save, every type without a posted checkbox has its
            // filter turned off.
            for (i = 0; i < 40; i++)
                mess_flags[i] = 0;
            // Fills pairs and num_pairs from the posted data; if there are no pairs, nothing is
            // saved and the page is simply re-rendered.
            HTMLPublic.GetFormData(ref data, ref num_pairs, ref pairs);
            ISYCommon.isy_logger.WriteEntry(DEBUG2, "PagePut: # pairs = " + num_pairs.ToString());
            if (num_pairs > 0)
            {
                // The chain of checks runs in form order, and a later pair with the same name
                // overwrites an earlier value.
                for (i = 0; i < num_pairs; i++)
                {
                    // Each name matches exactly one branch. Action buttons (HSUpdate, Duplicates)
                    // run their HSPI call right here, before any Save handling below.
                    if (pairs[i].Name == "username")
                        username = pairs[i].Value;
                    else if (pairs[i].Name == "password")
                        password = pairs[i].Value;
                    else if (pairs[i].Name == "ip_address")
                        ip_addr = pairs[i].Value;
                    else if (pairs[i].Name == "parse_location")
                    {
                        if (pairs[i].Value == "yes")
                            parse_name_loc = true;
                    }
                    else if (pairs[i].Name == "location")
                        user_loc = pairs[i].Value;
                    else if (pairs[i].Name == "location2")
                        user_loc2 = pairs[i].Value;
                    else if (pairs[i].Name == "type_names")
                    {
                        if (pairs[i].Value == "yes")
                            parse_type_names = true;
                    }
                    else if (pairs[i].Name == "auto_add")
                    {
                        if (pairs[i].Value == "yes")
                        {
                            auto_addVar = true;
                        }
                    }
                    else if (pairs[i].Name == "loc_delim")
                        loc_delim = pairs[i].Value;
                    else if (pairs[i].Name == "log_level")
                        log_lev = pairs[i].Value;
                    else if (pairs[i].Name == "button")
                        setbutton = true;
                    else if (pairs[i].Name == "filter")
                        setfilter = true;
                    else if (pairs[i].Name == "HSUpdate")
                        HSPI.ResetDeviceInfo();
                    else if (pairs[i].Name == "Duplicates")
                        HSPI.FindDuplicates();
                    else if (pairs[i].Name == "sort_by_name")
                        sort_by = "0";
                    else if (pairs[i].Name == "sort_by_parent")
                        sort_by = "1";
                    else if (pairs[i].Name == "sort_by_folder")
                        sort_by = "2";
                    else if (pairs[i].Name == "sort_by_location")
                        sort_by = "3";
                    else if (pairs[i].Name == "sort_by_id")
                        sort_by = "4";
                    else if (pairs[i].Name == "sort_by_type")
                        sort_by = "5";
                    else if (pairs[i].Name == "sort_by_enabled")
                        sort_by = "6";
                    else if (pairs[i].Name == "user_location")
                        loc = pairs[i].Value;
                    else if (pairs[i].Name == "user_location2")
                        loc2 = pairs[i].Value;
                    else if (pairs[i].Name.StartsWith("MF-"))
                    {
                        // "MF-12" splits on '-' into "MF" and "12", so index 12 is flagged.
                        smf = pairs[i].Name.Split(Strings.Chr(45))[1];
                        try
                        {
                            // A non-numeric part or a number outside 0 to 39 throws; the catch
                            // below logs it and the loop continues with the next pair.
                            mess_flags[int.Parse(smf)] = 1;
                        }
                        catch
                        {
                            ISYCommon.isy_logger.WriteEntry("Internal: parsing failed for " + pairs[i].Name + " index = " + smf);
                        }
                    }
                }
                // Only the Save button writes settings, and the previous values are read first so
                // the changes can be detected after they are overwritten.
                if (setbutton)
                {
                    // Defaults matter for the comparisons below: a missing auto_add counts as "1"
                    // (on) and missing locations as "0".
                    ip_old = HSPI.hs.GetINISetting("isy settings", "ip_address", "", "isy_settings.ini");
                    username_old = HSPI.hs.GetINISetting("isy settings", "username", "", "isy_settings.ini");
                    password_old = HSPI.hs.GetINISetting("isy settings", "password", "", "isy_settings.ini");
                    delim_old = HSPI.hs.GetINISetting("isy settings", "location_delimiter", "", "isy_settings.ini");
                    log_old = HSPI.hs.GetINISetting("isy settings", "logging", "", "isy_settings.ini");
                    parse_old = HSPI.hs.GetINISetting("isy settings", "location_parsing", "", "isy_settings.ini");
                    long_names_old = HSPI.hs.GetINISetting("isy settings", "long_names", "", "isy_settings.ini");
                    loc_old = HSPI.hs.GetINISetting("isy settings", "location", "0", "isy_settings.ini");
                    loc2_old = HSPI.hs.GetINISetting("isy settings", "location2", "0", "isy_settings.ini");
                    user_loc_old = HSPI.hs.GetINISetting("isy settings", "user_location", "", "isy_settings.ini");
                    user_loc2_old = HSPI.hs.GetINISetting("isy settings", "user_location2", "", "isy_settings.ini");
                    auto_add_old = HSPI.hs.GetINISetting("isy settings", "auto_add", "1", "isy_settings.ini");
                    // SaveINISetting takes its value by ref object, so each value is boxed into
                    // tmp before the call.
                    tmp = username;
                    HSPI.hs.SaveINISetting("isy settings", "username", ref tmp, "isy_settings.ini");
                    tmp = password;
                    HSPI.hs.SaveINISetting("isy settings", "password", ref tmp, "isy_settings.ini");
                    tmp = ip_addr;
                    HSPI.hs.SaveINISetting("isy settings", "ip_address", ref tmp, "isy_settings.ini");
                    // Checkbox flags are stored as "1" or "0", not the "yes" the form posts.
                    if (parse_name_loc)
                        tmp = "1";
                    else
                        tmp = "0";
                    HSPI.hs.SaveINISetting("isy settings", "location_parsing", ref tmp, "isy_settings.ini");
                    tmp = loc_delim;
                    HSPI.hs.SaveINISetting("isy settings", "location_delimiter", ref tmp, "isy_settings.ini");
                    if (auto_addVar)
                        tmp = "1";
                    else
                        tmp = "0";
                    HSPI.hs.SaveINISetting("isy settings", "auto_add", ref tmp, "isy_settings.ini");
                    if (parse_type_names)
                        tmp = "1";
                    else
                        tmp = "0";
                    HSPI.hs.SaveINISetting("isy settings", "long_names", ref tmp, "isy_settings.ini");
                    tmp = log_lev;
                    HSPI.hs.SaveINISetting("isy settings", "logging", ref tmp, "isy_settings.ini");
                    tmp = user_loc;
                    HSPI.hs.SaveINISetting("isy settings", "location", ref tmp, "isy_settings.ini");
                    tmp = user_loc2;
                    HSPI.hs.SaveINISetting("isy settings", "location2", ref tmp, "isy_settings.ini");
                    tmp = loc;
                    HSPI.hs.SaveINISetting("isy settings", "user_location", ref tmp, "isy_settings.ini");
                    tmp = loc2;
                    HSPI.hs.SaveINISetting("isy settings", "user_location2", ref tmp, "isy_settings.ini");
                    // A fixed Version value of "1" is written on every save.
                    tmp = "1";
                    HSPI.hs.SaveINISetting("isy settings", "Version", ref tmp, "isy_settings.ini");
                    // Pushes all 40 filter flags to HSPI, so unchecked event types are cleared,
                    // not left as they were.
                    for (i = 0; i < 40; i++)
                        HSPI.MessageFilter((ISYCommon.isy.EventTypes)i, mess_flags[i]);
                    // Restarts the ISY connection with the new values only when the address,
                    // username or password differs from what was stored.
                    if ((!(ip_old == ip_addr)) || (!(username_old == username)) || (!(password_old == password)))
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Calling start_isy()");
                        HSPI.start_isy(username, password, ip_addr, log_lev, true);
                    }
                    // Re-checks devices when the delimiter changed while name parsing is on, or
                    // whenever type names are enabled, even if that option did not change.
                    if ((loc_delim != delim_old && parse_name_loc) || parse_type_names)
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Re-Parsing for location info.");
                        HSPI.validate_devices(loc_delim);
                    }
                    // Acts only on a real change against the stored flag; if the stored value is
                    // neither "0" nor "1", neither branch runs.
                    if (auto_addVar && auto_add_old == "0")
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Turning on Auto Add.");
                        HSPI.AutoAddToHomeSeer = true;
                    }
                    else if (!auto_addVar && auto_add_old == "1")
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Turning off Auto Add.");
                        HSPI.AutoAddToHomeSeer = false;
                    }
                    // Compares the stored and new level as text and, when they differ, parses the
                    // new value into HSPI.DebugLevel.
                    if (log_old != log_lev)
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Setting new logging level.");
                        HSPI.DebugLevel = int.Parse(log_lev);
                    }
                    ISYCommon.isy_logger.WriteEntry(DEBUG1, "old_loc = " + loc_old + ", location = " + user_loc);
                    // Location fields in HSPI are updated only when the select value changed, not
                    // when only the free-text location changed.
                    if (user_loc != loc_old)
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Updating location fields.");
                        HSPI.Location = user_loc;
                        HSPI.UpdateLocation();
                    }
                    ISYCommon.isy_logger.WriteEntry(DEBUG1, "old_loc2 = " + loc2_old + ", location2 = " + user_loc2);
                    if (user_loc2 != loc2_old)
                    {
                        ISYCommon.isy_logger.WriteEntry(DEBUG1, "PagePut: Updating location 2 fields.");
                        HSPI.Location2 = user_loc2;
                        HSPI.UpdateLocation2();
                    }
                }
                // sort_by was already changed during parsing; it is stored only when a sort button
                // changed it, so GenPage's sort survives in the ini file.
                if (sort_by_new != sort_by)
                {
                    tmp = sort_by;
                    HSPI.hs.SaveINISetting("isy settings", "sort_by", ref tmp, "isy_settings.ini");
                }
                // Applying the filter first disables every device, then re-enables only those
                // whose DF- checkbox was posted, so unchecked devices end up disabled.
                if (setfilter)
                {
                    ISYCommon.isy_logger.WriteEntry(DEBUG1, "Filter ISY devices");
                    HSPI.DisableAllDevices();
                    if (num_pairs > 0)
                    {
                        for (i = 0; i < num_pairs - 1; i++)
                        {
                            if (pairs[i].Name.StartsWith("DF-"))
                            {
                                // Strips the "DF-" prefix to get back the ID that GenPage placed
                                // in the checkbox name.
                                df_device = pairs[i].Name.Substring(3);
                                HSPI.EnableDevice(df_device, pairs[i].Value);
                            }
                        }
                    }
                    // After the enable pass, device settings are written and devices re-checked
                    // with the delimiter from this submission, which is "" if the form had none.
                    HSPI.UpdateDeviceINI();
                    HSPI.validate_devices(loc_delim);
                }
            }
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Leaving PagePut");
            // Re-renders from the same data, so GenPage reloads its fields from this submission
            // and shows the new sort order.
            return GenPage(ref data);
        }
    }
    // compares a particular field in two arrays
    class name_compare : IComparer
    {
        /// <summary>
        /// Field index to compare; the parameterless constructor leaves it at 0.
        /// </summary>
        int index = 0;
        public name_compare()
        {
        }

        public name_compare(int i)
        {
            index = i;
        }

        /// <summary>
        /// Both arguments must be string[] rows with at least index + 1 fields, otherwise the cast
        /// or the indexing throws during the sort.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            string[] sx;
            string[] sy;
            sx = (string[])x;
            sy = (string[])y;
            // For the enabled column (index 6), rows with the same value are ordered by field 0.
            // For example, two "True" rows named "Lamp" and "hall" give "hall" first.
            if ((index == 6) && (sx[index] == sy[index]))
                return string.Compare(sx[0], sy[0], StringComparison.OrdinalIgnoreCase);
            // Ordinal comparison ignoring case compares case-folded characters directly, so the
            // order does not depend on the current culture.
            return string.Compare(sx[index], sy[index], StringComparison.OrdinalIgnoreCase);
        }
    }
}
