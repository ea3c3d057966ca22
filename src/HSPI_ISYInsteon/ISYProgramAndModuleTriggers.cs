/*
 * Defines eleven event trigger types for an ISY controller: programs, the energy, Elk and flex
 * modules, X10 and IR codes, clock and communication-error messages, fan switches, access-control
 * alarms and power meters. Every class derives from ISYTriggers and overrides the same five
 * members on shared state held in Data. UI renders jQuery form controls whose ids are a fixed
 * prefix plus u_id. PostProcess finds the posted values by those prefixes and stores them in Data,
 * and UI shows later controls only once earlier fields are set. Configured tests for the unset
 * markers -1 and "", and Check compares an incoming event's reason, trigger, data and instance
 * strings against the stored choice.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using HomeSeerAPI;
using Scheduler;
using Scheduler.Classes;
using Scheduler.clsJQuery;

namespace HSPI_ISYInsteon
{
    /// <summary>
    /// Watches one enabled ISY program, chosen from the controller's node list, and fires when that
    /// program's reported status or state matches, or when it starts or stops.
    /// </summary>
    [Serializable]
    class ISYProgramTrigger : ISYTriggers
    {
        /// <summary>
        /// This array is parallel to Matches. The index in Data.Condition picks both the label
        /// shown in the form and the value Check compares against, so the two arrays must keep the
        /// same length and order. For example, Condition 2 shows "Becomes False" and matches data
        /// "31".
        /// </summary>
        internal string[] Conditions = { "Becomes True", "Running True", "Becomes False", "Running False", "Is Enabled", "Is Disabled", "Starts", "Stops"};
        internal string[] Matches = { "21", "22", "31", "33", "enabled", "disabled", "start", "stop"};

        internal ISYProgramTrigger(TriggerData data): base()
        {
            Data = data;
        }
        internal override StringBuilder UI(string u_id)
        {
			StringBuilder stb = new StringBuilder();
            jqDropList select;

			// Control ids are a fixed prefix plus u_id, and PostProcess finds them again by that
			// prefix with StartsWith. Renaming a prefix here means changing the matching test
			// there too.
			select = new jqDropList("DevList" + u_id, "Events", true);
            select.toolTip = "Select the device you want to watch.";

            // The empty value makes "(not set)" a choice that PostProcess skips, so picking it
            // leaves the stored address unchanged.
            select.AddItem("(not set)", "", (Data.Address == ""));
            foreach (ISYCommon.node node in m_isy_info.GetNodes())
            {
                // Only enabled program nodes are listed. A stored address whose program is
                // disabled or gone has no matching item, and "(not set)" is not selected either,
                // because the address is not "".
                if (node.Category == ISYCommon.node.insteon_type_t.TYPE_PROGRAM)
                {
                    if (node.Enabled)
                        select.AddItem(node.FullName, node.Address, (Data.Address == node.Address));
                }
            }

            stb.Append(select.Build());

            // The condition list appears only after an address is stored, so the form fills in
            // over two posts: first the program, then the condition.
            if (Data.Address != "")
            {
                jqDropList command;
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                command.AddItem("(not set)", "", (Data.Condition == -1));
                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }

            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			// Every posted field is traced. Non-empty fields are then routed to a Data field by
			// their id prefix. Empty values, such as a "(not set)" choice, are skipped and leave
			// Data as it was.
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						// The drop list built in UI posts index strings such as "3". int.Parse
						// throws on anything non-numeric.
						Data.Condition = int.Parse(post_data[key]);
					}
					else if (key.StartsWith("DevList"))
					{
						Data.Address = post_data[key];
					}
				}
			}
        }

        internal override string FormatUI()
        {
            ISYCommon.node node = m_isy_info.FindNode(Data.Address);
            try
            {
                // An address with no matching node still produces a readable line, and that line
                // shows the raw address.
                if (node.Empty) return "The (ERROR '" + Data.Address + "' program ID not found) " + Conditions[Data.Condition] ;
                return  "The " + node.FullName + " " + Conditions[Data.Condition];
            }
            catch
            {
                // Any exception while building the text is logged together with the stored address
                // and condition, and a fixed message is returned in its place.
                ISYCommon.isy_logger.Error("ISY Program Trigger FormatUI failed.");
                ISYCommon.isy_logger.Debug("  -> trigger address = " + Data.Address);
                ISYCommon.isy_logger.Debug("  -> trigger condition = " + Data.Condition.ToString());
                return "Error in trigger data";
            }
        }

        internal override Boolean Configured
        {
            get
            {
                // -1 and "" are the unset markers that the "(not set)" items stand for, and both
                // fields must be set.
                return ((Data.Condition != -1) && (Data.Address != ""));
            }
        }
        /// <summary>
        /// Matching depends on the reason. "program status" and "program state" compare the event
        /// data with Matches[Condition]. "program started" and "program finished" ignore data and
        /// fire only for Condition 6 ("start") or Condition 7 ("stop"). Any other reason returns
        /// false.
        /// </summary>
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            //reason will be one of: "program status", "program state", "program started", "program finished"
            if (reason == "program status")
            {
                // The range test comes before the index, so a stored condition outside the array
                // gives false and does not throw. For example, Condition 0 with reason "program
                // status" and data "21" returns true.
                if (Data.Condition >= 0 && Data.Condition < Matches.Length && Configured)
                    if (Matches[Data.Condition] == data)
                        return true;

                return false;
            }
            else if (reason == "program started")
            {
                // Only index 6 holds "start", so this branch is true for no other stored
                // condition.
                if (Data.Condition >= 0 && Data.Condition < Matches.Length && Configured)
                    if (Matches[Data.Condition] == "start")
                        return true;

                return false;
            }
            else if (reason == "program finished")
            {
                // Only index 7 holds "stop", so this branch is true for no other stored condition.
                if (Data.Condition >= 0 && Data.Condition < Matches.Length && Configured)
                    if (Matches[Data.Condition] == "stop")
                        return true;

                return false;
            }
            else if (reason == "program state")
            {
               if (Data.Condition >= 0 && Data.Condition < Matches.Length && Configured)
                    if (Matches[Data.Condition] == data)
                        return true;

               return false;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Compares a reading from one channel of the energy module against a stored whole-number
    /// threshold. The property, channel, comparison and value are chosen step by step in the form.
    /// </summary>
    [Serializable]
    class ISYEnergyTrigger : ISYTriggers
    {
        /// <summary>
        /// Triggers and Matches are parallel. Data.Trigger picks the label and the reason string
        /// Check requires. For example, Trigger 3 shows "Voltage" and needs reason "voltage".
        /// </summary>
        internal string[] Triggers = { "Utilization", "Total Utilization", "Polarized Utilization", "Voltage", "Current" };
        internal string[] Matches = { "utilization", "total", "polarized", "voltage", "current" };
        /// <summary>
        /// Indexes 0 to 3 map to the ==, !=, &lt; and &gt; cases in Check.
        /// </summary>
        internal string[] Conditions = { "Equal", "Not Equal", "Less Than", "Greater Than"};

        internal ISYEnergyTrigger(TriggerData data) : base()
        {
            Data = data;

            // The address comes from the first energy-module node and replaces whatever address
            // the data carried. With no such node, the passed address is kept. The form offers no
            // control for choosing another module.
            ISYCommon.node [] node = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_ENERGY_MOD, false);
            if (node.Length > 0)
                Data.Address = node[0].Address;
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            jqDropList select, command;
            jqTextBox text;


            select = new jqDropList("TriggerList" + u_id, "Events", true);
            select.toolTip = "Select the energy property.";

            select.AddItem("(not set)", "", (Data.Trigger == -1));
            for (var i = 0; i < Triggers.Length; i++)
                select.AddItem(Triggers[i], i.ToString(), (i == Data.Trigger));

            stb.Append(select.Build());

            // Each later control appears only once the one before it is set: property, then
            // channel, then comparison, then value.
            if (Data.Trigger != -1)
            {
                command = new jqDropList("ChannelList" + u_id, "Events", true);

                command.AddItem("(not set)", "", (Data.Channel == -1));
                // Channels 1 to 7 are offered. The posted value is the channel number itself, not
                // a zero-based index, and Check compares it with the event's instance.
                for (var i = 1; i <= 7; i++)
                    command.AddItem("Channel " + i.ToString(), i.ToString(), (i == Data.Channel));

                stb.Append(command.Build());
            }

            if (Data.Channel != -1)
            {
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                command.AddItem("(not set)", "", (Data.Condition == -1));
                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }
            if (Data.Condition != -1)
            {

                // The box shows Data.Value as text, which is -1 while the value is still unset.
                text = new jqTextBox("ValueItem" + u_id, "text", Data.Value.ToString(), "Events", 8, true);

                stb.Append(text.Build());
            }

         
            return stb;
        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			// The four fields are written independently, so one post can set any subset of them.
			// Fields left empty keep their stored values.
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						Data.Condition = int.Parse(post_data[key]);
					}
                    else if (key.StartsWith("TriggerList"))
					{
                        Data.Trigger = int.Parse(post_data[key]);
					}
                    else if (key.StartsWith("ChannelList"))
                    {
                        Data.Channel = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("ValueItem"))
                    {
                        // The threshold is parsed as an integer, so an entry such as "12.5" throws
                        // a FormatException here.
                        Data.Value = int.Parse(post_data[key]);
                    }
				}
			}
        }

        internal override string FormatUI()
        {

            ISYCommon.node node = m_isy_info.FindNode(Data.Address);
            // When the module address has no node, "<>" takes the place of the name.
            if (node.Empty)
                return "The <> Channel " + Data.Channel.ToString() + " " + Triggers[Data.Trigger] + " is " + Conditions[Data.Condition] + " " + Data.Value.ToString() ;
            return "The " + node.FullName + " Channel " + Data.Channel.ToString() + " " + Triggers[Data.Trigger] + " is " + Conditions[Data.Condition] + " " + Data.Value.ToString();
        }

        internal override Boolean Configured
        {
            get
            {
                // Value -1 counts as unset, so -1 cannot serve as a threshold.
                return ((Data.Channel != -1) && (Data.Condition != -1) && (Data.Trigger != -1) && (Data.Value != -1));
            }
        }
        /// <summary>
        /// Fires when the reason equals the chosen property's Matches string, compared
        /// case-sensitively, and the event's channel equals the stored channel. The chosen
        /// comparison is then applied to the reading.
        /// </summary>
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            //instance will be the Channel value (1-7)
            //data will be the the actual value of the property referenced by reason and instance
            int channel;
            double value;

            if (Configured)
            {
                // The TryParse results are not tested. An unparsable instance becomes channel 0,
                // which never equals a stored channel of 1 to 7. Unparsable data becomes 0 and is
                // compared as 0.
                int.TryParse(instance, out channel);
                double.TryParse(data, out value);
                if (((reason == Matches[Data.Trigger])) && (Data.Channel == channel))
                {
                    // Example: Trigger 3, Channel 2, Condition 3 and Value 120, with reason
                    // "voltage", instance "2" and data "121.5", give 121.5 > 120, so the result is
                    // true. A condition outside 0 to 3 falls through to false.
                    switch (Data.Condition)
                    {
                        case 0:
                            // This is exact equality on a double reading: "120.0" equals a stored
                            // 120, but "120.01" does not.
                            return (value == Data.Value);
                        case 1:
                            return (value != Data.Value);
                        case 2:
                            return (value < Data.Value);
                        case 3:
                            return (value > Data.Value);

                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Fires when a typed X10 address sends the chosen command.
    /// </summary>
    [Serializable]
    class ISYX10Trigger : ISYTriggers
    {
        /// <summary>
        /// This array is parallel to Matches. For example, Condition 1 shows "Sends Off", and Check
        /// then requires reason "Off".
        /// </summary>
        internal string[] Conditions = { "Sends On", "Sends Off", "Sends Dim", "Sends Bright"};
        internal string[] Matches = { "On", "Off", "Dim", "Bright"};

        internal ISYX10Trigger(TriggerData data)
            : base()
        {
            Data = data;
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            jqDropList command;
            jqTextBox text;

            // The address is typed, not picked from nodes, so it must match the event's trigger
            // string exactly, including case.
            text = new jqTextBox("DevList" + u_id, "text", Data.Address, "Events", 6, true);
            text.toolTip = "Select the X10/A10 device you want to watch.";

            stb.Append(text.Build());

            if (Data.Address != "")
            {
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                command.AddItem("(not set)", "", (Data.Condition == -1));
                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }

            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						Data.Condition = int.Parse(post_data[key]);
					}
					else if (key.StartsWith("DevList"))
					{
						Data.Address = post_data[key];
					}
				}
			}
        }

        internal override string FormatUI()
        {


            // No node lookup is made, and the typed address is shown as entered.
            return "The X10 address " + Data.Address + " " + Conditions[Data.Condition];
        }

        internal override Boolean Configured
        {
            get
            {
                return ((Data.Condition != -1) && (Data.Address != ""));
            }
        }
        /// <summary>
        /// The X10 event carries the X10 address as trigger and the command as reason, for
        /// example "A1" and "On".
        /// </summary>
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            // && short-circuits, so Matches is indexed only after Configured has ruled out
            // Condition -1. Both string comparisons are case-sensitive.
            return Configured && (Data.Address == trigger) && (reason == Matches[Data.Condition]);

        }

    }

    /// <summary>
    /// Fires when a typed IR code reports the chosen button action.
    /// </summary>
    [Serializable]
    class ISYIRTrigger : ISYTriggers
    {
        /// <summary>
        /// These labels are also the exact strings Check compares with event data, so editing a
        /// label's text changes what matches.
        /// </summary>
        internal string[] Conditions = { "Press", "Hold", "Release", "Double" };

        internal ISYIRTrigger(TriggerData data)
            : base()
        {
            Data = data;
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            jqTextBox text;

            stb.Append("Code: ");
            // The code is typed, not chosen from a list, and Check compares it verbatim.
            text = new jqTextBox("DevList" + u_id, "text", Data.Address, "Events", 6, true);
            text.toolTip = "Select the IR Code.";

            stb.Append(text.Build());

            if (Data.Address != "")
            {

                stb.Append("Sends: ");
                jqDropList command;
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                command.AddItem("(not set)", "", (Data.Condition == -1));
                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }

            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						Data.Condition = int.Parse(post_data[key]);
					}
					else if (key.StartsWith("DevList"))
					{
						Data.Address = post_data[key];
					}
				}
			}
        }

        internal override string FormatUI()
        {

            return "The IR code " + Data.Address + " sends " + Conditions[Data.Condition];
        }

        internal override Boolean Configured
        {
            get
            {
                return ((Data.Condition != -1) && (Data.Address != ""));
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            //data will be one of "Press", "Hold", "Release", "Double"
            if (Configured)
            {
                // The IR code is compared with the reason, not the trigger, and the action with
                // the data, both case-sensitively. For example, Address "1234" with Condition 1
                // matches reason "1234" with data "Hold".
                if (((Data.Address == reason)) && (data == Conditions[Data.Condition]))
                    return true;
            }
            return false;
        }

    }

    /// <summary>
    /// Fires when the Elk security module reports the chosen connection or arming state.
    /// </summary>
    [Serializable]
    class ISYElkTrigger : ISYTriggers
    {
        /// <summary>
        /// The labels double as the exact strings matched against event data in Check.
        /// </summary>
        internal string[] Conditions = { "Disconnected", "Connected", "Disarmed", "Armed Away", "Armed Stay", "Armed Stay Instant", "Armed Night Instant", "Armed Vacation" };

        internal ISYElkTrigger(TriggerData data)
            : base()
        {
            Data = data;

            // Each construction resets the address to the first Elk module node, or to "" when
            // there is none. An empty address keeps Configured false.
            ISYCommon.node[] node = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_ELK_MOD, false);
            if (node.Length > 0)
                Data.Address = node[0].Address;
            else
                Data.Address  = "";
        }
        /// <summary>
        /// Only the condition is offered, because the module address comes from the constructor.
        /// </summary>
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList command;
            command = new jqDropList("ConditionList" + u_id, "Events", true);

            command.AddItem("(not set)", "", (Data.Condition == -1));
            for (var i = 0; i < Conditions.Length; i++)
                command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

            stb.Append(command.Build());
            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						Data.Condition = int.Parse(post_data[key]);
					}
				}
			}
        }

        internal override string FormatUI()
        {
            ISYCommon.node node = m_isy_info.FindNode(Data.Address);
            return "The " + node.FullName + " is " + Conditions[Data.Condition] ;
        }

        internal override Boolean Configured
        {
            get
            {
                return ((Data.Condition != -1) && (Data.Address != "" ));
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            //data is one of the Conditions above

            if (Configured)
            {
                // Only the event data is compared here, beyond the Configured test. For example,
                // Condition 3 matches data "Armed Away".
                if (( (Data.Condition != -1) && (data == Conditions[Data.Condition]) ))
                    return true;
            }
            return false;
        }

    }

    /// <summary>
    /// Fires when the flex module reports TRUE or FALSE.
    /// </summary>
    [Serializable]
    class ISYFlexTrigger : ISYTriggers
    {
        internal string[] Conditions = { "TRUE", "FALSE" };

        internal ISYFlexTrigger(TriggerData data)
            : base()
        {
            Data = data;
            // A stored address is kept. The first flex-module node is looked up only when no
            // address is stored.
            if (Data.Address == "")
            {
                ISYCommon.node[] node = m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_FLEX_MOD, false);
                if (node.Length > 0)
                    Data.Address = node[0].Address;
            }

        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList command;
            command = new jqDropList("ConditionList" + u_id, "Events", true);

            command.AddItem("(not set)", "", (Data.Condition == -1));
            for (var i = 0; i < Conditions.Length; i++)
                command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

            stb.Append(command.Build());
            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                }
            }
        }

        internal override string FormatUI()
        {
            return "Flex your Power is " + Conditions[Data.Condition];
        }


        internal override Boolean Configured
        {
            get
            {
                // Only the condition is required, and the address is not part of this test.
                return (Data.Condition != -1);
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            // The reason is compared with the label case-insensitively, so reason "true" matches
            // Condition 0 and "False" matches Condition 1. Trigger, data and instance are ignored.
            return Configured && (string.Compare(reason, Conditions[Data.Condition], true) == 0);

        }

    }

    /// <summary>
    /// Fires on clock messages from the ISY: any time update, or a report that its clock is ahead
    /// of or behind the computer's.
    /// </summary>
    [Serializable]
    class ISYNTPTrigger : ISYTriggers
    {
        internal string[] Conditions = { "ISY Sends Date/Time", "ISY Date/Time is ahead of computer's Date/Time", 
                                           "ISY Date/Time is behind computer's Date/Time" };

        internal ISYNTPTrigger(TriggerData data)
            : base()
        {
            Data = data;
            // The fixed address replaces any passed address and satisfies the address half of
            // Configured, so only the condition needs choosing.
            Data.Address = "NTP";
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList command;
            command = new jqDropList("ConditionList" + u_id, "Events", true);

            command.AddItem("(not set)", "", (Data.Condition == -1));
            for (var i = 0; i < Conditions.Length; i++)
                command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

            stb.Append(command.Build());
            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                }
            }
        }

        internal override string FormatUI()
        {
            ISYCommon.node node = m_isy_info.FindNode(Data.Address);
            // The node name comes from a lookup under the fixed address "NTP".
            return "The " + node.FullName + " is " + Conditions[Data.Condition] ;
        }

        internal override Boolean Configured
        {
            get
            {
                return ((Data.Condition != -1) && (Data.Address != ""));
            }
        }

        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            //reason will be "Time Update", "ahead" or "behind"

            if (Configured)
            {

                // Reasons map to indexes: "Time Update" to 0, "ahead" to 1 and "behind" to 2. An
                // unknown reason, or a reason that does not fit the stored condition, breaks out
                // to return false. For example, Condition 2 with reason "behind" returns true.
                switch (reason)
                {
                    case "Time Update":
                        if (Data.Condition == 0)
                            return true;
                        break;
                    case "ahead":
                        if (Data.Condition == 1)
                            return true;
                        break;
                    case "behind":
                        if (Data.Condition == 2)
                            return true;
                        break;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// Fires on communication errors reported by the ISY.
    /// </summary>
    [Serializable]
    class ISYCommErrorTrigger : ISYTriggers
    {
        /// <summary>
        /// With a single entry, 0 is the only condition that can be chosen.
        /// </summary>
        internal string[] Conditions = { "ISY Sends a Communication Error" };

        internal ISYCommErrorTrigger(TriggerData data)
            : base()
        {
            Data = data;
            // The address is fixed, as in the NTP trigger, but here Configured does not test it.
            Data.Address = "Communication Error";
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();

            jqDropList command;
            command = new jqDropList("ConditionList" + u_id, "Events", true);

            command.AddItem("(not set)", "", (Data.Condition == -1));
            for (var i = 0; i < Conditions.Length; i++)
                command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

            stb.Append(command.Build());
            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
            foreach (string key in post_data.AllKeys)
            {
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                }
            }
        }

        internal override string FormatUI()
        {
            // The text uses only the condition label, with no node lookup.
            return "The " + Conditions[Data.Condition] ;
        }

        internal override Boolean Configured
        {
            get
            {
                return (Data.Condition != -1);
            }
        }
        /// <summary>
        /// Every communication error matches, whatever the reason or data, once the trigger is
        /// configured.
        /// </summary>
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
           return Configured;
        }

    }

    /// <summary>
    /// Fires when a chosen fan switch reports the selected speed, status or error event.
    /// </summary>
    [Serializable]
    class ISYFanTrigger : ISYTriggers
    {
        /// <summary>
        /// Check matches these labels case-insensitively against the event reason, so their text is
        /// part of the matching.
        /// </summary>
        internal string[] Conditions = { "Off", "Low", "Medium", "High", "Status", "Error", "Error Cleared"};
        
        internal ISYFanTrigger(TriggerData data)
            : base()
        {
            Data = data;
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            jqDropList select;
            jqDropList command;

            select = new jqDropList("DevList" + u_id, "Events", true);

            select.toolTip = "Select the device you want to watch.";

            select.AddItem("(not set)", "", (Data.Address == ""));
            // Only enabled nodes of the fan-switch category are listed.
            foreach (ISYCommon.node node in m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_FAN_SWITCH, false))
            {
                if (node.Enabled)
                    select.AddItem(node.FullName, node.Address, (Data.Address == node.Address));
            }
            stb.Append(select.Build());
            if (Data.Address != "")
            {
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                command.AddItem("(not set)", "", (Data.Condition == -1));
                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }
            return stb;
        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						Data.Condition = int.Parse(post_data[key]);
					}
					else if (key.StartsWith("DevList"))
					{
						Data.Address = post_data[key];
					}
				}
			}
        }

        internal override string FormatUI()
        {

            ISYCommon.node node = m_isy_info.FindNode(Data.Address);
            return "The " + node.FullName + " speed is set to " + Conditions[Data.Condition] ;
        }

        internal override Boolean Configured
        {
            get
            {
                return ((Data.Condition != -1) && (Data.Address != ""));
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
               // Only the reason is compared here, case-insensitively. For example, Condition 2
               // matches reason "medium" or "Medium". Trigger, data and instance are ignored.
               return Configured && (string.Compare(reason, Conditions[Data.Condition], true) == 0);
        }
    }

    /// <summary>
    /// Fires when a chosen access-control device reports the alarm whose number equals the stored
    /// condition.
    /// </summary>
    [Serializable]
    class ISYAlarmTrigger : ISYTriggers
    {
        /// <summary>
        /// Index 0 is itself "(not set)". The position of each label is the alarm number that Check
        /// compares with event data, so entries must not be reordered.
        /// </summary>
        internal string[] Conditions = { "(not set)", "Master Code Changed", "Tamper Code Entry", "Escutcheon Removed", "Locked by Key", "Locked by Touch",
                                         "Manually unlocked", "Remote Locking Jammed Bolt", "Remotely Locked", "Remotely Unlocked", "Deadbolt Jammed",
                                         "Battery too low to operate", "Critical Low Battery", "Low Battery", "Automatically Locked", "Automatic Locking Jammed Bolt",
                                         "Remotely Power Cycled", "Lock Handling Completed", "User Deleted", "User Added", "Duplicate Pin",
                                         "Jammed Bolt by Locking with Keypad", "Locked by Keypad", "Unlocked by Keypad", "Keypad Attempt Outside Schedule" };

        internal ISYAlarmTrigger(TriggerData data)
            : base()
        {
            Data = data;
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            jqDropList select;
            jqDropList command;

            select = new jqDropList("DevList" + u_id, "Events", true);

            select.toolTip = "Select the device you want to watch.";

            select.AddItem("(not set)", "", (Data.Address == ""));
            foreach (ISYCommon.node node in m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_ACCESS_CONTROL, false))
            {
                if (node.Enabled)
                    select.AddItem(node.FullName, node.Address, (Data.Address == node.Address));
            }
            stb.Append(select.Build());

            if (Data.Address != "")
            {
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                // No separate empty item is added. Choosing the list's own "(not set)" posts "0",
                // which is stored and passes Configured, since only -1 counts as unset.
                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }

            return stb;

        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
				if (post_data[key] != "")
				{
					if (key.StartsWith("ConditionList"))
					{
						Data.Condition = int.Parse(post_data[key]);
					}
					else if (key.StartsWith("DevList"))
					{
						Data.Address = post_data[key];
					}
				}
			}
        }

        internal override string FormatUI()
        {

            ISYCommon.node node = m_isy_info.FindNode(Data.Address);
            return "The " + node.FullName + " is " + Conditions[Data.Condition] ;
        }

        internal override Boolean Configured
        {
            get
            {
                return ((Data.Condition != -1) && (Data.Address != ""));
            }
        }
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            if (Configured)
            {
                // The condition index is compared as text with the event data. For example,
                // Condition 4 ("Locked by Key") matches data "4".
                return ((Data.Condition.ToString() == data));
            }
            return false;
        }
    }

    /// <summary>
    /// Compares current or total power readings from a chosen meter against a stored whole-number
    /// value.
    /// </summary>
    class ISYPowerTrigger : ISYTriggers
    {
        /// <summary>
        /// Index 0 is a "(not set)" label. Index 1 pairs with event reason "CPW" and index 2 with
        /// "TPW" in Check.
        /// </summary>
        internal string[] Triggers = { "(not set)", "Current Power", "Total Power" };
        internal string[] Conditions = { "Equal", "Not Equal", "Less Than", "Greater Than" };
        //reason CPW-current, TPW-total


        internal ISYPowerTrigger(TriggerData data)
            : base()
        {
            Data = data;
        }
        internal override StringBuilder UI(string u_id)
        {
            StringBuilder stb = new StringBuilder();
            jqDropList select, command;
            jqTextBox text;

            select = new jqDropList("DevList" + u_id, "Events", true);
            select.toolTip = "Select the device you want to watch.";
            select.AddItem("(not set)", "", (Data.Address == ""));
            // Only enabled meter nodes of the TYPE_IMETER_SOLO category are listed.
            foreach (ISYCommon.node node in m_isy_info.GetNodes(ISYCommon.node.insteon_type_t.TYPE_IMETER_SOLO, false))
            {
                if (node.Enabled)
                    select.AddItem(node.FullName, node.Address, (Data.Address == node.Address));
            }
            stb.Append(select.Build());

            if (Data.Address != "")
            {
                command = new jqDropList("TriggerList" + u_id, "Events", true);

                // Picking "(not set)" here posts "0", which is stored as Trigger 0. That passes
                // Configured's -1 test but fits neither the CPW nor the TPW branch in Check.
                for (var i = 0; i < Triggers.Length; i++)
                    command.AddItem(Triggers[i], i.ToString(), (i == Data.Trigger));

                stb.Append(command.Build());
            }

            // The comparison list appears once Trigger is no longer -1, and it has no empty "(not
            // set)" item.
            if (Data.Trigger != -1)
            {
                command = new jqDropList("ConditionList" + u_id, "Events", true);

                for (var i = 0; i < Conditions.Length; i++)
                    command.AddItem(Conditions[i], i.ToString(), (i == Data.Condition));

                stb.Append(command.Build());
            }

            if (Data.Condition != -1)
            {
                text = new jqTextBox("ValueItem" + u_id, "text", Data.Value.ToString(), "Events", 8, true);

                stb.Append(text.Build());
            }

            return stb;
        }

        internal override void PostProcess(NameValueCollection post_data)
        {
			foreach (string key in post_data.AllKeys)
			{
                ISYCommon.isy_logger.Trace("  - " + key + " = " + post_data[key]);
                if (post_data[key] != "")
                {
                    if (key.StartsWith("ConditionList"))
                    {
                        Data.Condition = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("TriggerList"))
                    {
                        Data.Trigger = int.Parse(post_data[key]);
                    }
                    else if (key.StartsWith("DevList"))
                    {
                        Data.Address = post_data[key];
                    }
                    else if (key.StartsWith("ValueItem"))
                    {
                        Data.Value = int.Parse(post_data[key]);
                    }
                }
			}
        }

        internal override string FormatUI()
        {
            ISYCommon.node node = m_isy_info.FindNode(Data.Address);

            return "The " + node.FullName + " " + Triggers[Data.Trigger] + " is " + Conditions[Data.Condition] + " " + Data.Value.ToString();
        }

        internal override Boolean Configured
        {
            get
            {
                // The value must be 0 or more, unlike the energy trigger, which rejects only -1.
                return ((Data.Condition != -1) && (Data.Address != "") && (Data.Trigger != -1) && (Data.Value >=0));
            }
        }
        /// <summary>
        /// Data is parsed before the reason is checked, so a non-numeric data string throws here
        /// for any reason. A TPW or CPW reading never reaches the condition-index comparison
        /// below.
        /// </summary>
        internal override bool Check(string reason, string trigger, string data, string instance)
        {
            if (Configured)
            {
                // Only whole numbers parse, so data such as "12.5" also throws here.
                int i = int.Parse(data);
                // Example: Trigger 2, Condition 3 and Value 500, with reason "TPW" and data "620",
                // give 620 > 500, so the result is true. The same event with Trigger 1 skips this
                // block.
                if (reason == "TPW"&& Data.Trigger ==2 )
                {
                    switch (Data.Condition)
                    {
                        case 0:
                            return (i == Data.Value);
                        case 1:
                            return (i != Data.Value);
                        case 2:
                            return (i < Data.Value);
                        case 3:
                            return (i > Data.Value);

                    }
                }
                // A condition outside 0 to 3 leaves either switch without returning and continues
                // to the checks below.
                if (reason == "CPW" && Data.Trigger == 1)
                {
                    switch (Data.Condition)
                    {
                        case 0:
                            return (i == Data.Value);
                        case 1:
                            return (i != Data.Value);
                        case 2:
                            return (i < Data.Value);
                        case 3:
                            return (i > Data.Value);

                    }
                }

                if (reason == "TPW" || reason == "CPW")
                    return false;

                // For any reason other than TPW or CPW, this matches when data equals
                // the condition index as text. For example, Condition 2 matches data "2".
                return (Data.Condition.ToString()== data);

            }
            return false;
        }
    }
}
