/*
 * Exposes the plug-in's entry points to the host application. It registers with the host and
 * renames ISY nodes when a device's name or location is edited. It routes condition HTML requests
 * by a numeric type code to the matching Condition* class. It also answers status and measurement
 * queries by reading the shared static m_isy_info. RegisterCallback must run before ConfigDevice2,
 * the instance FindNode and the methods built on them, because they use the hs reference it
 * assigns. Most lookups treat a node whose Name is empty as "not found" and return an empty
 * string, "FAILED" or 0 instead of throwing.
 */
using System;
using Scheduler;
using System.IO.Ports;
using System.Collections.Generic;

//interface with device 
namespace HSPI_ISYINSTEON
{
    /**
     * The HSPlugin class.
     **/
    public partial class HSPI : MarshalByRefObject
    {
        /// <summary>
        /// Records the executing assembly's version string in VERSION when the plug-in object is
        /// constructed; nothing else is set up here.
        /// </summary>
        public HSPI()
        {
            VERSION = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private bool FixUpProgramID
        {
            get { return bg; }
            set { bg = value; }
        }

        private bool FixUpDeviceInfo
        {
            get { return bh; }
            set { bh = value; }
        }

        private bool gIOEnabled = false;

        private bool ThermostatPageConfigured = false;
        private bool StatusPageConfigured = false;

        /// <summary>
        /// Keeps m_debug_level and the logger's level in step, so setting this property is the way
        /// to change how much ISYCommon.isy_logger writes.
        /// </summary>
        internal static int DebugLevel
        {
            get
            {
                return m_debug_level;
            }
            set
            {
                m_debug_level = value;
                // Without this line, changing DebugLevel would only alter what LogLevel reports
                // and leave the logger filtering at its old level.
                ISYCommon.isy_logger.Level = (int)m_debug_level;
            }

        }

        /// <summary>
        /// Stores the host callback and the interface object it returns; frm must be a clsHSPI, or
        /// the cast throws InvalidCastException before anything is stored.
        /// </summary>
        public void RegisterCallback(ref object frm)
        {
            callback = (clsHSPI)frm;
            hs = (hsapplication)callback.GetHSIface();
            // When no interface comes back, the user gets a message box, hs stays null and
            // InterfaceVersion is not read, so later calls through hs will fail.
            if (hs == null)
            {
                System.Windows.Forms.MessageBox.Show("Unable to access HomeSeer interface.");
            }
            else
            {
                //don't change this:
                InterfaceVersion = hs.InterfaceVersion();
            }
        }

        /// <summary>
        /// Always false: the plug-in reports that it does not use a host-managed COM port.
        /// </summary>
        public bool HSCOMPort
        {
            get
            {
                return false;
            }
        }

        public string Name
        {
            get
            {
                return IFACE_NAME;
            }
        }




        /// <summary>
        /// Returns the fixed capability value the host reads; change it only together with the
        /// host-side meaning of the number.
        /// </summary>
        public Int32 Capabilities()
        {
            return 20;
        }

        /// <summary>
        /// Both flags are constant true, so the host calls ConfigDevice2 and the condition methods
        /// below.
        /// </summary>
        public bool SupportsHS2
        {
            get
            {
                return true;
            }
        }

        public bool SupportsConfigDevice2
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Runs when a device is configured. It returns the new ISY name when a rename was sent to
        /// the ISY, and returns "" in every other case: null device, a device owned by another
        /// interface, an unmapped node, a multi-line key other than 0, or no change.
        /// </summary>
        public string ConfigDevice2(Scheduler.Classes.DeviceClass dv)
        {
            string new_name = "";
            string sDelimiter = "";
            string[] delimiters = { "::" };
            bool perform_rename = false;

            // A null device or one whose @interface is not IFACE_NAME is ignored, so edits to
            // other plug-ins' devices never reach the ISY.
            if (dv == null)
                return new_name;

            if (dv.@interface != IFACE_NAME)
                return new_name;

            // The delimiter placed between location and name when building the ISY name; it
            // defaults to "" when the INI key is absent.
            sDelimiter = hs.GetINISetting("isy settings", "location_delimiter", "", "isy_settings.ini");
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Configure request for " + dv.iomisc);
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Device flags: " + dv.misc.ToString("{X}"));

            // The node is looked up by the device's iomisc string; an empty Name means the ISY has
            // no matching node, so the rename is abandoned and logged.
            ISYCommon.node device = m_isy_info.FindNode(dv.iomisc);
            if (device.Name == "")
            {
                ISYCommon.isy_logger.WriteEntry(ERROR, "ISY device mapping failure for " + dv.Name + " (" + dv.iomisc + ")");
                return new_name;
            }

            string address;
            int multiline_key;

            // iomisc may hold "address::key". If the text after "::" does not parse, TryParse
            // leaves multiline_key at 0 and the device is treated as the main line, e.g. "X::abc"
            // gives key 0 while "X::2" gives key 2.
            if (dv.iomisc.Contains("::"))
            {
                address = dv.iomisc.Split(delimiters, StringSplitOptions.None)[0];
                int.TryParse(dv.iomisc.Split(delimiters, StringSplitOptions.None)[1], out multiline_key);
            }
            else
            {
                address = dv.iomisc;
                multiline_key = 0;
            }

            // Only key 0 (the main device) can trigger a rename; secondary keys of a multi-line
            // device never change the ISY name from here.
            if (multiline_key == 0)
            {
                if (dv.Name != device.DisplayName(multiline_key))
                {
                    ISYCommon.isy_logger.WriteEntry(NOTICE, "Name Change. This will now change the name in ISY.");
                    perform_rename = true;
                }
                // A location edit renames the node only in location mode "3", which LocationInfo
                // labels "Parse From Name"; in that mode the location is part of the ISY name
                // itself.
                if (dv.location != device.Location)
                {
                    if (Location == "3")
                    {
                        ISYCommon.isy_logger.WriteEntry(NOTICE, "Location Change. This will now change the name in ISY");
                        perform_rename = true;
                    }
                }
            }

            // In mode "3" with a non-empty location the ISY name is rebuilt as location +
            // delimiter + name, e.g. location "Kitchen", delimiter "-", name "Light" gives
            // "Kitchen-Light". Otherwise only dv.Name is sent.
            if (perform_rename)
            {
                // set name/location now
                if (Location == "3" && dv.location != "")
                {
                    new_name = dv.location + sDelimiter + dv.Name;
                }
                else
                {
                    new_name = dv.Name;
                }
                ISYCommon.isy_logger.WriteEntry(NOTICE, "Changing " + device.Name + " to " + new_name);
                // The rename is sent through m_isy_info; the name computed above is still returned
                // whether or not the ISY accepts it.
                m_isy_info.RenameNode(device, new_name);
            }

            return new_name;
        }

        /// <summary>
        /// Ignores all its arguments and always reports success.
        /// </summary>
        public bool ConfigDevicePost(object[] pp, string DState, object dv)
        {
            return true;
        }

        public bool SupportsExtendedButtons()
        {
            return true;
        }

        public bool SupportsConditionHTML()
        {
            return true;
        }

        public bool SupportsConditionUI()
        {
            return true;
        }

        /// <summary>
        /// Builds the HTML editor for one condition type. A condition of -1 means the type must be
        /// read from the "ISYInsteon" field of cond_str. Any other value is used directly, and in
        /// that case parms stays empty when passed to SetValues.
        /// </summary>
        public string ConditionUIHTML(int condition, string cond_str)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            char d = Convert.ToChar(9);
            string output = "";
            long x = 0;

            // The (short)-1 cast still compares as -1. If cond_str has no "ISYInsteon" field, or
            // its value does not parse as an int, condition ends up -1 or 0. Either way the switch
            // takes the default branch and returns "".
            if (condition == (short)-1)
            {
                HTMLPublic.GetFormDataN(ref cond_str, ref x, ref parms);
                string sCond;
                if (parms.TryGetValue("ISYInsteon", out sCond))
                {
                    int.TryParse(sCond, out condition);
                }
            }

            // Codes 1 to 11 map to the Condition* classes. ConditionUIFormatHTML and
            // ConditionCheckHTML use the same numbering as strings, so a new condition type has to
            // be added in all three switches.
            switch (condition)
            {
                case 1:
                    ConditionDimmers.SetValues(parms);
                    output = ConditionDimmers.ConditionHTML;
                    break;
                case 2:
                    ConditionRelays.SetValues(parms);
                    output = ConditionRelays.ConditionHTML;
                    break;
                case 3:
                    ConditionIO.SetValues(parms);
                    output = ConditionIO.ConditionHTML;
                    break;
                case 4:
                    ConditionThermostat.SetValues(parms);
                    output = ConditionThermostat.ConditionHTML;
                    break;
                case 5:
                    ConditionPrograms.SetValues(parms);
                    output = ConditionPrograms.ConditionHTML;
                    break;
                case 6:
                    ConditionFlex.SetValues(parms);
                    output = ConditionFlex.ConditionHTML;
                    break;
                case 7:
                    ConditionWeather.SetValues(parms);
                    output = ConditionWeather.ConditionHTML;
                    break;
                case 8:
                    ConditionEnergy.SetValues(parms);
                    output = ConditionEnergy.ConditionHTML;
                    break;
                case 9:
                    ConditionEnergyManagement.SetValues(parms);
                    output = ConditionEnergyManagement.ConditionHTML;
                    break;
                case 10:
                    ConditionScenes.SetValues(parms);
                    output = ConditionScenes.ConditionHTML;
                    break;
                case 11:
                    ConditionFanlinc.SetValues(parms);
                    output = ConditionFanlinc.ConditionHTML;
                    break;
                default:
                    output = "";
                    break;
            }
            ISYCommon.isy_logger.WriteEntry(DEBUG, "ConditionUIHTML returning: \n  " + output);

            return output;
        }

