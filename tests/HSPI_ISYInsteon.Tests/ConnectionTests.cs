using System.Linq;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>Pointing the plug-in at the ISY from its Options form, and the load that follows.</summary>
    public class ConnectionTests
    {
        [Fact]
        public void ConnectsAndLoadsTheHouse()
        {
            using (House house = new House())
            {
                house.StartHomeSeer("log=debug");
                house.Connect();
                house.HS.Out.Wait("Calling GetD2D");
                house.HS.Ask("status", "status: OK ISYInsteon Running\\.");
                var types = house.Devices().Values.Select(d => System.Text.RegularExpressions.Regex.Match(d, "type \"([^\"]*)\"").Groups[1].Value).ToList();
                // These are the devices that are not nodes: three programs, one scene, two
                // variables and one network resource.
                Assert.Equal(3, types.Count(t => t == "ISY Program"));
                Assert.Equal(1, types.Count(t => t == "ISY Scene"));
                Assert.Equal(2, types.Count(t => t == "ISY Variable"));
                Assert.Equal(1, types.Count(t => t == "ISY Network Resource"));
                house.Isy.Out.Wait("subscriber connected");
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndMakesNoDevices()
        {
            using (House house = new House())
            {
                house.StartHomeSeer();
                house.Connect("admin", "wrong");
                Assert.True(house.Isy.Out.Has("refused \\(401\\)"));
                Assert.Matches("ISY configuration query failed", house.HS.Out.Text);
                Assert.Empty(house.Devices());
            }
        }
    }
}
