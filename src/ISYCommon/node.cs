using System;
using System.Collections.Generic;
using System.Globalization;

namespace ISYCommon
{
    /// <summary>
    /// One node of the ISY: a device, scene, program, variable, network resource or installed
    /// module. A plain node has one capability whose status is kept as the text the ISY reports
    /// ("0".."255" for lights, "21"/"31" for programs, a variable's value, "Installed" for a
    /// module). Thermostats, the weather module, multi-sensors, the iMeter Solo and Brultech
    /// meters are built as their subclasses by NewNode, which override the capability members.
    /// </summary>
    public class node : IComparable
    {
        /// <summary>
        /// Node category, derived from the ISY type string by SetType. The numbers are only used
        /// as a HomeSeer device type number and in saved actions, so existing members keep their
        /// place.
        /// </summary>
        internal enum insteon_type_t
        {
            TYPE_UNKNOWN = 0,
            TYPE_SCENE,
            TYPE_CONTROLLER,
            TYPE_DIMMER,
            TYPE_KEYPAD,
            TYPE_RELAY,
            TYPE_KEYPAD_RELAY,
            TYPE_FAN_SWITCH,
            TYPE_BRIDGE,
            TYPE_IRRIGATION,
            TYPE_CLIMATE,           //  primary thermostat node (address ending in unit 1)
            TYPE_CLIMATE_SUB,       //  the other nodes of a thermostat
            TYPE_POOL_SPA,
            TYPE_SENSOR,
            TYPE_IO,
            TYPE_EZIO8T,
            TYPE_EZO4,
            TYPE_EZIO2X4,
            TYPE_EZIO8SA,
            TYPE_AV,
            TYPE_ENERGY_MGMT,
            TYPE_IMETER_SOLO,
            TYPE_DRAPES,
            TYPE_ACCESS_CONTROL,
            TYPE_SECURITY,
            TYPE_PROGRAM,
            TYPE_A10,
            TYPE_X10,
            TYPE_A10_MOD,
            TYPE_ELK_MOD,
            TYPE_ENERGY_MOD,
            TYPE_FLEX_MOD,
            TYPE_WEATHER_MOD,
            TYPE_WEB_MOD,
            TYPE_IRRIGATION_MOD,
            TYPE_NETWORK,
            TYPE_STATE_VARIABLE,
            TYPE_INTEGER_VARIABLE,
            TYPE_BRULTECH,
            TYPE_OUTLET_RELAY,
            TYPE_MULTI_SENSOR,
            TYPE_ZWAVE_MOD,
            TYPE_NODE_SERVER
        }

        /// <summary>
        /// Kinds of the dummy nodes, written into Flag. Neither carries the group bit (0x04).
        /// </summary>
        internal enum node_type_t
        {
            APPLIANCE = 0,
            THERMOSTAT = 1
        }

        /// <summary>
        /// The ISY's node family numbers; 0 (the default family) is taken as INSTEON. The
        /// multi-sensor subclass is built with the family number (1 or 4).
        /// </summary>
        internal enum isy_family_t
        {
            INSTEON = 1,
            ZWAVE = 4,
            BRULTECH = 8,
            NODE_SERVER = 10
        }

        /// <summary>
        /// Insteon properties by the capability that holds them; the thermostat's ST is its
        /// temperature.
        /// </summary>
        internal enum insteon_property_t
        {
            TEMPERATURE = 0
        }

        /// <summary>
        /// CLIMD values: 0 Off, 1 Heat, 2 Cool, 3 Auto, 4 Fan, 5-7 program modes.
        /// </summary>
        internal enum thermostat_mode_t
        {
            TM_AUTO = 3
        }

        /// <summary>
        /// Fan mode as the thermostat node takes it: 0 Auto, 1 On (sent to the ISY as 8 and 7).
        /// </summary>
        internal enum fan_mode_t
        {
            FM_AUTO = 0
        }

        /// <summary>
        /// Thermostat capability numbers, the same as thermostat_node.THERMOSTAT_CAP and the
        /// numbers ThermostatEvent is built with.
        /// </summary>
        internal enum isy_thermostat_cap_t
        {
            ISY_TH_TEMPERATURE = 0,
            ISY_TH_HUMIDITY = 1,
            ISY_TH_HEATSETPOINT = 2,
            ISY_TH_COOLSETPOINT = 3,
            ISY_TH_MODE = 4,
            ISY_TH_CALL = 5,
            ISY_TH_FAN = 6,
            ISY_TH_UNIT = 7
        }

        /// <summary>
        /// Z-Wave device category; the thermostat is generic class 8, as in its type "4.8.x.x".
        /// </summary>
        internal enum zwave_category_t
        {
            ZG_THERMOSTAT = 8
        }

        /// <summary>
        /// Z-Wave properties by the capability that holds them; the thermostat's temperature is in
        /// capability 0, as for Insteon.
        /// </summary>
        internal enum zwave_property_t
        {
            ZW_CLISPT = 0
        }

        /// <summary>
        /// Capability numbers of HomeSeer devices that need their control value translated. The
        /// thermostat fan device takes 0 Auto and 1 On, which the ISY knows as 8 and 7.
        /// </summary>
        internal enum interface_params_t
        {
            PARAM_CLIMATE_TSTAT_MODE = 6
        }

