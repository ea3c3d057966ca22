/*
 * Sets up plug-in triggers and actions through HomeSeer's event commands and checks which events
 * fire when the ISY reports changes. Events.Add creates an event, gives it a trigger or action
 * number and reads the unique control id from the saved page file. Post fills the form fields with
 * that id and waits for the save, for a trigger's return to the plug-in's list, and for the
 * configured summary. SetVariable changes an ISY variable over REST, and Fired counts fire lines
 * since a mark. The tests start HomeSeer with log=debug because the trigger-list lines that Add
 * and Post wait for come from debug output.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>Events of the HomeSeer stand-in with a trigger or an action of the plug-in.</summary>
    internal static class Events
    {
        /// <summary>
        /// Creates an event and gives it trigger number (kind "T") or action number (kind "A");
        /// returns the unique id its controls carry, "_EV_TUID_". A new trigger is awaited in the
        /// plug-in's list (log=debug), as a user is slower than the plug-in's change thread.
        /// </summary>
        internal static string Add(House house, string name, string kind, int number, out int ev)
        {
            // The number in "event N created" becomes ev, used by every later command for this
            // event.
            ev = int.Parse(house.HS.Ask("event " + name, "^event (\\d+) created").Groups[1].Value);
            // Taken before the trigger command so the trigger-list line it causes is seen.
            int mark = house.HS.Out.Mark;
            // The reply names the file the page was saved to; its path is the captured group.
            string file = house.HS.Ask((kind == "T" ? "trigger " : "action ") + ev + " " + number, "^saved \\d+ characters to (.*)$").Groups[1].Value;
            // Only triggers are awaited in the trigger list; actions go straight on.
            if (kind == "T")
                house.HS.Out.Wait("Adding new trigger \\S+ - " + ev + " to global triggerlist", mark);
            // Finds the first text in the page of the form underscore, ev, underscore, kind,
            // digits, underscore, such as one starting "_12_T" for event 12; if none is there the
            // result is an empty string.
            return Regex.Match(File.ReadAllText(file), "_" + ev + "_" + kind + "\\d+_").Value;
        }

        /// <summary>
        /// Posts the UI's fields (@ stands for the unique id); returns "True: summary" or "False".
        /// A trigger is awaited back in the plug-in's list, which its change thread rebuilds.
        /// </summary>
        internal static string Post(House house, int ev, string id, string fields)
        {
            // An id holding "_T" came from a trigger, so the command becomes triggerpost; any
            // other becomes actionpost.
            string kind = id.Contains("_T") ? "trigger" : "action";
            // Every @ is replaced, so "DevList@=14 A1 01 1" becomes DevList followed by the id,
            // then the address.
            int mark = house.HS.Send(kind + "post " + ev + " " + fields.Replace("@", id));
            house.HS.Out.Wait("^saved ", mark);
            if (kind == "trigger")
                house.HS.Out.Wait("Adding new trigger \\S+ - " + ev + " to global triggerlist", mark);
            // Returns what follows "configured ", such as "True: The Living Room Lamp Sends On" or
            // "False".
            return house.HS.Out.Wait("^" + kind + " " + ev + " configured (.*)$", mark).Groups[1].Value;
        }

        /// <summary>Sets an ISY variable through the ISY's REST interface, as another client would.</summary>
        internal static void SetVariable(House house, int type, int id, int value)
        {
            using (WebClient web = new WebClient())
            {
                // Basic credentials admin:admin match the ones the House starts the ISY with.
                web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:admin"));
                // A GET on /rest/vars/set/type/id/value; the response body is ignored.
                web.DownloadString("http://127.0.0.1:" + house.IsyPort + "/rest/vars/set/" + type + "/" + id + "/" + value);
            }
        }

        internal static int Fired(Output o, int ev, int from)
        {
            // Counts lines from the mark on that start with "event ev fired", so tests can demand
            // zero or exactly one firing.
            return o.Since(from).Count(l => l.StartsWith("event " + ev + " fired"));
        }
    }

    /// <summary>Triggers of the plug-in set up through the HomeSeer stand-in and fired by ISY events.</summary>
    public class TriggerTests
    {
        [Fact]
        public void ConfiguredTriggersFireOnMatchingIsyEventsOnly()
        {
            using (House house = new House())
            {
                // log=debug is needed for the trigger-list lines that Events.Add and Events.Post
                // wait for.
                house.StartHomeSeer("log=debug");
                DeviceTests.Connect(house);
                Output o = house.HS.Out;
                int mark = house.HS.Send("triggers");
                // Waits until trigger 32 is listed, then looks for three trigger names among the
                // lines since the mark.
                o.Wait("^trigger 32:", mark);
                Assert.Contains("trigger 1: An ISY Thermostat Event Happens", o.Since(mark));
                Assert.Contains("trigger 5: An ISY Device Event Happens", o.Since(mark));
                Assert.Contains("trigger 14: An ISY Variable Event Happens", o.Since(mark));

                int lamp, door, temp, prog, power, sky, x10, flex, meter, behind;
                string id = Events.Add(house, "Lamp on", "T", 5, out lamp);
                // The condition list only appears once a device is chosen: the field is posted empty.
                Assert.Equal("False", Events.Post(house, lamp, id, "DevList@=14 A1 01 1&ConditionList@="));
                // After the first post, the trigger page saved as trigger plus event number plus
                // .html holds the condition control.
                Assert.Contains("ConditionList" + id, File.ReadAllText(Path.Combine(house.Folder, "trigger" + lamp + ".html")));
                // Only the condition is posted; the device chosen by the previous post is kept, as
                // the summary shows.
                Assert.Equal("True: The Living Room Lamp Sends On", Events.Post(house, lamp, id, "ConditionList@=0"));
                id = Events.Add(house, "Few at the door", "T", 14, out door);
                Assert.Equal("True: The ISY Variable Door Count is Less Than 5", Events.Post(house, door, id, "DevList@=VAR_1_1&ConditionList@=3&ValueItem@=5"));
                id = Events.Add(house, "Temperature", "T", 1, out temp);
                Assert.Equal("True: The Thermostat is Sends Temperature", Events.Post(house, temp, id, "DevList@=14 A8 08 1&ConditionList@=0"));
                id = Events.Add(house, "Dusk true", "T", 4, out prog);
                Assert.Equal("True: The Porch Light At Dusk Becomes True", Events.Post(house, prog, id, "DevList@=P2&ConditionList@=0"));
                id = Events.Add(house, "Power", "T", 7, out power);
                Assert.Equal("True: The ISY Module Electricity Monitor Channel 1 Utilization is Greater Than 100", Events.Post(house, power, id, "TriggerList@=0&ChannelList@=1&ConditionList@=3&ValueItem@=100"));
                id = Events.Add(house, "Meter at 500 W", "T", 13, out meter);
                Assert.Equal("True: The House Meter Current Power is Equal 500", Events.Post(house, meter, id, "DevList@=14 A9 09 1&TriggerList@=1&ConditionList@=0&ValueItem@=500"));
                id = Events.Add(house, "Warm", "T", 6, out sky);
                Assert.Equal("True: Temperature is Greater Than 70", Events.Post(house, sky, id, "DevList@=0&ConditionList@=4&ValueItem@=70"));
                id = Events.Add(house, "X10 A1", "T", 8, out x10);
                Assert.Equal("True: The X10 address A1 Sends On", Events.Post(house, x10, id, "DevList@=A1&ConditionList@=0"));
                id = Events.Add(house, "Clock behind", "T", 12, out behind);
                Assert.Equal("True: The  is ISY Date/Time is behind computer's Date/Time", Events.Post(house, behind, id, "ConditionList@=2"));
                id = Events.Add(house, "Flex", "T", 11, out flex);
                Assert.Equal("True: Flex your Power is TRUE", Events.Post(house, flex, id, "ConditionList@=0"));

                // Values that do not match, then flex's TRUE: by then the others have been checked.
                mark = o.Mark;
                // The lamp's trigger waits for On, so an Off must not fire it.
                house.Isy.Ask("event DOF 0 14 A1 01 1", "^ok");
                Events.SetVariable(house, 1, 1, 7);
                // Waiting for Door Count 7 shows the variable reached HomeSeer; 7 is not less than
                // 5.
                o.Wait("Door Count value 7", mark);
                // 65 is not greater than the Warm trigger's 70.
                house.Isy.Ask("event _11 1 <value>65</value><unit>F</unit>", "^ok");
                // An X10 report for B2 does not match the trigger's A1.
                house.Isy.Ask("event _1 3 <![CDATA[[X10] B2/On (3)]]>", "^ok");
                // A total power of 0 is not the current power, whatever the condition's index.
                house.Isy.Ask("event TPW 0 14 A9 09 1", "^ok");
                // Clocks that agree are neither ahead nor behind.
                long now = (long)(DateTime.Now - new DateTime(1900, 1, 1)).TotalSeconds;
                // The current time as seconds since 1 January 1900, so the two clocks agree.
                house.Isy.Ask("event _4 0 <ntp>" + now + "</ntp>", "^ok");
                house.Isy.Ask("event _10 6 <text>TRUE</text>", "^ok");
                // Waiting for flex's firing comes first, so the six checks below follow the events
                // sent before it.
                o.Wait("^event " + flex + " fired", mark);
                foreach (int ev in new[] { lamp, door, sky, x10, meter, behind })
                    Assert.Equal(0, Events.Fired(o, ev, mark));

                mark = o.Mark;
                // 3 is less than 5, so the door trigger fires.
                Events.SetVariable(house, 1, 1, 3);
                o.Wait("^event " + door + " fired", mark);
                house.Isy.Ask("set 14 A8 08 1 150", "^ok");
                o.Wait("^event " + temp + " fired", mark);
                // Program 0002 is P2, the program chosen for the Dusk trigger.
                house.Isy.Ask("event _1 0 <id>0002</id><s>21</s><r></r><f></f><on/>", "^ok");
                o.Wait("^event " + prog + " fired", mark);
                // Channel 1 power of 123.4 is greater than 100.
                house.Isy.Ask("event _13 2 <channel num=\"1\"><power unit=\"W\">123.4</power><total unit=\"kWh\">10</total><voltage unit=\"V\">120</voltage>"
                    + "<polarized unit=\"W\">5</polarized><current unit=\"A\">1.2</current></channel>", "^ok");
                o.Wait("^event " + power + " fired", mark);
                // A current power of 500 equals the meter trigger's value.
                house.Isy.Ask("event CPW 500 14 A9 09 1", "^ok");
                o.Wait("^event " + meter + " fired", mark);
                house.Isy.Ask("event _11 1 <value>75</value><unit>F</unit>", "^ok");
                o.Wait("^event " + sky + " fired", mark);
                house.Isy.Ask("event _1 3 <![CDATA[[X10] A1/On (3)]]>", "^ok");
                o.Wait("^event " + x10 + " fired", mark);
                house.Isy.Ask("event DON 255 14 A1 01 1", "^ok");
                o.Wait("^event " + lamp + " fired", mark);
                // An ISY time 60 seconds before the computer's counts as behind.
                house.Isy.Ask("event _4 0 <ntp>" + (now - 60) + "</ntp>", "^ok");
                o.Wait("^event " + behind + " fired", mark);
            }
        }

        [Fact]
        public void TriggersAreReadBackAfterARestartAndFollowEventChanges()
        {
            using (House house = new House())
            {
                house.StartHomeSeer("log=debug");
                DeviceTests.Connect(house);
                int lamp, door;
                string lampId = Events.Add(house, "Lamp on", "T", 5, out lamp);
                Events.Post(house, lamp, lampId, "DevList@=14 A1 01 1&ConditionList@=0");
                string id = Events.Add(house, "Few at the door", "T", 14, out door);
                // Posted with value 3, the door trigger is later fired by setting the variable to
                // 3.
                Events.Post(house, door, id, "DevList@=VAR_1_1&ConditionList@=1&ValueItem@=3");

                // Taken before the restart so the wait below sees the new connection, not the
                // first one.
                int isyMark = house.Isy.Out.Mark;
                house.RestartHomeSeer("log=debug");
                // Events sent before the restarted plug-in subscribes could be missed, so the test
                // waits for it.
                house.Isy.Out.Wait("subscriber connected", isyMark);
                Output o = house.HS.Out;
                int mark = o.Mark;
                house.Isy.Ask("event DON 255 14 A1 01 1", "^ok");
                // The lamp trigger was read back from saved state and fires without being posted
                // again.
                o.Wait("^event " + lamp + " fired", mark);

                // Moved to the porch light, the trigger no longer answers the lamp.
                mark = o.Mark;
                // Only the device field is posted; the summary shows the On condition was kept.
                Assert.Equal("True: The Porch Light Sends On", Events.Post(house, lamp, lampId, "DevList@=14 A2 02 1"));
                // Waits until the trigger is attached to the porch light before sending events.
                o.Wait("Adding to Porch Light", mark);
                mark = o.Mark;
                house.Isy.Ask("event DON 255 14 A1 01 1", "^ok");
                house.Isy.Ask("event DON 255 14 A2 02 1", "^ok");
                o.Wait("^event " + lamp + " fired", mark);
                // Of the two On events, exactly one fired the trigger.
                Assert.Equal(1, Events.Fired(o, lamp, mark));

                // The reply's Ref# and dac = 2 line confirms the delete was handled.
                house.HS.Ask("deleteevent " + lamp, "Event Ref# = " + lamp + "  dac = 2");
                mark = o.Mark;
                house.Isy.Ask("event DON 255 14 A2 02 1", "^ok");
                Events.SetVariable(house, 1, 1, 3);
                // The door trigger's firing serves as a point by which the earlier porch event has
                // been handled.
                o.Wait("^event " + door + " fired", mark);
                // The deleted lamp trigger no longer fires on the porch light's On.
                Assert.Equal(0, Events.Fired(o, lamp, mark));
            }
        }
    }
}
