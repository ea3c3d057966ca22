using System;
using ISYCommon;

namespace HSPI_ISYInsteon
{

    #region Class data

    /// <summary>
    /// This class is for data storage of Event related data.
    /// </summary>

    [Serializable]
    internal class TriggerData : MarshalByRefObject
    {
        internal int UID { get; set; }
        internal string Address { get; set; }
        internal int Condition { get; set; }
        internal int Trigger { get; set; }
        internal int Channel { get; set; }
        internal int Value { get; set; }
        internal string StrValue { get; set; }
        internal int evRef { get; set; }
        /// <summary>
        /// TANumber is cast without checking, so it may hold a value outside the defined triggers.
        /// </summary>
        internal ISY_TRIGGERS TriggerType { get; set; }
        internal int SubTANumber { get; set; }
        internal double DblValue { get; set; }
        internal string StrExtra { get; set; }
        internal int Extra { get; set; }
        internal Boolean Valid { get; set; }

        /// <summary>
        /// Object constructor for creating an instance of TriggerData class.
        /// </summary>
        internal TriggerData(int TANumber, int evref)
        {
            this.evRef = evref;
            // Holds whatever number is passed, even one not defined in the enum.
            this.TriggerType = (ISY_TRIGGERS)TANumber;
            this.Address = "";         // this is the unique id for the device in the ISY
            this.Condition = -1;    // This should be -1 if the condition part is not used; if something then it is valid for that condition.
            this.Trigger = -1;      // This part should always be valid for the triggers we have defined above
            this.Channel = -1;    // This is for Y/E triggers etc.
            this.Value = -1;        // This is for "9 level", brighten/dim triggers etc. - use -1 if not valid
            this.StrValue = "";  // This is for status text triggers  - use blank if not valid
            this.Extra = -1;        // for something else
            this.StrExtra = "";     // for something else
            this.DblValue = -1;     // for temp
            // Only the setter decides Valid; defaults of -1 and empty string mark unused fields.
            this.Valid = false;     // set when we have the data we need
        }

        /// <summary>
        /// Leaves TriggerType and evRef at their zero defaults, unlike the other constructor.
        /// </summary>
        internal TriggerData()
        {
            this.Address = "";         // this is the unique id for the device in the ISY
            this.Condition = -1;    // This should be -1 if the condition part is not used; if something then it is valid for that condition.
            this.Trigger = -1;      // This part should always be valid for the triggers we have defined above
            this.Channel = -1;    // This is for Y/E triggers etc.
            this.Value = -1;        // This is for "9 level", brighten/dim triggers etc. - use -1 if not valid
            this.StrValue = "";  // This is for status text triggers  - use blank if not valid
            this.Extra = -1;        // for something else
            this.StrExtra = "";     // for something else
            this.DblValue = -1;     // for temp
            this.Valid = false;     // set when we have the data we need
        }
    }

    #endregion
}