        /// <summary>
        /// Address of the weather module node; weather events look it up there.
        /// </summary>
        internal const string WEATHER_MODULE = "21020";

        private string address = "";
        private string type = "";
        private int flag = 0;
        private string group = "";
        private isy_family_t family = isy_family_t.INSTEON;
        private insteon_type_t category = insteon_type_t.TYPE_UNKNOWN;
        private char name_parse_delim = '\0';
        private string isy_name = "";
        private string name = "";
        private bool configured = false;
        private DateTime time_stamp = DateTime.Now;
        private Dictionary<int, string> status = new Dictionary<int, string>();
        private Dictionary<int, int> ids = new Dictionary<int, int>();
        private List<string> members = new List<string>();
        private Dictionary<string, int[]> member_levels = new Dictionary<string, int[]>();
        private List<string> trigger_list = new List<string>();
        private Dictionary<int, HADevice> ha_device_info = new Dictionary<int, HADevice>();
        private ThermostatData thermostat;
        private WeatherData weather;
        private static ElectricMeterData electric_meter;

        //////////////////////////////////////////////////////////////////////////////////////////
        //  constructors

        /// <summary>
        /// An empty node: what the look-ups return when nothing matches.
        /// </summary>
        internal node()
        {
            this.Empty = true;
            this.Location = "";
            this.Location2 = "";
            this.Folder = "";
            this.ParentFolder = "";
            this.ElkID = "";
            this.Key = "";
            this.ProgramState = "";
            this.OnLevel = 255;
        }

        /// <summary>
        /// The delimiter splits the ISY name into location and device name, see ParseName.
        /// </summary>
        internal node(char name_parse_delim) : this()
        {
            this.name_parse_delim = name_parse_delim;
        }

