/*
 * Builds and handles an HTML form that lists each primary thermostat as a table row, with
 * drop-down lists for operating mode, fan mode and cool and heat setpoints, plus a Save button.
 * GenPage reads every value from HSPI.ThermostatStatus by thermostat index. It gives each control
 * a name that ends in ":" and that index. PagePut parses the posted form into the shared pairs and
 * num_pairs fields and finds the index from the clicked "Save:" button. It gathers the four
 * matching fields and calls HSPI.SetThermostat only when all four arrived. Every path through
 * PagePut ends by returning a freshly generated page.
 */
using System;
using System.Collections.Generic;
using Scheduler;
using ISYCommon;

namespace HSPI_ISYINSTEON
{
    class ThermostatWebPage
    {
        /// <summary>
        /// Log codes OR a module bit with a level: ERROR = 256 | 1 = 257 and DEBUG1 = 256 | 5 =
        /// 261.
        /// </summary>
        static uint ERROR = (uint)ISYCommon.LOG_MODULE.HSPI | (uint)ISYCommon.LOG_LEVELS.ERROR;
        static uint DEBUG1 = (uint)ISYCommon.LOG_MODULE.HSPI | (uint)ISYCommon.LOG_LEVELS.DEBUG1;

        /// <summary>
        /// Written into the hidden ref_page field of the form.
        /// </summary>
        public string link;
        public string linktext;
        public string page_title;
        /// <summary>
        /// Number of valid entries in pairs as set by GetFormData in PagePut; the loops there stop
        /// at this count, not at pairs.Length.
        /// </summary>
        public long num_pairs;
        public string isy_url;
        /// <summary>
        /// PagePut passes this by ref to GetFormData; GenPage replaces it with a new 20-entry array
        /// before returning.
        /// </summary>
        public Pair[] pairs;

        /// <summary>
        /// Linear search of the first cnt entries that returns the Value of the first Name equal to
        /// key, or "" when none matches; cnt must not exceed tpair.Length.
        /// </summary>
        private string ParsePairs(string key, long cnt, Pair[] tpair)
        {
            for (int c = 0; c < cnt; c++)
            {
                if (tpair[c].Name == key)
                    return tpair[c].Value;
            }
            return "";
        }

        /// <summary>
        /// Builds one nine-cell table row. Header rows use style tablerowodd and bold the first
        /// eight cells. Data rows use tableroweven and leave their text plain.
        /// </summary>
        string Row(bool header, string col1, string col2, string col3, string col4, string col5, string col6, string col7, string col8, string col9)
        {
            string @out = "";

            string cstyle = "tableroweven";
            string tab_start = "";
            string tab_end = "";

            if (header)
            {
                cstyle = "tablerowodd";
                tab_start = "<b>";
                tab_end = "</b>";
            }

            @out += "<tr>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col1 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col2 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col3 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col4 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col5 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col6 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col7 + tab_end;
            @out += "</td>";
            @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
            @out += tab_start + col8 + tab_end;
            @out += "</td>";

            // The ninth column carries the Save button on data rows; a header row still emits an
            // empty cell there so both kinds of row have nine cells.
            if (!header)
            {
                @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
                @out += col9;
                @out += "</td>";
            }
            else
            {
                @out += HTMLPublic.HTML_StartCell(cstyle, 1, 2, true);
                @out += "</td>";
            }
            @out += "</tr>\r\n";
            return @out;
        }

        /// <summary>
        /// A single cell headed by title; it passes 9 where each Row cell passes 1, matching Row's
        /// nine columns.
        /// </summary>
        string Header(string title)
        {
            string @out = "";
            @out += "<tr>";
            @out += HTMLPublic.HTML_StartCell("tableheader", 9, 0, true);
            @out += title;
            @out += "</td>";
            @out += "</tr>\r\n";
            return @out;
        }

        /// <summary>
        /// The option value sent back is the dictionary key, but the preselected option is the one
        /// whose display text equals sel. Callers must therefore pass text in display form, and if
        /// nothing matches, no option is marked selected.
        /// </summary>
        string MakeSelectionList(string name, Dictionary<string, string> list, string sel)
        {
            string @out = "";

            @out = "<select name=\"" + name + "\">";

            foreach (KeyValuePair<string, string> choice in list)
            {
                if (choice.Value == sel)
                {
                    @out = @out + "<option value=\"" + choice.Key + "\" selected=\"selected\">" + choice.Value + "</option>";
                }
                else
                {
                    @out = @out + "<option value=\"" + choice.Key + "\">" + choice.Value + "</option>";
                }
            }
            @out = @out + "</select>";
            return @out;
        }

