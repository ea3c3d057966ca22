/*
 * Drives the plug-in end to end as a user would. Each test builds a House, starts the HomeSeer
 * host that loads the plug-in, and points it at the ISY program's port through the Options form.
 * It then fetches pages and posts forms by typing commands to the host and reading its output.
 * Page, PageUntil and Post wrap those commands. Every wait looks only at output after a mark taken
 * before the command, so older lines with the same text cannot satisfy it. Pages are read from the
 * files the host saves in the house folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>The plug-in's pages, got and posted through the HomeSeer stand-in as a user would.</summary>
    public class PageTests
    {
        /// <summary>Gets a page (the stand-in saves it as NAME.html) and returns its HTML.</summary>
        private static string Page(House house, string name)
        {
            // The file is read only after the host reports that it saved it.
            house.HS.Ask("page " + name, "saved \\d+ characters to .*" + Regex.Escape(name) + "\\.html");
            return File.ReadAllText(Path.Combine(house.Folder, name + ".html"));
        }

        /// <summary>Gets a page until it matches, while the plug-in takes in what the ISY sent.</summary>
        private static string PageUntil(House house, string name, string pattern)
        {
            string html = "";
            // Events from the ISY reach a page with a delay, so the page is fetched up to 30
            // times. The first pass always fetches because html starts empty, and the sleep in the
            // loop header runs after every fetch, including the one that matches.
            for (int i = 0; i < 30 && !Regex.IsMatch(html, pattern); i++, Thread.Sleep(1000))
                html = Page(house, name);
            Assert.Matches(pattern, html);
            return html;
        }

        /// <summary>Posts a form and waits for the post-back to return; the output position before it.</summary>
        private static int Post(House house, string name, string data)
        {
            // The mark lets the wait skip the post-back lines of earlier posts to the same page.
            // Callers pass 120 seconds where a post starts a connection.
            int mark = house.HS.Send("post " + name + " " + data);
            house.HS.Out.Wait("^post " + Regex.Escape(name) + ":", mark, 120);
            return mark;
        }

        [Fact]
        public void StatusAndThermostatPagesAnswerUnderTheInstanceName()
        {
            using (House house = new House())
            {
                // instance=Two adds the instance name to every page name. Before an address is
                // saved, the status page only reports that initialization is under way.
                house.StartHomeSeer("instance=Two log=debug");
                Assert.Contains("ISY Insteon Initialization in progress", Page(house, "ISYInsteonTwo_status"));

                // Saving an address starts the connection. The plug-in is ready once its device
                // records are verified and the ISY reports a connected subscriber.
                int mark = Post(house, "ISYInsteonTwo_config", "id=save_options&IPAddress=127.0.0.1:" + house.IsyPort + "&Username=admin&Password=admin");
                house.HS.Out.Wait(House.Connected, mark, 120);
                house.Isy.Out.Wait("subscriber connected");
                // The _11 and _13 events feed the temperature and the channel readings that the
                // status page checks next.
                house.Isy.Ask("event _11 1 <value>21.5</value><unit>C</unit>", "ok event");
                house.Isy.Ask("event _13 2 <channel num=\"1\"><power unit=\"W\">1500</power><total unit=\"kWh\">12.5</total><voltage unit=\"V\">120</voltage><polarized unit=\"W\">1400</polarized><current unit=\"A\">12.5</current></channel>", "ok event");

                // The channel line shows power, polarized power, total energy, voltage and
                // current, in that order.
                string status = PageUntil(house, "ISYInsteonTwo_status", "Channel 1:</td><td>1500W, 1400W, 12.5kWh, 120V, 12.5A");
                Assert.Contains("<td>ISY:</td><td>ISY stand-in</td>", status);
                Assert.Contains("<td>ISY Firmware:</td><td>4.5.4</td>", status);
                Assert.Matches("<td>ISY Time:</td><td>\\d+/\\d+/\\d+ ", status);
                Assert.Contains("<td>Scenes:</td><td>1</td>", status);
                Assert.Contains("<td>Programs:</td><td>3</td>", status);
                Assert.Contains("<td>Variables:</td><td>2</td>", status);
                Assert.Contains("<td>Network Resources:</td><td>1</td>", status);
                Assert.Contains("<td>Modules:</td><td>4</td>", status);
                Assert.Contains("Thermostat - Thermostat</td>", status);
                Assert.Contains("<td>Humidity:</td><td>45%</td>", status);
                Assert.Contains("<td>Operating Mode:</td><td>Auto</td>", status);
                Assert.Contains("<td>Temperature:</td><td>21.5&deg;C</td>", status);
                Assert.Contains("<td>Command Queue backlog:</td><td>0</td>", status);

                string thermo = Page(house, "ISYInsteonTwo_thermostats");
                Assert.Contains("action=\"ISYInsteonTwo_thermostats\"", thermo);
                Assert.Contains("<td>Thermostat</td>", thermo);
                // Each select marks its current value, and the field names end in :0, the same
                // index that the savethermo_0 button carries.
                Assert.Matches("name='mode:0'>.*<option value='3' ' selected='selected'>Auto<", thermo);
                Assert.Matches("name='fanmode:0'>.*<option value='8' ' selected='selected'>Auto<", thermo);
                Assert.Matches("name='coolsp:0'>.*<option value='76' ' selected='selected'>", thermo);
                Assert.Matches("name='heatsp:0'>.*<option value='68' ' selected='selected'>", thermo);
                Assert.Contains("<button type=\"submit\" name=\"id\" value=\"savethermo_0\">", thermo);

                mark = Post(house, "ISYInsteonTwo_thermostats", "mode%3A0=1&fanmode%3A0=7&coolsp%3A0=78&heatsp%3A0=66&id=savethermo_0");
                // Asking the ISY for the node's state confirms the post reached it: the set points
                // come back doubled, 132 and 156 for 66 and 78, with mode 1 and fan 7. The log
                // wait then shows the plug-in took the update before the page is read again.
                house.Isy.Ask("state 14 A8 08 1", "CLISPH=132 CLISPC=156 CLIMD=1 CLIFS=7 ");
                house.HS.Out.Wait("Thermostat - HSP value 66", mark);
                thermo = Page(house, "ISYInsteonTwo_thermostats");
                Assert.Matches("name='mode:0'>.*<option value='1' ' selected='selected'>Heat<", thermo);
                Assert.Matches("name='fanmode:0'>.*<option value='7' ' selected='selected'>On<", thermo);
                Assert.Matches("name='coolsp:0'>.*<option value='78' ' selected='selected'>", thermo);
                Assert.Matches("name='heatsp:0'>.*<option value='66' ' selected='selected'>", thermo);

                // The profiles page is known to the post-back; an unknown page is only logged.
                mark = Post(house, "ISYInsteonTwo_profiles", "id=x");
                // This post's mark is not kept; the wait below starts from the profiles mark, so
                // it covers both posts.
                Post(house, "ISYInsteonTwo_nothing", "id=x");
                house.HS.Out.Wait("Add processing for page ISYInsteonTwo_nothing", mark);
                Assert.False(house.HS.Out.Has("Add processing for page ISYInsteonTwo_profiles", mark));
                // A fresh mark means the handler message is looked for only from the get of the
                // unknown page on.
                mark = house.HS.Out.Mark;
                Assert.DoesNotContain("<table", Page(house, "ISYInsteonTwo_nothing"));
                Assert.True(house.HS.Out.Has("No handler for page ISYInsteonTwo_nothing", mark));
            }
        }

        [Fact]
        public void OptionsAndMessageFiltersAreSavedShownAndApplied()
        {
            using (House house = new House())
            {
                house.StartHomeSeer("log=status");

                // No address: the options are kept and no connection is tried.
                Post(house, "ISYInsteon_config", "IPAddress=&Username=&Password=&AutoAdd=true&LongNames=true&LocationDelimiter=.&Location=4&UserLocation=Den&Location2=1&UserLocation2=Up&id=save_options");
                string config = Page(house, "ISYInsteon_config");
                Assert.Contains("name=\"IPAddress\" value=\"\"", config);
                Assert.Contains("name='AutoAdd' value='true' checked", config);
                Assert.Contains("name='LongNames' value='true' checked", config);
                Assert.Contains("name=\"LocationDelimiter\" value=\".\"", config);
                Assert.Matches("name='Location'>(<option value='\\d' >[^<]*</option>)*<option value='4' selected='selected'>User Defined</option>", config);
                Assert.Contains("name='UserLocation' value='Den'", config);
                Assert.Matches("name='Location2'>(<option value='\\d' >[^<]*</option>)*<option value='1' selected='selected'>Folder</option>", config);
                Assert.Contains("name='UserLocation2' value='Up'", config);
                // The saved options go to a file in the plug-in's data folder, under the house
                // folder.
                Assert.True(File.Exists(Path.Combine(house.Folder, "Data/ISYInsteon/options.db")));
                Assert.False(house.HS.Out.Has("Creating isy class instance"));

                // An address connects; another address for the same ISY reconnects.
                house.Connect();
                int isyMark = house.Isy.Out.Mark;
                int mark = Post(house, "ISYInsteon_config", "IPAddress=localhost:" + house.IsyPort + "&Username=admin&Password=admin&id=save_options");
                house.HS.Out.Wait("Creating isy class instance: \\[localhost:" + house.IsyPort + "\\]", mark);
                house.HS.Out.Wait(House.Connected, mark, 120);
                house.Isy.Out.Wait("subscriber connected", isyMark);
                config = Page(house, "ISYInsteon_config");
                Assert.Contains("name=\"IPAddress\" value=\"localhost:" + house.IsyPort + "\"", config);
                // That post left out AutoAdd, and the box now shows unchecked, because a form
                // sends nothing for an unticked box.
                Assert.Contains("name='AutoAdd' value='true'>", config);

                mark = house.HS.Out.Mark;
                house.Isy.Ask("event _11 1 <value>20</value><unit>C</unit>", "ok event");
                // Before any filter is set, a weather event is logged as it arrives.
                house.HS.Out.Wait("weather Temperature now at 20C", mark);
                // Ticking ID-11 and ID-36 filters weather and heartbeat messages; exactly those
                // two boxes show as checked afterwards.
                Post(house, "ISYInsteon_config", "ID-11=1&ID-36=1&id=save_filters");
                config = Page(house, "ISYInsteon_config");
                Assert.Contains("name=\"ID-11\" value=\"1\" checked=\"yes\"></input> Weather", config);
                Assert.Contains("name=\"ID-36\" value=\"1\" checked=\"yes\"></input> Heartbeat", config);
                Assert.Equal(2, Regex.Matches(config, "name=\"ID-\\d+\" value=\"1\" checked").Count);
                mark = house.HS.Out.Mark;
                house.Isy.Ask("event _11 1 <value>19</value><unit>C</unit>", "ok event");
                // A filtered event still updates the status page. Waiting for the page makes sure
                // the event was handled before checking that no log line was written.
                PageUntil(house, "ISYInsteon_status", "<td>Temperature:</td><td>19&deg;C</td>");
                Assert.False(house.HS.Out.Has("weather Temperature now at 19C", mark));
            }
        }

        [Fact]
        public void DeviceFiltersHideShowAndLockNodes()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                DeviceTests.Connect(house);
                string config = Page(house, "ISYInsteon_config");
                // Each node row has a hide box (deviceID) and a lock box (deviceLOCKED), both
                // keyed by ISY address; in the posted form, spaces in addresses are sent as +.
                Assert.Contains("<input type=checkbox name='deviceID' value='14 A2 02 1'/></td><td align='left' colspan='1'>Porch Light&nbsp;", config);
                Assert.Contains("<input type=checkbox name='deviceLOCKED' value='14 A1 01 1'/>", config);
                int porch = house.Device("\"Porch Light\"");

                int keypadB = house.Device("\"Keypad B\"");
                // The refs are taken before the post because hidden devices are deleted and no
                // longer listed.
                int mark = Post(house, "ISYInsteon_config", "deviceID=14+A2+02+1&deviceID=14+A3+03+2&id=save_hidden");
                house.HS.Out.Wait("Device " + porch + " deleted", mark);
                house.HS.Out.Wait("Device " + keypadB + " deleted", mark);
                Assert.DoesNotContain(house.Devices().Values, d => d.Contains("\"Porch Light\""));
                Assert.Contains("name='deviceID' value='14 A2 02 1' checked='yes'/>", Page(house, "ISYInsteon_config"));

                // Shown again, the porch light regroups the devices: the keypad keeps its other
                // buttons although button B, still hidden, has no device.
                mark = Post(house, "ISYInsteon_config", "deviceID=14+A3+03+2&id=save_hidden");
                house.HS.Out.Wait("Device \\d+ created: Porch Light", mark);
                house.HS.Ask("device " + house.Device("\"Porch Light\""), "pair Both 255 \"On\"");
                Assert.Contains("name='deviceID' value='14 A2 02 1'/>", Page(house, "ISYInsteon_config"));
                house.HS.Ask("device " + house.Device("\"Keypad Main\""), "^  associated " + house.Device("\"Keypad C\"") + "$");

                // Locking the lamp keeps its device name when the ISY renames it, while the
                // unlocked node 14 A4 04 1 takes its new name.
                Post(house, "ISYInsteon_config", "deviceLOCKED=14+A1+01+1&id=save_hidden");
                Assert.Contains("name='deviceLOCKED' value='14 A1 01 1' checked='yes'/>", Page(house, "ISYInsteon_config"));
                house.Isy.Ask("rename 14 A1 01 1 Reading Lamp", "renamed");
                house.Isy.Ask("rename 14 A4 04 1 Big Light", "renamed");
                // The rename reaches the plug-in with a delay, so the device list is polled for up
                // to 30 seconds.
                for (int i = 0; i < 30 && !house.Devices().Values.Any(d => d.Contains("\"Big Light\"")); i++)
                    Thread.Sleep(1000);
                // Device throws when nothing matches, so these two lines are the checks: the new
                // name for the unlocked node and the old name for the locked lamp.
                house.Device("\"Big Light\"");
                house.Device("\"Living Room Lamp\"");
            }
        }

        [Fact]
        public void LoggingTabSetsOutputLevelTracingAndProfilingAndTheirPages()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                DeviceTests.Connect(house);

                // LogOutput=1 sends lines to the console, which the host shows with a leading tab.
                // Because traceList names GetPagePlugin, getting a page logs its entry.
                int mark = Post(house, "ISYInsteon_config", "Logging=true&LogLevel=5&LogOutput=1&Tracing=true&traceList=GetPagePlugin&id=save_functions");
                house.HS.Out.Wait("\t Logging to Console Enabled\\.", mark);
                mark = house.HS.Out.Mark;
                Page(house, "ISYInsteon_status");
                house.HS.Out.Wait("\t TRACE GetPagePlugin: enter Called with page ISYInsteon_status", mark);
                house.HS.Out.Wait("\t The current command backlog is", mark);

                // Choosing LogOutput=2 together with Profiling registers the profiles and log
                // pages.
                mark = Post(house, "ISYInsteon_config", "Logging=true&LogLevel=5&LogOutput=2&Profiling=true&traceList=GetPagePlugin&traceList=ISYInsteonGetPage&id=save_functions_1");
                house.HS.Out.Wait("Page registered: ISYInsteon_profiles", mark);
                house.HS.Out.Wait("Page registered: ISYInsteon_log", mark);
                mark = house.HS.Out.Mark;
                Page(house, "ISYInsteon_status");
                string log = Page(house, "ISYInsteon_log");
                // With the built-in output, nothing reaches the console or the HomeSeer log.
                Assert.False(house.HS.Out.Has("^LOG ISYInsteon:|\t ", mark));
                // The trace for getting the log page comes before the earlier "Enabled" line, so
                // the page lists the newest entries first.
                int trace = log.IndexOf(">TRACE GetPagePlugin: enter Called with page ISYInsteon_log");
                int enabled = log.IndexOf(">Logging to ISYPlugin Enabled.<");
                Assert.InRange(trace, 0, int.MaxValue);
                Assert.InRange(enabled, trace, int.MaxValue);
                Assert.Matches("<td[^>]*>TRACE GetPagePlugin: enter Called with page ISYInsteon_status \\(HSPI\\)</td><td[^>]*>INFO</td>", log);

                string profiles = Page(house, "ISYInsteon_profiles");
                // GetPagePlugin ran twice since profiling started, for the status and log pages,
                // and GenerateLogPage ran once.
                Assert.Matches("<td>GetPagePlugin</td><td style='text-align: right'>[0-9.]+</td><td style='text-align: right'>2</td>", profiles);
                Assert.Matches("<td>GenerateLogPage</td><td style='text-align: right'>[0-9.]+</td><td style='text-align: right'>1</td>", profiles);

                string config = Page(house, "ISYInsteon_config");
                Assert.Matches("name='LogOutput'>(<option value='\\d' >[^<]*</option>)*<option value='2' selected='selected'>Built-in", config);
                Assert.Contains("name='Profiling' value='true' checked", config);
                Assert.Contains("name=\"traceList\" value=\"ISYInsteonGetPage\" checked", config);

                // LogOutput=0 writes to the HomeSeer log with the LOG ISYInsteon prefix. At
                // LogLevel 1, the temperature and backlog lines seen at level 5 are no longer
                // written, although the page still updates.
                mark = Post(house, "ISYInsteon_config", "Logging=true&LogLevel=1&LogOutput=0&id=save_functions");
                house.HS.Out.Wait("^LOG ISYInsteon: Logging to HomeSeer Log Enabled\\.", mark);
                house.HS.Out.Wait("^post ISYInsteon_config:", mark);
                mark = house.HS.Out.Mark;
                house.Isy.Ask("event _11 1 <value>18</value><unit>C</unit>", "ok event");
                PageUntil(house, "ISYInsteon_status", "<td>Temperature:</td><td>18&deg;C</td>");
                Assert.False(house.HS.Out.Has("now at 18C|current command backlog", mark));
            }
        }
    }
}
