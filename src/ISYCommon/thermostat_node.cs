/*
 * Holds the state of one thermostat-class device as nine capability slots, turns status strings
 * into stored values, and turns slot requests into commands for the controller. Slot numbers are
 * the THERMOSTAT_CAP values themselves, each mapping to one thermostatvalues entry in t_data that
 * keeps the reading as a double, rounded int and string, plus an ID. Temperatures and setpoints
 * are stored raw and divided by Factor (2.0) on the way out, and fan mode is stored as the codes 8
 * and 7 but shown as 0 and 1. SetValue builds a command and argument from the slot and sends them
 * through isy.Control, logging any failure instead of rethrowing it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Web;

namespace ISYCommon
{
    //  types
    //      7.0.0           Non Dim Lightning
    //      7.13.0          Lock (DDL 1602, 1602ZWHWH)
    //      16.8.0          Thermostat - INSTEON Thermostat (915MHz) - 2441TH  
    //      16.9.0          Thermostat - INSTEON Thermostat (915MHz) - 2441ZTH 
    //      16.10.0         Thermostat - INSTEON Thermostat (915MHz)
    //      17.11.0         WiFi Controller
    //      16.1.0          Thermostat - Compacta EZTherm
    //      16.2.0          Thermostat - Broan Smoke Exhaust Fan 
    //      16.3.0          Thermostat - INSTEON Thermostat Adapter 2441V
    //      16.4.0          Thermostat - Compacta EZThermx
    //      16.5.0          Thermostat - Broan SMSC110 Exhaust Fan
    //      16.6.0          Thermostat - Venmar, BEST, or Broan Rangehoods/Fans (CFM, OTC2 OLB)
    //      16.14.0         Thermostat - Integrated Controller (2441TxE)
    //      6.18.0 / 7.39.0 Control Center Keypad
    //      7.16.0          Control Center Keypad - Keypad Button
    //      5.62.0          X10 Audible Camera Alert
    //      15.10.0/7.10.0  Windowcoverings - WindowCover - Blinds & Tilts (3012BLT/3016TLT/3026BLT)

    public class thermostat_node:node
    {
        /// <summary>
        /// Always the enum's value count, nine; nothing in the class changes the field after
        /// initialisation.
        /// </summary>
        internal override int Capabilities
        {
            get { return this.capabilities; }
        }

        internal bool Primary { get; set; }
        internal double Factor { get; set; }
        internal int Root { get; set; }

        /// <summary>
        /// The values double as the slot numbers callers pass to the int-taking overrides, so
        /// reordering them changes which reading each slot means.
        /// </summary>
        internal enum THERMOSTAT_CAP
        {            
            Temperature = 0, //  ST sendCmd     
            Humidity = 1,    //  CLIHUM sendCmd 

            HeatSetpoint = 2,    //  CLISPH/CLISPH? sendCmd
            CoolSetpoint = 3,    //  CLISPC/CLISPC? sendCmd

            Mode = 4,        //  CLIMD? sendCmd 
            Call = 5,        //  CLIHCS? sendCmd: StateName
            Fan = 6,         //  CLIFS? sendCmd

            Units = 7,       //  UNITS? sendCmd : UnitName

            Root = 8,        //  TPW sendCmd: sends 0
        }

        /// <summary>
        /// The constructor adds one entry per enum value, so every slot from 0 to 8 resolves; a
        /// lookup with any other number throws KeyNotFoundException.
        /// </summary>
        private Dictionary<THERMOSTAT_CAP, thermostatvalues> t_data = new Dictionary<THERMOSTAT_CAP, thermostatvalues>();
        private int capabilities = Enum.GetNames(typeof(THERMOSTAT_CAP)).Length;

        //////////////////////////////////////////////////////////////////////////////////////////
        //  constructors
        internal thermostat_node()
        {
            // Creates one zeroed entry per capability; with Factor 2.0 a raw 145 later reads as
            // 72.5.
            foreach (THERMOSTAT_CAP cap in (THERMOSTAT_CAP[])Enum.GetValues(typeof(THERMOSTAT_CAP)))
            {
                this.t_data.Add(cap, new thermostatvalues(0));
            }
            this.Factor = 2.0;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  get/set
        internal override string DisplayName(int capability)
        {
            // Temperature uses the bare device name; numbers outside 0 to 8 get an Unknown tag
            // instead of throwing.
            switch ((THERMOSTAT_CAP)capability)
            {
                case THERMOSTAT_CAP.Call:       return this.Name + " - Call";
                case THERMOSTAT_CAP.CoolSetpoint: return this.Name + " - CSP";
                case THERMOSTAT_CAP.Fan:        return this.Name + " - Fan";
                case THERMOSTAT_CAP.HeatSetpoint: return this.Name + " - HSP";
                case THERMOSTAT_CAP.Humidity:   return this.Name + " - Hum";
                case THERMOSTAT_CAP.Mode:       return this.Name + " - Mode";
                case THERMOSTAT_CAP.Temperature: return this.Name;
                case THERMOSTAT_CAP.Units:      return this.Name + " - Units";
                case THERMOSTAT_CAP.Root:       return this.Name + " - Root";
                default: return this.Name + " - Unknown(" + capability.ToString() + ")";
            }
        }

        /// <summary>
        /// Returns text for each slot: temperatures and setpoints divided by Factor, units as a
        /// name, Root as empty, and fan as "0" for raw 8 and "1" for raw 7, with other fan codes
        /// passed through.
        /// </summary>
        internal override string GetStatus(int cap)
        {
            switch ((THERMOSTAT_CAP)cap)
            {
                case THERMOSTAT_CAP.Temperature: 
                case THERMOSTAT_CAP.HeatSetpoint:
                case THERMOSTAT_CAP.CoolSetpoint:
                    // A raw 145 gives "72.5".
                    return (this.t_data[(THERMOSTAT_CAP)cap].AsDouble / this.Factor).ToString();
                case THERMOSTAT_CAP.Units: return this.UnitName;
                case THERMOSTAT_CAP.Root: return "";
                case THERMOSTAT_CAP.Fan:
                    if (this.t_data[(THERMOSTAT_CAP)cap].AsInt == 8) return "0";
                    if (this.t_data[(THERMOSTAT_CAP)cap].AsInt == 7) return "1";
                    return this.t_data[(THERMOSTAT_CAP)cap].AsString;
                default:    return this.t_data[(THERMOSTAT_CAP)cap].AsString;
            }
        }

        /// <summary>
        /// Inverse of the fan mapping in GetStatus; values other than "0" and "1" are stored
        /// unchanged. Units arrive as the unit name ("Celsius", "Fahrenheit") and are kept as 1 or
        /// 2.
        /// </summary>
        internal override void SetStatus(int cap, string val)
        {
            switch ((THERMOSTAT_CAP)cap)
            {
                // Root is always stored as 0, whatever text is passed.
                case THERMOSTAT_CAP.Root: 
                    this.t_data[(THERMOSTAT_CAP)cap].AsString = "0";
                    break;
                case THERMOSTAT_CAP.Units:
                    // The Units setter keeps the old value when the text starts with neither "C"
                    // nor "F".
                    this.Units = val;
                    break;
                case THERMOSTAT_CAP.Fan:
                    if (val == "0") this.t_data[(THERMOSTAT_CAP)cap].AsString = "8";
                    else if (val == "1") this.t_data[(THERMOSTAT_CAP)cap].AsString = "7";
                    else this.t_data[(THERMOSTAT_CAP)cap].AsString = val;
                    break;
                default:    
                    this.t_data[(THERMOSTAT_CAP)cap].AsString = val;
                    break;
            }
        }

        /// <summary>
        /// Numeric form of each slot: temperatures scaled (raw 145 gives 72.5), humidity as stored,
        /// mode, call and units as rounded ints, fan as 0 for raw 8 and 1 for any other code, and
        /// Root as 0.
        /// </summary>
        internal double GetValue(int cap)
        {
            switch ((THERMOSTAT_CAP)cap)
            {
                case THERMOSTAT_CAP.Temperature:
                case THERMOSTAT_CAP.HeatSetpoint:
                case THERMOSTAT_CAP.CoolSetpoint: 
                    return this.t_data[(THERMOSTAT_CAP)cap].AsDouble / this.Factor;
 
                case THERMOSTAT_CAP.Humidity:
                    return this.t_data[(THERMOSTAT_CAP)cap].AsDouble;

                case THERMOSTAT_CAP.Mode:  
                case THERMOSTAT_CAP.Call:
                case THERMOSTAT_CAP.Units:
                    return (double)this.t_data[(THERMOSTAT_CAP)cap].AsInt;
 
                case THERMOSTAT_CAP.Fan: 
                    if (this.t_data[(THERMOSTAT_CAP)cap].AsInt == 8) return 0;
                    return 1;
 
                case THERMOSTAT_CAP.Root:  return 0;
                       
                default: return this.t_data[(THERMOSTAT_CAP)cap].AsDouble;
            }
        }

        /// <summary>
        /// Treats value either as a button code or as a target; for Temperature only the UP and
        /// DOWN codes produce BRT or DIM with an empty argument, and any other value sends nothing.
        /// </summary>
        internal override void SetValue(isy isy, int cap, double value)
        {
            string cmd = "";
            string arg = value.ToString();
            int cur;

            switch ((THERMOSTAT_CAP)cap)
            {
                case THERMOSTAT_CAP.Temperature:
                    {
                        if (value == (int)BUTTON_ID.UP)
                            cmd = "BRT";
                        else if (value == (int)BUTTON_ID.DOWN)
                            cmd = "DIM";
                        arg = "";
                    } 
                    break;
                case THERMOSTAT_CAP.CoolSetpoint:
                    {
                        cmd = "CLISPC";
                        // cur halves the raw setpoint with integer division, so raw 145 gives 72
                        // and UP sends "73", DOWN sends "71"; a value that is neither button code
                        // is sent as given, so 74 sends "74".
                        cur = this.t_data[THERMOSTAT_CAP.CoolSetpoint].AsInt / 2;
                        if (value == (int)BUTTON_ID.UP)
                            arg = (cur + 1).ToString();
                        else if (value == (int)BUTTON_ID.DOWN)
                            arg = (cur - 1).ToString();
                        else
                            arg = value.ToString();
                    } 
                    break;
                case THERMOSTAT_CAP.HeatSetpoint:
                    {
                        cmd = "CLISPH";
                        // Same stepping as the cool setpoint, applied to the heat setpoint's raw
                        // value.
                        cur = this.t_data[THERMOSTAT_CAP.HeatSetpoint].AsInt / 2;
                        if (value == (int)BUTTON_ID.UP)
                            arg = (cur + 1).ToString();
                        else if (value == (int)BUTTON_ID.DOWN)
                            arg = (cur - 1).ToString();
                        else
                            arg = value.ToString();
                    }
                    break;
                case THERMOSTAT_CAP.Mode:
                    {
                        // The mode number is sent as its plain ToString text.
                        cmd = "CLIMD";
                    } 
                    break;
                case THERMOSTAT_CAP.Fan:
                    cmd = "CLIFS";
                    // Turns the 0/1 fan form back into the device codes 8 and 7, matching
                    // SetStatus.
                    if (value == 0) arg = "8";
                    else if (value == 1) arg = "7";
                    else arg = value.ToString();
                    break;

                //  they don't have commands associated with them
                case THERMOSTAT_CAP.Units: break;   //  CLIMD needs UOM setting, not adjustable anyway
                case THERMOSTAT_CAP.Root: break;
            }
            // An empty cmd means the slot or value had no command; errors from Control are logged
            // and swallowed, so callers never see them.
            if (cmd != "")
            {
                try { isy.Control(this, cmd, arg); }
                catch (Exception ex) { isy_logger.Error("Failed to send " + cmd + " to " + arg + ". " + ex.Message); }
            }
        }
 
        /// <summary>
        /// For temperatures and setpoints the raw int is divided by Factor as a double and then
        /// truncated, so raw 145 gives 72; Fan returns the raw device code here, unlike GetValue.
        /// </summary>
        internal override int Value(int cap)
        {
            switch ((THERMOSTAT_CAP)cap)
            {
                case THERMOSTAT_CAP.Temperature:
                case THERMOSTAT_CAP.HeatSetpoint:
                case THERMOSTAT_CAP.CoolSetpoint: 
                    return (int)(this.t_data[(THERMOSTAT_CAP)cap].AsInt / this.Factor);
 
                case THERMOSTAT_CAP.Humidity:  //  Fallthrough
                case THERMOSTAT_CAP.Mode:
                case THERMOSTAT_CAP.Call:
                case THERMOSTAT_CAP.Fan:
                case THERMOSTAT_CAP.Units:
                    return this.t_data[(THERMOSTAT_CAP)cap].AsInt;
 
                case THERMOSTAT_CAP.Root: return 0;
 
                default: return this.t_data[(THERMOSTAT_CAP)cap].AsInt;
            }
        }

        internal override void SetID(int cap, int id)
        {
            THERMOSTAT_CAP c = (THERMOSTAT_CAP)cap;
            this.t_data[c].ID = id;
        }

        internal override int GetID(int cap)
        {
            return this.t_data[(THERMOSTAT_CAP)cap].ID;
        }

        /// <summary>
        /// Any ID above zero counts as configured.
        /// </summary>
        internal override bool IsConfigured(int cap)
        {
            THERMOSTAT_CAP c = (THERMOSTAT_CAP)cap;
            return (this.t_data[c].ID > 0);
        }

        /// <summary>
        /// Only Call, Humidity and Units report as status only; every other slot, Root included,
        /// returns false.
        /// </summary>
        internal override bool StatusOnly(int cap)
        {
            THERMOSTAT_CAP c = (THERMOSTAT_CAP)cap;
            if (c == THERMOSTAT_CAP.Call || c == THERMOSTAT_CAP.Humidity || c == THERMOSTAT_CAP.Units)
                return true;

            return false;
        }

        /// <summary>
        /// Scans every capability's ID; entries start at 0, so an id of 0 matches any slot not yet
        /// given an ID.
        /// </summary>
        internal override bool MatchID(int id)
        {
            foreach (THERMOSTAT_CAP cap in (THERMOSTAT_CAP[])Enum.GetValues(typeof(THERMOSTAT_CAP)))
                if (this.t_data[cap].ID == id) return true;

            return false;
        }

        /// <summary>
        /// Both 0 and 2 read as Fahrenheit, so a zeroed entry shows Fahrenheit before any Units
        /// status arrives.
        /// </summary>
        internal string UnitName
        {
            get
            {
                switch (this.t_data[THERMOSTAT_CAP.Units].AsInt)
                {
                    case 0: return "Fahrenheit";
                    case 1: return "Celsius";
                    case 2: return "Fahrenheit";
                    default: return "Unknown [" + this.t_data[THERMOSTAT_CAP.Units].AsString + "]";
                }
            }
        }

        /// <summary>
        /// Short letter form used by ToString(int) after the degree entity; a stored 0 gives the
        /// Unknown text here, unlike UnitName.
        /// </summary>
        internal string Units
        {
            get
            {
                switch (this.t_data[THERMOSTAT_CAP.Units].AsInt)
                {
                    case 1: return "C";
                    case 2: return "F";
                    default: return "Unknown [" + this.t_data[THERMOSTAT_CAP.Units].AsString + "]";
                }
            }
            set
            {
                // Only the first letter is checked, so "Celsius" and "C" both store 1.
                if (value.StartsWith("C"))
                    this.t_data[THERMOSTAT_CAP.Units].AsInt = 1;
                else if (value.StartsWith("F"))
                    this.t_data[THERMOSTAT_CAP.Units].AsInt = 2;
            }
        }

        /// <summary>
        /// Maps the stored mode code to a label; codes outside 0 to 7 show the raw string in
        /// brackets.
        /// </summary>
        internal string ModeName
        {
            get
            {
                switch (this.t_data[THERMOSTAT_CAP.Mode].AsInt)
                {
                    case 0: return "Off";
                    case 1: return "Heat";
                    case 2: return "Cool";
                    case 3: return "Auto";
                    case 4: return "Fan";
                    case 5: return "Pgrm Auto";
                    case 6: return "Pgrm Heat";
                    case 7: return "Pgrm Cool";
                    default: return "Unknown [" + this.t_data[THERMOSTAT_CAP.Mode].AsString + "]";
                }
            }
        }

        /// <summary>
        /// Accepts both the device codes (8 Auto, 7 On) and the 0/1 form.
        /// </summary>
        internal string FanModeName
        {
            get
            {
                switch (this.t_data[THERMOSTAT_CAP.Fan].AsInt)
                {
                    case 8: return "Auto";
                    case 7: return "On";
                    case 0: return "Auto";
                    case 1: return "On";

                    default: return "Unknown";
                }
            }
        }

        /// <summary>
        /// Label for the Call code; ToString(int) shows the raw Call string instead of this label.
        /// </summary>
        internal string StateName
        {
            get
            {
                switch (this.t_data[THERMOSTAT_CAP.Call].AsInt)
                {
                    case 0: return "Off";
                    case 1: return "Heat On";
                    case 2: return "Cool On";
                    default: return "Unknown [" + this.t_data[THERMOSTAT_CAP.Call].AsString + "]";
                }
            }
        }

        /// <summary>
        /// Double division keeps the fraction: raw 145 gives 72.5.
        /// </summary>
        internal double Temperature
        {
            get { return this.t_data[THERMOSTAT_CAP.Temperature].AsInt / this.Factor; }
        }
        internal int Humidity
        {
            get { return this.t_data[THERMOSTAT_CAP.Humidity].AsInt; }
        }
        /// <summary>
        /// Integer division by the truncated Factor drops the fraction: raw 145 gives 72;
        /// CoolSetpoint below works the same way.
        /// </summary>
        internal int HeatSetpoint
        {
            get { return this.t_data[THERMOSTAT_CAP.HeatSetpoint].AsInt / (int)this.Factor; }
        }
        internal int CoolSetpoint
        {
            get { return this.t_data[THERMOSTAT_CAP.CoolSetpoint].AsInt / (int)this.Factor; }
        }
        internal int OperatingMode
        {
            get { return this.t_data[THERMOSTAT_CAP.Mode].AsInt; }
        }
        /// <summary>
        /// Raw device code, so 8 or 7 after SetStatus with "0" or "1".
        /// </summary>
        internal int FanMode
        {
            get { return this.t_data[THERMOSTAT_CAP.Fan].AsInt; }
        }
        /// <summary>
        /// Display text with an HTML degree entity and the unit letter, e.g. raw 145 with units 2
        /// gives "72.5&amp;deg; F"; Call shows its raw code, while Fan and Mode show labels.
        /// </summary>
        internal override string ToString(int c)
        {
            THERMOSTAT_CAP cap = (THERMOSTAT_CAP)c;
            switch (cap)
            {
                case THERMOSTAT_CAP.CoolSetpoint:
                    return (this.t_data[cap].AsDouble / this.Factor).ToString() + "&deg; " + this.Units;
                case THERMOSTAT_CAP.HeatSetpoint:
                    return (this.t_data[cap].AsDouble / this.Factor).ToString() + "&deg; " + this.Units;
                case THERMOSTAT_CAP.Temperature: 
                    return (this.t_data[cap].AsDouble / this.Factor).ToString() + "&deg; " + this.Units;

                case THERMOSTAT_CAP.Call: return this.t_data[cap].AsString;
                case THERMOSTAT_CAP.Fan: return this.FanModeName;
                case THERMOSTAT_CAP.Humidity: return this.t_data[cap].AsString + "%";
                case THERMOSTAT_CAP.Mode: return this.ModeName;
                case THERMOSTAT_CAP.Units: return this.UnitName;
                case THERMOSTAT_CAP.Root: return "";
                default: return "Unknown thermostat capability";
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// The second field of Type picks the model name and the third is decoded into subtype and
        /// version nibbles, e.g. "16.10.65" (65 is 0x41) gives "INSTEON Wireless Thermostat
        /// (915MHz) 2441ZTH V4.1"; unlisted models fall back to "Climate Control" with the field in
        /// parentheses, and a malformed Type throws.
        /// </summary>
        internal override string DeviceString()
        {
            string[] str = this.Type.Split(new char[] { '.' });
            int iSubType;
            int iVersion;
            string strVersionInfo;

            iSubType = (int.Parse(str[2]) & 0xf0) >> 4;
            iVersion = ((int.Parse(str[2]) & 0xf));
            strVersionInfo = " V" + iSubType.ToString() + "." + iVersion.ToString();
            switch (str[1])
            {
                case "0": return "Broan SMSC080 Exhaust Fan" + strVersionInfo;
                case "1": return "Compacta EZTherm" + strVersionInfo;
                case "2": return "Broan SMSC110 Exhaust Fan" + strVersionInfo;
                case "3": return "INSTEON Thermostat Adapter 2441V" + strVersionInfo;
                case "4": return "Compacta EZThermx Thermostat" + strVersionInfo;
                case "5": return "Broan, Venmar, BEST Rangehoods" + strVersionInfo;
                case "6": return "Broan SmartSense Make-up Damper" + strVersionInfo;
                case "10": return "INSTEON Wireless Thermostat (915MHz) 2441ZTH" + strVersionInfo;
                case "11": return "INSTEON Thermostat (915MHz) 2441TH" + strVersionInfo;
                case "14": return "Integrated Remote Control Thermostat 2491TxE" + strVersionInfo;

                default: return "Climate Control" + strVersionInfo + "(" + str[1] + ")";
            }
        }

        /// <summary>
        /// Same three-view holder as the multi-sensor one: each setter refreshes the double,
        /// rounded int and string together.
        /// </summary>
        private class thermostatvalues
        {
            private double d_value;
            private int i_value;
            private string s_value;

            internal int ID { get; set; }
            internal string Unit { get; set; }

            internal thermostatvalues(double value)
            {
                this.d_value = value;
                this.i_value = (int)Math.Round(value, 0, MidpointRounding.AwayFromZero);
                this.s_value = value.ToString();
            }

            internal thermostatvalues(string value)
            {
                this.s_value = value;
                Double.TryParse(value, out this.d_value);
                Int32.TryParse(value, out this.i_value);
            }

            internal double AsDouble
            {
                get { return this.d_value; }
                set
                {
                    this.d_value = value;
                    this.i_value = (int)Math.Round(value, 0, MidpointRounding.AwayFromZero);
                    this.s_value = value.ToString();
                }
            }
            internal int AsInt
            {
                get { return this.i_value; }
                set
                {
                    this.i_value = value;
                    this.d_value = (double)value;
                    this.s_value = value.ToString();
                }
            }
            internal string AsString
            {
                get { return this.s_value; }
                set
                {
                    this.s_value = value;
                    // Invariant parsing accepts "72.5" on any machine culture; an unparsable
                    // string leaves the double and int at 0.
                    Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out this.d_value);
                    this.i_value = (int)Math.Round(this.d_value, 0, MidpointRounding.AwayFromZero);
                }
            }
        }
    }
}