        public string GenPage(ref string lnk)
        {

            long count = 0;
            int icnt = 20;
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Entered GenPage for Thermostat.");

            // get the variables
            if (lnk != "")
            {
                // Splitting on '=' gives one more piece than there are '=' signs, so "a=1&b=2"
                // gives 3 and the array gets 4 slots.
                int max_pairs = lnk.Split('=').Length;
                if (lnk.Contains("="))
                {
                    Pair[] form_pairs = new Pair[max_pairs + 1];
                    HTMLPublic.GetFormData(ref lnk, ref count, ref form_pairs);
                }
            }

            // Copies the controller address from HSPI into the public isy_url field.
            isy_url = HSPI.ISYIPAddr;

            string @out;
            @out = "";

            string combo;

            @out += HTMLPublic.HTML_StartForm("");
            @out += HTMLPublic.AddHidden("ref_page", link);
            @out += "<input type=\"hidden\" name=\"pageindex\" value=\"0\">";
            @out += HTMLPublic.HTML_StartTable(0, 0, 80, 0);
            @out += Header("ISYInsteon Thermostat Status");
            @out += Row(true, "Thermostat", "Operating Mode", "Fan Mode", "Temperature", "Humidity", "Cool Setpoint", "Heat Setpoint", "System Status", "");
            int lp = 0;
            // Walks every thermostat index but only shows those whose "primary" status is "true".
            // Skipped indices still advance lp, so control names carry the device index, not the
            // row position.
            while (lp < HSPI.ThermostatCount())
            {
                if (HSPI.ThermostatStatus(lp, "primary") == "true")
                {

                    // These starting values are overwritten below, because int.TryParse sets its
                    // out value to 0 when parsing fails.
                    int csp = 50;
                    int hsp = 50;
                    string units;

                    // Operating Modes

                    Dictionary<string, string> modes = new Dictionary<string, string>();
                    // The keys "0" to "7" are what the browser posts back as mode, and PagePut
                    // parses them to an int.
                    modes.Add("0", "Off");
                    modes.Add("1", "Heat");
                    modes.Add("2", "Cool");
                    modes.Add("3", "Auto");
                    modes.Add("4", "Fan On");
                    modes.Add("5", "Prgm Auto");
                    modes.Add("6", "Prgm Heat");
                    modes.Add("7", "Prgm Cool");
                    combo = MakeSelectionList("mode:" + lp.ToString(), modes, HSPI.ThermostatStatus(lp, "mode"));
                    modes.Clear();
                    units = HSPI.ThermostatStatus(lp, "units");
                    int.TryParse(HSPI.ThermostatStatus(lp, "coolsp"), out csp);
                    int.TryParse(HSPI.ThermostatStatus(lp, "heatsp"), out hsp);

                    // Both setpoints above 45 select the 50–95 list, otherwise 9–45 is used. For
                    // example, cool 76 and heat 68 give 50–95, while cool 24, or an unparsable
                    // value read as 0, gives 9–45.
                    if (csp > 45 && hsp > 45)
                    {
                        for (int ilp = 50; ilp <= 95; ilp++)
                        {
                            modes.Add(ilp.ToString(), ilp.ToString() + "&deg;");
                        }
                    }
                    else
                    {
                        for (int ilp = 9; ilp <= 45; ilp++)
                        {
                            modes.Add(ilp.ToString(), ilp.ToString() + "&deg;");
                        }
                    }

                    // "&deg;" is appended so the status matches the option text. Cool setpoint
                    // "72" selects "72&deg;", while a value outside the built range, such as 96,
                    // selects nothing.
                    string coolsp = MakeSelectionList("coolsp:" + lp.ToString(), modes, HSPI.ThermostatStatus(lp, "coolsp") + "&deg;");
                    modes.Clear();

                    // The heat list is rebuilt with the same range test, because the dictionary
                    // was cleared after the cool list was made.
                    if (csp > 45 && hsp > 45)
                    {
                        for (int ilp = 50; ilp <= 95; ilp++)
                        {
                            modes.Add(ilp.ToString(), ilp.ToString() + "&deg;");
                        }
                    }
                    else
                    {
                        for (int ilp = 9; ilp <= 45; ilp++)
                        {
                            modes.Add(ilp.ToString(), ilp.ToString() + "&deg;");
                        }
                    }

                    string heatsp = MakeSelectionList("heatsp:" + lp.ToString(), modes, HSPI.ThermostatStatus(lp, "heatsp") + "&deg;");
                    modes.Clear();
                    // Fan options post "8" for Auto and "7" for On, and PagePut reads the posted
                    // key as fanmode.
                    modes.Add("8", "Auto");
                    modes.Add("7", "On");

                    string fans = MakeSelectionList("fanmode:" + lp.ToString(), modes, HSPI.ThermostatStatus(lp, "fanmode"));
                    // Each thermostat gets its own submit button named "Save:" plus its index. A
                    // browser posts only the clicked submit button, which is how PagePut tells
                    // which thermostat to update.
                    string save = "<input class=\"formbutton\" type=\"submit\" name=\"Save:" + lp.ToString() + "\" value=\"Save\" />";

                    // Argument order must follow the header row built above so each value lands
                    // under its heading.
                    @out += Row(false,
                        HSPI.ThermostatStatus(lp, "name"),                  // Thermstat Name
                        combo,                                              // Modes
                        fans,                                               // Fan Modes
                        HSPI.ThermostatStatus(lp, "temp"),                  // Temperature
                        HSPI.ThermostatStatus(lp, "humidity"),              // Humidity
                        coolsp,                                             // Cool setpoints
                        heatsp,                                             // Heat setpoints
                        HSPI.ThermostatStatus(lp, "state"),                 // System Status
                        save                                                // Save buttons
                        );
                }
                lp++;
            }
            @out += "</table>\r\n";
            @out += "</form>\r\n";

            // Resets pairs to 20 empty entries once the page has been generated.
            pairs = new Pair[icnt];
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Leaving GenPage for Thermostats.");
            return @out;
        }

