/*
 * Feeds ISY events into a running house and checks each one by the device line HomeSeer prints
 * afterwards. Both tests start HomeSeer, connect through DeviceTests.Connect, then type commands
 * to house.Isy. Push takes HomeSeer's output mark before typing, so only lines printed after the
 * command can satisfy the wait. The first test covers status values for each kind of device and
 * for address-less module events. The second covers a rename, new nodes with and without AutoAdd,
 * a node of an unlisted kind, and a removal.
 */
using System;
using System.Threading;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>ISY events reaching HomeSeer: status updates, configuration changes and a system update.</summary>
    public class EventTests
    {
        /// <summary>Types a command on the ISY stand-in and waits for HomeSeer to print a line matching change.</summary>
        static void Push(House house, string command, string change)
        {
            // Taken before the command, so a quick answer is not missed and an older matching line
            // cannot pass for this one.
            int mark = house.HS.Out.Mark;
            // Waiting for the ISY's "ok " means the command was taken before HomeSeer is watched.
            house.Isy.Ask(command, "^ok ");
            // Uses the default 60 seconds; on timeout Wait throws with the last 60 output lines.
            house.HS.Out.Wait(change, mark);
        }

        [Fact]
        public void StatusEventsUpdateTheDevices()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                DeviceTests.Connect(house);

                Push(house, "set 14 A2 02 1 255", "^Device \\d+ Porch Light value 255$");
                // Events for an address the plug-in has no device for change nothing; the next event is handled.
                int mark = house.HS.Out.Mark;
                // Address 99 99 99 1 belongs to no device; each Ask here waits only for the ISY's
                // ok, not for HomeSeer.
                house.Isy.Ask("event ST 255 99 99 99 1", "^ok ");
                house.Isy.Ask("event CLISPH 140 99 99 99 1", "^ok ");
                house.Isy.Ask("event TPW 10 99 99 99 1", "^ok ");
                house.Isy.Ask("event _3 NN 99 99 99 1 <newName>Nobody</newName>", "^ok ");
                // A level of 128 is expected to show as 50, so the lamp's value is converted
                // rather than copied.
                Push(house, "set 14 A1 01 1 128", "^Device \\d+ Living Room Lamp value 50$");
                // Any Device line since the mark must name one of the two known devices, so none
                // of the four events above updated some other device.
                Assert.All(house.HS.Out.Since(mark).FindAll(l => l.StartsWith("Device ")), l => Assert.Matches(" (Porch Light|Living Room Lamp) value ", l));

                Push(house, "set 14 A5 05 1 255", "^Device \\d+ Hall Motion value 255$");
                Push(house, "set 14 A7 07 1 255", "^Device \\d+ Garage Door Sensor value 255$");
                // The lock's 255 is expected as 100, while motion and door sensors keep 255.
                Push(house, "set 14 A6 06 1 255", "^Device \\d+ Front Door Lock value 100$");
                // The fan node ends in 2 rather than 1, and its 63 is kept as it is.
                Push(house, "set 14 A4 04 2 63", "^Device \\d+ Ceiling Fan value 63$");

                // The thermostat's 150, 130 and 160 are expected as 75, 65 and 80; mode, call,
                // humidity and units pass through unchanged.
                Push(house, "event ST 150 14 A8 08 1", "^Device \\d+ Thermostat value 75$");
                Push(house, "event CLISPH 130 14 A8 08 1", "^Device \\d+ Thermostat - HSP value 65$");
                Push(house, "event CLISPC 160 14 A8 08 1", "^Device \\d+ Thermostat - CSP value 80$");
                Push(house, "event CLIMD 2 14 A8 08 1", "^Device \\d+ Thermostat - Mode value 2$");
                // Fan mode 7 is checked as the string On, not as a value.
                Push(house, "event CLIFS 7 14 A8 08 1", "^Device \\d+ Thermostat - Fan string On$");
                Push(house, "event CLIHCS 1 14 A8 08 1", "^Device \\d+ Thermostat - Call value 1$");
                Push(house, "event CLIHUM 50 14 A8 08 1", "^Device \\d+ Thermostat - Hum value 50$");
                Push(house, "event UOM 1 14 A8 08 1", "^Device \\d+ Thermostat - Units value 1$");

                // These events carry no node address; value and unit are joined into one string,
                // with F shown as &deg;F.
                Push(house, "event _11 6 <value>55</value><unit>%</unit>", "^Device \\d+ Humidity string 55%$");
                Push(house, "event _11 1 <value>70</value><unit>F</unit>", "^Device \\d+ Temperature string 70&deg;F$");

                // A channel report with no node address is expected to update the Electricity
                // Monitor device's string.
                Push(house, "event _13 2 <channel num=\"1\"><power unit=\"W\">100</power><total unit=\"kWh\">5</total><voltage unit=\"V\">120</voltage>"
                    + "<polarized unit=\"W\">100</polarized><current unit=\"A\">1</current></channel>", "^Device \\d+ Electricity Monitor string 5W$");
                // The module's channel count is kept (the debug build prints each energy update).
                Push(house, "event _13 1 <numChannels>7</numChannels>", "^EnergyEvent update for: 21011 \\[7\\] ");
                // A TPW of 1500 is expected as the string 0.42 kW-h on the meter's TPW child.
                Push(house, "event TPW 1500 14 A9 09 1", "^Device \\d+ House Meter - TPW string 0.42 kW-h$");
                Push(house, "event _10 6 <status>1</status>", "^Device \\d+ FLEX Your Power value 1$");
                // Variable type 1, id 1 set to 9 is expected on the Door Count device.
                Push(house, "event _1 6 <var type=\"1\" id=\"1\"><val>9</val><ts>20240101 10:00:00</ts></var>", "^Device \\d+ Door Count value 9$");
                // Program 0003 with status 21 is expected on Morning Wake Up as value 21.
                Push(house, "event _1 0 <id>0003</id><s>21</s><r></r><f></f><on/>", "^Device \\d+ Morning Wake Up value 21$");
            }
        }

        [Fact]
        public void ConfigurationChangesAndASystemUpdateReachTheDevices()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                DeviceTests.Connect(house);
                // The ref is read before the rename so the later check follows the same device
                // under its new name.
                int lamp = house.Device("\"Living Room Lamp\"");
                Push(house, "rename 14 A1 01 1 Reading Lamp", "Updating Living Room Lamp to Reading Lamp");
                // The listing line for the same ref must now carry the new name.
                Assert.Matches("^device " + lamp + " \"Reading Lamp\" ", DeviceTests.Detail(house, lamp));

                // Without AutoAdd a new node gets its device only when the ISY's update revalidates.
                house.Isy.Ask("add 14 B1 01 1 1.32.65.0 New Dimmer", "^ok ");
                // Once an unrelated update has gone through, a device created straight from the
                // add would most likely have been printed already.
                Push(house, "set 14 A5 05 1 255", "^Device \\d+ Hall Motion value 255$");
                // Checked over all output from position 0.
                Assert.False(house.HS.Out.Has("created: New Dimmer"));
                // An _1 2 event with a key is what leads to revalidation here, and the device
                // appears only then.
                Push(house, "event _1 2 <key>1234</key>", "^Device \\d+ created: New Dimmer$");

                // Posts the options again with the same address and credentials, adding
                // AutoAdd=true.
                house.HS.Ask("post ISYInsteon_config id=save_options&IPAddress=127.0.0.1:" + house.IsyPort + "&Username=admin&Password=admin&AutoAdd=true", "^post ISYInsteon_config:");
                // With AutoAdd on, the add alone creates the device.
                Push(house, "add 14 B2 01 1 1.32.65.0 Newer Dimmer", "^Device \\d+ created: Newer Dimmer$");
                // A kind the device factory does not list (pool/spa) is added, renamed and updated like the others.
                Push(house, "add 14 C1 01 1 6.0.0.0 Pool Pump", "^Device \\d+ created: Pool Pump$");
                int pool = house.Device("\"Pool Pump\"");
                // Its type is set by its set-up, which goes on after it is created (another device's may end first).
                for (DateTime end = DateTime.Now.AddSeconds(20); !DeviceTests.Detail(house, pool).Contains("type \"ISY Pool & Spa\"") && DateTime.Now < end; )
                    Thread.Sleep(300);
                // The loop above stops after 20 seconds without failing; this assertion fails then
                // and shows the detail.
                Assert.Matches("type \"ISY Pool & Spa\"", DeviceTests.Detail(house, pool));
                Push(house, "rename 14 C1 01 1 Spa Pump", "Updating Pool Pump to Spa Pump");
                // Matching on the pool ref shows that the renamed device keeps its ref and takes
                // the update.
                Push(house, "set 14 C1 01 1 255", "^Device " + pool + " Spa Pump value 255$");

                int porch = house.Device("\"Porch Light\"");
                // The deleted line must carry the ref the porch light had before the remove.
                Push(house, "remove 14 A2 02 1", "^Device " + porch + " deleted$");
                // A fresh listing confirms the ref is gone from HomeSeer.
                Assert.False(house.Devices().ContainsKey(porch));
            }
        }
    }
}
