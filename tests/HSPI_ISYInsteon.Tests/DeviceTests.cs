using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>The HomeSeer devices of the house's nodes: creation, control, poll and the device tab.</summary>
    public class DeviceTests
    {
        /// <summary>Posts the Options form with further options and waits for the devices and the event subscription.</summary>
        internal static void Connect(House house, string options = "")
        {
            // Marking before connecting keeps a subscriber line from an earlier connection from
            // satisfying the wait.
            int mark = house.Isy.Out.Mark;
            house.Connect(options: options);
            house.Isy.Out.Wait("subscriber connected", mark);
        }

        /// <summary>What the HomeSeer stand-in shows of one device: its line, associations, extra data and pairs.</summary>
        internal static string Detail(House house, int dvref)
        {
            // The status command serves only as an end marker: once its answer appears, every line
            // of the device listing has been written, and only the device line and the two-space
            // indented lines under it are kept.
            int mark = house.HS.Send("device " + dvref);
            house.HS.Send("status");
            house.HS.Out.Wait("^status:", mark);
            return string.Join("\n", house.HS.Out.Since(mark).Where(l => l.StartsWith("device ") || l.StartsWith("  ")));
        }

        /// <summary>Sends a control from HomeSeer and waits for the ISY stand-in to receive a request matching request.</summary>
        static void Control(House house, int dvref, string value, string request)
        {
            // Marking first keeps a matching request left over from an earlier control from
            // passing the wait.
            int mark = house.Isy.Out.Mark;
            house.HS.Ask("control " + dvref + " " + value, "^control " + dvref + " " + value + " sent");
            house.Isy.Out.Wait(request, mark);
        }

        [Fact]
        public void CreatesADeviceForEveryNodeKindAndMapsThemBackOnTheNextStart()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                Connect(house, "&Location=1&Location2=2");
                Dictionary<int, string> devices = house.Devices();
                List<string> types = devices.Values.Select(d => Regex.Match(d, "type \"([^\"]*)\"").Groups[1].Value).ToList();
                // The 91 devices are the 84 node devices counted below plus the 3 programs, 1
                // scene, 2 variables and 1 network resource counted in ConnectionTests.
                Assert.Equal(91, devices.Count);
                Assert.Equal(9, types.Count(t => t == "ISY Dimmer"));          // lamp, keypad load and 7 buttons
                Assert.Equal(3, types.Count(t => t == "ISY Relay"));           // relay, FanLinc light and fan
                Assert.Equal(11, types.Count(t => t == "ISY Climate"));        // 9 thermostat capabilities, cool and heat nodes
                Assert.Equal(2, types.Count(t => t == "ISY Energy Monitor"));  // iMeter CPW and TPW
                Assert.Equal(55, types.Count(t => t == "ISY Module"));         // FLEX, electricity, network and 52 weather readings
                Assert.Equal(2, types.Count(t => t == "ISY Sensor"));          // IOLinc sensor and relay
                Assert.Equal(1, types.Count(t => t == "ISY Security"));
                Assert.Equal(1, types.Count(t => t == "ISY Access Control"));

                Assert.Matches("\"Living Room Lamp\" address 14 A1 01 1 location Living Room/Main Floor type \"ISY Dimmer\" Standalone", devices[house.Device("\"Living Room Lamp\"")]);
                Assert.Matches("\"Porch Light At Dusk\" address P2 location Outdoor/ type \"ISY Program\"", devices[house.Device("\"Porch Light At Dusk\"")]);
                Assert.Matches("\"Keypad B\" .* Child", devices[house.Device("\"Keypad B\"")]);
                // This log line shows the meter's TPW reading reached its device as a string with
                // its unit.
                house.HS.Out.Wait("^Device \\d+ House Meter - TPW string 0.33 kW-h$");

                string thermostat = Detail(house, house.Device("\"Thermostat\""));
                Assert.Matches("Parent_Root value 71 ", thermostat);
                Assert.Equal(10, Regex.Matches(thermostat, "  associated ").Count);
                string mode = Detail(house, house.Device("\"Thermostat - Mode\""));
                // The mode child keeps the node address, a capability number and config data as
                // extra data on the device.
                Assert.Matches("extra Address = 14 A8 08 1\n  extra Capability = 4\n  extra Config = \\(data\\)", mode);
                Assert.Matches("pair Both 1 \"Heat\" _ThermModeHeat Single_Text_from_List", mode);
                Assert.Matches("Child value 3 ", mode);
                string csp = Detail(house, house.Device("\"Thermostat - CSP\""));
                // The cool set point device reads 76, and its Up and Down buttons are the control
                // values -8 and -9.
                Assert.Matches("value 76 ", csp);
                Assert.Matches("pair Control -8 \"Up\" _CoolSetPoint Button\n  pair Control -9 \"Down\" _CoolSetPoint Button", csp);
                Assert.Matches("\"Thermostat - Units\" .* value 2 ", Detail(house, house.Device("\"Thermostat - Units\"")));

                // The relay's node goes from the ISY while HomeSeer is down: its device stays, not
                // the plug-in's any more; the others map back to their nodes, none is made again.
                int porch = house.Device("\"Porch Light\"");
                // HomeSeer is stopped before the node is removed, so the plug-in meets the change
                // only while loading at the next start; the wait starts from mark 0 with a limit
                // of 120 to cover that load.
                house.HS.Dispose();
                house.Isy.Ask("remove 14 A2 02 1", "^ok removed");
                house.StartHomeSeer();
                house.HS.Out.Wait(House.Connected, 0, 120);
                // The same keys before and after mean no device was deleted, the removed node's
                // included, and none was made twice.
                Assert.Equal(devices.Keys.OrderBy(k => k), house.Devices().Keys.OrderBy(k => k));
                Assert.Matches("ISY device 14 A2 02 1 \\(Porch Light\\) no longer exists", house.HS.Out.Text);
                // The orphaned device no longer answers a poll and its control is refused, while a
                // program device still gets through; with no UDIService line since the mark,
                // nothing went out for the removed node.
                house.HS.Ask("poll " + porch, "^poll " + porch + ": Device_Not_Found");
                house.HS.Out.Wait("^Device \\d+ Thermostat - HSP value 68$");
                house.HS.Ask("poll " + house.Device("\"Thermostat - HSP\""), ": OK 68$");
                int mark = house.Isy.Out.Mark;
                house.HS.Ask("control " + porch + " 255", "No matching record for ID " + porch);
                house.HS.Ask("control " + house.Device("\"Porch Light At Dusk\"") + " -11", " sent$");
                house.Isy.Out.Wait("D2DCommand id=2 ", mark);
                Assert.False(house.Isy.Out.Has("UDIService", mark));
            }
        }

        [Fact]
        public void ControlsReachTheIsyAndTheDeviceTabHidesAPair()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                Connect(house);
                int lamp = house.Device("\"Living Room Lamp\"");
                // 50 percent goes out as action 128 on the 0 to 255 scale, and the HomeSeer device
                // then reads 50 again once the ISY reports back.
                Control(house, lamp, "50", "UDIService control=DON action=128 node=14 A1 01 1");
                house.Isy.Ask("state 14 A1 01 1", "ST=128");
                house.HS.Out.Wait("^Device " + lamp + " Living Room Lamp value 50$");
                house.HS.Ask("poll " + lamp, "^poll " + lamp + ": OK 50$");
                Control(house, lamp, "-1", "control=DOF action=0 node=14 A1 01 1");
                // -12 is the lamp's Fast On pair, sent as DFON with an empty action.
                Control(house, lamp, "-12", "control=DFON action= node=14 A1 01 1");
                Control(house, house.Device("\"Porch Light\""), "255", "control=DON action=255 node=14 A2 02 1");
                Control(house, house.Device("\"Garage Door Relay\""), "255", "control=DON action=255 node=14 A7 07 2");
                Control(house, house.Device("\"Ceiling Fan\""), "191", "control=DON action=191 node=14 A4 04 2");
                int scene = house.Device("\"Evening\"");
                // Scene value 0 sends DOF and 100 sends DON 255; the member node 14 A4 04 1 then
                // reports 127, its own level rather than the 255 sent.
                Control(house, scene, "0", "control=DOF action= node=20001");
                Control(house, scene, "100", "control=DON action=255 node=20001");
                house.Isy.Ask("state 14 A4 04 1", "ST=127");
                Control(house, scene, "-7", "control=DIM action= node=20001");
                int door = house.Device("\"Front Door Lock\"");
                // Lock command 1 goes out as SECMD 1, and the lock device then reads 100.
                Control(house, door, "1", "control=SECMD action=1 node=14 A6 06 1");
                house.HS.Out.Wait("^Device " + door + " Front Door Lock value 100$");
                Control(house, house.Device("\"Thermostat - Mode\""), "1", "control=CLIMD action=1 ");
                Control(house, house.Device("\"Thermostat - Fan\""), "1", "control=CLIFS action=7 ");
                // Up (-8) on the cool set point of 76 sends 154, which is 77 doubled; the heat set
                // point of 70 below goes out as 140 the same way.
                Control(house, house.Device("\"Thermostat - CSP\""), "-8", "control=CLISPC action=154 ");
                Control(house, house.Device("\"Thermostat - HSP\""), "70", "control=CLISPH action=140 ");
                // Down on the root thermostat goes out as DIM, after which both set points read 2
                // lower: 140 to 138 and 154 to 152.
                Control(house, house.Device("\"Thermostat\""), "-9", "control=DIM action= node=14 A8 08 1");
                house.Isy.Ask("state 14 A8 08 1", "CLISPH=138 CLISPC=152 CLIMD=1 CLIFS=7 ");
                // -11 on a program sends D2DCommand with a runif element inside cmd, and -3 sends
                // runelse.
                Control(house, house.Device("\"Morning Wake Up\""), "-11", "D2DCommand id=3 .* cmd=<runif />");
                Control(house, house.Device("\"Porch Light At Dusk\""), "-3", "D2DCommand id=2 .* cmd=<runelse />");
                // The variable is set over REST rather than SOAP, with 1, 1 and the value 7 in the
                // path.
                Control(house, house.Device("\"Door Count\""), "7", "REST /rest/vars/set/1/1/7");
                Control(house, house.Device("\"Send Alert\""), "-10", "network resource 1 \"Send Alert\" run \\(1\\)");
                Control(house, house.Device("\"House Meter - TPW\""), "-5", "control=RESET action= node=14 A9 09 1");
                Control(house, house.Device("\"House Meter - CPW\""), "-4", "QueryAll node=14 A9 09 1");
                house.Isy.Ask("state 14 A9 09 1", "TPW=0");
                // One full state reply checks the variable and both programs; runif leaves program
                // 3 at s=21, runelse leaves program 2 at s=31.
                int state = house.Isy.Send("state");
                house.Isy.Out.Wait("^variable 1 1 \"Door Count\" = 7", state);
                house.Isy.Out.Wait("^program 3 \"Morning Wake Up\" parent=0 s=21", state);
                house.Isy.Out.Wait("^program 2 \"Porch Light At Dusk\" parent=1 s=31", state);

                // The device tab: hiding Toggle removes its pair, showing it brings it back.
                house.HS.Ask("devicepost " + lamp + " id=hide_toggle&hide_toggle=checked", "DoneAndSave");
                Assert.DoesNotMatch("\"Toggle\"", Detail(house, lamp));
                Assert.Matches("pair Control -12 \"Fast On\"", Detail(house, lamp));
                house.HS.Ask("devicepost " + lamp + " id=hide_toggle&hide_toggle=unchecked", "DoneAndSave");
                Assert.Matches("pair Control -1 \"Toggle\" _On_Alternate Button", Detail(house, lamp));
                house.HS.Ask("devicepost " + scene + " id=hide_bright&hide_bright=checked", "DoneAndSave");
                Assert.DoesNotMatch("\"Bright\"", Detail(house, scene));
                // devicetab saves the tab's HTML in the test folder; it must show the scene's
                // checkbox checked and list each member with its on level and ramp time.
                house.HS.Ask("devicetab " + scene, "^saved ");
                string tab = File.ReadAllText(Path.Combine(house.Folder, "device" + scene + ".html"));
                Assert.Matches("name=\"hide_bright\" value=\"checked\" [^>]* checked>", tab);
                Assert.Matches("<td>Living Room Lamp</td><td>75%</td><td>0.5 seconds</td>", tab);
                Assert.Matches("<td>Ceiling Light</td><td>50%</td><td>2 seconds</td>", tab);
            }
        }
    }
}