        /// <summary>
        /// Logs the condition string and returns it unchanged.
        /// </summary>
        public string ConditionUIHTMLProc(string condition)
        {
            ISYCommon.isy_logger.WriteEntry(DEBUG, "in ConditionUIHTMLProc - " + condition);
            return condition;
        }

        /// <summary>
        /// Produces the readable summary of a saved condition by parsing its form data and passing
        /// the fields to the FormattedHTML of the class selected by "ISYInsteon".
        /// </summary>
        public string ConditionUIFormatHTML(string condition)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            long x = 0;
            string sCond;
            // This text is returned when the condition string is empty, has no "ISYInsteon" field,
            // or names an unknown type; only the last case is logged.
            string output = "Error in Condition data.";
            if ((condition) != "")
            {
                HTMLPublic.GetFormDataN(ref condition, ref x, ref parms);
                if (parms.TryGetValue("ISYInsteon", out sCond))
                {
                    switch (sCond)
                    {
                        case "1":
                            output = ConditionDimmers.FormattedHTML(parms);
                            break;
                        case "2":
                            output = ConditionRelays.FormattedHTML(parms);
                            break;
                        case "3":
                            output = ConditionIO.FormattedHTML(parms);
                            break;
                        case "4":
                            output = ConditionThermostat.FormattedHTML(parms);
                            break;
                        case "5":
                            output = ConditionPrograms.FormattedHTML(parms);
                            break;
                        case "6":
                            output = ConditionFlex.FormattedHTML(parms);
                            break;
                        case "7":
                            output = ConditionWeather.FormattedHTML(parms);
                            break;
                        case "8":
                            output = ConditionEnergy.FormattedHTML(parms);
                            break;
                        case "9":
                            output = ConditionEnergyManagement.FormattedHTML(parms);
                            break;
                        case "10":
                            output = ConditionScenes.FormattedHTML(parms);
                            break;
                        case "11":
                            output = ConditionFanlinc.FormattedHTML(parms);
                            break;
                        // Catches type codes outside "1" to "11", for example a condition saved
                        // with a type that the switch no longer lists.
                        default:
                            ISYCommon.isy_logger.WriteEntry(ERROR, "Condition format invalid: " + condition);
                            break;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Evaluates a saved condition through the CheckCondition of the class its "ISYInsteon"
        /// field selects. An empty string, a missing field or an unknown code evaluates to false,
        /// and none of these are logged.
        /// </summary>
        public bool ConditionCheckHTML(string condition)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            long x = 0;
            string sCond;
            bool output = false;

            if ((condition) != "")
            {
                HTMLPublic.GetFormDataN(ref condition, ref x, ref parms);
                if (parms.TryGetValue("ISYInsteon", out sCond))
                {
                    switch (sCond)
                    {
                        case "1":
                            output = ConditionDimmers.CheckCondition(parms);
                            break;
                        case "2":
                            output = ConditionRelays.CheckCondition(parms);
                            break;
                        case "3":
                            output = ConditionIO.CheckCondition(parms);
                            break;
                        case "4":
                            output = ConditionThermostat.CheckCondition(parms);
                            break;
                        case "5":
                            output = ConditionPrograms.CheckCondition(parms);
                            break;
                        case "6":
                            output = ConditionFlex.CheckCondition(parms);
                            break;
                        case "7":
                            output = ConditionWeather.CheckCondition(parms);
                            break;
                        case "8":
                            output = ConditionEnergy.CheckCondition(parms);
                            break;
                        case "9":
                            output = ConditionEnergyManagement.CheckCondition(parms);
                            break;
                        case "10":
                            output = ConditionScenes.CheckCondition(parms);
                            break;
                        case "11":
                            output = ConditionFanlinc.CheckCondition(parms);
                            break;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Formats one weather reading as its value followed by its unit string, e.g. a Temperature
        /// of 72 with TemperatureUnit "F" gives "72F". Item 100 gives LastUpdate with no unit.
        /// </summary>
        internal static string WeatherStatus(int item)
        {
            // Weather data is read only when exactly one weather-module node exists; with none or
            // with several, every item returns "".
            ISYCommon.node[] node = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_WEATHER_MOD, false);
            string ret = "";
            if (node.Length == 1)
            {
                // Items 1 to 51 are current, tomorrow and today readings in this order.
                // WeatherValue shares the numbering for the numeric items, so renumbering here
                // changes both methods.
                switch (item)
                {
                    case 1:   // Temperature
                        ret = node[0].Weather.Temperature.ToString() + node[0].Weather.TemperatureUnit;
                        break;
                    case 2:
                        ret = node[0].Weather.TemperatureHigh.ToString() + node[0].Weather.TemperatureUnit;
                        break;
                    case 3:
                        ret = node[0].Weather.TemperatureLow.ToString() + node[0].Weather.TemperatureUnit;
                        break;
                    case 4:
                        ret = node[0].Weather.FeelsLike.ToString() + node[0].Weather.TemperatureUnit;
                        break;
                    case 5:
                        ret = node[0].Weather.AverageTemperature.ToString() + node[0].Weather.TemperatureUnit;
                        break;
                    case 6:
                        ret = node[0].Weather.Humidity.ToString() + node[0].Weather.HumidityUnit;
                        break;
                    case 7:
                        ret = node[0].Weather.HumidityRate.ToString() + node[0].Weather.HumidityUnit;
                        break;
                    case 8:
                        ret = node[0].Weather.Pressure.ToString() + node[0].Weather.PressureUnit;
                        break;
                    case 9:
                        ret = node[0].Weather.PressureRate.ToString() + node[0].Weather.PressureUnit;
                        break;
                    case 10:
                        ret = node[0].Weather.DewPoint.ToString() + node[0].Weather.DewPointUnit;
                        break;
                    case 11:
                        ret = node[0].Weather.WindSpeed.ToString() + node[0].Weather.WindSpeedUnit;
                        break;
                    case 12:
                        ret = node[0].Weather.AvgWindSpeed.ToString() + node[0].Weather.WindSpeedUnit;
                        break;
                    case 13:
                        ret = node[0].Weather.WindDirection.ToString() + node[0].Weather.WindDirectionUnit;
                        break;
                    case 14:
                        ret = node[0].Weather.AvgWindDirection.ToString() + node[0].Weather.WindDirectionUnit;
                        break;
                    case 15:
                        ret = node[0].Weather.Gust.ToString() + node[0].Weather.GustUnit;
                        break;
                    case 16:
                        ret = node[0].Weather.GustDirection.ToString() + node[0].Weather.GustDirectionUnit;
                        break;
                    case 17:
                        ret = node[0].Weather.Rain.ToString() + node[0].Weather.RainUnit;
                        break;
                    case 18:
                        ret = node[0].Weather.Light.ToString() + node[0].Weather.LightUnit;
                        break;
                    case 19:
                        ret = node[0].Weather.LightRate.ToString() + node[0].Weather.LightRateUnit;
                        break;
                    case 20:
                        ret = node[0].Weather.RainRate.ToString() + node[0].Weather.RainRateUnit;
                        break;
                    case 21:
                        ret = node[0].Weather.MaxRainRate.ToString() + node[0].Weather.MaxRainRateUnit;
                        break;
                    case 22:
                        ret = node[0].Weather.Evapotranspiration.ToString() + node[0].Weather.EvapotranspirationUnit;
                        break;
                    case 23:
                        ret = node[0].Weather.IrrigationRequirement.ToString() + node[0].Weather.IrrigationRequirementUnit;
                        break;
                    case 24:
                        ret = node[0].Weather.WaterDeficit.ToString() + node[0].Weather.WaterDeficitUnit;
                        break;
                    case 25:
                        ret = node[0].Weather.Elevation.ToString() + node[0].Weather.ElevationUnit;
                        break;
                    case 26:
                        ret = node[0].Weather.Coverage.ToString() + node[0].Weather.CoverageUnit;
                        break;
                    case 27:
                        ret = node[0].Weather.Intensity.ToString() + node[0].Weather.IntensityUnit;
                        break;
                    case 28:
                        ret = node[0].Weather.Conditions.ToString() + node[0].Weather.ConditionsUnit;
                        break;
                    case 29:
                        ret = node[0].Weather.CloudConditions.ToString() + node[0].Weather.CloudConditionsUnit;
                        break;
                    case 30:
                        ret = node[0].Weather.AverageTemperatureTomorrow.ToString() + node[0].Weather.AverageTemperatureTomorrowUnit;
                        break;
                    case 31:
                        ret = node[0].Weather.HighTemperatureTomorrow.ToString() + node[0].Weather.HighTemperatureTomorrowUnit;
                        break;
                    case 32:
                        ret = node[0].Weather.LowTemperatureTomorrow.ToString() + node[0].Weather.LowTemperatureTomorrowUnit;
                        break;
                    case 33:
                        ret = node[0].Weather.HumidityTomorrow.ToString() + node[0].Weather.HumidityTomorrowUnit;
                        break;
                    case 34:
                        ret = node[0].Weather.WindSpeedTomorrow.ToString() + node[0].Weather.WindSpeedTomorrowUnit;
                        break;
                    case 35:
                        ret = node[0].Weather.GustSpeedTomorrow.ToString() + node[0].Weather.GustSpeedTomorrowUnit;
                        break;
                    case 36:
                        ret = node[0].Weather.RainTomorrow.ToString() + node[0].Weather.RainTomorrowUnit;
                        break;
                    case 37:
                        ret = node[0].Weather.SnowTomorrow.ToString() + node[0].Weather.SnowTomorrowUnit;
                        break;
                    case 38:
                        ret = node[0].Weather.CoverageTomorrow.ToString() + node[0].Weather.CoverageTomorrowUnit;
                        break;
                    case 39:
                        ret = node[0].Weather.IntensityTomorrow.ToString() + node[0].Weather.IntensityTomorrowUnit;
                        break;
                    case 40:
                        ret = node[0].Weather.ConditionsTomorrow.ToString() + node[0].Weather.ConditionsTomorrowUnit;
                        break;
                    case 41:
                        ret = node[0].Weather.CloudConditionsTomorrow.ToString() + node[0].Weather.CloudConditionsTomorrowUnit;
                        break;
                    case 42:
                        ret = node[0].Weather.AverageTemperatureToday.ToString() + node[0].Weather.AverageTemperatureTodayUnit;
                        break;
                    case 43:
                        ret = node[0].Weather.HighTemperatureToday.ToString() + node[0].Weather.HighTemperatureTodayUnit;
                        break;
                    case 44:
                        ret = node[0].Weather.LowTemperatureToday.ToString() + node[0].Weather.LowTemperatureTodayUnit;
                        break;
                    case 45:
                        ret = node[0].Weather.HumidityToday.ToString() + node[0].Weather.HumidityTodayUnit;
                        break;
                    case 46:
                        ret = node[0].Weather.RainToday.ToString() + node[0].Weather.RainTodayUnit;
                        break;
                    case 47:
                        ret = node[0].Weather.SnowToday.ToString() + node[0].Weather.SnowTodayUnit;
                        break;
                    case 48:
                        ret = node[0].Weather.CoverageToday.ToString() + node[0].Weather.CoverageTodayUnit;
                        break;
                    case 49:
                        ret = node[0].Weather.IntensityToday.ToString() + node[0].Weather.IntensityTodayUnit;
                        break;
                    case 50:
                        ret = node[0].Weather.ConditionsToday.ToString() + node[0].Weather.ConditionsTodayUnit;
                        break;
                    case 51:
                        ret = node[0].Weather.CloudConditionsToday.ToString() + node[0].Weather.CloudConditionsTodayUnit;
                        break;
                    case 100:
                        ret = node[0].Weather.LastUpdate.ToString();
                        break;
                    default:
                        ret = "";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Formats energy-meter readings for display from the single energy-module node, returning
        /// "" when there isn't exactly one such node or when the item is not listed.
        /// </summary>
        internal static string EnergyStatus(string item)
        {
            ISYCommon.node[] node = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_ENERGY_MOD, false);
            string ret = "";
            if (node.Length == 1)
            {
                switch (item)
                {
                    case "total":
                        // The custom format "#.##" rounds to two decimals and drops trailing
                        // zeros: 1234.567 gives "1234.57", 5.0 gives "5", and 0 gives "", so a
                        // zero total shows as " kWh".
                        ret = node[0].ElectricMeter.Total.ToString("#.##") + " kWh";
                        break;
                    case "watts":
                        ret = node[0].ElectricMeter.Watts.ToString("#.##") + "W";
                        break;
                    case "volts":
                        ret = node[0].ElectricMeter.Volts.ToString("#.##") + "V";
                        break;
                    case "amps":
                        ret = node[0].ElectricMeter.Amps.ToString("#.##") + "A";
                        break;
                    case "baseprice":
                        // Prices are divided by 100 before formatting, e.g. a BasePrice of 1299
                        // gives "$12.99".
                        ret = "$" + (node[0].ElectricMeter.BasePrice / 100d).ToString("#.##");
                        break;
                    case "price":
                        ret = "$" + (node[0].ElectricMeter.CurrentPrice / 100d).ToString("#.##");
                        break;
                    // Items "1" to "7" each build one channel line of utilization, polarized
                    // power, total, voltage and current, separated by commas, e.g. "120W, 80W,
                    // 3.5kWh, 121.2V, 1A".
                    case "1":
                        ret = node[0].ElectricMeter.GetUtilization(1).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(1).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(1).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(1).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(1).ToString("#.##") + "A";
                        break;
                    case "2":
                        ret = node[0].ElectricMeter.GetUtilization(2).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(2).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(2).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(2).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(2).ToString("#.##") + "A";
                        break;
                    case "3":
                        ret = node[0].ElectricMeter.GetUtilization(3).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(3).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(3).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(3).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(3).ToString("#.##") + "A";
                        break;
                    case "4":
                        ret = node[0].ElectricMeter.GetUtilization(4).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(4).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(4).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(4).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(4).ToString("#.##") + "A";
                        break;
                    case "5":
                        ret = node[0].ElectricMeter.GetUtilization(5).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(5).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(5).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(5).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(5).ToString("#.##") + "A";
                        break;
                    case "6":
                        ret = node[0].ElectricMeter.GetUtilization(6).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(6).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(6).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(6).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(6).ToString("#.##") + "A";
                        break;
                    case "7":
                        ret = node[0].ElectricMeter.GetUtilization(7).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetPolarized(7).ToString("#.##") + "W, ";
                        ret += node[0].ElectricMeter.GetTotal(7).ToString("#.##") + "kWh, ";
                        ret += node[0].ElectricMeter.GetVoltage(7).ToString("#.##") + "V, ";
                        ret += node[0].ElectricMeter.GetCurrent(7).ToString("#.##") + "A";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Calls InitializeConfig(0) before reading ModelNumber, so each call does that work again;
        /// the order matters because ModelNumber is read after it.
        /// </summary>
        internal static string Firmware()
        {
            m_isy_info.InitializeConfig(0);
            return m_isy_info.ModelNumber;
        }

        internal static bool Paused()
        {
            return m_isy_info.PauseResume;
        }

        /// <summary>
        /// Turns a stored location mode code into a label. "3" is the mode ConfigDevice2 checks
        /// before renaming by location, and any code other than "0" to "3" returns "Unknown".
        /// </summary>
        internal static string LocationInfo(string location_type)
        {
            switch (location_type)
            {
                case "0":
                    return "Do Not Set";
                case "1":
                    return "Folder";
                case "2":
                    return "Parent Folder";
                case "3":
                    return "Parse From Name";
            }
            return "Unknown";
        }

        /// <summary>
        /// Labels the current DebugLevel; only 0 to 7 have names and any other value shows
        /// "Invalid".
        /// </summary>
        internal static string LogLevel()
        {
            switch (DebugLevel)
            {
                case 0:
                    return "None";
                case 1:
                    return "Errors";
                case 2:
                    return "Warnings and Errors";
                case 3:
                    return "Status Updates";
                case 4:
                    return "Informational Notices";
                case 5:
                    return "Debug Information";
                case 6:
                    return "Verbose Debug Information";
                case 7:
                    return "All";
                default:
                    return "Invalid";
            }
        }

        internal static bool SceneTracking()
        {
            return m_isy_info.SceneTracking;
        }

        /// <summary>
        /// The setter also copies the value to m_isy_info.EnableDefault when m_isy_info exists. Set
        /// before m_isy_info is created, only m_auto_add_devices changes.
        /// </summary>
        internal static bool AutoAddToHomeSeer
        {
            get
            {
                return m_auto_add_devices;
            }
            set
            {
                m_auto_add_devices = value;
                if (m_isy_info != null)
                {
                    m_isy_info.EnableDefault = value;
                }
            }
        }

        /// <summary>
        /// Unlike RequestTime, this does not catch exceptions from ISYTime.
        /// </summary>
        internal static string ISYDateTime()
        {
            return m_isy_info.ISYTime.ToString();
        }

        /// <summary>
        /// Returns false only when the Platform text contains "26"; any other Platform value,
        /// including "", returns true.
        /// </summary>
        internal static bool ISY99()
        {
            if (m_isy_info.Platform.Contains("26"))
                return false;
            else
                return true;
        }

        internal static string Description()
        {
            return m_isy_info.Description;
        }

        internal static Int32 CommandQueueBacklog()
        {
            return m_isy_info.CommandBacklog;
        }

        internal static Int32 MaxCommandQueueBacklog()
        {
            return m_isy_info.MaxCommandBacklog;
        }

        internal static Int32 EventQueueBacklog()
        {
            return m_isy_info.EventBacklog;
        }

        internal static Int32 MaxEventQueueBacklog()
        {
            return m_isy_info.MaxEventBacklog;
        }

        /// <summary>
        /// The ISY re-sync runs first so that validate_devices checks HomeSeer devices against the
        /// refreshed node list, using the current location delimiter.
        /// </summary>
        public static void ReSync()
        {
            m_isy_info.ReSync();
            validate_devices(LocationDelimiter());
        }

        public string ActivateResource(string id)
        {
            return m_isy_info.RESTActivateNetworkResource(id);
        }

        /// <summary>
        /// Sends a command to a node and returns "OK" or "FAILED". The level is passed to Control
        /// as a string, e.g. 50 becomes "50".
        /// </summary>
        public string ControlDevice(string address, string cmd, int level)
        {
            ISYCommon.node device;
            string string_level = level.ToString();
            //
            // set current device to the calling address
            //
            device = FindNode(address);
            if (device.Name != "")
            {
                //
                // send command to interface
                //
                try
                {
                    // Any exception from Control is logged with the address, command and level and
                    // turns into "FAILED" instead of reaching the caller.
                    m_isy_info.Control(ref device, ref cmd, ref string_level);
                    return "OK";
                }
                catch (Exception e)
                {
                    ISYCommon.isy_logger.WriteEntry(ERROR, "ISY network communication command failed: " + device.Address + " " + cmd + " " + string_level);
                    ISYCommon.isy_logger.WriteEntry(ERROR, "  [" + e.Message + "]");
                }
            }
            else
            {
                ISYCommon.isy_logger.WriteEntry(ERROR, "ISY Control failed. " + address + " is not a valid device address");
            }

            return "FAILED";
        }

        public string QueryDevice(string address)
        {
            return m_isy_info.RESTQueryDevice(address);
        }

        public string RequestStatus()
        {
            return m_isy_info.REST("/rest/status");
        }

        /// <summary>
        /// Follows the same path as ControlDevice but sends an empty level, for commands that take
        /// no value.
        /// </summary>
        public string RunProgram(string address, string cmd)
        {
            ISYCommon.node device;
            string level = "";
            //
            // set current device to the calling address
            //
            device = FindNode(address);
            if (device.Name != "")
            {
                //
                // send command to interface
                //
                try
                {
                    m_isy_info.Control(ref device, ref cmd, ref level);
                    return "OK";
                }
                catch (Exception e)
                {
                    ISYCommon.isy_logger.WriteEntry(ERROR, "ISY network communication command failed: " + device.Address + " " + cmd + " " + level);
                    ISYCommon.isy_logger.WriteEntry(ERROR, "  [" + e.Message + "]");
                }
            }
            else
            {
                ISYCommon.isy_logger.WriteEntry(ERROR, "ISY Control failed. " + address + " is not a valid device address");
            }

            return "FAILED";
        }

        public string RequestConfig()
        {
            return m_isy_info.RESTConfig();
        }

        /// <summary>
        /// Any exception while reading ISYTime is swallowed and shown as "Unknown".
        /// </summary>
        public string RequestTime()
        {
            try
            {
                return m_isy_info.ISYTime.ToString();
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Handles LastISYTime the same way RequestTime handles ISYTime.
        /// </summary>
        public string RequestLastSetTime()
        {
            try
            {
                return m_isy_info.LastISYTime.ToString();
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// The energy-monitor methods each look up the node with the code "21011" on every call.
        /// They return 0 when that node is not found, so 0 can mean either "no meter" or a real
        /// zero reading.
        /// </summary>
        public int EnergyMonitorNumChannels()
        {
            ISYCommon.node device;
            int code = 21011;

            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                return device.ElectricMeter.Channels;
            }
            return 0;
        }

        /// <summary>
        /// The channel number is passed to the meter unchanged; this method does no range check.
        /// </summary>
        public double EnergyMonitorUtilization(int ch)
        {
            ISYCommon.node device;
            int code = 21011;

            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                return device.ElectricMeter.GetUtilization(ch);
            }
            return 0;
        }

        public double EnergyMonitorTotalUtilization(int ch)
        {
            ISYCommon.node device;
            int code = 21011;

            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                return device.ElectricMeter.GetTotal(ch);
            }
            return 0;
        }

        public double EnergyMonitorPolarizedUtilization(int ch)
        {
            ISYCommon.node device;
            int code = 21011;

            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                return device.ElectricMeter.GetPolarized(ch);
            }
            return 0;
        }

        /// <summary>
        /// Same lookup and zero fallback as the other energy-monitor methods.
        /// </summary>
        public double EnergyMonitorVoltage(int ch)
        {
            ISYCommon.node device;
            int code = 21011;
            code = 21011;
            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                return device.ElectricMeter.GetVoltage(ch);
            }
            return 0;
        }
        public double EnergyMonitorCurrent(int ch)
        {
            ISYCommon.node device;
            int code = 21011;

            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                return device.ElectricMeter.GetCurrent(ch);
            }
            return 0;
        }

        /// <summary>
        /// Combines the single-value energy methods behind one numeric key. Key 1 returns the
        /// channel count and ignores ch, keys 2 to 6 return that channel's reading, and any other
        /// key returns 0.
        /// </summary>
        public double EnergyMonitorValue(int ch, int key)
        {
            ISYCommon.node device;
            int code = 21011;

            device = m_isy_info.FindNode(code.ToString());
            if (device.Name != "")
            {
                switch (key)
                {
                    case 1:
                        return device.ElectricMeter.Channels;
                    case 2:
                        return device.ElectricMeter.GetUtilization(ch);
                    case 3:
                        return device.ElectricMeter.GetTotal(ch);
                    case 4:
                        return device.ElectricMeter.GetPolarized(ch);
                    case 5:
                        return device.ElectricMeter.GetVoltage(ch);
                    case 6:
                        return device.ElectricMeter.GetCurrent(ch);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the numeric weather reading for a key, using the "21020" node rather than the
        /// type search WeatherStatus uses. Only keys with numeric values are listed, so keys such
        /// as 13, 26 to 29 or 100 fall through and return 0.
        /// </summary>
        public double WeatherValue(int key)
        {
            ISYCommon.node Weather;
            int code = 21020;

            Weather = m_isy_info.FindNode(code.ToString());
            if (Weather.Name != "")
            {
                switch (key)
                {
                    case 1:
                        return Weather.Weather.Temperature;
                    case 2:
                        return Weather.Weather.TemperatureHigh;
                    case 3:
                        return Weather.Weather.TemperatureLow;
                    case 4:
                        return Weather.Weather.FeelsLike;
                    case 5:
                        return Weather.Weather.AverageTemperature;
                    case 6:
                        return Weather.Weather.Humidity;
                    case 7:
                        return Weather.Weather.HumidityRate;
                    case 8:
                        return Weather.Weather.Pressure;
                    case 9:
                        return Weather.Weather.PressureRate;
                    case 10:
                        return Weather.Weather.DewPoint;
                    case 11:
                        return Weather.Weather.WindSpeed;
                    case 12:
                        return Weather.Weather.AvgWindSpeed;
                    case 15:
                        return Weather.Weather.Gust;
                    case 17:
                        return Weather.Weather.Rain;
                    case 18:
                        return Weather.Weather.Light;
                    case 19:
                        return Weather.Weather.LightRate;
                    case 20:
                        return Weather.Weather.RainRate;
                    case 21:
                        return Weather.Weather.MaxRainRate;
                    case 22:
                        return Weather.Weather.Evapotranspiration;
                    case 23:
                        return Weather.Weather.IrrigationRequirement;
                    case 24:
                        return Weather.Weather.WaterDeficit;
                    case 25:
                        return Weather.Weather.Elevation;
                    case 30:
                        return Weather.Weather.AverageTemperatureTomorrow;
                    case 31:
                        return Weather.Weather.HighTemperatureTomorrow;
                    case 32:
                        return Weather.Weather.LowTemperatureTomorrow;
                    case 33:
                        return Weather.Weather.HumidityTomorrow;
                    case 34:
                        return Weather.Weather.WindSpeedTomorrow;
                    case 35:
                        return Weather.Weather.GustSpeedTomorrow;
                    case 36:
                        return Weather.Weather.RainTomorrow;
                    case 37:
                        return Weather.Weather.SnowTomorrow;
                    case 42:
                        return Weather.Weather.AverageTemperatureToday;
                    case 43:
                        return Weather.Weather.HighTemperatureToday;
                    case 44:
                        return Weather.Weather.LowTemperatureToday;
                    case 45:
                        return Weather.Weather.HumidityToday;
                    case 46:
                        return Weather.Weather.RainToday;
                    case 47:
                        return Weather.Weather.SnowToday;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns Value(0) of whatever node FindNode gives for id, without checking its Name
        /// first.
        /// </summary>
        public int GetVariable(string id)
        {
            ISYCommon.node var;

            var = m_isy_info.FindNode(id);
            return var.Value(0);
        }

        /// <summary>
        /// Writes the integer to the ISY variable through the REST helper and reports no result to
        /// the caller.
        /// </summary>
        public void SetVariable(string id, int value)
        {
            m_isy_info.RESTSetIntegerVariable(id, value);
        }

        /// <summary>
        /// Looks the code up among ISY nodes first. If that node is not Configured, it passes the
        /// code to hs.GetDeviceRef and looks up the node by the integer returned, so both ISY
        /// addresses and host device codes can be resolved.
        /// </summary>
        internal ISYCommon.node FindNode(string code)
        {
            ISYCommon.node device = m_isy_info.FindNode(code);
            if (device.Configured == false)
            {
                // Needs hs, so RegisterCallback must already have run.
                int hsref = hs.GetDeviceRef(code);
                device = m_isy_info.FindNodeByID(hsref);
            }
            return device;
        }

        /// <summary>
        /// Reports plugin_status as it stands; nothing in this method updates it.
        /// </summary>
        public short InterfaceStatus()
        {
            return plugin_status;
        }

        /// <summary>
        /// Returns a fixed access level value to the host.
        /// </summary>
        public short AccessLevel()
        {
            return 2;
        }
    }
}