        /// <summary>
        /// On a form-parsing exception it logs the error and returns the regenerated page without
        /// changing any thermostat.
        /// </summary>
        public string PagePut(ref string data)
        {
            // -1 means no Save button name was found in the post.
            int dev = -1;
            int mode = 0;
            int fanmode = 0;
            int csp = 0;
            int hsp = 0;
            int cnt = 0;
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Enter Thermostat PagePut");

            //Retrieve data values form incoming string
            try
            {
                HTMLPublic.GetFormData(ref data, ref num_pairs, ref pairs);
            }
            catch (Exception ex)
            {
                ISYCommon.isy_logger.WriteEntry(ERROR, "ISY Thermostat Control: Failed to read form data. " + ex.Message);
                return GenPage(ref data);
            }

            if (num_pairs > 0)
            {
                // first get the device
                for (int lp = 0; lp < num_pairs; lp++)
                {
                    // Every such name starts with "Save:", so Split(':') always yields an element
                    // at index 1; if several are present, the last one found wins.
                    if (pairs[lp].Name.StartsWith("Save:"))
                    {
                        int.TryParse(pairs[lp].Name.Split(':')[1], out dev);
                    }
                }

                // now get preset values
                for (int lp = 0; lp < num_pairs; lp++)
                {

                    // Only fields whose names end in the saved index are taken, and fields for
                    // other thermostats are ignored. The else-if chain counts each pair at most
                    // once.
                    if (pairs[lp].Name == "mode:" + dev.ToString())
                    {
                        int.TryParse(pairs[lp].Value, out mode);
                        cnt++;   // data show come across
                    }
                    else
                    {
                        if (pairs[lp].Name == "coolsp:" + dev.ToString())
                        {
                            int.TryParse(pairs[lp].Value, out csp);
                            cnt++;   // data show come across
                        }
                        else
                        {
                            if (pairs[lp].Name == "heatsp:" + dev.ToString())
                            {
                                int.TryParse(pairs[lp].Value, out hsp);
                                cnt++;   // data show come across
                            }
                            else
                            {
                                if (pairs[lp].Name == "fanmode:" + dev.ToString())
                                {
                                    int.TryParse(pairs[lp].Value, out fanmode);
                                    cnt++;   // data show come across
                                }
                            }
                        }
                    }
                }
                // An update needs both a found index and exactly four matched fields. For example,
                // "Save:2" with mode:2, coolsp:2, heatsp:2 and fanmode:2 gives cnt 4 and calls
                // SetThermostat(2, …). A repeated field would make cnt 5 and skip the update.
                if (dev != -1 && cnt == 4)
                {
                    try
                    {
                        // A failure here is only logged, and the page is still regenerated below.
                        HSPI.SetThermostat(dev, mode, fanmode, csp, hsp);  // update the thermostat data from the stored array
                    }
                    catch (Exception ex)
                    {
                        ISYCommon.isy_logger.WriteEntry(ERROR, "ISY Thermostat Control: Failed to update thermostat " + dev.ToString() + ". " + ex.Message);
                    }
                }
                else
                {
                    ISYCommon.isy_logger.WriteEntry(ERROR, "Web form parsing failure.");
                }
            }
            else
            {
                ISYCommon.isy_logger.WriteEntry(ERROR, "ISY Thermostat Control: Invalid form data.");
            }

            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Leaving Thermostat PagePut");
            // The page is rebuilt by reading the thermostat status again after the update attempt.
            return GenPage(ref data);

        }
    }
}
