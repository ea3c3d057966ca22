using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>The plug-in's start from the HomeSeer stand-in, its status and its shutdown.</summary>
    public class StartTests
    {
        [Fact]
        public void StartsRegistersAndShutsDown()
        {
            using (House house = new House())
            {
                StandIn hs = house.StartHomeSeer();
                Output o = hs.Out;
                // Patterns are regular expressions, so literal parentheses and dots are escaped.
                o.Wait("Plug-in ISYInsteon connected \\(instance ''\\)");
                o.Wait("LOG ISYInsteon: I have connected to HS");
                o.Wait("Event callback registered: CONFIG_CHANGE");
                o.Wait("Config link: ISYInsteon_config");
                o.Wait("Link: ISYInsteon_status");
                o.Wait("Link: ISYInsteon_thermostats");
                o.Wait("ISYInsteon Unregistered\\.");
                o.Wait("InitIO returned \"\"");
                hs.Ask("status", "status: INFO ISYInsteon Initializing\\.");
                // The returned mark makes the exit lines count only if they appear after quit.
                int mark = hs.Send("quit");
                o.Wait("ISYInsteon Exiting\\.\\.\\.", mark);
                o.Wait("Plug-in exited\\.", mark);
            }
        }

        [Fact]
        public void KeepsRetryingWhereNoHostListens()
        {
            using (House house = new House())
            {
                house.HS = new StandIn("HomeSeerHost.exe", "server=127.0.0.2", house.Folder);
                int first = house.HS.Out.Wait("Connection attempt failed").Index;
                Output o = house.HS.Out;
                Assert.Matches("ISYInsteon Connecting to server at 127.0.0.2", o.Text);
                // Waiting again from the current mark with a limit of 30 requires a later failure,
                // showing a retry rather than a stop.
                o.Wait("Connection attempt failed", o.Mark, 30);
                Assert.DoesNotMatch("InitIO returned", o.Text);
            }
        }
    }
}