        /// <summary>
        /// Builds the node class its users cast to: thermostat_node for a primary thermostat,
        /// weather_node for the weather module, multisensor_node, imeter_node for the iMeter
        /// Solo and brultech_node; a plain node otherwise. The type, address and family are the
        /// ones the caller then sets on the node.
        /// </summary>
        internal static node NewNode(char name_parse_delim, short family, string type, string address)
        {
            isy_family_t fam = FamilyOf(family, address);
            node n;

            switch (CategoryOf(type, fam, address, 0, ""))
            {
                case insteon_type_t.TYPE_CLIMATE:       n = new thermostat_node(); break;
                case insteon_type_t.TYPE_WEATHER_MOD:   n = new weather_node(); break;
                case insteon_type_t.TYPE_MULTI_SENSOR:  n = new multisensor_node((int)fam); break;
                case insteon_type_t.TYPE_IMETER_SOLO:   n = new imeter_node(); break;
                case insteon_type_t.TYPE_BRULTECH:      n = new brultech_node(); break;
                default:
                    // Modules get their type after creation; the weather module is known by its
                    // address.
                    n = (address == WEATHER_MODULE) ? new weather_node() : new node();
                    break;
            }
            n.name_parse_delim = name_parse_delim;
            n.family = fam;
            return n;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  identity

        internal string Address
        {
            get { return this.address; }
            set { this.address = (value == null) ? "" : value; this.SetType(); }
        }

        /// <summary>
        /// The device part of the ISY name; the location parts go to Location and Location2.
        /// </summary>
        internal string Name
        {
            get { return this.name; }
            set
            {
                this.isy_name = (value == null) ? "" : value;
                this.ParseName(this.name_parse_delim);
            }
        }

        /// <summary>
        /// "Location2 Location Name", leaving out empty parts.
        /// </summary>
        internal string FullName
        {
            get
            {
                string full = this.Name;
                if (!String.IsNullOrEmpty(this.Location)) full = this.Location + " " + full;
                if (!String.IsNullOrEmpty(this.Location2)) full = this.Location2 + " " + full;
                return full;
            }
        }

        internal string Location { get; set; }
        internal string Location2 { get; set; }
        internal string Folder { get; set; }
        internal string ParentFolder { get; set; }
        internal string ElkID { get; set; }
        /// <summary>
        /// Program key sent with program commands.
        /// </summary>
        internal string Key { get; set; }
        internal int ZCategory { get; set; }
        internal int Wattage { get; set; }
        internal int DCPeriod { get; set; }
        internal ISY_DEVICE_CLASS DeviceClass { get; set; }

        /// <summary>
        /// ISY type "cat.sub.version.x"; "" for scenes.
        /// </summary>
        internal string Type
        {
            get { return this.type; }
            set { this.type = (value == null) ? "" : value; this.SetType(); }
        }

        /// <summary>
        /// ISY node flag; 0x04 marks a group (scene).
        /// </summary>
        internal int Flag
        {
            get { return this.flag; }
            set { this.flag = value; this.SetType(); }
        }

        /// <summary>
        /// Group number of a scene; only scenes have one.
        /// </summary>
        internal string Group
        {
            get { return this.group; }
            set { this.group = (value == null) ? "" : value; this.SetType(); }
        }

        internal isy_family_t Family
        {
            get { return this.family; }
        }

        internal insteon_type_t Category
        {
            get { return this.category; }
        }

        internal string CategoryString
        {
            get
            {
                switch (this.category)
                {
                    case insteon_type_t.TYPE_SCENE:             return "Scene";
                    case insteon_type_t.TYPE_CONTROLLER:        return "Controller";
                    case insteon_type_t.TYPE_DIMMER:            return "Dimmer";
                    case insteon_type_t.TYPE_KEYPAD:            return "Keypad";
                    case insteon_type_t.TYPE_RELAY:             return "Relay";
                    case insteon_type_t.TYPE_KEYPAD_RELAY:      return "Keypad Relay";
                    case insteon_type_t.TYPE_FAN_SWITCH:        return "Fan Control";
                    case insteon_type_t.TYPE_BRIDGE:            return "Bridge";
                    case insteon_type_t.TYPE_IRRIGATION:        return "Irrigation";
                    case insteon_type_t.TYPE_CLIMATE:           return "Thermostat";
                    case insteon_type_t.TYPE_CLIMATE_SUB:       return "Thermostat Control";
                    case insteon_type_t.TYPE_POOL_SPA:          return "Pool & Spa";
                    case insteon_type_t.TYPE_SENSOR:            return "Sensor";
                    case insteon_type_t.TYPE_IO:                return "I/O";
                    case insteon_type_t.TYPE_EZIO8T:            return "EZIO8T";
                    case insteon_type_t.TYPE_EZO4:              return "EZIO4O";
                    case insteon_type_t.TYPE_EZIO2X4:           return "EZIO2X4";
                    case insteon_type_t.TYPE_EZIO8SA:           return "EZIO8SA";
                    case insteon_type_t.TYPE_AV:                return "A/V";
                    case insteon_type_t.TYPE_ENERGY_MGMT:       return "Energy Management";
                    case insteon_type_t.TYPE_IMETER_SOLO:       return "iMeter Solo";
                    case insteon_type_t.TYPE_DRAPES:            return "Window Covering";
                    case insteon_type_t.TYPE_ACCESS_CONTROL:    return "Access Control";
                    case insteon_type_t.TYPE_SECURITY:          return "Security";
                    case insteon_type_t.TYPE_PROGRAM:           return "Program";
                    case insteon_type_t.TYPE_A10:               return "A10";
                    case insteon_type_t.TYPE_X10:               return "X10";
                    case insteon_type_t.TYPE_A10_MOD:           return "A10/X10 Module";
                    case insteon_type_t.TYPE_ELK_MOD:           return "ELK Module";
                    case insteon_type_t.TYPE_ENERGY_MOD:        return "Electricity Module";
                    case insteon_type_t.TYPE_FLEX_MOD:          return "FLEX Module";
                    case insteon_type_t.TYPE_WEATHER_MOD:       return "Weather Module";
                    case insteon_type_t.TYPE_WEB_MOD:           return "Network Module";
                    case insteon_type_t.TYPE_IRRIGATION_MOD:    return "Irrigation Module";
                    case insteon_type_t.TYPE_NETWORK:           return "Network Resource";
                    case insteon_type_t.TYPE_STATE_VARIABLE:    return "State Variable";
                    case insteon_type_t.TYPE_INTEGER_VARIABLE:  return "Integer Variable";
                    case insteon_type_t.TYPE_BRULTECH:          return "Brultech";
                    case insteon_type_t.TYPE_OUTLET_RELAY:      return "Outlet";
                    case insteon_type_t.TYPE_MULTI_SENSOR:      return "Multi-Sensor";
                    case insteon_type_t.TYPE_ZWAVE_MOD:         return "Z-Wave Module";
                    case insteon_type_t.TYPE_NODE_SERVER:       return "Node Server";
                    default:                                    return "Unknown";
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  flags

        /// <summary>
        /// True for the "not found" node.
        /// </summary>
        internal bool Empty { get; set; }
        internal bool Enabled { get; set; }
        /// <summary>
        /// Keeps the HomeSeer name and location of the node's devices.
        /// </summary>
        internal bool Locked { get; set; }
        /// <summary>
        /// True for nodes of the ISY's device and scene lists.
        /// </summary>
        internal bool ISYDevice { get; set; }
        /// <summary>
        /// Sort by location first (see CompareTo).
        /// </summary>
        internal bool LocationCompare { get; set; }

        /// <summary>
        /// A node filled from the ISY (not Empty) holds the ISY's state; the dummy nodes set it.
        /// </summary>
        internal bool Configured
        {
            get { return this.configured || !this.Empty; }
            set { this.configured = value; }
        }

        /// <summary>
        /// Lights HomeSeer can dim: dimmers, X10 modules and the load of a keypad or FanLinc.
        /// </summary>
        internal bool Dimmable
        {
            get
            {
                switch (this.category)
                {
                    case insteon_type_t.TYPE_DIMMER:
                    case insteon_type_t.TYPE_X10:
                    case insteon_type_t.TYPE_A10:
                        return true;
                    case insteon_type_t.TYPE_KEYPAD:
                    case insteon_type_t.TYPE_FAN_SWITCH:
                        return IsMainNode(this.address);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Devices whose commands (on, off, fast on, ...) the ISY reports as trigger events.
        /// </summary>
        internal bool SendsCommands
        {
            get
            {
                switch (this.category)
                {
                    case insteon_type_t.TYPE_CONTROLLER:
                    case insteon_type_t.TYPE_DIMMER:
                    case insteon_type_t.TYPE_RELAY:
                    case insteon_type_t.TYPE_SENSOR:
                    case insteon_type_t.TYPE_KEYPAD:
                    case insteon_type_t.TYPE_KEYPAD_RELAY:
                    case insteon_type_t.TYPE_SECURITY:
                    case insteon_type_t.TYPE_IO:
                    case insteon_type_t.TYPE_EZIO8T:
                    case insteon_type_t.TYPE_EZIO2X4:
                    case insteon_type_t.TYPE_EZIO8SA:
                    case insteon_type_t.TYPE_FAN_SWITCH:
                        return true;
                    default:
                        return false;
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  state

        /// <summary>
        /// Status of capability 0.
        /// </summary>
        internal string Status
        {
            get { return this.GetStatus(0); }
            set { this.SetStatus(0, value); }
        }

        /// <summary>
        /// Level 0-255 of capability 0; 0 when the status is not a number.
        /// </summary>
        internal int CurrentValue
        {
            get { return this.Level(0); }
        }

        internal int OnLevel { get; set; }
        internal int RampRate { get; set; }
        /// <summary>
        /// "enabled" or "disabled" for programs.
        /// </summary>
        internal string ProgramState { get; set; }

        /// <summary>
        /// Time of the last status change.
        /// </summary>
        internal DateTime TimeStamp
        {
            get { return this.time_stamp; }
        }

        internal int ThermostatMode
        {
            get { return this.Level((int)isy_thermostat_cap_t.ISY_TH_MODE); }
            set { this.SetStatus((int)isy_thermostat_cap_t.ISY_TH_MODE, value.ToString()); }
        }

        internal int FanMode
        {
            get { return this.Level((int)isy_thermostat_cap_t.ISY_TH_FAN); }
            set { this.SetStatus((int)isy_thermostat_cap_t.ISY_TH_FAN, value.ToString()); }
        }

        internal int Humidity
        {
            get { return this.Level((int)isy_thermostat_cap_t.ISY_TH_HUMIDITY); }
            set { this.SetStatus((int)isy_thermostat_cap_t.ISY_TH_HUMIDITY, value.ToString()); }
        }

        internal ThermostatData Thermostat
        {
            get
            {
                if (this.thermostat == null) this.thermostat = new ThermostatData(this);
                return this.thermostat;
            }
        }

        internal WeatherData Weather
        {
            get
            {
                if (this.weather == null) this.weather = new WeatherData(this);
                return this.weather;
            }
        }

        /// <summary>
        /// The ISY's electricity readings and the FLEX prices: one meter, whichever node (the
        /// electricity or the FLEX module) the event came from.
        /// </summary>
        internal ElectricMeterData ElectricMeter
        {
            get
            {
                if (electric_meter == null) electric_meter = new ElectricMeterData();
                return electric_meter;
            }
        }

        /// <summary>
        /// Keys of the HomeSeer triggers watching this node.
        /// </summary>
        internal List<string> TriggerList
        {
            get { return this.trigger_list; }
        }

        /// <summary>
        /// HomeSeer device set-up per capability.
        /// </summary>
        internal Dictionary<int, HADevice> HADeviceInfo
        {
            get { return this.ha_device_info; }
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  capabilities; the subclasses override these

        internal virtual int Capabilities
        {
            get { return 1; }
        }

        internal virtual string DisplayName(int capability)
        {
            return this.Name;
        }

        /// <summary>
        /// The status as the ISY sent it; "" when none has arrived.
        /// </summary>
        internal virtual string GetStatus(int cap)
        {
            string val;
            if (this.status.TryGetValue(cap, out val)) return val;
            return "";
        }

        internal virtual void SetStatus(int cap, string val)
        {
            if (val == null) val = "";
            if (this.GetStatus(cap) != val) this.time_stamp = DateTime.Now;
            this.status[cap] = val;
        }

        /// <summary>
        /// The value on the scale of the node's HomeSeer device: percent for dimmable lights and
        /// scenes (Insteon levels are 0-255), the number the ISY sent otherwise ("21" gives 21).
        /// </summary>
        internal virtual int Value(int cap)
        {
            int level = this.Level(cap);
            if (this.PercentScaled) return isy.Instance.Level2Percent(level);
            return level;
        }

        /// <summary>
        /// HomeSeer device reference of the capability; 0 when it has none.
        /// </summary>
        internal virtual void SetID(int cap, int id)
        {
            this.ids[cap] = id;
        }

        internal virtual int GetID(int cap)
        {
            int id;
            if (this.ids.TryGetValue(cap, out id)) return id;
            return 0;
        }

        internal virtual bool IsConfigured(int cap)
        {
            return this.GetID(cap) > 0;
        }

        internal virtual bool MatchID(int id)
        {
            return this.ids.ContainsValue(id);
        }

        /// <summary>
        /// Nodes that only report: controllers, sensors, thermostat sub-nodes, modules and meters.
        /// </summary>
        internal virtual bool StatusOnly(int cap)
        {
            switch (this.category)
            {
                case insteon_type_t.TYPE_CONTROLLER:
                case insteon_type_t.TYPE_SENSOR:
                case insteon_type_t.TYPE_SECURITY:
                case insteon_type_t.TYPE_CLIMATE_SUB:
                case insteon_type_t.TYPE_BRULTECH:
                case insteon_type_t.TYPE_A10_MOD:
                case insteon_type_t.TYPE_ELK_MOD:
                case insteon_type_t.TYPE_ENERGY_MOD:
                case insteon_type_t.TYPE_FLEX_MOD:
                case insteon_type_t.TYPE_WEATHER_MOD:
                case insteon_type_t.TYPE_WEB_MOD:
                case insteon_type_t.TYPE_IRRIGATION_MOD:
                case insteon_type_t.TYPE_ZWAVE_MOD:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Plain nodes carry no unit.
        /// </summary>
        internal virtual void SetUnit(int cap, string unit)
        {
        }

        internal virtual string ToString(int cap)
        {
            if (this.PercentScaled) return this.Value(cap).ToString() + "%";
            return this.GetStatus(cap);
        }

        public override string ToString()
        {
            return this.ToString(0);
        }

        /// <summary>
        /// Category with the ISY type and the device version from the third type field, e.g.
        /// "1.32.65.0" gives "Dimmer (1.32) V4.1".
        /// </summary>
        internal virtual string DeviceString()
        {
            string[] str = this.type.Split(new char[] { '.' });
            int cat;
            int version;

            if (str.Length > 2 && int.TryParse(str[0], out cat) && cat < 100 && int.TryParse(str[2], out version))
            {
                return this.CategoryString + " (" + str[0] + "." + str[1] + ") V" + ((version & 0xf0) >> 4).ToString() + "." + (version & 0xf).ToString();
            }
            return this.CategoryString;
        }

        /// <summary>
        /// A HomeSeer control value. The negative values are the command buttons of the devices
        /// (-1 toggle, -2 then, -3 else, -4 query, -5 reset, -6 bright, -7 dim, -10 run a network
        /// resource, -11 run a program, -12 fast on, -13 fast off); 0 and up set the node: the
        /// value of a variable, lock (1) or unlock (0), otherwise off for 0 and on at that level.
        /// </summary>
        internal virtual void SetValue(isy isy, int cap, double value)
        {
            string cmd = "";
            string arg = "";
            int level = (int)value;

            switch (level)
            {
                case (int)BUTTON_ID.TOGGLE: cmd = "TOGGLE"; break;
                case (int)BUTTON_ID.THEN: cmd = "RUNTHEN"; break;
                case (int)BUTTON_ID.ELSE: cmd = "RUNELSE"; break;
                case (int)BUTTON_ID.QUERY: cmd = "QUERY"; break;
                case (int)BUTTON_ID.RESET: cmd = "RESET"; break;
                case (int)BUTTON_ID.BRIGHT: cmd = "BRT"; break;
                case (int)BUTTON_ID.DIM: cmd = "DIM"; break;
                case (int)BUTTON_ID.RUN:
                    // Network resources are run by their ISY id, the address without its "NET".
                    if (isy.RESTActivateNetworkResource(this.address.Substring(3)) == "")
                        isy_logger.Error("Failed to run " + this.address + ".");
                    return;
                case (int)BUTTON_ID.RUNIF: cmd = "RUNIF"; break;
                case (int)BUTTON_ID.FAST_ON: cmd = "DFON"; break;
                case (int)BUTTON_ID.FAST_OFF: cmd = "DFOF"; break;
                default:
                    if (level < 0 || this.StatusOnly(cap)) break;
                    switch (this.category)
                    {
                        case insteon_type_t.TYPE_INTEGER_VARIABLE:
                        case insteon_type_t.TYPE_STATE_VARIABLE:
                            cmd = "SETVARIABLE";
                            arg = level.ToString();
                            break;
                        case insteon_type_t.TYPE_ACCESS_CONTROL:
                            cmd = "SECMD";
                            arg = level.ToString();
                            break;
                        default:
                            if (level == 0)
                            {
                                cmd = "DOF";
                            }
                            else
                            {
                                cmd = "DON";
                                arg = (this.PercentScaled ? this.Percent2Level(level) : level).ToString();
                            }
                            break;
                    }
                    break;
            }
            if (cmd != "")
            {
                try { isy.Control(this, cmd, arg); }
                catch (Exception ex) { isy_logger.Error("Failed to send " + cmd + " to " + this.address + ". " + ex.Message); }
            }
        }

        /// <summary>
        /// The value HomeSeer shows for the capability (see Value).
        /// </summary>
        internal int NormalizedValue(int cap)
        {
            return this.Value(cap);
        }

        /// <summary>
        /// Percent to the ISY's 0-255 level, by the ISY's rule.
        /// </summary>
        internal int Percent2Level(int percent)
        {
            return isy.Instance.Percent2Level(percent);
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  scenes

        /// <summary>
        /// Adds a scene member with its on-level and ramp rate; a member added again gets the new
        /// levels.
        /// </summary>
        internal void Add(string member_address, int on_level, int ramp_rate)
        {
            if (!this.member_levels.ContainsKey(member_address)) this.members.Add(member_address);
            this.member_levels[member_address] = new int[] { on_level, ramp_rate };
        }

        internal string[] Members()
        {
            return this.members.ToArray();
        }

        /// <summary>
        /// On-level of a scene member; -1 when the address is no member.
        /// </summary>
        internal int MemberLevel(string member_address)
        {
            int[] levels;
            if (this.member_levels.TryGetValue(member_address, out levels)) return levels[0];
            return -1;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  look-up and sorting

        /// <summary>
        /// Address match, ignoring case.
        /// </summary>
        internal bool match(string id)
        {
            return String.Compare(this.address, id.Trim(), StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Splits the ISY name at the delimiter: the last part is the Name, the one before it the
        /// Location and the one before that Location2. A name without the delimiter leaves the
        /// locations as they are. '\0' turns parsing off.
        /// </summary>
        internal void ParseName(char delim)
        {
            string[] parts;

            this.name_parse_delim = delim;
            if (delim == '\0')
                parts = new string[] { this.isy_name };
            else
                parts = this.isy_name.Split(delim);

            this.name = parts[parts.Length - 1].Trim();
            if (parts.Length > 1) this.Location = parts[parts.Length - 2].Trim();
            if (parts.Length > 2) this.Location2 = parts[parts.Length - 3].Trim();
        }

        /// <summary>
        /// Derives Category from Type, Flag, Group, family and address; the setters of these call
        /// it.
        /// </summary>
        internal void SetType()
        {
            this.category = CategoryOf(this.type, this.family, this.address, this.flag, this.group);
        }

        /// <summary>
        /// Orders by location and name when LocationCompare is set, by name otherwise.
        /// </summary>
        public int CompareTo(object obj)
        {
            node other = obj as node;
            if (other == null) return 1;
            if (this.LocationCompare) return this.CompareTo(other, NodeCompare.ComparisonType.Location, this);
            return this.CompareTo(other, NodeCompare.ComparisonType.Name, this);
        }

        /// <summary>
        /// Compares self (the node the call is made on) with other by the given method; ties go
        /// by name, then address.
        /// </summary>
        internal int CompareTo(node other, NodeCompare.ComparisonType method, node self)
        {
            int ret = 0;

            switch (method)
            {
                case NodeCompare.ComparisonType.FullName:
                    ret = String.Compare(self.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
                    break;
                case NodeCompare.ComparisonType.Address:
                    ret = String.Compare(self.Address, other.Address, StringComparison.OrdinalIgnoreCase);
                    break;
                case NodeCompare.ComparisonType.Category:
                    ret = ((int)self.Category).CompareTo((int)other.Category);
                    break;
                case NodeCompare.ComparisonType.Location:
                    ret = String.Compare(self.Location, other.Location, StringComparison.OrdinalIgnoreCase);
                    break;
            }
            if (ret == 0) ret = String.Compare(self.Name, other.Name, StringComparison.OrdinalIgnoreCase);
            if (ret == 0) ret = String.Compare(self.Address, other.Address, StringComparison.OrdinalIgnoreCase);
            return ret;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  helpers

        /// <summary>
        /// Status as a whole number; 0 when it is not a number.
        /// </summary>
        private int Level(int cap)
        {
            double d;
            if (Double.TryParse(this.GetStatus(cap), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
            return 0;
        }

        /// <summary>
        /// Insteon lights, scenes and locks report 0-255 and HomeSeer shows them in percent (a
        /// lock's device reads 100 Locked); Z-Wave reports percent already.
        /// </summary>
        private bool PercentScaled
        {
            get
            {
                return this.family != isy_family_t.ZWAVE &&
                    (this.Dimmable || this.category == insteon_type_t.TYPE_SCENE || this.category == insteon_type_t.TYPE_ACCESS_CONTROL);
            }
        }

        /// <summary>
        /// The main node of a device has unit 1: "1A 2B 3C 1", "ZW024_1".
        /// </summary>
        private static bool IsMainNode(string address)
        {
            string[] parts = address.Split(new char[] { ' ', '_' });
            return parts.Length > 1 && parts[parts.Length - 1] == "1";
        }

        /// <summary>
        /// Family 0 is the ISY's default (Insteon); Z-Wave addresses start with "ZW".
        /// </summary>
        private static isy_family_t FamilyOf(short family, string address)
        {
            if (family != 0) return (isy_family_t)family;
            if (address != null && address.StartsWith("ZW")) return isy_family_t.ZWAVE;
            return isy_family_t.INSTEON;
        }

        /// <summary>
        /// Category of an ISY node. Scenes have no type and the group flag or a group number; the
        /// plug-in's own nodes use 100 programs, 500.n modules (n the module), 600 network
        /// resources and 700.t variables (1 integer, 2 state); Insteon devices use the standard
        /// device categories, Z-Wave devices ("4.g.s.x") their generic device class g.
        /// </summary>
        private static insteon_type_t CategoryOf(string type, isy_family_t family, string address, int flag, string group)
        {
            if (type == null) type = "";
            if (address == null) address = "";
            if (!String.IsNullOrEmpty(group) || (type == "" && (flag & 0x04) == 0x04))
                return insteon_type_t.TYPE_SCENE;

            if (family == isy_family_t.NODE_SERVER) return insteon_type_t.TYPE_NODE_SERVER;
            if (family == isy_family_t.BRULTECH) return insteon_type_t.TYPE_BRULTECH;

            string[] str = type.Split(new char[] { '.' });
            int cat;
            int sub;
            if (str.Length < 2 || !int.TryParse(str[0], out cat) || !int.TryParse(str[1], out sub))
                return insteon_type_t.TYPE_UNKNOWN;

            bool main = IsMainNode(address);

            if (family == isy_family_t.ZWAVE)
            {
                switch (sub)
                {
                    case 1:   //  remote controller
                    case 18:  //  remote switch
                        return insteon_type_t.TYPE_CONTROLLER;
                    case 8:   //  thermostat
                        return main ? insteon_type_t.TYPE_CLIMATE : insteon_type_t.TYPE_CLIMATE_SUB;
                    case 9:   //  window covering
                        return insteon_type_t.TYPE_DRAPES;
                    case 16:  //  binary switch
                        return insteon_type_t.TYPE_RELAY;
                    case 17:  //  multilevel switch
                        return insteon_type_t.TYPE_DIMMER;
                    case 32:  //  binary sensor
                    case 161: //  alarm sensor
                        return insteon_type_t.TYPE_SENSOR;
                    case 33:  //  multilevel sensor
                        return main ? insteon_type_t.TYPE_MULTI_SENSOR : insteon_type_t.TYPE_SENSOR;
                    case 64:  //  entry control (locks)
                        return insteon_type_t.TYPE_ACCESS_CONTROL;
                    default:
                        return insteon_type_t.TYPE_UNKNOWN;
                }
            }

            switch (cat)
            {
                case 0:     return insteon_type_t.TYPE_CONTROLLER;
                case 1:
                    switch (sub)
                    {
                        case 46:    //  FanLinc: light (unit 1) and fan
                            return insteon_type_t.TYPE_FAN_SWITCH;
                        case 9:     //  KeypadLinc dimmers
                        case 12:
                        case 27:
                        case 28:
                        case 41:
                        case 65:
                        case 66:
                            return insteon_type_t.TYPE_KEYPAD;
                        default:
                            return insteon_type_t.TYPE_DIMMER;
                    }
                case 2:
                    switch (sub)
                    {
                        case 5:     //  KeypadLinc relays
                        case 15:
                        case 44:
                            return insteon_type_t.TYPE_KEYPAD_RELAY;
                        case 8:     //  OutletLinc, On/Off outlet
                        case 57:
                            return insteon_type_t.TYPE_OUTLET_RELAY;
                        default:
                            return insteon_type_t.TYPE_RELAY;
                    }
                case 3:     return insteon_type_t.TYPE_BRIDGE;
                case 4:     return insteon_type_t.TYPE_IRRIGATION;
                case 5:     return main ? insteon_type_t.TYPE_CLIMATE : insteon_type_t.TYPE_CLIMATE_SUB;
                case 6:     return insteon_type_t.TYPE_POOL_SPA;
                case 7:
                    switch (sub)
                    {
                        case 0:     return insteon_type_t.TYPE_IO;          //  IOLinc
                        case 2:     return insteon_type_t.TYPE_EZIO8T;
                        case 3:     return insteon_type_t.TYPE_EZIO2X4;
                        case 4:     return insteon_type_t.TYPE_EZIO8SA;
                        case 8:     return insteon_type_t.TYPE_EZO4;
                        default:    return insteon_type_t.TYPE_SENSOR;
                    }
                case 8:     return insteon_type_t.TYPE_AV;
                case 9:     return (sub == 7) ? insteon_type_t.TYPE_IMETER_SOLO : insteon_type_t.TYPE_ENERGY_MGMT;
                case 14:    return insteon_type_t.TYPE_DRAPES;
                case 15:    return insteon_type_t.TYPE_ACCESS_CONTROL;
                case 16:    //  Motion Sensor II (16.22): motion, light, temperature, battery
                    return (sub == 22 && main) ? insteon_type_t.TYPE_MULTI_SENSOR : insteon_type_t.TYPE_SECURITY;
                case 113:   return insteon_type_t.TYPE_X10;
                case 100:   return insteon_type_t.TYPE_PROGRAM;
                case 500:
                    switch (sub)
                    {
                        case 6:     return insteon_type_t.TYPE_FLEX_MOD;
                        case 10:    return insteon_type_t.TYPE_ENERGY_MOD;
                        case 11:    return insteon_type_t.TYPE_WEATHER_MOD;
                        case 40:    return insteon_type_t.TYPE_WEB_MOD;
                        case 60:    return insteon_type_t.TYPE_A10_MOD;
                        case 90:    return insteon_type_t.TYPE_ELK_MOD;
                        case 300:   return insteon_type_t.TYPE_IRRIGATION_MOD;
                        default:    return insteon_type_t.TYPE_UNKNOWN;
                    }
                case 600:   return insteon_type_t.TYPE_NETWORK;
                case 700:
                    if (sub == 1) return insteon_type_t.TYPE_INTEGER_VARIABLE;
                    if (sub == 2) return insteon_type_t.TYPE_STATE_VARIABLE;
                    return insteon_type_t.TYPE_UNKNOWN;
                default:    return insteon_type_t.TYPE_UNKNOWN;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  composite data

        /// <summary>
        /// Thermostat settings as the ISY events give them; they are stored in the node's
        /// capabilities (isy_thermostat_cap_t), so a thermostat_node returns them.
        /// </summary>
        internal class ThermostatData
        {
            private node owner;
            private bool primary;

            internal ThermostatData(node owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// The thermostat's main node (address ending in unit 1), which keeps the settings.
            /// </summary>
            internal bool Primary
            {
                get
                {
                    thermostat_node t = this.owner as thermostat_node;
                    return (t != null) ? t.Primary : this.primary;
                }
                set
                {
                    thermostat_node t = this.owner as thermostat_node;
                    if (t != null) t.Primary = value;
                    this.primary = value;
                }
            }

            /// <summary>
            /// Set point as the ISY sends it (degrees x 2 for Insteon).
            /// </summary>
            internal double CoolSetPoint
            {
                set { this.owner.SetStatus((int)isy_thermostat_cap_t.ISY_TH_COOLSETPOINT, value.ToString()); }
            }

            internal double HeatSetPoint
            {
                set { this.owner.SetStatus((int)isy_thermostat_cap_t.ISY_TH_HEATSETPOINT, value.ToString()); }
            }

            /// <summary>
            /// 0 off, 1 heating, 2 cooling.
            /// </summary>
            internal int HeatCoolState
            {
                get { return this.owner.Level((int)isy_thermostat_cap_t.ISY_TH_CALL); }
                set { this.owner.SetStatus((int)isy_thermostat_cap_t.ISY_TH_CALL, value.ToString()); }
            }

            /// <summary>
            /// Addresses of the thermostat's cool, heat and off nodes.
            /// </summary>
            internal string CoolAddress { get; set; }
            internal string HeatAddress { get; set; }
            internal string OffAddress { get; set; }
        }

        /// <summary>
        /// Weather module readings as the ISY's weather events number them, from 1; the node's
        /// capabilities (weather_node.WEATHER) count from 0.
        /// </summary>
        internal class WeatherData
        {
            private node owner;

            internal WeatherData(node owner)
            {
                this.owner = owner;
            }

            internal string Label(int capability)
            {
                return this.owner.DisplayName(capability - 1);
            }

            internal void SetValue(int capability, string value)
            {
                this.owner.SetStatus(capability - 1, value);
            }

            internal void SetUnit(int capability, string unit)
            {
                this.owner.SetUnit(capability - 1, unit);
            }
        }

        /// <summary>
        /// Electricity module readings per channel and the FLEX prices (in cents).
        /// </summary>
        internal class ElectricMeterData
        {
            private const int UTILIZATION = 0;  //  W
            private const int TOTAL = 1;        //  kWh
            private const int POLARIZED = 2;    //  W
            private const int VOLTAGE = 3;      //  V
            private const int CURRENT = 4;      //  A

            private Dictionary<int, double[]> channels = new Dictionary<int, double[]>();

            internal int Channels { get; set; }
            internal double BasePrice { get; set; }
            internal double CurrentPrice { get; set; }

            /// <summary>
            /// Sum of the channel totals.
            /// </summary>
            internal double Total
            {
                get
                {
                    double sum = 0.0;
                    foreach (double[] ch in this.channels.Values) sum += ch[TOTAL];
                    return sum;
                }
            }

            internal double GetUtilization(int ch) { return this.Get(ch, UTILIZATION); }
            internal double GetTotal(int ch) { return this.Get(ch, TOTAL); }
            internal double GetPolarized(int ch) { return this.Get(ch, POLARIZED); }
            internal double GetVoltage(int ch) { return this.Get(ch, VOLTAGE); }
            internal double GetCurrent(int ch) { return this.Get(ch, CURRENT); }

            /// <summary>
            /// The units are the ISY's (W, kWh, V, A), which the readers assume.
            /// </summary>
            internal void SetUtilization(int ch, double value, string units) { this.Set(ch, UTILIZATION, value); }
            internal void SetTotal(int ch, double value, string units) { this.Set(ch, TOTAL, value); }
            internal void SetPolarized(int ch, double value, string units) { this.Set(ch, POLARIZED, value); }
            internal void SetVoltage(int ch, double value, string units) { this.Set(ch, VOLTAGE, value); }
            internal void SetCurrent(int ch, double value, string units) { this.Set(ch, CURRENT, value); }

            private double Get(int ch, int reading)
            {
                double[] values;
                if (this.channels.TryGetValue(ch, out values)) return values[reading];
                return 0.0;
            }

            private void Set(int ch, int reading, double value)
            {
                if (!this.channels.ContainsKey(ch)) this.channels.Add(ch, new double[5]);
                this.channels[ch][reading] = value;
            }
        }
    }
}
