/*
 * Models a power-monitoring node with five measured quantities, each addressed by the base class's
 * integer capability index cast to isy_power_cap_t. Each quantity is held in a BrultechValues
 * entry that keeps double, int and string forms in step. Status text enters through SetStatus, and
 * ToString(int) renders it with its unit. A positive ID per capability marks it as configured.
 * DeviceString derives a version from the node's Type string.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace ISYCommon
{
    public class brultech_node : node
    {
        /// <summary>
        /// Counts the enum names, giving 5, one for each quantity.
        /// </summary>
        override internal int Capabilities { get { return capabilities; } }
        private int capabilities = Enum.GetNames(typeof(isy_power_cap_t)).Length;

        internal enum isy_power_cap_t
        {
            ISY_POWER_CPW,
            ISY_POWER_TPW,
            ISY_POWER_PPW,
            ISY_POWER_CC,
            ISY_POWER_CV,
        };

        internal string Units { get; set; }
        internal bool Primary { get; set; }

        /// <summary>
        /// Each property setter refreshes all three forms. The string constructor parses with the
        /// current culture and fills the int separately, so "12.7" gives an int of 0. The AsString
        /// setter parses invariantly and truncates the double, so "12.7" gives 12.
        /// </summary>
        class BrultechValues
        {
            private double d_value;
            private int    i_value;
            private string s_value;

            internal int ID { get; set; }
            internal string Unit { get; set; }

            internal BrultechValues(double value)
            {
                d_value = value;
                // The cast truncates toward zero, so 3.9 becomes 3.
                i_value = (int)value;
                s_value = value.ToString();
            }

            internal BrultechValues(string value)
            {
                s_value = value;
                double.TryParse(value, out d_value);
                int.TryParse(value, out i_value);
            }

            internal double AsDouble
            {
                get { return d_value; }
                set { d_value = value; i_value = (int)value; s_value = value.ToString(); }
            }

            internal int AsInt
            {
                get { return i_value; }
                set { i_value = value; d_value = value; s_value = value.ToString(); }
            }

            internal string AsString
            {
                get { return s_value; }
                // If parsing fails, TryParse sets d_value to 0, so the int also becomes 0 while
                // the raw text is kept.
                set { s_value = value; double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d_value); i_value = (int)d_value; }
            }
        } // BrultechValues

        private Dictionary<isy_power_cap_t, BrultechValues> t_data = new Dictionary<isy_power_cap_t,BrultechValues>();

        /// <summary>
        /// Starts every capability at 0.0 so lookups by any defined value find an entry. An int
        /// outside 0–4 casts to an undefined value, and the indexer throws.
        /// </summary>
        internal brultech_node() : base()
        {
            foreach (isy_power_cap_t cap in (isy_power_cap_t[])Enum.GetValues(typeof(isy_power_cap_t)))
            {
                t_data.Add(cap, new BrultechValues(0.0));
            }
        }

        internal override string DisplayName(int capability)
        {
            switch ((isy_power_cap_t)capability)
            {
                case isy_power_cap_t.ISY_POWER_CPW:
                    return Name + " - CPW";
                case isy_power_cap_t.ISY_POWER_TPW:
                    return Name + " - TPW";
                case isy_power_cap_t.ISY_POWER_PPW:
                    return Name + " - PPW";
                case isy_power_cap_t.ISY_POWER_CC:
                    return Name + " - CC";
                 case isy_power_cap_t.ISY_POWER_CV:
                    return Name + " - CV";
                default:
                    return Name + " - Unknown";
            }

        }

        /// <summary>
        /// Returns the stored text exactly as last set.
        /// </summary>
        internal override string GetStatus(int cap)
        {
            return (t_data[(isy_power_cap_t)cap].AsString);
        }

        /// <summary>
        /// Goes through the AsString setter, so the numeric forms are refreshed with an
        /// invariant-culture parse.
        /// </summary>
        internal override void SetStatus(int cap, string val)
        {
            isy_power_cap_t c = ((isy_power_cap_t)cap);
            t_data[c].AsString = val;
        }

        internal double GetValue(int cap)
        {
            return t_data[(isy_power_cap_t)cap].AsDouble;
        }

        internal override void SetValue(isy isy, int cap, double value)
        {
            string command = "";
            string arg_1 = "";
 
            if (command != "")
            {
                try
                {
                    isy.Control(this, command, arg_1);
                }
                catch (Exception ex)
                {
                    isy_logger.Error("Failed to send " + command + " to " + arg_1 + ". " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Logs the stored text, then returns the double truncated toward zero.
        /// </summary>
        internal override int Value(int cap)
        {
            isy_logger.WriteEntry("power: Value for " + cap.ToString() + " returning " + t_data[(isy_power_cap_t)cap].AsString);
            return (int)t_data[(isy_power_cap_t)cap].AsDouble;
        }

        internal override void SetID(int cap, int id)
        {
            isy_power_cap_t c = (isy_power_cap_t)cap;

            t_data[c].ID = id;

        }

        /// <summary>
        /// IDs start at 0, so a capability counts as configured only after SetID gives it a
        /// positive ID.
        /// </summary>
        internal override bool IsConfigured(int cap)
        {
            isy_power_cap_t c = ((isy_power_cap_t)cap);

            return (t_data[c].ID > 0);

        }

        internal override int GetID(int cap)
        {
            return t_data[(isy_power_cap_t)cap].ID;
        }

        /// <summary>
        /// N00 shows no decimals and N02 shows two, both with group separators in the current
        /// culture. For TPW, 7200 is divided by 3600 and shown as "2.00 kW-h".
        /// </summary>
        internal override string ToString(int c)
        {
            isy_power_cap_t cap = (isy_power_cap_t)c;

            switch (cap)
            {
                case isy_power_cap_t.ISY_POWER_CPW:
                    return (t_data[cap].AsDouble.ToString("N00") + " W");
                case isy_power_cap_t.ISY_POWER_TPW:
                    return ((t_data[cap].AsDouble / 3600.0).ToString("N02") + " kW-h");
                case isy_power_cap_t.ISY_POWER_PPW:
                    return (t_data[cap].AsDouble.ToString("N02") + " W (polarized)");
                case isy_power_cap_t.ISY_POWER_CC:
                    return (t_data[cap].AsDouble.ToString("N02") + " A");
                case isy_power_cap_t.ISY_POWER_CV:
                    return (t_data[cap].AsDouble.ToString("N02") + " V");
            }

            return "Unknown Brultech capability";
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Splits Type on dots and reads the third part as a decimal number, using its high nibble
        /// as major and its low nibble as minor: "1.2.35" gives 35 = 0x23, so " V2.3". It throws if
        /// there are fewer than three parts or the third part is not numeric.
        /// </summary>
        internal override string DeviceString()
        {
            string[] parts = Type.Split('.');
            string version;

            int upper = (int.Parse(parts[2]) & 0xF0) >> 4;
            int lower = int.Parse(parts[2]) & 0x0F;

            version = " V" + upper.ToString() + "." + lower.ToString();

            return "Brultech Energy Monitor" + version;
        }
    }
}
