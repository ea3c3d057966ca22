using System;
using System.Threading;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>The plug-in's event action run from the HomeSeer stand-in, and its function calls.</summary>
    public class ActionTests
    {
        /// <summary>Asks the ISY stand-in for its state until a line of it matches.</summary>
        private static void IsyShows(House house, string address, string pattern)
        {
            for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(300))
            {
                int mark = house.Isy.Send(address == "" ? "state" : "state " + address);
                house.Isy.Out.Wait(address == "" ? "^subscribers " : "^(node|scene) ", mark);
                if (house.Isy.Out.Has(pattern, mark))
                    return;
            }
            throw new Xunit.Sdk.XunitException("The ISY stand-in never showed /" + pattern + "/ for " + address);
        }

        private static void Run(House house, int ev, string id, string fields, string summary)
        {
            // Both must hold: posting the fields answers "True: " plus the action's summary, and
            // running the event then reports True.
            Assert.Equal("True: " + summary, Events.Post(house, ev, id, fields));
            house.HS.Ask("run " + ev, "^run " + ev + ": True");
        }

        [Fact]
        public void ActionsReachTheIsy()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                DeviceTests.Connect(house);
                int ev;
                // An action with an empty device list runs as False; the mark is taken first so
                // the check after the next post can see whether anything reached the ISY from it.
                string id = Events.Add(house, "Nothing chosen", "A", 1, out ev);
                int mark = house.Isy.Out.Mark;
                Events.Post(house, ev, id, "DevList@=&CmdList@=DON");
                house.HS.Ask("run " + ev, "^run " + ev + ": False");

                id = Events.Add(house, "Act", "A", 1, out ev);
                Run(house, ev, id, "DevList@=14 A1 01 1&CmdList@=DON&Level@=50", "Send DON 50 to Living Room Lamp");
                IsyShows(house, "14 A1 01 1", " ST=128 ");
                // The action with no device sent nothing.
                Assert.DoesNotContain(house.Isy.Out.Since(mark), l => l.Contains("UDIService") && !l.Contains("node=14 A1 01 1"));
                Run(house, ev, id, "DevList@=14 A2 02 1&CmdList@=DON", "Send DON to Porch Light");
                IsyShows(house, "14 A2 02 1", " ST=255");
                // DON to scene 20001 is checked on a member node, 14 A4 04 1, whose status becomes
                // 127 rather than a level named in the action.
                Run(house, ev, id, "DevList@=20001&CmdList@=DON", "Send DON to Evening");
                IsyShows(house, "14 A4 04 1", " ST=127 ");
                // MED on the fan node shows as ST=191.
                Run(house, ev, id, "DevList@=14 A4 04 2&CmdList@=MED", "Send MED to Ceiling Fan");
                IsyShows(house, "14 A4 04 2", " ST=191");
                Run(house, ev, id, "DevList@=P3&CmdList@=runthen", "Send runthen to Morning Wake Up");
                IsyShows(house, "", "^program 3 .* s=21 ");
                Run(house, ev, id, "DevList@=P3&CmdList@=disable", "Send disable to Morning Wake Up");
                IsyShows(house, "", "^program 3 .* disabled$");
                Run(house, ev, id, "DevList@=NET1&CmdList@=RUN", "Send RUN to ISY Network Send Alert");
                IsyShows(house, "", "^resource 1 .* runs=1$");
                Run(house, ev, id, "DevList@=14 A8 08 1&CmdList@=T_COOL", "Send T_COOL to Thermostat");
                IsyShows(house, "14 A8 08 1", " CLIMD=2 ");
                // The set point value keeps the set point command.
                Run(house, ev, id, "CmdList@=T_SHEAT&Value@=70", "Send T_SHEAT 70 to Thermostat");
                IsyShows(house, "14 A8 08 1", " CLISPH=140 ");

                id = Events.Add(house, "Count", "A", 1, out ev);
                Run(house, ev, id, "DevList@=VAR_1_1&Value@=42", "Set ISY Variable Door Count to 42");
                IsyShows(house, "", "^variable 1 1 .* = 42$");
            }
        }

        [Fact]
        public void PluginFunctionsAndPropertiesAreReachedByName()
        {
            using (House house = new House())
            {
                StandIn hs = house.StartHomeSeer();
                hs.Ask("function get_TriggerName 5", "^function get_TriggerName: An ISY Device Event Happens$");
                hs.Ask("property Name", "^property Name: ISYInsteon$");
                hs.Ask("setproperty ActionAdvancedMode true", "^property ActionAdvancedMode set");
                hs.Ask("property ActionAdvancedMode", "^property ActionAdvancedMode: True$");
                int mark = hs.Send("function NoSuchFunction");
                hs.Out.Wait("^function NoSuchFunction: \\(null\\)$", mark);
                Assert.True(hs.Out.Has("Plugin Function call NoSuchFunction failed", mark));
                mark = hs.Send("property NoSuchProperty");
                hs.Out.Wait("^property NoSuchProperty: \\(null\\)$", mark);
                Assert.True(hs.Out.Has("Plugin Property get NoSuchProperty failed", mark));
            }
        }
    }
}
