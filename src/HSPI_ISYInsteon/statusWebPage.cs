/*
 * Builds the plug-in's HTML status page and handles the form posts that page sends back. GenPage
 * assembles a single form holding one table, built row by row through Header and Row, with values
 * pulled from HSPI: version, device counts, thermostats, weather, energy, settings and queue
 * backlogs. PagePut hands the posted data to HTMLPublic.GetFormData, resyncs or toggles pause
 * depending on which submit names appear in the raw data, then rebuilds the page by calling
 * GenPage. The buttons GenPage renders are named "pause" and "resync", and PagePut searches for
 * exactly those names, so renaming one side breaks the other.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Threading;
using HomeSeerAPI;

namespace HSPI_ISYINSTEON
{
    /// <summary>
    /// Holds the page state between calls: link and isy_url are written into the markup, and
    /// pairs/num_pairs are passed by reference to GetFormData on each post.
    /// </summary>
    public class statusWebPage
    {
        /// <summary>
        /// Log level passed as the first argument of WriteEntry for the entry and exit traces of
        /// GenPage and PagePut.
        /// </summary>
        private static uint DEBUG1 = 261;

        /// <summary>
        /// Written into the hidden "ref_page" form field, so a post carries it back.
        /// </summary>
        public string link;
        public string linktext;
        public string page_title;
        public Int64 num_pairs;
        /// <summary>
        /// Overwritten from HSPI.ISYIPAddr on every GenPage call and used to build the admin
        /// console address.
        /// </summary>
        public string isy_url;
        /// <summary>
        /// Replaced at the end of every GenPage call with an array of L (20) empty slots, then
        /// passed by reference to GetFormData in PagePut.
        /// </summary>
        public Pair[] pairs;

        /// <summary>
        /// Linear search over the first cnt entries that returns the Value of the first entry whose
        /// Name equals key, or "" if none matches. cnt must not exceed tpair.Length, and those
        /// first cnt entries must be non-null. With duplicate names, only the earliest one is
        /// returned.
        /// </summary>
        public string ParsePairs(string key, Int64 cnt, Pair[] tpair)
        {
            int c;

            for (c = 0; c < cnt; c++)
            {
                if (tpair[c].Name == key)
                {
                    return (tpair[c].Value);
                }
            }
            return ("");
        }

        /// <summary>
        /// Returns one two-cell table row in the "tableroweven" style, ending in CRLF. Both cell
        /// contents are inserted unencoded, which is why callers can pass raw HTML such as buttons
        /// or "&amp;nbsp;".
        /// </summary>
        string Row(string col1, string col2)
        {
            string TableRow;

            TableRow = "";
            TableRow += "<tr>";
            TableRow += HTMLPublic.HTML_StartCell("tableroweven", 1, 2, true);
            TableRow += col1;
            TableRow += "</td>" + HTMLPublic.HTML_StartCell("tableroweven", 1, 2, true);
            TableRow += col2;
            TableRow += "</td>";
            TableRow += "</tr>\r\n";
            return TableRow;
        }

        /// <summary>
        /// Returns a one-cell row in the "tableheader" style that opens each section of the status
        /// table.
        /// </summary>
        string Header(string title)
        {
            string TableRow;

            TableRow = "";
            TableRow += "<tr>";
            TableRow += HTMLPublic.HTML_StartCell("tableheader", 2, 0, true);
            TableRow += title;
            TableRow += "</td>";
            TableRow += "</tr>\r\n";
            return TableRow;
        }

        /// <summary>
        /// Returns the whole status page as one HTML string. Most sections are optional: each is
        /// shown only when HSPI reports the matching hardware or data.
        /// </summary>
        public string GenPage(ref string lnk)
        {
            string s;
            Int64 L;
            Int64 npairs = 0;
            Pair[] tpairs;
            Int32 i;
            int cnt;

            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Entered GenPage for Status");

            // Size of the fresh pairs array created at the end of this method.
            L = 20;

            try
            {
                // Counts the "=" separated pieces to size the parse buffer. For example, "a=1&b=2"
                // splits into 3 pieces, giving 4 slots. An empty lnk, or one with no "=", skips
                // parsing.
                cnt = 0;
                if (lnk != "")
                {
                    if (lnk.Contains("="))
                    {
                        cnt = lnk.Split('=').Length;
                        tpairs = new Pair[cnt + 1];
                        HTMLPublic.GetFormData(ref lnk, ref npairs, ref tpairs);
                    }
                }
            }
            catch (Exception e)
            {
                // A parsing failure is only logged, and the page is still built.
                ISYCommon.isy_logger.WriteEntry("Failed because lnk is invalid." + e.Message);
            }

            isy_url = HSPI.ISYIPAddr;

            // Opens a form with an empty action, carrying the hidden ref_page and a pageindex
            // fixed at 0.
            s = HTMLPublic.HTML_StartForm("");

            s += HTMLPublic.AddHidden("ref_page", link);
            s += "<input type=\"hidden\" name=\"pageindex\" value=\"0\">";

            s += HTMLPublic.HTML_StartTable(0, 0, 40, 0);
            s += Header("Plug-in For Universal Devices Insteon ISY");
            s += Row("ISY Insteon:",
                     HSPI.VERSION + " Gold");
            s += Row("ISY:",
                     HSPI.Description());
            s += Row("ISY Firmware:",
                     HSPI.Firmware());
            s += Row("ISY Time:",
                     HSPI.ISYDateTime());
            s += Row("&nbsp;",
                     "&nbsp;");

            s += Header("ISY Insteon control");
            // Only the label of the pause button changes with the current state. The button is
            // named "pause" either way, so PagePut toggles the state whatever the label says.
            if (HSPI.Paused() == true)
            {
                s += Row("<input type=\"button\" class=\"formbutton\" style=\"width: 160px\"" +
                         "value=\"Plug-in Configuration\" onClick=\"location.href='hsisy_config'\"></input>",
                         "<input class=\"formbutton\" type=\"submit\" name=\"pause\" style=\"width: 160px\"" +
                         "value=\"Resume Plug-in\"></input>");
            }
            else
            {
                s += Row("<input type=\"button\" class=\"formbutton\" style=\"width: 160px\"" +
                         "value=\"Plug-in Configuration\" onClick=\"location.href='hsisy_config'\"></input>",
                         "<input class=\"formbutton\" type=\"submit\" name=\"pause\" style=\"width: 160px\"" +
                         "value=\"Pause Plug-in\"></input>");
            }
            s += Row("", "");
            s += Row("<input type=\"button\" class=\"formbutton\" style=\"width: 160px\"" +
                     "value=\"Launch Admin Console\" onClick=\"window.open('" +
                     "http://" +
                     isy_url +
                     "/admin', '_blank')\"></input>",
                     "<input class=\"formbutton\" type=\"submit\" name=\"resync\" style=\"width: 160px\"" +
                     "value=\"Resync with ISY\"></input>");

            Dictionary<string, int> stats;
            // The stats dictionary is read with fixed keys, and its indexer throws
            // KeyNotFoundException if HSPI leaves one out.
            stats = HSPI.GetDeviceStats();

            s += Header("Device statistics");
            s += Row("ISY Devices:",
                     stats["ISY Devices"].ToString());
            s += Row("Unique Devices:",
                     stats["Unique Devices"].ToString());
            // Pulls device types one at a time until HSPI returns a pair whose key is "done". Each
            // other pair becomes an indented row, so this loop only ends when that marker arrives.
            bool done = false;
            while (done == false)
            {
                KeyValuePair<string, int> item = HSPI.GetNextDeviceType();
                if (item.Key == "done")
                    done = true;
                else
                    s += Row("&nbsp;- " + item.Key + ":", item.Value.ToString());
            }
            s += Row("Scenes:",
                     stats["Scenes"].ToString());
            s += Row("Programs:",
                     stats["Programs"].ToString());
            // Network resources and modules are listed only when ISY99() is true. Variables are
            // listed only when their count is above zero.
            if (HSPI.ISY99())
            {
                s += Row("Network Resources:",
                     stats["Network Resources"].ToString());
                s += Row("Modules:",
                     stats["Modules"].ToString());
                if (stats["Variables"] > 0)
                    s += Row("Variables:",
                         stats["Variables"].ToString());
            }

            // Only thermostats whose "primary" status is exactly the string "true" get their own
            // section. The others are skipped.
            for (i = 0; i < HSPI.ThermostatCount(); i++)
            {
                if (HSPI.ThermostatStatus(i, "primary") == "true")
                {
                    s += Header("Thermostat - " + HSPI.ThermostatStatus(i, "name"));
                    s += Row("Temperature:", HSPI.ThermostatStatus(i, "temp"));
                    s += Row("Humidity:", HSPI.ThermostatStatus(i, "humidity"));
                    s += Row("Cool Set Point:", HSPI.ThermostatStatus(i, "coolsetpoint"));
                    s += Row("Heat Set Point:", HSPI.ThermostatStatus(i, "heatsetpoint"));
                    s += Row("Operating Mode:", HSPI.ThermostatStatus(i, "mode"));
                    s += Row("State:", HSPI.ThermostatStatus(i, "state"));
                }
            }

            if (HSPI.ISY99() == true)
            {
                // Weather is shown only when reading 1 is non-empty, which gates all readings 1 to
                // 51 and 100. Readings 23 to 25 also require IrrigationStatus().
                if (HSPI.WeatherStatus(1) != "")
                {
                    s += Header("Weather");
                    s += Row("Temperature:", HSPI.WeatherStatus(1));
                    s += Row("High Temperature:", HSPI.WeatherStatus(2));
                    s += Row("Low Temperature:", HSPI.WeatherStatus(3));
                    s += Row("Feels Like:", HSPI.WeatherStatus(4));
                    s += Row("Temperature Rate:", HSPI.WeatherStatus(5));
                    s += Row("Humidity:", HSPI.WeatherStatus(6));
                    s += Row("Humidity Rate:", HSPI.WeatherStatus(7));
                    s += Row("Pressure:", HSPI.WeatherStatus(8));
                    s += Row("Pressure Rate:", HSPI.WeatherStatus(9));
                    s += Row("Dew Point:", HSPI.WeatherStatus(10));
                    s += Row("Wind Speed:", HSPI.WeatherStatus(11));
                    s += Row("Average Wind Speed:", HSPI.WeatherStatus(12));
                    s += Row("Wind Direction:", HSPI.WeatherStatus(13));
                    s += Row("Average Wind Direction:", HSPI.WeatherStatus(14));
                    s += Row("Gusts:", HSPI.WeatherStatus(15));
                    s += Row("Gusts Direction:", HSPI.WeatherStatus(16));
                    s += Row("Rain:", HSPI.WeatherStatus(17));
                    s += Row("Light:", HSPI.WeatherStatus(18));
                    s += Row("Light Rate:", HSPI.WeatherStatus(19));
                    s += Row("Rain Rate:", HSPI.WeatherStatus(20));
                    s += Row("Max Rain Rate:", HSPI.WeatherStatus(21));
                    s += Row("Evapotranspiration:", HSPI.WeatherStatus(22));
                    if (HSPI.IrrigationStatus() == true)
                    {
                        s += Row("Irrigation Requirement:", HSPI.WeatherStatus(23));
                        s += Row("Water Deficit Yesterday:", HSPI.WeatherStatus(24));
                        s += Row("Elevation:", HSPI.WeatherStatus(25));
                    }
                    s += Row("Coverage:", HSPI.WeatherStatus(26));
                    s += Row("Intensity:", HSPI.WeatherStatus(27));
                    s += Row("Conditions:", HSPI.WeatherStatus(28));
                    s += Row("Cloud Conditions:", HSPI.WeatherStatus(29));
                    s += Row("Average Temperature Tomorrow:", HSPI.WeatherStatus(30));
                    s += Row("High Temperature Tomorrow:", HSPI.WeatherStatus(31));
                    s += Row("Low Temperature Tomorrow:", HSPI.WeatherStatus(32));
                    s += Row("Humidity Tomorrow:", HSPI.WeatherStatus(33));
                    s += Row("Wind Speed Tomorrow:", HSPI.WeatherStatus(34));
                    s += Row("Gust Speed Tomorrow:", HSPI.WeatherStatus(35));
                    s += Row("Rain Tomorrow:", HSPI.WeatherStatus(36));
                    s += Row("Snow Tomorrow:", HSPI.WeatherStatus(37));
                    s += Row("Coverage Tomorrow:", HSPI.WeatherStatus(38));
                    s += Row("Intensity Tomorrow:", HSPI.WeatherStatus(39));
                    s += Row("Conditions Tomorrow:", HSPI.WeatherStatus(40));
                    s += Row("Cloud Conditions Tomorrow:", HSPI.WeatherStatus(41));
                    s += Row("Average Temperature Today:", HSPI.WeatherStatus(42));
                    s += Row("High Temperature Today:", HSPI.WeatherStatus(43));
                    s += Row("Low Temperature Today:", HSPI.WeatherStatus(44));
                    s += Row("Humidity Today:", HSPI.WeatherStatus(45));
                    s += Row("Rain Today:", HSPI.WeatherStatus(46));
                    s += Row("Snow Today:", HSPI.WeatherStatus(47));
                    s += Row("Coverage Today:", HSPI.WeatherStatus(48));
                    s += Row("Intensity Today:", HSPI.WeatherStatus(49));
                    s += Row("Conditions Today:", HSPI.WeatherStatus(50));
                    s += Row("Cloud Conditions Today:", HSPI.WeatherStatus(51));
                    s += Row("Last Update:", HSPI.WeatherStatus(100));
                }
                // The "total" value only decides whether the energy section appears and is never
                // displayed itself. The section lists channels 1 to 7 and the two prices.
                if (HSPI.EnergyStatus("total") != "")
                {
                    s += Header("Energy Monitor");
                    s += Row("Channel 1:", HSPI.EnergyStatus("1"));
                    s += Row("Channel 2:", HSPI.EnergyStatus("2"));
                    s += Row("Channel 3:", HSPI.EnergyStatus("3"));
                    s += Row("Channel 4:", HSPI.EnergyStatus("4"));
                    s += Row("Channel 5:", HSPI.EnergyStatus("5"));
                    s += Row("Channel 6:", HSPI.EnergyStatus("6"));
                    s += Row("Channel 7:", HSPI.EnergyStatus("7"));
                    s += Row("Base Price:", HSPI.EnergyStatus("baseprice"));
                    s += Row("Current Price:", HSPI.EnergyStatus("price"));
                }
            }

            s += Header("Settings");
            // Both location rows pass a HSPI location value through LocationInfo for display.
            s += Row("HomeSeer Location:",
                     HSPI.LocationInfo(HSPI.Location));
            s += Row("HomeSeer Location2:",
                     HSPI.LocationInfo(HSPI.Location2));
            // Read from the "isy settings" section of isy_settings.ini with "" as the default, and
            // cast to string.
            s += Row("Location Separator:",
                     (string)HSPI.hs.GetINISetting("isy settings",
                                           "location_delimiter",
                                           "",
                                           "isy_settings.ini"));
            s += Row("Type Descriptions:",
                     HSPI.TypeDescriptions);
            s += Row("Automatically add new devices:",
                     HSPI.AutoAddToHomeSeer.ToString());
            s += Row("ISY Insteon Plug-in Log Level:",
                     HSPI.LogLevel());
            s += Row("Scene Tracking:",
                     HSPI.SceneTracking().ToString());

            s += Header("Backlog");
            // Each backlog row shows the current value, then the maximum, separated by a comma,
            // for example "3, 12".
            s += Row("Commands:",
                     HSPI.CommandQueueBacklog().ToString() + ", " +
                     HSPI.MaxCommandQueueBacklog().ToString());
            s += Row("Messages:",
                     HSPI.EventQueueBacklog().ToString() + ", " +
                     HSPI.MaxEventQueueBacklog().ToString());

            s += "</table>\r\n";
            s += "</form>\r\n";

            // Gives the next PagePut call a fresh 20-slot array for GetFormData.
            pairs = new Pair[L];
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Leaving GenPage for Status");
            return s;
        }

        /// <summary>
        /// Handles a post from the status form and returns the rebuilt page. The order is parse,
        /// then resync, then pause toggle, then regenerate, so the returned page already reflects
        /// the new paused state.
        /// </summary>
        public string PagePut(ref string data)
        {
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Enter Status PagePut");

            HTMLPublic.GetFormData(ref data, ref num_pairs, ref pairs);

            // Matches on the raw posted text, not on the parsed pairs, so "resync" appearing
            // anywhere in the data triggers a resync.
            if (data.Contains("resync"))
            {
                HSPI.ReSync();
            }

            if (data.Contains("pause"))
            {
                // Flips the current state: a paused plug-in is resumed, and a running one is
                // paused.
                if (HSPI.Paused() == true)
                {
                    HSPI.Resume();
                }
                else
                {
                    HSPI.Pause();
                }
            }

            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Leaving Status PagePut");
            // Passes the same posted data on, so GenPage parses it again before rendering.
            return (GenPage(ref data));
        }
    }
}
