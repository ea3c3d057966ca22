/*
 * Checks the node model and the static logger directly, without the running programs. The node
 * tests cover how an ISY type and address pick a category and a node class, and how matching,
 * value scaling and name splitting behave. The logger tests share static state, so each one adds a
 * listener, removes it at the end, and turns tracing and profiling back off.
 */
using System.Collections.Generic;
using ISYCommon;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>The node model the plug-in rests on: category, class and value rules.</summary>
    public class NodeTests
    {
        /// <summary>
        /// NewNode takes no flag, so Flag is set afterwards: 128 for plain nodes, while the scene
        /// test passes 132.
        /// </summary>
        private static node Node(string type, string address, int flag = 128, short family = 0)
        {
            node n = node.NewNode('\0', family, type, address);
            n.Address = address;
            n.Flag = flag;
            n.Type = type;
            return n;
        }

        /// <summary>
        /// The category depends on the numbers of the type as a whole, not only the first one:
        /// 1.32, 1.66 and 1.46 give three different categories. An empty type with a numeric
        /// address is unknown unless the flag marks a scene.
        /// </summary>
        [Theory]
        [InlineData("1.32.65.0", "14 A1 01 1", "TYPE_DIMMER")]
        [InlineData("1.66.68.0", "14 A3 03 2", "TYPE_KEYPAD")]
        [InlineData("1.46.69.0", "14 A4 04 2", "TYPE_FAN_SWITCH")]
        [InlineData("2.57.65.0", "14 B1 01 1", "TYPE_OUTLET_RELAY")]
        [InlineData("5.11.16.0", "14 A8 08 2", "TYPE_CLIMATE_SUB")]
        [InlineData("7.0.65.0", "14 A7 07 1", "TYPE_IO")]
        [InlineData("16.1.65.0", "14 A5 05 1", "TYPE_SECURITY")]
        [InlineData("100.0.0.0", "P2", "TYPE_PROGRAM")]
        [InlineData("500.10.0.0", "21011", "TYPE_ENERGY_MOD")]
        [InlineData("600.0.0.0", "NET1", "TYPE_NETWORK")]
        [InlineData("700.2.0.0", "VAR_2_1", "TYPE_STATE_VARIABLE")]
        [InlineData("4.17.1.0", "ZW002_1", "TYPE_DIMMER")]
        [InlineData("", "20001", "TYPE_UNKNOWN")]
        public void CategoryComesFromTheIsyType(string type, string address, string category)
        {
            Assert.Equal(category, Node(type, address).Category.ToString());
        }

        [Fact]
        public void AGroupWithTheSceneFlagIsAScene()
        {
            // This uses the same empty type and address as the unknown row above; only the flag
            // differs.
            Assert.Equal("TYPE_SCENE", Node("", "20001", 132).Category.ToString());
        }

        [Fact]
        public void NodesAreBuiltAsTheClassTheirCallersCastTo()
        {
            // NewNode must return these subclasses because callers cast to them. The weather node
            // is chosen by its address alone, since its type is empty.
            Assert.IsType<thermostat_node>(Node("5.11.16.0", "14 A8 08 1"));
            Assert.IsType<imeter_node>(Node("9.7.135.0", "14 A9 09 1"));
            Assert.IsType<weather_node>(node.NewNode('\0', 0, "", "21020"));
            Assert.IsType<node>(Node("1.32.65.0", "14 A1 01 1"));
            Assert.Equal(9, Node("5.11.16.0", "14 A8 08 1").Capabilities);
            Assert.Equal(1, Node("1.32.65.0", "14 A1 01 1").Capabilities);
        }

        [Fact]
        public void AnAddressMatchesWhateverItsCaseAndSpacesAround()
        {
            node n = Node("1.32.65.0", "14 A1 01 1");
            // Matching trims spaces and ignores case but still compares the whole address, so a
            // different button of the same device fails.
            Assert.True(n.match(" 14 a1 01 1 "));
            Assert.False(n.match("14 A1 01 2"));
        }

        [Fact]
        public void LightsShowPercentOtherNodesTheIsyValue()
        {
            node dimmer = Node("1.32.65.0", "14 A1 01 1");
            dimmer.Status = "128";
            // A light's status is a level from 0 to 255. 128 shows as 50 percent (128 / 255 is
            // about 0.502), CurrentValue keeps 128, and 100 percent maps back to 255.
            Assert.Equal(50, dimmer.Value(0));
            Assert.Equal(128, dimmer.CurrentValue);
            Assert.Equal(255, dimmer.Percent2Level(100));

            node relay = Node("2.42.67.0", "14 A2 02 1");
            relay.Status = "255";
            // Relays and programs give the raw ISY value, not a percentage.
            Assert.Equal(255, relay.Value(0));

            node program = Node("100.0.0.0", "P2");
            program.Status = "21";
            Assert.Equal(21, program.Value(0));
        }

        [Fact]
        public void SensorReadingsGiveTheirNumber()
        {
            node weather = node.NewNode('\0', 0, "", "21020");
            weather.SetStatus((int)weather_node.WEATHER.WindDirection, "NNW");
            // Wind direction is kept as a compass point; NNW reads 15, the last of sixteen points
            // counted from N as 0.
            Assert.Equal(15, weather.Value((int)weather_node.WEATHER.WindDirection));

            // Slot 1 of this multi-sensor is its humidity.
            node sensor = new multisensor_node((int)node.isy_family_t.ZWAVE);
            sensor.SetStatus(1, "45.6");
            // 45.6 rounds to 46; it is not cut to 45.
            Assert.Equal(46, sensor.Value(1));
        }

        [Fact]
        public void TheNameSplitsIntoLocationsAtTheDelimiter()
        {
            // The constructor's character is the delimiter that Name splits at. The last part
            // stays as Name, the part before it becomes Location, the one before that Location2,
            // and FullName joins all three with spaces.
            node n = new node('/');
            n.Name = "Upstairs/Bedroom/Lamp";
            Assert.Equal("Lamp", n.Name);
            Assert.Equal("Bedroom", n.Location);
            Assert.Equal("Upstairs", n.Location2);
            Assert.Equal("Upstairs Bedroom Lamp", n.FullName);
        }
    }

    /// <summary>The logger's level filter, tracing and profiling.</summary>
    public class LoggerTests
    {
        [Fact]
        public void OnlyMessagesAtOrBelowTheLevelPass()
        {
            List<string> seen = new List<string>();
            isy_logger.EventClient listener = seen.Add;
            isy_logger.AddListener(listener);
            isy_logger.Level = LOG_LEVELS.WARNING;
            // At WARNING an error passes and a debug line does not; once Level is DEBUG, the next
            // debug line passes.
            isy_logger.Error("an error");
            isy_logger.Debug("a debug line");
            isy_logger.Level = LOG_LEVELS.DEBUG;
            isy_logger.Debug("another debug line");
            isy_logger.RemoveListener(listener);

            Assert.Contains("an error", seen);
            Assert.DoesNotContain("a debug line", seen);
            Assert.Contains("another debug line", seen);
        }

        [Fact]
        public void TracedFunctionsAreLoggedAndProfiled()
        {
            List<string> seen = new List<string>();
            isy_logger.EventClient listener = seen.Add;
            isy_logger.AddListener(listener);
            // Each entry decides whether entering that function writes a trace line.
            isy_logger.FunctionList["Traced"] = new traceinfo(true, 0);
            isy_logger.FunctionList["Untraced"] = new traceinfo(false, 1);
            isy_logger.TraceStart(true);
            isy_logger.TraceEnabled = true;
            isy_logger.Profiling = true;
            Traced();
            Untraced();
            isy_logger.TraceEnabled = false;
            isy_logger.Profiling = false;
            isy_logger.RemoveListener(listener);

            Assert.Contains(seen, l => l.StartsWith("TRACE Traced: enter"));
            Assert.DoesNotContain(seen, l => l.StartsWith("TRACE Untraced"));
            // Untraced writes no trace line, yet its count also reads 1 after one call, although
            // its entry was created with 1.
            Assert.Equal(1, isy_logger.FunctionList["Traced"].Count);
            Assert.Equal(1, isy_logger.FunctionList["Untraced"].Count);
        }

        private static void Traced()
        {
            // TraceEnter takes no name, yet the line reads "TRACE Traced", so the calling method's
            // name is the FunctionList key. Renaming these two methods breaks the lookups above.
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
        }

        private static void Untraced()
        {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
        }
    }
}
