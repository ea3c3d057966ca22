/*
 * Turns ISY trigger data into text for HomeSeer and creates HomeSeer devices tied to ISY nodes.
 * TriggerString builds each trigger string from an event's fields, joined by the character with
 * code 2. TriggerUIFormat splits a stored string on that same character, picks a branch from the
 * second field, and builds a "When ..." sentence from the later fields. Both rely on fixed field
 * positions, so a change to the layout in one must be matched in the other. Node names come from
 * the shared m_isy_info, which create_device also updates so a new device ref is linked to its
 * node before setup_device configures it.
 */
namespace HSPI_ISYINSTEON
{
using System;
using System.Windows.Forms;
using System.Web;
using Scheduler;
using Scheduler.Classes;
using ISYCommon;

    public partial class HSPI : MarshalByRefObject
    {

        #region triggers

        /// <summary>
        /// Gives the readable sentence HomeSeer shows for a stored trigger string. Field 0 holds
        /// the interface name and field 1 the trigger type. Field 2 usually holds the node address,
        /// which is looked up in m_isy_info to get the node's FullName. Fields 3 and later hold the
        /// sub-trigger, comparison operator and value, and their positions depend on the type. The
        /// result is the text built in desc, or a fixed error message for bad input.
        /// </summary>
        public string TriggerUIFormat(string trigger)
        {
            string[] strings;
            string desc = "";

            isy_logger.WriteEntry(DEBUG, "in TriggerUIFormat - " + trigger);

            // A null or empty trigger gets an error message back instead of an exception, so the
            // UI still has something to display.
            if ((trigger == null) || (trigger == ""))
            {
                return "Bad trigger string passed to TriggerUIFormat.";
            }

            // This delimiter must match the one TriggerString uses, or the fields will not line up
            // with the indexes read below.
            strings = trigger.Split(Convert.ToChar(2));

            // Fewer than three fields means there is no type or address to read, so the same error
            // text is returned. A string like "IFACE" + del + "x" stops here.
            if (strings.Length < 3)
            {
                return "Bad trigger string passed to TriggerUIFormat.";
            }

            // TriggerType maps the event name that TriggerString wrote into field 1 to an
            // ISY_TRIGGERS value, and the branch below decides which later fields are read.
            switch (ISYCommon.triggerEventArgs.TriggerType(strings[1]))
            {
                case ISY_TRIGGERS.ISY_DEVICE:
                    {
                        ISYCommon.node nde = null;
                        // Field 2 is the node address written by TriggerString, so the sentence
                        // names the device and not its raw address.
                        nde = m_isy_info.FindNode(strings[2]);
                        // Field 3 is the command the device reported. For example, "faston" gives
                        // "When <FullName> sends Fast On".
                        switch (strings[3])
                        {
                            case "on":
                                desc = "When " + nde.FullName + " sends On";
                                break;
                            case "off":
                                desc = "When " + nde.FullName + " sends Off";
                                break;
                            case "faston":
                                desc = "When " + nde.FullName + " sends Fast On";
                                break;
                            case "fastoff":
                                desc = "When " + nde.FullName + " sends Fast Off";
                                break;
                            case "bman":
                                desc = "When " + nde.FullName + " Begin Manual Change";
                                break;
                            case "sman":
                                desc = "When " + nde.FullName + " Stop Manual Change";
                                break;
                            case "status":
                                desc = "When " + nde.FullName + " sends Status";
                                break;
                            case "low":
                                desc = "When " + nde.FullName + " sends Fan Low";
                                break;
                            case "medium":
                                desc = "When " + nde.FullName + " sends Fan Medium";
                                break;
                            case "high":
                                desc = "When " + nde.FullName + " sends Fan High";
                                break;
                            default:
                                // Commands not listed above are shown as they stand after "sends",
                                // so new command names still produce a readable sentence.
                                desc = "When " + nde.FullName + " sends " + strings[3];
                                break;
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_THERMOSTAT:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        switch (strings[3])
                        {
                            case "temp":
                                // For thermostats, field 3 is the property code that TriggerString
                                // mapped from the event reason, and field 4 is the reported value.
                                desc = "When " + nde.FullName + " sends Tempature = " + strings[4];
                                break;

                            case "CLIHUM":
                                desc = "When " + nde.FullName + " sends Humidity = " + strings[4];
                                break;

                            case "CLISP":
                                desc = "When " + nde.FullName + " sends Set Point = " + strings[4];
                                break;

                            case "CLIMD":
                                desc = "When " + nde.FullName + " sends Operating Mode";
                                // Mode codes 1 to 7 get names. Any other value is added as it
                                // stands, so "9" gives "... sends Operating Mode = 9".
                                switch (strings[4])
                                {
                                    case "1":
                                        desc += " = Heat";
                                        break;
                                    case "2":
                                        desc += " = Cool";
                                        break;
                                    case "3":
                                        desc += " = Auto";
                                        break;
                                    case "4":
                                        desc += " = ????";
                                        break;
                                    case "5":
                                        desc += " = Pgrm Auto";
                                        break;
                                    case "6":
                                        desc += " = Pgrm Heat";
                                        break;
                                    case "7":
                                        desc += " = Pgrm Cool";
                                        break;
                                    default:
                                        desc = desc + " = " + strings[4];
                                        break;
                                }
                                break;
                            case "CLIHCS":
                                desc = "When " + nde.FullName + " sends Heat or Cool Call";
                                // Only call states 0, 1 and 2 get a suffix. Any other value leaves
                                // the sentence ending at "Heat or Cool Call", with no value shown.
                                switch (strings[4] )
                                {
                                    case "0":
                                        desc += " = Off";
                                        break;
                                    case "1":
                                        desc += " = Heating";
                                        break;
                                    case "2":
                                        desc += " = Cooling";
                                        break;
                                }
                                break;

                            case "CLICHANGE":
                                desc = "When " + nde.FullName + " sends Status Change";
                                break;
                            default:
                                desc = "When " + nde.FullName + " sends " + strings[3];
                                break;
                        }
                        break;
                    }
                // Uses the same mode wording as the CLIMD case. The value is read from field 4
                // because TriggerString writes the sub-trigger into field 3 and the data into
                // field 4 for all three thermostat types.
                case ISY_TRIGGERS.ISY_THERMOSTAT_MODE:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        desc = "When " + nde.FullName + " sends Operating Mode";
                        switch (strings[4])
                        {
                            case "1":
                                desc += " = Heat";
                                break;
                            case "2":
                                desc += " = Cool";
                                break;
                            case "3":
                                desc += " = Auto";
                                break;
                            case "4":
                                desc += " = ????";
                                break;
                            case "5":
                                desc += " = Pgrm Auto";
                                break;
                            case "6":
                                desc += " = Pgrm Heat";
                                break;
                            case "7":
                                desc += " = Pgrm Cool";
                                break;
                            default:
                                desc = desc + " = " + strings[4];
                                break;
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_THERMOSTAT_CALL:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        // Mirrors the CLIHCS case, so a call trigger reads the same whichever of
                        // the two thermostat types stored it.
                        desc = "When " + nde.FullName + " sends Heat or Cool Call";
                        switch (strings[4])
                        {
                            case "0":
                                desc += " = Off";
                                break;
                            case "1":
                                desc += " = Heating";
                                break;
                            case "2":
                                desc += " = Cooling";
                                break;
                        }   
                        break;
                    }
                case ISY_TRIGGERS.ISY_PROGRAM:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        // Field 3 holds either one of the numeric status codes listed here or one
                        // of the words TriggerString writes ("start", "stop"), or an enable state.
                        // Anything else is shown after " = ".
                        switch (strings[3])
                        {
                            case "21":
                                desc = "When " + nde.FullName + " becomes True";
                                break;
                            case "22":
                                desc = "When " + nde.FullName + " becomes Running True";
                                break;
                            case "31":
                                desc = "When " + nde.FullName + " becomes False";
                                break;
                            case "33":
                                desc = "When " + nde.FullName + " becomes running False";
                                break;
                            case "enabled":
                                desc = "When " + nde.FullName + " is Enabled";
                                break;
                            case "disabled":
                                desc = "When " + nde.FullName + " is Disabled";
                                break;
                            case "stop":
                                desc = "When " + nde.FullName + " Stops";
                                break;
                            case "start":
                                desc = "When " + nde.FullName + " Starts";
                                break;
                            default:
                                desc = "When " + nde.FullName + " = " + strings[3];
                                break;
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_WEATHER:
                    {
                        // Field 3 is a weather property code from 1 to 41. An unlisted code leaves
                        // desc empty, so only the comparison from the lines below appears in the
                        // result.
                        switch (strings[3])
                        {
                            case "1":
                                desc = "When Weather sends Temperature";
                                break;
                            case "2":
                                desc = "When Weather sends High Temperature";
                                break;
                            case "3":
                                desc = "When Weather sends Low Temperature";
                                break;
                            case "4":
                                desc = "When Weather sends Feels Like";
                                break;
                            case "5":
                                desc = "When Weather sends Temperature Rate";
                                break;
                            case "6":
                                desc = "When Weather sends Humidity";
                                break;
                            case "7":
                                desc = "When Weather sends Humidity Rate";
                                break;
                            case "8":
                                desc = "When Weather sends Pressure";
                                break;
                            case "9":
                                desc = "When Weather sends Pressure Rate";
                                break;
                            case "10":
                                desc = "When Weather sends Dew Point";
                                break;
                            case "11":
                                desc = "When Weather sends Wind Speed";
                                break;
                            case "12":
                                desc = "When Weather sends Average Wind Speed";
                                break;
                            case "13":
                                desc = "When Weather sends Wind Direction";
                                break;
                            case "14":
                                desc = "When Weather sends Average Wind Direction";
                                break;
                            case "15":
                                desc = "When Weather sends Gust Speed";
                                break;
                            case "16":
                                desc = "When Weather sends Gust Direction";
                                break;
                            case "17":
                                desc = "When Weather sends Rain Today";
                                break;
                            case "18":
                                desc = "When Weather sends Light";
                                break;
                            case "19":
                                desc = "When Weather sends Light Rate";
                                break;
                            case "20":
                                desc = "When Weather sends Rain Rate";
                                break;
                            case "21":
                                desc = "When Weather sends Max Rain Rate";
                                break;
                            case "22":
                                desc = "When Weather sends Evapotranspiration";
                                break;
                            case "23":
                                desc = "When Weather sends Irrigation Requirement";
                                break;
                            case "24":
                                desc = "When Weather sends Water Deficit Yesterday";
                                break;
                            case "25":
                                desc = "When Weather sends Elevation";
                                break;
                            case "26":
                                desc = "When Weather sends Coverage";
                                break;
                            case "27":
                                desc = "When Weather sends Intensity";
                                break;
                            case "28":
                                desc = "When Weather sends Conditions";
                                break;
                            case "29":
                                desc = "When Weather sends Cloud Conditions";
                                break;
                            case "30":
                                desc = "When Weather sends Average Temperature Tommorow";
                                break;
                            case "31":
                                desc = "When Weather sends High Temperature Tomorrow";
                                break;
                            case "32":
                                desc = "When Weather sends Low Temperature Tomorrow";
                                break;
                            case "33":
                                desc = "When Weather sends Humidity Tomorrow";
                                break;
                            case "34":
                                desc = "When Weather sends Wind Speed Tomorrow";
                                break;
                            case "35":
                                desc = "When Weather sends Gust Speed Tomorrow";
                                break;
                            case "36":
                                desc = "When Weather sends Rain Tomorrow";
                                break;
                            case "37":
                                desc = "When Weather sends Snow Tomorrow";
                                break;
                            case "38":
                                desc = "When Weather sends Coverage Tomorrow";
                                break;
                            case "39":
                                desc = "When Weather sends Intensity Tomorrow";
                                break;
                            case "40":
                                desc = "When Weather sends Conditions Tomorrow";
                                break;
                            case "41":
                                desc = "When Weather sends Cloud Conditions Tomorrow";
                                break;
                        }
                        // Field 4 is the comparison operator and field 5 the value. "!" is shown
                        // as "!=". For example, fields "6", "<", "50" give "When Weather sends
                        // Humidity < 50".
                        if (strings[4] == "!")
                        {
                            desc = desc + " != " + strings[5];
                        }
                        else
                        {
                            desc = desc + " " + strings[4] + " " + strings[5];
                        }

                        break;
                    }
                // Energy strings carry one more field than the other types. Field 3 is the channel
                // (the event's Instance), field 4 the measurement, and fields 5 and 6 the operator
                // and value, in the same order TriggerString writes them.
                case ISY_TRIGGERS.ISY_ENERGY:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        desc = "When " + nde.FullName + " ";
                        // The keys are matched exactly as spelled here. An unmatched measurement
                        // adds nothing, so the sentence goes straight from the node name to " on
                        // channel".
                        switch (strings[4])
                        {
                            case "utilization":
                                desc = desc + "utilization";
                                break;
                            case "total":
                                desc = desc + "cummulative utilization";
                                break;
                            case "polalized":
                                desc = desc + "polarized Utilization";
                                break;
                            case "voltage":
                                desc = desc + "voltage";
                                break;
                            case "current":
                                desc = desc + "current";
                                break;
                        }
                        // The channel is added after the measurement. For example, channel "1"
                        // with "voltage" gives "When <FullName> voltage on channel 1".
                        desc = desc + " on channel " + strings[3];
                        if (strings[5] == "!")
                        {
                            desc = desc + " != " + strings[6];
                        }
                        else
                        {
                            desc = desc + " " + strings[5] + " " + strings[6];
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_ENERGY_USE:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        desc = "When " + nde.FullName + " ";
                        // Field 3 is the property code CPW or TPW. Here the operator and value sit
                        // one position earlier than in the ISY_ENERGY layout above.
                        switch (strings[3])
                        {
                            case "CPW":
                                desc = desc + "utilization";
                                break;
                            case "TPW":
                                desc = desc + "cummulative utilization";
                                break;
                        }
                        if (strings[4] == "!")
                        {
                            desc = desc + " != " + strings[5];
                        }
                        else
                        {
                            desc = desc + " " + strings[4] + " " + strings[5];
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_X10:
                    {
                        // X10 triggers carry no node address, so field 2 is shown directly and no
                        // lookup in m_isy_info is done.
                        desc = "When " + strings[2] + " sends " + strings[3];
                        break;
                    }
                case ISY_TRIGGERS.ISY_IR:
                    {
                        // Field 2 is the button and field 3 its state, both shown as they were
                        // stored.
                        desc = "When IR button " + strings[2] + " is " + strings[3];
                        break;
                    }
                case ISY_TRIGGERS.ISY_ELK:
                    {
                        // Only field 2 is used; it holds the reason TriggerString stored for ELK
                        // events.
                        desc = "When ISY sends alarm " + strings[2];
                        break;
                    }
                case ISY_TRIGGERS.ISY_FLEX:
                    {
                        // Field 2 is the state reason that TriggerString stored for FLEX events.
                        desc = "When Flex Your Power state becomes " + strings[2];
                        break;
                    }
                case ISY_TRIGGERS.ISY_NTP:
                    {
                        // Only the three listed reasons get text. Any other value returns an empty
                        // description.
                        switch (strings[2])
                        {
                            case "sent":
                                desc = "When ISY sends time and date";
                                break;
                            case "ahead":
                                desc = "When ISY time is fast";
                                break;
                            case "behind":
                                desc = "When ISY time is slow";
                                break;
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_VARIABLE:
                    {
                        ISYCommon.node nde = null;
                        nde = m_isy_info.FindNode(strings[2]);
                        // Fields 3 and 4 are added as they are stored. For triggers TriggerString
                        // built, both hold "*".
                        desc = "When ISY variable " + nde.FullName + " " + strings[3] + " " + strings[4];

                        break;
                    }
                case ISY_TRIGGERS.ISY_COMM_ERROR:
                    {
                        desc = "When communication between ISYInsteon and ISY is lost";
                        break;
                    }
                case ISY_TRIGGERS.ISY_FAN:
                    {
                        // Fan triggers show fields 2 to 4 labelled by their index, so the stored
                        // values can be seen as they are.
                        desc = "When Fanlinc sets fan speed to ";
                        desc = desc + " [2] = " + strings[2];
                        desc = desc + " [3] = " + strings[3];
                        desc = desc + " [4] = " + strings[4];
                       break;
                    }
                default:
                    {
                        // An unknown type is logged as an error. The raw fields are then shown in
                        // brackets so the user still sees something.
                        isy_logger.WriteEntry(ERROR, "Unknown Trigger type: " + strings[1]);
                        // Starts at 1 to skip the interface name. Fields "x", "a", "b" give "[x]
                        // [a] [b] ".
                        for (int i = 1; i < strings.Length; i++)
                        {
                            desc = desc + "[" + strings[i] + "] ";
                        }
                        break;
                    }
            }  // end of switch(strings[1])

            // The finished sentence is logged before returning, so a wrong description can be
            // traced to its input string.
            isy_logger.WriteEntry(DEBUG, "Return: " + desc);
            return desc;
        }


        /// <summary>
        /// Returns an empty string for every input after logging it at DEBUG1, so every trigger
        /// passes this check.
        /// </summary>
        public string ValidateTriggerUI(string trigger)
        {
            isy_logger.WriteEntry(DEBUG1, "ValidateTriggerUI: " + trigger);
            return "";
        }


        /// <summary>
        /// Builds the delimited trigger string for an event. For each known type, the fields are
        /// joined by hand in the order TriggerUIFormat reads them. The result is then compared with
        /// triggerEventArgs.ToString, using "*" as the placeholder. A mismatch is logged, but the
        /// hand-built string is still returned. When no hand-built string exists, the ToString
        /// result is returned instead.
        /// </summary>
        internal string TriggerString(triggerEventArgs e)
        {
            // Starts as the interface name alone. A program event whose reason matches none of the
            // cases below leaves this value, and it is still compared and returned.
            string qt = IFACE_NAME;
            string sub_trigger = "";
            // This delimiter must match the one TriggerUIFormat splits on.
            char del = Convert.ToChar(2);

            switch (e.Trigger)
            {
                case ISY_TRIGGERS.ISY_DEVICE:
                    {
                        // Gives interface, name, address, reason. TriggerUIFormat reads these as
                        // type, address and command at indexes 1, 2 and 3.
                        qt = IFACE_NAME + del + e.Name + del + e.Address + del + e.Reason;
                        break;
                    }

                case ISY_TRIGGERS.ISY_PROGRAM:
                    {
                        // "program started" and "program finished" become the words "start" and
                        // "stop" that TriggerUIFormat lists. Status and state events store the
                        // event's Data in field 3 instead.
                        switch (e.Reason)
                        {
                            case "program started":
                                {
                                    qt = IFACE_NAME + del + e.Name + del + e.Address + del + "start";
                                    break;
                                }
                            case "program finished":
                                {
                                    qt = IFACE_NAME + del + e.Name + del + e.Address + del + "stop";
                                    break;
                                }
                            case "program status":
                                {
                                    qt = IFACE_NAME + del + e.Name + del + e.Address + del + e.Data;
                                    break;
                                }
                            case "program state":
                                {
                                    qt = IFACE_NAME + del + e.Name + del + e.Address + del + e.Data;
                                    break;
                                }
                        }
                        break;
                    }
                case ISY_TRIGGERS.ISY_THERMOSTAT:
                case ISY_TRIGGERS.ISY_THERMOSTAT_MODE:
                case ISY_TRIGGERS.ISY_THERMOSTAT_CALL:
                    {
                        // The reason is kept as the sub-trigger unless it is one of the four named
                        // below. Each of those becomes the property code that TriggerUIFormat
                        // switches on. For example, "setpoint" with Data "72" is stored as
                        // "CLISP", "72" and shown as "sends Set Point = 72".
                        sub_trigger = e.Reason;
                        switch (e.Reason)
                        {
                            case "humidity":
                                {
                                    sub_trigger = "CLIHUM";  // These are node names = property names
                                    break;
                                }
                            case "Call for Heat/Cool":
                                {
                                    sub_trigger = "CLIHCS";
                                    break;
                                }
                            case "setpoint":
                                {
                                    sub_trigger = "CLISP";
                                    break;
                                }
                            case "operating mode":
                                {
                                    sub_trigger = "CLIMD";
                                    break;
                                }
                        }
                        // All three thermostat types share this layout, with the sub-trigger in
                        // field 3 and the data in field 4.
                        qt = IFACE_NAME + del + e.Name + del + e.Address + del + sub_trigger + del + e.Data;
                        break;
                    }
                case ISY_TRIGGERS.ISY_WEATHER:
                    {
                        // The two "*" fields fill the operator and value positions that
                        // TriggerUIFormat reads at indexes 4 and 5.
                        qt = IFACE_NAME + del + e.Name + del + e.Address + del + e.Reason + del + "*" + del + "*";
                        break;
                    }
                case ISY_TRIGGERS.ISY_ENERGY:
                    {
                        // Instance comes before Reason, which gives the seven-field energy layout
                        // that TriggerUIFormat reads as channel, measurement, operator and value.
                        qt = IFACE_NAME + del + e.Name + del + e.Address + del + e.Instance + del + e.Reason + del + "*" + del + "*";
                        break;
                    }
                case ISY_TRIGGERS.ISY_ENERGY_USE:
                    {
                        // Has the same shape as weather: the property code in field 3 and "*"
                        // placeholders in fields 4 and 5.
                        qt = IFACE_NAME + del + e.Name + del + e.Address + del + e.Reason + del + "*" + del + "*";
                        break;
                    }
                case ISY_TRIGGERS.ISY_FLEX:
                    {
                        qt = IFACE_NAME + del + e.Name + del + e.Reason;
                        break;
                    }
                case ISY_TRIGGERS.ISY_ELK:
                    {
                        qt = IFACE_NAME + del + e.Name + del + e.Reason;
                        break;
                    }
                case ISY_TRIGGERS.ISY_NTP:
                    {
                        // NTP, IR and X10 all use the layout interface, name, reason, data.
                        qt = IFACE_NAME + del + e.Name + del + e.Reason + del + e.Data;
                        break;
                    }
                case ISY_TRIGGERS.ISY_IR:
                    {
                        qt = IFACE_NAME + del + e.Name + del + e.Reason + del + e.Data;
                        break;
                    }
                case ISY_TRIGGERS.ISY_X10:
                    {
                        qt = IFACE_NAME + del + e.Name + del + e.Reason + del + e.Data;
                        break;
                    }
                case ISY_TRIGGERS.ISY_VARIABLE:
                    {
                        // A variable trigger stores only the address, followed by "*" placeholders
                        // for the comparison fields.
                        qt = IFACE_NAME + del + e.Name + del + e.Address + del + "*" + del + "*";
                        break;
                    }

                case ISY_TRIGGERS.ISY_COMM_ERROR:
                    {
                        qt = IFACE_NAME + del + e.Name + del + e.Reason;
                        break;
                    }
                default:
                    {
                        // An empty string here means the ToString result below is used as the
                        // trigger string.
                        qt = "";
                        break;
                    }
            } // switch (e.Trigger)

            if (qt != "")
            {
                // The hand-built string is checked against ToString with the same delimiter and
                // "*" placeholders. Both versions are logged on a mismatch, and the hand-built one
                // is still returned.
                if (e.ToString(IFACE_NAME, del, "*", "*", false) != qt)
                {
                    isy_logger.WriteEntry("ERROR Trigger String difference:");
                    isy_logger.WriteEntry(" old -> " + qt);
                    isy_logger.WriteEntry(" new -> " + e.ToString(IFACE_NAME, del, "*", "*", false));
                }
            }
            else
            {
                qt = e.ToString(IFACE_NAME, del, "*", "*", false);
            }

            return qt;

        }



        /// ///////////////////////////////////////////////////////////////////////////////
        /// 
        /// Save for Pret-ifying trigger strings.
        /// 
        /// ///////////////////////////////////////////////////////////////////////////////
        internal string PreTriggerString(triggerEventArgs e)
        {

            // Returns an empty string for any event.
            string qt = "";
            char del = Convert.ToChar(2);

            return qt;

        }

        #endregion



        /// <summary>
        /// Joins location2, location and Name with single spaces, leaving out empty locations. For
        /// example, "Upstairs", "Hall", "Lamp" gives "Upstairs Hall Lamp", and two empty locations
        /// give just "Lamp".
        /// </summary>
        static string DeviceFullName(DeviceClass dv)
        {
            string full_name = "";
            if (dv.location2 != "") full_name = dv.location2 + " ";
            if (dv.location != "") full_name = full_name + dv.location + " ";
            full_name = full_name + dv.Name;
            return full_name;
        }

        /// <summary>
        /// Copies a name with every single and double quote character removed. For example, He said
        /// "hi" becomes He said hi.
        /// </summary>
        static string ConvertName(string name)
        {
            string s = "";
            char[] c;
            char[] d;
            int i;
            int len = 0;
            int out_len = 0;

            // A null name throws on the Length read. The exception is caught and len stays 0, so
            // null returns an empty string, just like "".
            try
            {
                if (name == "") return "";
                len = name.Length;
            }
            catch (Exception ex)
            {
                isy_logger.WriteEntry(DEBUG1, "ConvetName: " + ex.Message);
            }
            if (len == 0) return "";

            c = name.ToCharArray();
            // The output buffer has the input's length because removing characters can only
            // shorten the text. out_len counts how much of it is filled.
            d = new char[len];
            for (i = 0; i < len; i++)
            {
                if ((c[i] == '\'') || (c[i] == '\"'))
                {
                    // skip quotes
                }
                else
                {
                    d[out_len++] = c[i];
                }
            }
            // use the length of char array d -> it is the old length filled
            // with garbage after out_len.
            s = new string(d, 0, out_len);
            return s;
        }

        /// <summary>
        /// Create a device in HomeSeer and link it to its HSPI Address.
        /// </summary>
        /// <param name="a_node">Node in ISY that this HS Device will represent (and be linked to)</param>
        /// <param name="capability">Which device does this represent?  Normally, non-load devices are capability 0,
        ///                          load devices are 1, dimmable load devices are 2.  Normally rely on node.capability.
        ///                          This gives the ability to override for Black sheep devices.</param>
        /// <param name="delim">String delimit for ISY Address field</param>
        /// <param name="house_code">Overrides a_node.HouseCode.  So we can make a 'badly assigned'
        ///                          Tapped RemLink device appear with the correct house code (which
        ///                          the device was suppose to have when ISY programed it.</param>
        /// <returns>Device ref</returns>
        internal static int create_device(node a_node,
                                    int capability,
                                    string delim,
                                    short house_code)
        {
            int id;
            char hc;
            DeviceClass dv;
            int location2 = 0;

            // An already existing device for this node and capability is not created again; -1 is
            // returned instead.
            if (DeviceExist(a_node, capability)) return -1;

            // X10 and A10 nodes take both codes from their address, split on spaces. The hex field
            // at index 1 plus 64 gives the house code letter, and the hex field at index 2 gives
            // the device code. For example, "1" and "0C" give 65 ('A') and 12.
            if (a_node.Category == node.insteon_type_t.TYPE_X10 ||
                    a_node.Category == node.insteon_type_t.TYPE_A10)
            {
                string[] sa;

                sa = a_node.Address.Split(' ');
                try
                {
                    house_code = (short)int.Parse(sa[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                    house_code += 64;
                    // Only house codes 65 to 80 ('A' to 'P') are expected. Values outside that
                    // range are logged as a warning, and creation continues.
                    if ((house_code < 65) || (house_code > 80))
                    {
                        isy_logger.WriteEntry(WARNING, "X10 House code may be invalid: " + house_code.ToString());
                    }
                    location2 = int.Parse(sa[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                catch
                {
                    isy_logger.WriteEntry(ERROR, "Unable to parse house code and/or device code from X10 device address.");
                    return 0;
                }
            }
            else
            {

                // A house code of 0 means the caller gave none, so HomeSeer is asked for its next
                // free IO code.
                if (house_code == 0)
                {
                    house_code = callback.GetNextFreeIOCode();
                    // A code outside 0 to 255 cannot become a single character code, so creation
                    // stops with -1.
                    if ((house_code < 0) ||
                         (house_code > 255))
                    {
                        isy_logger.WriteEntry(ERROR, "Device creation failed, invalid house code recieved from HomeSeer (" + house_code.ToString() + ").");
                        return -1;
                    }
                    isy_logger.WriteEntry(NOTICE, "ISY House code is " + house_code.ToString());
                }
                // UnusedDC returns 0 when every device code under this house code is taken. In
                // that case one new house code is fetched from HomeSeer and the lookup is tried
                // once more.
                location2 = HSPI.hc_list.UnusedDC(house_code);
                if (location2 == 0)
                {
                    isy_logger.WriteEntry(NOTICE, "No free device codes for House Code: " + house_code.ToString());
                    house_code = callback.GetNextFreeIOCode();
                    isy_logger.WriteEntry(NOTICE, "ISY will use House Code: " + house_code.ToString());
                    location2 = HSPI.hc_list.UnusedDC(house_code);
                }
            }

            // The numeric code becomes the house code character, so 65 is stored as "A".
            hc = (char)house_code;

            // Interfaces before version 3 use NewDevice and GetDevice; later ones use the
            // ref-based calls. Both return the id that is returned below.
            if (InterfaceVersion < 3)
            {
                id = hs.NewDevice(a_node.DisplayName(capability));
                dv = hs.GetDevice(id);
            }
            else
            {
                id = hs.NewDeviceRef(a_node.DisplayName(capability));
                dv = hs.GetDeviceByRef(id);
            }
            // The house code and device code are stored on the HomeSeer device as strings.
            dv.hc = hc.ToString();
            dv.dc = location2.ToString();
            // The node is linked to the new id before setup_device runs, so lookups from the node
            // already find this device during setup.
            m_isy_info.SetID(a_node, id, capability);
            setup_device(ref dv, a_node, capability, delim, true);
            // A positive id means success; -1 and 0 are the early failure returns above.
            return id;
        }
    } // class HSPI
} // namespace
