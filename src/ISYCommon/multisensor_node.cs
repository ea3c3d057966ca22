/*
 * Holds the readings of one multi-sensor device, keyed by capability, and exposes them to callers
 * through integer slot numbers. The constructor chooses, by device family, which capabilities
 * exist, their slot order in ci, the temperature Factor, the light suffix and LumanMax. The
 * int-taking methods map the slot through ci and then read or write the matching multisensorvalues
 * entry in t_data. Each entry keeps one reading as a double, a rounded int and a string that its
 * setters update together, plus the ID that IsConfigured and MatchID check.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Web;

namespace ISYCommon
{
    public class multisensor_node:node
    {
        /// <summary>
        /// Slot-to-capability table whose order differs by family, so slot 0 is BatteryLevel for
        /// Z-Wave but Motion for INSTEON; callers must not assume slot numbers match
        /// MULTISENSOR_CAP values.
        /// </summary>
        private MULTISENSOR_CAP[] ci;
        /// <summary>
        /// Appended to the light reading by ToString(int): " lux" for Z-Wave and "%" for INSTEON.
        /// </summary>
        private string light_suffix;

        internal override int Capabilities
        {
            get { return this.capabilities; }
        }

        internal bool Primary { get; set; }
        /// <summary>
        /// Divisor applied to the raw temperature by GetValue and ToString(int); both families set
        /// 10.0, so a raw 725 reads as 72.5.
        /// </summary>
        internal double Factor { get; set; }
        internal int Root { get; set; }

        /// <summary>
        /// Keys for t_data; these numbers are not slot indices, which come from ci.
        /// </summary>
        internal enum MULTISENSOR_CAP
        {            
            BatteryLevel = 0,   //  INSTEON standard:
                                //      ST          Battery Level                
            Humidity = 1,
            Temperature = 2,    //  INT or INT.1 standard:
                                //      ST          Temperature    
            Lumans = 3,         //  INT standard:
                                //      LUMIN       Light Level    
            UV = 4,             //  INSTEON standard:
                                //      UV          UV    
            Motion = 5
        }

        /// <summary>
        /// Holds one entry per capability the family supports; looking up a capability the family
        /// lacks, such as Humidity on INSTEON, throws KeyNotFoundException.
        /// </summary>
        private Dictionary<MULTISENSOR_CAP, multisensorvalues> t_data = new Dictionary<MULTISENSOR_CAP, multisensorvalues>();
        /// <summary>
        /// Starts as the enum's name count, six, and the constructor lowers it to the family's slot
        /// count, which bounds the loops in Index and MatchID.
        /// </summary>
        private int capabilities = Enum.GetNames(typeof(MULTISENSOR_CAP)).Length;

        internal int LumanMax = 100;

        //////////////////////////////////////////////////////////////////////////////////////////
        //  constructors
        internal multisensor_node(int family)
        {
            // Only the Z-Wave and INSTEON families are set up. Any other family leaves ci null and
            // t_data empty, so every slot lookup then throws.
            switch (family)
            {
                case (int)isy_family_t.ZWAVE:
                    {
                        // The Z-Wave sensor has no motion reading; its values start at zero.
                        this.t_data.Add(MULTISENSOR_CAP.BatteryLevel, new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.Humidity,     new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.Lumans,       new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.Temperature,  new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.UV,           new multisensorvalues(0));

                        // Z-Wave light is kept on a lux scale, so LumanMax is raised to 100000
                        // here.
                        this.Factor = 10.0;
                        this.capabilities = 5;
                        this.ci = new MULTISENSOR_CAP[5] {
                                MULTISENSOR_CAP.BatteryLevel, 
                                MULTISENSOR_CAP.Humidity, 
                                MULTISENSOR_CAP.Lumans, 
                                MULTISENSOR_CAP.Temperature, 
                                MULTISENSOR_CAP.UV }; 
                        this.light_suffix = " lux";
                        this.LumanMax = 100000;
                    }
                    break;
                // The INSTEON sensor has motion but no humidity or UV.
                case (int)isy_family_t.INSTEON:
                    {
                        this.t_data.Add(MULTISENSOR_CAP.BatteryLevel,   new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.Lumans,         new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.Temperature,    new multisensorvalues(0));
                        this.t_data.Add(MULTISENSOR_CAP.Motion,         new multisensorvalues(0));

                        this.Factor = 10.0;
                        // capabilities must equal ci's length, because Index and MatchID loop up
                        // to it and would overrun or skip slots otherwise.
                        this.capabilities = 4;
                        this.ci = new MULTISENSOR_CAP[4] {
                                MULTISENSOR_CAP.Motion,
                                MULTISENSOR_CAP.Lumans, 
                                MULTISENSOR_CAP.Temperature, 
                                MULTISENSOR_CAP.BatteryLevel }; 
                        this.light_suffix = "%";
                        this.LumanMax = 100;
                    }
                    break;
            }
         }

        //////////////////////////////////////////////////////////////////////////////////////////
        //  get/set
        internal MULTISENSOR_CAP Capability(int c) { return this.ci[c]; }

        /// <summary>
        /// Inverse of Capability: a linear search of ci returning the slot, or -1 when the family
        /// lacks the capability; for INSTEON, Temperature gives 2 and UV gives -1.
        /// </summary>
        internal int Index(MULTISENSOR_CAP cap)
        {
            for (int i = 0; i < this.capabilities; i++)
            {
                if (cap == this.ci[i])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Appends a short tag for the slot's capability to the device name; a slot outside ci
        /// throws IndexOutOfRangeException before the switch is reached.
        /// </summary>
        internal override string DisplayName(int capability)
        {
            switch (this.ci[capability])
            {
                case MULTISENSOR_CAP.BatteryLevel:  return this.Name + " - Bat";
                case MULTISENSOR_CAP.Humidity:      return this.Name + " - Hum";
                case MULTISENSOR_CAP.Temperature:   return this.Name + " - Temp";
                case MULTISENSOR_CAP.Lumans:        return this.Name + " - Lum";
                case MULTISENSOR_CAP.UV:            return this.Name + " - UV";
                case MULTISENSOR_CAP.Motion:        return this.Name + " - Motion";
                default: return this.Name + " - Unknown(" + capability.ToString() + ")";
            }
        }

        internal override string GetStatus(int cap)
        {
            switch (this.ci[cap])
            {
                case MULTISENSOR_CAP.Temperature:   break;
            }
            // Returns the stored string with no Factor applied, so a temperature slot holding
            // "725" reports "725" here while GetValue gives 72.5.
            return this.t_data[this.ci[cap]].AsString;
        }

        /// <summary>
        /// Writes by capability key rather than by slot; AsString parses with the invariant
        /// culture, so "72.5" sets the double to 72.5 and the int to 73.
        /// </summary>
        internal  void SetStatus(MULTISENSOR_CAP cap, string val)
        {
            this.t_data[cap].AsString = val;
        }

        /// <summary>
        /// Slot-based form reached through the base class; the slot is turned into a capability
        /// through ci before the write.
        /// </summary>
        internal override void SetStatus(int cap, string val)
        {
            MULTISENSOR_CAP c = this.ci[cap];
            this.t_data[c].AsString = val;
        }

        internal double GetValue(int cap)
        {
            switch (this.ci[cap])
            {
                // Only temperature is divided by Factor: INSTEON slot 2 holding raw 725 returns
                // 72.5, and every other capability returns the stored double unchanged.
                case MULTISENSOR_CAP.Temperature:   return this.t_data[this.ci[cap]].AsDouble / this.Factor;
                
                //  the others don't need a factor applied
                case MULTISENSOR_CAP.BatteryLevel:  
                case MULTISENSOR_CAP.Humidity:      
                case MULTISENSOR_CAP.Lumans:        
                case MULTISENSOR_CAP.UV:            
                case MULTISENSOR_CAP.Motion:        
                default: return this.t_data[this.ci[cap]].AsDouble;
            }
        }

        internal override void SetValue(isy isy, int cap, double value)
        {
            string cmd = "";
            string arg = value.ToString();
            switch (this.ci[cap])
            {
                case MULTISENSOR_CAP.BatteryLevel:break;
                case MULTISENSOR_CAP.Humidity: break;
                case MULTISENSOR_CAP.Temperature: break;
                case MULTISENSOR_CAP.Lumans: break;
                case MULTISENSOR_CAP.UV: break;
                case MULTISENSOR_CAP.Motion: break;
            }
            if (cmd != "")
            {
                try { isy.Control(this, cmd, arg); }
                catch (Exception ex) { isy_logger.Error("Failed to send " + cmd + " to " + arg + ". " + ex.Message); }
            }
        }

        /// <summary>
        /// Returns the rounded int of the raw reading for every capability with no Factor, so a raw
        /// temperature of 725 gives 725, not 72 or 73.
        /// </summary>
        internal override int Value(int cap)
        {
            switch (this.ci[cap])
            {
                case MULTISENSOR_CAP.BatteryLevel:  //  Fallthrough
                case MULTISENSOR_CAP.Humidity:
                case MULTISENSOR_CAP.Temperature:
                case MULTISENSOR_CAP.Lumans:
                case MULTISENSOR_CAP.UV:
                case MULTISENSOR_CAP.Motion:
                default: return this.t_data[this.ci[cap]].AsInt;
            }
        }

        /// <summary>
        /// Stores the ID on the slot's entry; IsConfigured treats any ID above zero as set, and
        /// MatchID searches these IDs.
        /// </summary>
        internal override void SetID(int cap, int id)
        {
            MULTISENSOR_CAP c = this.ci[cap];
            this.t_data[c].ID = id;
        }

        internal override int GetID(int cap)
        {
            MULTISENSOR_CAP c = this.ci[cap];
            return this.t_data[c].ID;
        }

        internal override bool IsConfigured(int cap)
        {
            MULTISENSOR_CAP c = this.ci[cap];
            return (this.t_data[c].ID > 0);
        }

        /// <summary>
        /// Every multi-sensor slot reports as status only, whatever slot is asked for.
        /// </summary>
        internal override bool StatusOnly(int cap)
        {
            return true;
        }

        /// <summary>
        /// Checks each slot's ID in turn; entries start with ID 0, so an id of 0 matches any slot
        /// that has not been given an ID yet.
        /// </summary>
        internal override bool MatchID(int id)
        {
            for (int i = 0; i < this.capabilities; i++)
                if (this.t_data[this.ci[i]].ID == id) return true;

            return false;
        }

        /// <summary>
        /// These properties read by capability key and return the raw rounded int with no Factor;
        /// they throw KeyNotFoundException for a capability the family lacks, such as Motion on
        /// Z-Wave or UV on INSTEON.
        /// </summary>
        internal double Temperature
        {
            get { return this.t_data[MULTISENSOR_CAP.Temperature].AsInt; }
        }

        internal int Humidity
        {
            get { return this.t_data[MULTISENSOR_CAP.Humidity].AsInt; }
        }

        internal int UV
        {
            get { return this.t_data[MULTISENSOR_CAP.UV].AsInt; }
        }
        internal int Lumans
        {
            get { return this.t_data[MULTISENSOR_CAP.Lumans].AsInt; }
        }
        internal int BatteryLevel
        {
            get { return this.t_data[MULTISENSOR_CAP.BatteryLevel].AsInt; }
        }
        internal int Motion
        {
            get { return this.t_data[MULTISENSOR_CAP.Motion].AsInt; }
        }

        /// <summary>
        /// Builds display text; temperature uses an HTML degree entity and a fixed F, e.g. raw 725
        /// with Factor 10 gives "72.5&amp;deg; F".
        /// </summary>
        internal override string ToString(int c)
        {
            double value;
            MULTISENSOR_CAP cap = this.ci[c];

            switch (cap)
            {
                case MULTISENSOR_CAP.BatteryLevel: return this.t_data[cap].AsString + "%";
                case MULTISENSOR_CAP.Temperature:
                        value = this.t_data[cap].AsDouble / this.Factor;
                        return value.ToString() + "&deg; F";
                case MULTISENSOR_CAP.Humidity: return this.t_data[cap].AsString + "%";
                case MULTISENSOR_CAP.Lumans:
                        value = this.t_data[cap].AsDouble;
                        return value.ToString() + this.light_suffix;
                case MULTISENSOR_CAP.UV: return this.t_data[cap].AsDouble.ToString();
                // Any nonzero motion value counts as motion.
                case MULTISENSOR_CAP.Motion: return this.t_data[cap].AsInt == 0 ? "No Motion" : "Motion";
                default: return "Unknown multisensor capability";
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Splits Type on dots and decodes the third field as a byte, high nibble as subtype and
        /// low nibble as version, e.g. 35 (0x23) gives " V2.3"; fewer than three fields or a
        /// non-numeric third field throws.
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
                case "0": return "FIXME 0" + strVersionInfo;
                case "1": return "FIXME 1" + strVersionInfo;
                case "2": return "FIXME 2" + strVersionInfo;
                case "3": return "FIXME 3" + strVersionInfo;
                case "4": return "FIXME 4" + strVersionInfo;
                case "5": return "FIXME 5" + strVersionInfo;
                case "6": return "FIXME 6" + strVersionInfo;
                default: return "Multi-Sensor" + strVersionInfo + "(" + str[1] + ")";
            }
        }

        //  individual values that have ability to be smart about their type; assign to an int, get a double
        private class multisensorvalues
        {
            /// <summary>
            /// Three views of one reading; each setter refreshes the other two, so reading any view
            /// after a write gives the converted value.
            /// </summary>
            private double d_value;
            private int i_value;
            private string s_value;

            internal int ID { get; set; }
            internal string Unit { get; set; }

            internal multisensorvalues(double value)
            {
                this.d_value = value;
                // Rounding away from zero makes 2.5 give 3 and -2.5 give -3, rather than the
                // to-even rounding Math.Round uses by default.
                this.i_value = (int)Math.Round(value, 0, MidpointRounding.AwayFromZero);
                this.s_value = value.ToString();
            }

            internal multisensorvalues(string value)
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
                    // Invariant parsing accepts "72.5" whatever the machine culture; an unparsable
                    // string leaves the double and int at 0 while the string itself is kept.
                    Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out this.d_value);
                    this.i_value = (int)Math.Round(this.d_value, 0, MidpointRounding.AwayFromZero);
                }
            }
        }
    }
}
