/*
 * Connects the host's plug-in interface to an ISY controller, reached through the static
 * m_isy_info connection. InitIO registers the web pages and starts a background thread. That
 * thread waits for the connection to authenticate, hooks the node and event handlers, checks
 * device records and then marks initialization done, which InterfaceStatus reports. Host device
 * refs are mapped to ISY nodes through the device address and the "Capability" value kept in each
 * device's extra data; SetIOMulti and PollDevice use that mapping. Event actions live as
 * binary-serialized ISYAction bytes, rebuilt on every UI, post and execute call. Triggers are
 * cached in TriggerUtils.TriggerList under "evRef-UID", and m_isy_info is assigned only in
 * InitISY, so every member that reads it relies on InitISY having run first.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;                  // for .where
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.Web;

using Scheduler;
using Scheduler.Classes;
using HomeSeerAPI;
using HSCF;
using HSCF.Communication.ScsServices.Service;
using ISYCommon;
using jqDropList = Scheduler.clsJQuery.jqDropList;
using jqTextBox = Scheduler.clsJQuery.jqTextBox;
using jqCheckBox = Scheduler.clsJQuery.jqCheckBox;

namespace HSPI_ISYInsteon
{
    /// <summary>
    /// One plug-in object serves all host calls. The ISY connection, device statistics and page
    /// registration flags are static so that background threads and the static status helpers used
    /// by the web pages share the same state.
    /// </summary>
    public class HSPI : ScsService, IPlugInAPI
    {

        /// <summary>
        /// Returned by InstanceFriendlyName and appended to the status page name when InitIO
        /// creates plugin_page. It is empty by default.
        /// </summary>
        public string OurInstanceFriendlyName = "";
        /// <summary>
        /// Set to true by ShutdownIO after the ISY connection is stopped. It is static, so any
        /// thread can read it without a reference to this object.
        /// </summary>
        public static bool bShutdown = false;
        /// <summary>
        /// Filled by the constructor from the executing assembly's version, formatted as a dotted
        /// version string.
        /// </summary>
        internal static string VERSION = "";
        /// <summary>
        /// Static, so the profiling page is registered at most once per process, even if InitIO
        /// runs again with profiling still enabled.
        /// </summary>
        internal static bool ProfilePageRegistered = false;
        /// <summary>
        /// Static guard like ProfilePageRegistered. The log page is registered only once, and only
        /// when the LogOutput option is "2".
        /// </summary>
        internal static bool LogPageRegistered = false;
        /// <summary>
        /// Maps a device description string to the number of distinct physical devices with that
        /// description. GetDeviceStats clears and rebuilds it, and GetDeviceTypesList returns the
        /// result of the most recent rebuild.
        /// </summary>
        private static SortedDictionary<string, int> DStatsCount = new SortedDictionary<string, int>();
        internal HSVersion HSVERSION = new HSVersion();
        private static List<KeyValuePair<string, int>> Count = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Maps a device's base address to its description string. GetDeviceStats rebuilds it, and
        /// keying by base address makes several nodes of one physical device count once.
        /// </summary>
        private static Dictionary<string, string> DStatsType = new Dictionary<string, string>();
        /// <summary>
        /// Backing field for ActionAdvancedMode. It is only stored and returned here.
        /// </summary>
        private bool m_action_advanced;
        /// <summary>
        /// Shared ISY connection, taken from isy.Instance in InitISY. The static helpers, the
        /// validation thread and the action and device methods all use it, so it must not be read
        /// before InitISY runs.
        /// </summary>
        internal static ISYCommon.isy m_isy_info;
        /// <summary>
        /// Created in InitIO. GetPagePlugin and PostBackProc pass page requests to it, so they need
        /// InitIO to have run.
        /// </summary>
        internal ISYInsteonWebPage plugin_page;
        /// <summary>
        /// Holds the one configured event action: target address, device category, command and
        /// level. It is stored as BinaryFormatter bytes in the host's action data. Changing its
        /// fields can make previously saved actions fail to deserialize; ActionFromData then hands
        /// back a fresh, unconfigured action.
        /// </summary>
        [Serializable]
        private class ISYAction : MarshalByRefObject
        {
            /// <summary>
            /// Not is the starting value. The Configured switch has no case for Not, so an action
            /// whose type was never computed always reports not configured.
            /// </summary>
            internal enum ActionTypes   { Not = 0, CmdValue, Cmd, Value, None};
            /// <summary>
            /// Bitmask of which setters have run: 0x01 for Command, 0x02 for DevAddress and 0x04
            /// for Level. Bits are only ever OR-ed in and never cleared, so a field once assigned
            /// stays counted even if it is later assigned an empty string.
            /// </summary>
            private int m_configured;
            private string m_command;
            private string m_dev_address;
            private node.insteon_type_t m_dev_type;
            private int m_level;
            private ActionTypes m_action_type;
            internal int ActionUID { get; set; }
            /// <summary>
            /// A new action has every bit clear and type Not, so it is unconfigured until the
            /// posted form values fill it in.
            /// </summary>
            internal ISYAction()
            {
                m_configured = 0;
                m_command = "";
                m_dev_address = "";
                m_dev_type = ISYCommon.node.insteon_type_t.TYPE_UNKNOWN;
                m_level = 0;
                m_action_type = ActionTypes.Not;
            }
            internal ActionTypes ActionType
            {
                get { return m_action_type; }
                set { m_action_type = value; }
            }
            /// <summary>
            /// Checks the bits that the current action type needs. CmdValue needs command, address
            /// and level (0x07). Cmd needs command and address (0x03). Value needs command and
            /// level (0x05). None needs only the command. For example, after a device and "DOF" are
            /// posted, the mask is 0x03, so a Cmd action is ready; a dimmer's "DON" action
            /// (CmdValue) stays unconfigured until Level is also posted.
            /// </summary>
            internal bool Configured
            {
                get 
                {
                    switch (m_action_type)
                    {
                        case ActionTypes.CmdValue:
                            if ((m_configured & 0x07) == 0x07) return true;
                            else return false;
                            break;
                        case ActionTypes.Cmd:
                            if ((m_configured & 0x03) == 0x03) return true;
                            else return false;
                            break;
                        case ActionTypes.Value:
                            if ((m_configured & 0x05) == 0x05)    return true;
                            else if ((m_configured & 0x07) == 0x07) return true;
                            else return false;
                            break;
                        case ActionTypes.None:
                            if ((m_configured & 0x01) == 0x01)    return true;
                            else return false;
                            break;
                    }
                    return false;
                }
            }
            internal string Command
            {
                get { return m_command; }
                // Assigning any value, even "", sets the command bit.
                set { m_command = value; m_configured |= 0x01; }
            }
            internal string DevAddress
            {
                get { return m_dev_address; }
                // Assigning any address sets the address bit, whether or not the address matches a
                // node.
                set { m_dev_address = value; m_configured |= 0x02; }
            }
            internal int Level
            {
                get { return m_level; }
                // Assigning any level sets the level bit, including the 0 that a failed parse
                // leaves behind.
                set { m_level = value; m_configured |= 0x04; }
            }
            /// <summary>
            /// Not part of the configured mask. ActionProcessPostUI copies it from the chosen
            /// node's Category, and it then drives CategoryToAction and which command list
            /// ActionBuildUI shows.
            /// </summary>
            internal node.insteon_type_t DevType
            {
                get { return m_dev_type; }
                set { m_dev_type = value; }
            }

        }
        /// <summary>
        /// Host version numbers, all zero until assigned. SupportsUseControls compares the packed
        /// value from version() against a fixed threshold.
        /// </summary>
        internal class HSVersion
        {
            internal int major { get; set; }
            internal int minor { get; set; }
            internal int sub { get; set; }
            internal int build { get; set; }
            internal HSVersion()
            {
                major = 0;
                minor = 0;
                sub = 0;
                build = 0;
            }
            internal int version()
            {
                return (major << 16) | minor | (sub<<16) | build;
            }
            internal bool SupportsUseControls
            {
                get
                {
                    return (version() >= 196921);
                }
            }
        }
        /// <summary>
        /// Display options for one host device, stored as serialized bytes under the "Config" key
        /// of the device's extra data. A true flag means the matching button is shown;
        /// ConfigDevicePost sets a flag to false when its "hide_" checkbox is checked.
        /// </summary>
        [Serializable]
        internal class ISYDeviceConfig
        {
            internal bool    toggle { get; set; }
            internal bool    fast_on { get; set; }
            internal bool    fast_off { get; set; }
            internal bool   bright { get; set; }
            internal bool   dim { get; set; }
            /// <summary>
            /// Every button starts visible. A device with no saved config therefore shows all of
            /// its controls.
            /// </summary>
            internal ISYDeviceConfig()
            {
                toggle = true;
                fast_on = true;
                fast_off = true;
                bright = true;
                dim = true;
            }
            /// <summary>
            /// Turns the options into BinaryFormatter bytes for the device's extra data. On any
            /// serialization error it logs and returns an empty array, which Deseralize later reads
            /// back as the all-visible defaults.
            /// </summary>
            internal static byte[] Seralize(ISYDeviceConfig cfg)
            {
                MemoryStream memStream = new MemoryStream();
                BinaryFormatter binForm = new BinaryFormatter();
                try
                {
                    binForm.Serialize(memStream, cfg);
                    Byte[] arrBytesToSave = new Byte[memStream.Length - 1];
                    arrBytesToSave = memStream.ToArray();
                    return arrBytesToSave;
                }
                catch (Exception ex)
                {
                    isy_logger.Error("Serialization failed: " + ex.Message);
                    return new byte[0];
                }
            }
            /// <summary>
            /// Never returns null. Null or empty input, bytes that hold some other type, and any
            /// deserialization error all yield a new all-true ISYDeviceConfig, so a device with
            /// missing or damaged config simply shows all its buttons.
            /// </summary>
            internal static ISYDeviceConfig Deseralize(byte[] data)
            {
                if (data == null || data.Length < 1)
                {
                    isy_logger.Debug("Empty data array.");
                    return new ISYDeviceConfig();
                    }
                try
                {
                    MemoryStream memStream = new MemoryStream(data);
                    BinaryFormatter binForm = new BinaryFormatter();
                    object ndata = binForm.Deserialize(memStream);
                    if (ndata is ISYDeviceConfig)
                    {
                        return (ISYDeviceConfig)ndata;
                    }
                    else
                        return new ISYDeviceConfig();
                }
                catch (Exception ex)
                {
                    isy_logger.Error("Deserialization failed: " + ex.Message);
                    return new ISYDeviceConfig();
                }
            }
        }
        /// <summary>
        /// Plain flag that the host can read and set. Nothing in this class acts on it.
        /// </summary>
        public bool ActionAdvancedMode
        {
            get { return m_action_advanced; }
            set { m_action_advanced = value; }
        }
        /// <summary>
        /// Reports one action type. Every action method here handles only TANumber 1, so raising
        /// this count would need matching cases in those switches.
        /// </summary>
        public int ActionCount()
        {
            isy_logger.Debug("ActionCount called");
            return 1;
        }
        /// <summary>
        /// Action 1 gets a display name; any other number returns an empty name.
        /// </summary>
        public string get_ActionName(int action_num)
        {
            isy_logger.Debug("ActionName called for " + action_num.ToString());
            switch (action_num)
            {
                case 1:
                    return ISYInsteon.IFACE_NAME + " ISY Device Actions";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Builds the action editor HTML from the saved action bytes: first a device drop-down,
        /// then controls chosen by the device category stored with the action. Until a device has
        /// been posted and saved, DevType is TYPE_UNKNOWN and falls to the default case, so only
        /// the device list is shown.
        /// </summary>
        public string ActionBuildUI(string u_id, IPlugInAPI.strTrigActInfo action_info)
        {
            StringBuilder sb = new StringBuilder();
            ISYAction da = ActionFromData(ref action_info.DataIn);
            isy_logger.Debug("ActionBuildUI called for action " + action_info.TANumber.ToString());



            // These lines only log identifiers. A failure here is logged and building continues.
            try
            {
                isy_logger.Debug("     uid = '" + u_id + "'");
                isy_logger.Debug("     UID = " + action_info.UID.ToString());
                isy_logger.Debug("     evRef = " + action_info.evRef.ToString());
            }
            catch (Exception ex)
            {
                isy_logger.Error("-> Action Info parameter missing data? " + ex.Message);
            }

            // Only action 1 builds a UI. Any other number falls through to the error text at the
            // end.
            switch (action_info.TANumber)
            {
                case 1:
                    {
                        // Keyed by the node's full name, so the drop-down lists devices
                        // alphabetically. Add throws on a repeated name, which the catch below
                        // handles by renaming the duplicate.
                        SortedDictionary<string, string> devices = new SortedDictionary<string, string>();
                        int dupe_count = 0;
                        jqDropList DevList, CmdList;

                        try
                        {
                            // Control ids are a prefix plus u_id. ActionProcessPostUI compares the
                            // part of each posted key before the first underscore with "DevList",
                            // "CmdList", "Level" and "Value", so renaming a prefix here needs the
                            // same change there.
                            DevList = new jqDropList("DevList" + u_id, "Events", true);
                            DevList.toolTip = "Select the device you want to control.";
                            // The "(not set)" entry posts an empty value. ActionProcessPostUI
                            // ignores empty values, so choosing it keeps the previously saved
                            // device.
                            DevList.AddItem("(not set)", "", (da.DevAddress == ""));
                        }
                        catch
                        {
                            return "ERROR Creating device list.";
                        }

                        // Only controllable nodes that are enabled are offered.
                        foreach (node n in m_isy_info.GetControllable())
                        {
                            if (n.Enabled)
                            {
                                try
                                {
                                    devices.Add(n.FullName, n.Address);
                                }
                                catch
                                {
                                    // One counter serves every duplicate. For example, if two
                                    // nodes are named "Hall" and two are named "Porch", the second
                                    // "Hall" becomes "Hall - 0" and the second "Porch" becomes
                                    // "Porch - 1".
                                    devices.Add(n.FullName + " - " + dupe_count.ToString(), n.Address);
                                    dupe_count++;
                                    isy_logger.Notice("Device " + n.FullName + " is a duplicate  [" + n.Address + "]");
                                }
                            }
                        }
                        foreach (string i in devices.Keys)
                        {
                            try
                            {
                                // The entry whose address equals the saved address is
                                // pre-selected, so the editor reopens on the saved device.
                                DevList.AddItem(i, devices[i], (da.DevAddress == devices[i]));
                            }
                            catch
                            {
                                isy_logger.Error("Failed to mark '" + i + "' on list.");
                            }
                        }
                        sb.Append("Control:" + DevList.Build());

                        // The option values, not the labels, are what gets saved as Command and
                        // later matched in HandleAction and CategoryToAction.
                        CmdList = new jqDropList("CmdList" + u_id, "Events", true);
                        CmdList.AddItem("(not set)", "", (da.Command == ""));
                        
                        // Each category offers only commands that HandleAction knows how to send.
                        // A new category needs entries here, in CategoryToAction and in
                        // HandleAction.
                        switch (da.DevType)
                        {
                            case (node.insteon_type_t.TYPE_DIMMER):
                            case (node.insteon_type_t.TYPE_KEYPAD):
                                CmdList.AddItem("On", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Fast On", "DFON", (da.Command == "DFON"));
                                CmdList.AddItem("Fast Off", "DFOF", (da.Command == "DFOF"));
                                CmdList.AddItem("Dim", "DIM", (da.Command == "DIM"));
                                CmdList.AddItem("Bright", "BRT", (da.Command == "BRT"));
                                CmdList.AddItem("Toggle", "TOGGLE", (da.Command == "TOGGLE"));
                                CmdList.AddItem("Beep", "BEEP", (da.Command == "BEEP"));
                                sb.Append("send:" + CmdList.Build());
                                // The level box appears only once the saved command is DON or
                                // DFON. This matches CategoryToAction, which makes those two
                                // commands CmdValue actions that need a level before they count as
                                // configured.
                                if ((da.Command == "DON") || (da.Command == "DFON"))
                                {
                                    jqTextBox LevelEntry = new jqTextBox("Level" + u_id, "text", da.Level.ToString(), "Events", 3, true);
                                    sb.Append("at level:" + LevelEntry.Build() + "%");
                                }
                                break;
                            // Relays get no level box. ActionProcessPostUI instead sets level 100
                            // when DON is saved with level 0, so HandleAction sends full on.
                            case (node.insteon_type_t.TYPE_RELAY):
                            case (node.insteon_type_t.TYPE_KEYPAD_RELAY):
                            case (node.insteon_type_t.TYPE_OUTLET_RELAY):
                                CmdList.AddItem("On", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Fast On", "DFON", (da.Command == "DFON"));
                                CmdList.AddItem("Fast Off", "DFOF", (da.Command == "DFOF"));
                                CmdList.AddItem("Toggle", "TOGGLE", (da.Command == "TOGGLE"));
                                CmdList.AddItem("Beep", "BEEP", (da.Command == "BEEP"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            // Scenes offer no level box, and HandleAction sends DON and TOGGLE to
                            // a scene with the fixed value "255" whatever the stored level is.
                            case (node.insteon_type_t.TYPE_SCENE):
                                CmdList.AddItem("On", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Fast On", "DFON", (da.Command == "DFON"));
                                CmdList.AddItem("Fast Off", "DFOF", (da.Command == "DFOF"));
                                CmdList.AddItem("Dim", "DIM", (da.Command == "DIM"));
                                CmdList.AddItem("Bright", "BRT", (da.Command == "BRT"));
                                CmdList.AddItem("Toggle", "TOGGLE", (da.Command == "TOGGLE"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            // The speed values LOW, MED and HI are not sent as such: HandleAction
                            // turns each into a DON with a fixed level.
                            case (node.insteon_type_t.TYPE_FAN_SWITCH):
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Low", "LOW", (da.Command == "LOW"));
                                CmdList.AddItem("Medium", "MED", (da.Command == "MED"));
                                CmdList.AddItem("High", "HI", (da.Command == "HI"));
                                sb.Append("set fan speed:" + CmdList.Build());
                                break;
                            case (node.insteon_type_t.TYPE_IMETER_SOLO):
                                CmdList.AddItem("Query", "QUERY", (da.Command == "QUERY"));
                                CmdList.AddItem("Beep", "BEEP", (da.Command == "BEEP"));
                                CmdList.AddItem("Reset", "RESET", (da.Command == "RESET"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            case (node.insteon_type_t.TYPE_SENSOR):
                                CmdList.AddItem("Beep", "BEEP", (da.Command == "BEEP"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            case (node.insteon_type_t.TYPE_DRAPES):
                            case (node.insteon_type_t.TYPE_ACCESS_CONTROL):
                                CmdList.AddItem("Open", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Close", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Toggle", "TOGGLE", (da.Command == "TOGGLE"));
                                CmdList.AddItem("Beep", "BEEP", (da.Command == "BEEP"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            case (node.insteon_type_t.TYPE_ENERGY_MGMT):
                                CmdList.AddItem("On", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Fast On", "DFON", (da.Command == "DFON"));
                                CmdList.AddItem("Fast Off", "DFOF", (da.Command == "DFOF"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            case (node.insteon_type_t.TYPE_IO):
                            case (node.insteon_type_t.TYPE_EZIO8T):
                            case (node.insteon_type_t.TYPE_EZIO2X4):
                            case (node.insteon_type_t.TYPE_EZIO8SA):
                                CmdList.AddItem("On", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            case (node.insteon_type_t.TYPE_IRRIGATION):
                                CmdList.AddItem("Open", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Close", "DOF", (da.Command == "DOF"));
                                CmdList.AddItem("Toggle", "TOGGLE", (da.Command == "TOGGLE"));
                                sb.Append("send:" + CmdList.Build() + " valve");
                                break;
                            case (node.insteon_type_t.TYPE_X10):
                            case (node.insteon_type_t.TYPE_A10):
                                CmdList.AddItem("On", "DON", (da.Command == "DON"));
                                CmdList.AddItem("Off", "DOF", (da.Command == "DOF"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            // Program commands are lower-case and are passed to Control unchanged,
                            // with an empty value.
                            case (node.insteon_type_t.TYPE_PROGRAM):
                                CmdList.AddItem("Run", "runif", (da.Command == "runif"));
                                CmdList.AddItem("Run Then", "runthen", (da.Command == "runthen"));
                                CmdList.AddItem("Run Else", "runelse", (da.Command == "runelse"));
                                CmdList.AddItem("Stop", "stop", (da.Command == "stop"));
                                CmdList.AddItem("Enable", "enable", (da.Command == "enable"));
                                CmdList.AddItem("Disable", "disable", (da.Command == "disable"));
                                CmdList.AddItem("Run at Reboot", "runAtReboot", (da.Command == "runAtReboot"));
                                CmdList.AddItem("Don't Run at Reboot", "notRunAtReboot", (da.Command == "notRunAtReboot"));
                                sb.Append("send:" + CmdList.Build());
                                break;
                            // RUN is the only choice. HandleAction sends it through
                            // RESTActivateNetworkResource instead of Control.
                            case (node.insteon_type_t.TYPE_NETWORK):
                                CmdList.AddItem("Run", "RUN", (da.Command == "RUN"));
                                sb.Append(CmdList.Build() + " resource");
                                break;
                            // Variables get no command list, only a "Value" box. When it is
                            // posted, ActionProcessPostUI sets Command to "SET", and that,
                            // together with the level, completes the Value action's mask (0x05).
                            case (node.insteon_type_t.TYPE_INTEGER_VARIABLE):
                            case (node.insteon_type_t.TYPE_STATE_VARIABLE):
                                jqTextBox ValueEntry = new jqTextBox("Value" + u_id, "text", da.Level.ToString(), "Events", 3, true);
                                ValueEntry.toolTip = "Enter the new value for the variable.";
                                sb.Append("set to:" + ValueEntry.Build());
                                break;
                            // Each thermostat option is turned by HandleAction into a CLIMD,
                            // CLIFS, BRT, DIM, CLISPH or CLISPC control call.
                            case (node.insteon_type_t.TYPE_CLIMATE):
                                CmdList.AddItem("Mode Off", "T_OFF", (da.Command == "T_OFF"));
                                CmdList.AddItem("Mode Heat", "T_HEAT", (da.Command == "T_HEAT"));
                                CmdList.AddItem("Mode Cool", "T_COOL", (da.Command == "T_COOL"));
                                CmdList.AddItem("Mode Auto", "T_AUTO", (da.Command == "T_AUTO"));
                                CmdList.AddItem("Mode Program Auto", "T_PAUTO", (da.Command == "T_PAUTO"));
                                CmdList.AddItem("Mode Program Heat", "T_PHEAT", (da.Command == "T_PHEAT"));
                                CmdList.AddItem("Mode Program Cool", "T_PCOOL", (da.Command == "T_PCOOL"));
                                CmdList.AddItem("Fan On", "T_FON", (da.Command == "T_FON"));
                                CmdList.AddItem("Fan Auto", "T_FAUTO", (da.Command == "T_FAUTO"));
                                CmdList.AddItem("Setpoint +1&deg;", "T_UP", (da.Command == "T_UP"));
                                CmdList.AddItem("Setpoint -1&deg;", "T_DOWN", (da.Command == "T_DOWN"));
                                CmdList.AddItem("Heat Setpoint", "T_SHEAT", (da.Command == "T_SHEAT"));
                                CmdList.AddItem("Cool Setpoint", "T_SCOOL", (da.Command == "T_SCOOL"));
                                sb.Append("set:" + CmdList.Build());
                                // The setpoint box is also named "Value", like the variable box.
                                // Because CategoryToAction makes T_SHEAT and T_SCOOL CmdValue,
                                // ActionProcessPostUI keeps the thermostat command instead of
                                // replacing it with "SET".
                                if ((da.Command == "T_SHEAT") || (da.Command == "T_SCOOL"))
                                {
                                    jqTextBox SetpointEntry = new jqTextBox("Value" + u_id, "text", da.Level.ToString(), "Events", 3, true);
                                    SetpointEntry.toolTip = "Enter the setpoint value (in degrees)";
                                    sb.Append("to" + SetpointEntry.Build() + "&deg;");
                                }
                                break;
                            // Categories not listed here, such as modules and controllers, get no
                            // command control.
                            default:
                                break;
                        }
                        isy_logger.Debug("Device list javascript: " + sb.ToString());
                        return sb.ToString();
                    }
            }
            // Reached only when TANumber is not 1.
            return "Error, Action number for plug-in " + ISYInsteon.IFACE_NAME + " was not set.";
        }
        /// <summary>
        /// Rebuilds the action from its bytes each time, so the answer depends only on the saved
        /// mask and type.
        /// </summary>
        public bool ActionConfigured(IPlugInAPI.strTrigActInfo action_info)
        {
            ISYAction da = ActionFromData(ref action_info.DataIn);

            isy_logger.Debug("ActionConfigured returning action " + da.Configured.ToString());
            return da.Configured;
        }
        /// <summary>
        /// True when any capability of the action's target node has the given host device ref. It
        /// checks GetID(i) for i from 0 to Capabilities - 1. Unconfigured actions never reference a
        /// device.
        /// </summary>
        public bool ActionReferencesDevice(IPlugInAPI.strTrigActInfo action_info, int dvref)
        {
            ISYAction da = ActionFromData(ref action_info.DataIn);
            isy_logger.Debug("ActionReferencesDevice called");

            if (da.Configured)
            {
                node n = m_isy_info.FindNode(da.DevAddress);
                for (int i = 0; i < n.Capabilities; i++)
                {
                    if (n.GetID(i) == dvref)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Produces the one-line summary shown in the host's event list. For example, a dimmer
        /// action with command DON and level 75 reads "Send DON 75 to" followed by the node's full
        /// name. An unconfigured action falls out of the switch and gets the "Not Implemented"
        /// text.
        /// </summary>
        public string ActionFormatUI(IPlugInAPI.strTrigActInfo action_info)
        {
            isy_logger.Debug("ActionFormatUI called for " + action_info.TANumber.ToString() + " " + action_info.UID.ToString() + " " + action_info.evRef.ToString());

            switch (action_info.TANumber)
            {
                case 1:
                    ISYAction da = ActionFromData(ref action_info.DataIn);
                    if (da.Configured)
                    {
                        node n = m_isy_info.FindNode(da.DevAddress);
                        switch (da.ActionType)
                        {
                            case ISYAction.ActionTypes.None:
                                return n.FullName + " Invalid Action";
                                break;
                            case ISYAction.ActionTypes.Cmd:
                                return "Send " + da.Command + " to " + n.FullName;
                                break;
                            case ISYAction.ActionTypes.CmdValue:
                                return "Send " + da.Command + " " + da.Level.ToString() + " to " + n.FullName;
                                break;
                            case ISYAction.ActionTypes.Value:
                                return "Set " + n.FullName + " to " + da.Level.ToString();
                                break;
                            default:
                                return n.FullName + " Unknown Action Type";
                                break;
                        }
                    }
                    break;
            }
            return "ActionFormatUI Not Implemented for action " + action_info.TANumber.ToString() + ".";
        }
        /// <summary>
        /// Applies one form post to the saved action. mr.DataOut starts as the incoming bytes, so
        /// an empty post, an unknown TANumber or a failed serialization leaves the stored action
        /// unchanged.
        /// </summary>
        public IPlugInAPI.strMultiReturn ActionProcessPostUI(NameValueCollection post_data, IPlugInAPI.strTrigActInfo action_info)
        {
            EventWebControlInfo ctl;
            IPlugInAPI.strMultiReturn mr;
            mr = new IPlugInAPI.strMultiReturn();
            mr.sResult = "";
            mr.DataOut = action_info.DataIn;
            mr.TrigActInfo = action_info;

            // Without post data there is nothing to apply, and the original bytes go back
            // unchanged.
            if (post_data == null || post_data.Count < 1)
            {
                isy_logger.Debug("ActionProcessPostUI - No Post Data");
                return mr;
            }
            isy_logger.Debug("In ActionProcessPostUI for action " + action_info.TANumber.ToString() + ", " + action_info.evRef.ToString());

            switch (action_info.TANumber)
            {
                case 1:
                    ISYAction da = ActionFromData(ref action_info.DataIn);
                    foreach (string key in post_data.AllKeys)
                    {
                        // The control name is read from the part of the key before the first
                        // underscore.
                        ctl = ParseControlInfo(key);
                        isy_logger.Debug("  " + key + " = " + post_data[key] + "-- " + ctl.name + " / " + ctl.ev_ref.ToString());
                        // Empty values, such as a "(not set)" selection, are skipped. They neither
                        // clear a field nor set its mask bit.
                        if (post_data[key] != "")
                        {
                            int temp;
                            // The action type is recomputed after every field change, so a post
                            // that delivers the device and command in either order ends with the
                            // type matching the final pair.
                            if (ctl.name == "CmdList")
                            {
                                da.Command = post_data[key];
                                da.ActionType = CategoryToAction(da.DevType, da.Command);
                            }
                            else if (ctl.name == "DevList")
                            {
                                da.DevAddress = post_data[key];
                                // The node's category is saved with the action, so later UI builds
                                // and type decisions do not need to look the node up again.
                                da.DevType = m_isy_info.FindNode(da.DevAddress).Category;
                                da.ActionType = CategoryToAction(da.DevType, da.Command);
                            }
                            else if (ctl.name == "Level")
                            {
                                // int.TryParse leaves temp at 0 when the text is not a number, and
                                // the level bit is still set, so an entry such as "abc" saves a
                                // level of 0.
                                int.TryParse(post_data[key], out temp);
                                da.Level = temp;
                                da.ActionType = CategoryToAction(da.DevType, da.Command);
                            }
                            else if (ctl.name == "Value")
                            {
                                int.TryParse(post_data[key], out temp);
                                da.Level = temp;
                                da.ActionType = CategoryToAction(da.DevType, da.Command);
                                // A thermostat keeps its set point command; only a variable is set.
                                if (da.ActionType == ISYAction.ActionTypes.Value)
                                    da.Command = "SET";
                            }
                        }
                    }
                    // A relay DON saved with no level becomes level 100, so the percent-to-level
                    // conversion in HandleAction gives a full-on value instead of 0.
                    switch (da.DevType)
                    {
                        case node.insteon_type_t.TYPE_RELAY:
                        case node.insteon_type_t.TYPE_KEYPAD_RELAY:
                        case node.insteon_type_t.TYPE_OUTLET_RELAY:
                            if ((da.Command == "DON") && (da.Level == 0))
                                da.Level = 100;
                            break;
                    }
                    // The host's UID is recorded in the action; ActionFromData logs it when the
                    // action is read back.
                    da.ActionUID = action_info.UID;
                    // SerializeObject assigns DataOut only after serialization succeeds, so on
                    // failure the earlier bytes are returned.
                    SerializeObject(ref da, ref mr.DataOut);
                    break;
            }
            return mr;
        }
        /// <summary>
        /// Runs a saved action against the ISY. It returns true once a configured action's node is
        /// found and its command is dispatched, even if the command is unrecognized and only
        /// logged. Unconfigured actions, missing nodes and other action numbers return false.
        /// </summary>
        public bool HandleAction(IPlugInAPI.strTrigActInfo action_info)
        {
            isy_logger.Debug("HandleAction called for " + action_info.TANumber.ToString());

            switch (action_info.TANumber)
            {
                case 1:
                    ISYAction da = ActionFromData(ref action_info.DataIn);
                    if (da.Configured)
                    {
                        node n = m_isy_info.FindNode(da.DevAddress);
                        // FindNode's result is tested with Empty, not against null, before any
                        // control is sent.
                        if (!n.Empty)
                        {
                            switch (da.Command)
                            {
                                case "DON":
                                    // A scene receives "255" for DON and TOGGLE; the stored
                                    // percentage is not used for scenes.
                                    if (n.Category == node.insteon_type_t.TYPE_SCENE)
                                        m_isy_info.Control(n, da.Command, "255");
                                    else
                                        m_isy_info.Control(n, da.Command, n.Percent2Level(da.Level).ToString());
                                    break;
                                case "TOGGLE":
                                    if (n.Category == node.insteon_type_t.TYPE_SCENE)
                                        m_isy_info.Control(n, da.Command, "255");
                                    else
                                        m_isy_info.Control(n, da.Command, n.Percent2Level(da.Level).ToString());
                                    break;
                                case "DFON":
                                case "DOF":
                                case "DFOF":
                                case "QUERY":
                                case "RESET":
                                case "DIM":
                                case "BRT":
                                case "BEEP":
                                    // These commands pass the converted stored level too, even
                                    // though only DON and DFON collect a level in the UI. For the
                                    // others the level is whatever was saved, usually 0.
                                    m_isy_info.Control(n, da.Command, n.Percent2Level(da.Level).ToString());
                                    break;
                                // Fan speeds become DON with fixed levels: LOW sends 63, MED sends
                                // 191 and HI sends 255.
                                case "LOW":
                                    m_isy_info.Control(n, "DON", "63");
                                    break;
                                case "MED":
                                    m_isy_info.Control(n, "DON", "191");
                                    break;
                                case "HI":
                                    m_isy_info.Control(n, "DON", "255");
                                    break;
                                case "RUN":
                                    // The first three characters of the node address are dropped,
                                    // and the rest is passed as the resource identifier.
                                    m_isy_info.RESTActivateNetworkResource(n.Address.Substring(3));
                                    break;
                                case "runif":
                                case "runelse":
                                case "runthen":
                                case "stop":
                                case "enable":
                                case "disable":
                                case "runAtReboot":
                                case "notRunAtReboot":
                                    // Program commands carry no value.
                                    m_isy_info.Control(n, da.Command, "");
                                    break;
                                // Thermostat modes map to CLIMD values: T_OFF 0, T_HEAT 1, T_COOL
                                // 2, T_AUTO 3, T_PAUTO 5, T_PHEAT 6 and T_PCOOL 7. The fan
                                // commands below use CLIFS 7 for T_FON and 8 for T_FAUTO.
                                case "T_OFF":
                                    m_isy_info.Control(n, "CLIMD", "0");
                                    break;
                                case "T_HEAT":
                                    m_isy_info.Control(n, "CLIMD", "1");
                                    break;
                                case "T_COOL":
                                    m_isy_info.Control(n, "CLIMD", "2");
                                    break;
                                case "T_AUTO":
                                    m_isy_info.Control(n, "CLIMD", "3");
                                    break;
                                case "T_PAUTO":
                                    m_isy_info.Control(n, "CLIMD", "5");
                                    break;
                                case "T_PHEAT":
                                    m_isy_info.Control(n, "CLIMD", "6");
                                    break;
                                case "T_PCOOL":
                                    m_isy_info.Control(n, "CLIMD", "7");
                                    break;
                                case "T_FON":
                                    m_isy_info.Control(n, "CLIFS", "7");
                                    break;
                                case "T_FAUTO":
                                    m_isy_info.Control(n, "CLIFS", "8");
                                    break;
                                // The one-degree setpoint steps are sent as the BRT and DIM
                                // commands with no value.
                                case "T_UP":
                                    m_isy_info.Control(n, "BRT", "");
                                    break;
                                case "T_DOWN":
                                    m_isy_info.Control(n, "DIM", "");
                                    break;
                                // Setpoints pass the stored level unchanged. Unlike device levels,
                                // it is not treated as a percentage.
                                case "T_SHEAT":
                                    m_isy_info.Control(n, "CLISPH", da.Level.ToString());
                                    break;
                                case "T_SCOOL":
                                    m_isy_info.Control(n, "CLISPC", da.Level.ToString());
                                    break;
                                // Both the empty command and "SET" write the stored level to the
                                // variable at the node's address through the REST call.
                                case "":
                                    m_isy_info.RESTSetIntegerVariable(n.Address, da.Level);
                                                        break;
                                case "SET":
                                    m_isy_info.RESTSetIntegerVariable(n.Address, da.Level);
                                                        break;
                                // An unknown command is only logged. The method still returns true
                                // because the node was found.
                                default:
                                    isy_logger.Debug("Unknown command: '" + da.Command + "'");
                                    break;
                            }
                            return true;
                        }
                    }
                    break;
                }
            isy_logger.Debug("action not handled.");
            return false;
        }
        /// <summary>
        /// Turns the host's action bytes back into an ISYAction. It never returns null: null or
        /// empty bytes, bytes holding another type, and deserialization errors all yield a new,
        /// unconfigured action, so callers can read its properties without checks.
        /// </summary>
        private ISYAction ActionFromData(ref byte[] data)
        {
            object objData;

            if (data == null || data.Length < 1)
            {
                isy_logger.Debug("ActionFromData called with null/empty data.");
                return new ISYAction();
            }

            try
            {
                MemoryStream memStream = new MemoryStream(data);
                BinaryFormatter binForm = new BinaryFormatter();
                objData = binForm.Deserialize(memStream);
                if (objData is ISYAction)
                {
                    ISYAction thisdata = (ISYAction)objData;
                    isy_logger.Debug("  Action UID = " + thisdata.ActionUID.ToString());
                    isy_logger.Debug("  Action CMD = " + thisdata.Command);
                    isy_logger.Debug("  Action ADR = " + thisdata.DevAddress);
                    return thisdata;
                
                }
                else
                {
                    return new ISYAction();
                }
            }


            catch (Exception ex)
            {
                isy_logger.Error("Deserialization failed: " + ex.Message);
                return new ISYAction();
            }
        }
        /// <summary>
        /// Writes the action's BinaryFormatter bytes to out_bytes and returns true. If Serialize
        /// throws, out_bytes is never assigned, so the caller keeps whatever bytes it already had.
        /// </summary>
        private bool SerializeObject(ref ISYAction da, ref byte[] out_bytes)
        {
            MemoryStream memStream = new MemoryStream();
            BinaryFormatter binForm = new BinaryFormatter();

            try
            {
                binForm.Serialize(memStream, da);
                out_bytes = new Byte[memStream.Length - 1];
                out_bytes = memStream.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                isy_logger.Error("Serialization failed: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Fields decoded from one posted form key by ParseControlInfo. Only name is read by
        /// ActionProcessPostUI; the numeric ids are only logged.
        /// </summary>
        private struct EventWebControlInfo
        {
            internal int event_id ;
            internal int group_id ;
            internal int ev_ref ;
            internal int action_id ;
            internal string name; // control name
            internal string additional;
            internal bool decoded;
        }
        /// <summary>
        /// Splits a posted key on '_'. The first piece is the control name. A later piece starting
        /// with G goes to event_id, L to group_id, and T or A to action_id. A bare number goes to
        /// ev_ref, and any other text goes to additional. The last piece is never examined. For
        /// example, "CmdList_12_A4_x" gives name CmdList, ev_ref 12 and action_id 4, and "x" is
        /// ignored. A key with no underscore leaves name empty.
        /// </summary>
        private EventWebControlInfo ParseControlInfo(string ctl)
        {
            EventWebControlInfo ret = new EventWebControlInfo();
            ret.decoded = false;
            ret.name = "";

            // Null or blank keys return an undecoded result with an empty name, which matches no
            // control.
            if (ctl == null || ctl.Trim().Length < 1)
                return ret;

            string[] parts = ctl.Split('_');
            for (int i = 0; i < (parts.Length - 1); i++)
            {
                if (i == 0)
                    ret.name = parts[i].Trim();
                else if (parts[i].Trim().StartsWith("G"))
                    int.TryParse(parts[i].Substring(1).Trim(), out ret.event_id);
                else if (parts[i].Trim().StartsWith("L"))
                    int.TryParse(parts[i].Substring(1).Trim(), out ret.group_id);
                else if (parts[i].Trim().StartsWith("T"))
                    int.TryParse(parts[i].Substring(1).Trim(), out ret.action_id);
                else if (parts[i].Trim().StartsWith("A"))
                    int.TryParse(parts[i].Substring(1).Trim(), out ret.action_id);
                else if (!int.TryParse(parts[i].Trim(), out ret.ev_ref))
                    ret.additional = parts[i].Trim();
            }
            ret.decoded = true;
            return ret;
        }
        /// <summary>
        /// Decides which fields an action needs from the device category and command. It returns
        /// CmdValue for dimmer or keypad DON and DFON and for thermostat setpoints, Value for
        /// variables, and Cmd for the other controllable categories. Modules, controllers, unknown
        /// and any unlisted category get None, which needs only a command to count as configured.
        /// </summary>
        private ISYAction.ActionTypes CategoryToAction(node.insteon_type_t cat, string cmd)
        {
            switch(cat)
            {
                case node.insteon_type_t.TYPE_DIMMER:
                case node.insteon_type_t.TYPE_KEYPAD:
                    if ((cmd == "DON") || (cmd == "DFON"))
                        return ISYAction.ActionTypes.CmdValue;
                    else
                        return ISYAction.ActionTypes.Cmd;
                case node.insteon_type_t.TYPE_RELAY:
                case node.insteon_type_t.TYPE_IRRIGATION:
                case node.insteon_type_t.TYPE_SENSOR:
                case node.insteon_type_t.TYPE_ENERGY_MGMT:
                case node.insteon_type_t.TYPE_IMETER_SOLO:
                case node.insteon_type_t.TYPE_DRAPES:
                case node.insteon_type_t.TYPE_ACCESS_CONTROL:
                case node.insteon_type_t.TYPE_SCENE:
                case node.insteon_type_t.TYPE_KEYPAD_RELAY:
                case node.insteon_type_t.TYPE_PROGRAM:
                case node.insteon_type_t.TYPE_IO:
                case node.insteon_type_t.TYPE_EZIO8T:
                case node.insteon_type_t.TYPE_EZIO2X4:
                case node.insteon_type_t.TYPE_EZIO8SA:
                case node.insteon_type_t.TYPE_NETWORK:
                case node.insteon_type_t.TYPE_X10:
                case node.insteon_type_t.TYPE_A10:
                case node.insteon_type_t.TYPE_FAN_SWITCH:
                case node.insteon_type_t.TYPE_OUTLET_RELAY:
                    return ISYAction.ActionTypes.Cmd;
                case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
                case node.insteon_type_t.TYPE_STATE_VARIABLE:
                    return ISYAction.ActionTypes.Value;
                case node.insteon_type_t.TYPE_CLIMATE:
                    if ((cmd == "T_SHEAT" || cmd == "T_SCOOL"))
                        return ISYAction.ActionTypes.CmdValue;
                    else
                        return ISYAction.ActionTypes.Cmd;
                case node.insteon_type_t.TYPE_WEATHER_MOD:
                case node.insteon_type_t.TYPE_ENERGY_MOD:
                case node.insteon_type_t.TYPE_WEB_MOD:
                case node.insteon_type_t.TYPE_FLEX_MOD:
                case node.insteon_type_t.TYPE_A10_MOD:
                case node.insteon_type_t.TYPE_IRRIGATION_MOD:
                case node.insteon_type_t.TYPE_ELK_MOD:
                case node.insteon_type_t.TYPE_UNKNOWN:
                case node.insteon_type_t.TYPE_CONTROLLER:
                default:
                    return ISYAction.ActionTypes.None;
            }
        }
        /// <summary>
        /// Only records the assembly version. ISY and logging setup happen later in InitISY and
        /// InitIO.
        /// </summary>
        public HSPI()
        {
            VERSION = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        /// <summary>
        /// Search is not supported. It logs the query and always returns an empty result array.
        /// </summary>
        public SearchReturn[] Search(string SearchString, bool RegEx)
        {
            isy_logger.WriteEntry("*** search called for [" + SearchString + "]");
            SearchReturn[] results = new SearchReturn[0];
            return results;
        }
        /// <summary>
        /// Calls a public method of this class by name through reflection, passing parms as its
        /// arguments. An unknown name leaves method null, so Invoke throws and the catch logs the
        /// failure and returns null. Failures from the method itself and overload ambiguity end the
        /// same way.
        /// </summary>
        public object PluginFunction(string proc, object[] parms)
        {
            try
            {
                Console.WriteLine("Attempting to call plugin function: " + proc);
                Type type = this.GetType();
                MethodInfo method = type.GetMethod(proc);
                return method.Invoke(this, parms);
            }
            catch (Exception ex)
            {
                isy_logger.Error("Plugin Function call " + proc + " failed.");
                isy_logger.Error(" --> " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Reads a public property of this class by name. An unknown name makes pi null and the
        /// access throw, which is logged and turned into a null return. The parms argument is not
        /// used.
        /// </summary>
        public object PluginPropertyGet(string proc, object[] parms)
        {
            try
            {
                Console.WriteLine("Attempting to call plugin Property: " + proc);
                Type type = this.GetType();
                PropertyInfo pi = type.GetProperty(proc);
                return pi.GetValue(this, null);
            }
            catch (Exception ex)
            {
                isy_logger.Error("Plugin Property get " + proc + " failed.");
                isy_logger.Error(" --> " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Sets a public property by name. An unknown name is silently ignored. A wrong value type
        /// or a read-only property throws, and the exception is logged.
        /// </summary>
        public void PluginPropertySet(string proc, object value)
        {
            try
            {
                Type type = this.GetType();
                PropertyInfo pi = type.GetProperty(proc);
                if (pi != null)
                    pi.SetValue(this, value, null);
            }
            catch (Exception ex)
            {
                isy_logger.Error("Plugin Property set " + proc + " failed.");
                isy_logger.Error(" --> " + ex.Message);
            }
        }
        /// <summary>
        /// The host identifies the plug-in by this name, the same IFACE_NAME used in page links and
        /// log entries.
        /// </summary>
        public string Name
        {
            get { return ISYInsteon.IFACE_NAME;  }
        }
        public bool HSCOMPort
        {
            get { return false;  }
        }
	    /// <summary>
	    /// Declares only the I/O capability flag.
	    /// </summary>
	    public int Capabilities()
        {
		    int caps = 0;
            caps |= (int)Enums.eCapabilities.CA_IO; 
		    return caps;
	    }
	    public int AccessLevel()
        {
		    return ISYInsteon.AccessLevel;
	    }
        public bool SupportsMultipleInstances()
        {
		    return false;
	    }
	    public bool SupportsMultipleInstancesSingleEXE()
        {
		    return false;
	    }
	    /// <summary>
	    /// Returns the field set on this object, which is empty unless assigned.
	    /// </summary>
	    public string InstanceFriendlyName() {
		    return OurInstanceFriendlyName;
	    }
        /// <summary>
        /// Reports FATAL when ISYInsteon.expired is set, with no status text. It reports OK only
        /// after the validation thread has set CONNECTED_DONE_INIT, and INFO ("Initializing") for
        /// every other connection status, including failures.
        /// </summary>
        public IPlugInAPI.strInterfaceStatus InterfaceStatus()
        {
            IPlugInAPI.strInterfaceStatus es = new IPlugInAPI.strInterfaceStatus();
            if (ISYInsteon.expired) 
            {
                es.intStatus = IPlugInAPI.enumInterfaceStatus.FATAL;
            }
            else if (m_isy_info.CurrentConnectionStatus == (int)isy.CONNECTION_STATUS.CONNECTED_DONE_INIT)
            {
                es.intStatus = IPlugInAPI.enumInterfaceStatus.OK;
                es.sStatus = ISYInsteon.IFACE_NAME + " Running.";
            }
            else
            {
                es.intStatus = IPlugInAPI.enumInterfaceStatus.INFO;
                es.sStatus = ISYInsteon.IFACE_NAME + " Initializing.";
            }
            return es;
        }
	    /// <summary>
	    /// Speech input is only echoed to the console.
	    /// </summary>
	    public void SpeakIn(int device, string txt, bool w, string host) {
		    Console.WriteLine("SpeakIn: (" + device + ", " + txt + ", " + w + ", " + host + ")");
	    }
        /// <summary>
        /// Reads an integer option, returning deflt when the key is missing or the text is not an
        /// integer, since both exceptions are caught. For example, a missing "SubTimeout" gives
        /// 90000.
        /// </summary>
        private int ParseIntOpt(Dictionary<string, string> options, string opt, int deflt)
        {
            try
            {
                return int.Parse(options[opt]);
            }
            catch
            {
                return deflt;
            }
        }
        /// <summary>
        /// Configures logging from the stored options, copies the connection settings into the
        /// shared isy instance and starts the connection. Logging gets a provisional setup first so
        /// that messages written while the options are read still reach the host log. It is then
        /// reconfigured once the options are known.
        /// </summary>
        internal void InitISY()
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;

            isy_logger.AddListener(new isy_logger.EventClient(LogOutput));
            isy_logger.UseTimeStamps = false;
            // A positive ISYInsteon.initial_log_level always wins over the default here and over
            // the LogLevel option below.
            if (ISYInsteon.initial_log_level > 0)
                isy_logger.Level = ISYInsteon.initial_log_level;
            else
                isy_logger.Level = LOG_LEVELS.DEBUG;
            isy_logger.TraceStart(true);
            isy_logger.TraceEnabled = false;
            isy_logger.HiResolutionLogging = false;

            Dictionary<string, string> options = cfg.GetOptions();
            // The provisional host listener is removed before the LogOutput option decides where
            // logging goes, so the host log does not end up with two listeners.
            isy_logger.RemoveListener(new isy_logger.EventClient(LogOutput));
            // LogOutput "0" or any unrecognized value logs to the host without timestamps. "1"
            // logs to the console with timestamps. "2" only enables the logger with no listener,
            // and InitIO registers the Log page for that setting.
            if (options["LogOutput"] == "0")
            {
                // log via host
                isy_logger.AddListener(new isy_logger.EventClient(LogOutput));
                isy_logger.UseTimeStamps = false;
            }
            else if (options["LogOutput"] == "1")
            {
                // Log via TTY
                isy_logger.AddListener(new isy_logger.EventClient(Console.WriteLine));
                isy_logger.UseTimeStamps = true;
            }
            else if (options["LogOutput"] == "2")
            {
                // Log to buffer
                isy_logger.Enabled = true;
            }
            else
            {
                // default
                isy_logger.AddListener(new isy_logger.EventClient(LogOutput));
                isy_logger.UseTimeStamps = false;
            }
            if (ISYInsteon.initial_log_level > 0)
                isy_logger.Level = ISYInsteon.initial_log_level;
            else
                isy_logger.Level = (LOG_LEVELS)int.Parse(options["LogLevel"]);
            isy_logger.Profiling = (options["Profiling"] == "true");
            // Tracing is restarted after the options are applied so that the Tracing and
            // HiResLogging settings take effect together.
            isy_logger.TraceStart(true);
            isy_logger.TraceEnabled = (options["Tracing"] == "true");
            isy_logger.HiResolutionLogging = (options["HiResLogging"] == "true");

            // Only functions the logger already knows about take the saved trace settings. Names
            // in the config that the logger does not list are ignored.
            Dictionary<string, bool> TFList = cfg.GetTraceFunctions();
            foreach (string s in TFList.Keys)
            {
                if (isy_logger.FunctionList.ContainsKey(s))
                {
                    isy_logger.FunctionList[s].Enabled = TFList[s];
                }
            }

            m_isy_info = isy.Instance;
            // Both flags are on unless the option is exactly "false", so a missing or mistyped
            // value turns the feature on.
            m_isy_info.SceneTracking = (options["SceneTracking"] == "false" ? false : true);
            m_isy_info.EnableDefault = (options["AutoAdd"] == "false" ? false : true);
            // Defaults apply when an option is missing or not an integer: 90000 for the
            // subscription timeout, 10 for each backlog threshold and 60000 for the watchdog.
            m_isy_info.SubscriptionReadTimeout = ParseIntOpt(options, "SubTimeout", 90000);
            m_isy_info.ThresholdEventBacklog = ParseIntOpt(options, "EventThreshold", 10);
            m_isy_info.ThresholdCommandBacklog = ParseIntOpt(options, "CommandThreshold", 10);
            m_isy_info.WatchdogTimeout = ParseIntOpt(options, "WatchdogTimeout", 60000);

            Dictionary<isy.EventTypes, bool> fdict = cfg.GetMessageFilters();
            // Every event type from NONE to LAST gets an explicit filter value. Types missing from
            // the saved filters are set to false, so a stale setting from before cannot remain.
            for (isy.EventTypes f = isy.EventTypes.NONE; f <= isy.EventTypes.LAST; f++)
            {
                if (fdict.ContainsKey(f))
                    m_isy_info.m_filtered[(int)f] = fdict[f];
                else
                    m_isy_info.m_filtered[(int)f] = false;
            }

            // With an address, the connection is started and ISYInsteon.StartISYThread runs on a
            // background thread, so the host is not blocked while the controller initializes.
            // Without one, the status is set to FAILED and nothing is started.
            if (options["IPAddress"].Length > 0)
            {
                m_isy_info.Start(options["IPAddress"]);
                isy_logger.Trace("Starting background initialization.");
                Thread thr = new Thread(new ThreadStart(ISYInsteon.StartISYThread));
                thr.IsBackground = true;
                thr.Name = "ISY Initialization";
                thr.Start();
            }
            else
            {
                m_isy_info.ConnectionStatus((int)isy.CONNECTION_STATUS.FAILED);
            }
        }
        /// <summary>
        /// Host start-up entry point. It registers for config-change events, creates the page
        /// handler and registers the web pages, then starts ValidateDevices on a background thread.
        /// When expired it returns the " ** Expired ** " text after registering the pages but
        /// without starting validation, so the status never reaches CONNECTED_DONE_INIT through
        /// this path.
        /// </summary>
        public string InitIO(string port)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;

            isy_logger.TraceEnter("Called with " + port.ToString());
            // Register our event hook right away.
            Dictionary<string, string> options = cfg.GetOptions();

            // The CONFIG_CHANGE registration is what makes the host call HSEvent, which forwards
            // trigger changes to TriggerUtils.
            ISYInsteon.callback.RegisterEventCB(Enums.HSEvent.CONFIG_CHANGE, ISYInsteon.IFACE_NAME, "");
            plugin_page = new ISYInsteonWebPage(ISYInsteon.IFACE_NAME + OurInstanceFriendlyName + "_status");
            RegisterISYInsteonWebPage(" Plugin Configuration", "_config");
            RegisterISYInsteonWebPage(" Plugin Status ", "_status");
            RegisterISYInsteonWebPage(" Thermostats ", "_thermostats");
            // The profiling and log pages depend on options and on the static flags, so a repeated
            // InitIO does not register them twice.
            if (ProfilePageRegistered == false && options["Profiling"] == "true")
            {
                RegisterISYInsteonWebPage(" Function Profiling ", "_profiles");
                ProfilePageRegistered = true;
            }
            if (LogPageRegistered == false && options["LogOutput"] == "2")
            {
                RegisterISYInsteonWebPage(" Log ", "_log");
                LogPageRegistered = true;
            }

            if (ISYInsteon.expired)
            {
                isy_logger.TraceLeave(" - Expired");
                return " ** Expired ** ";
            }

            // Validation waits on the connection, so it runs on a background thread and InitIO
            // returns right away.
            Thread thr = new Thread(new ThreadStart(ValidateDevices));
            thr.IsBackground = true;
            thr.Name = "Device Validation";
            thr.Start();

            isy_logger.TraceLeave();
            return "";
        }
        /// <summary>
        /// The order matters here. It polls once a second until the connection is at least
        /// CONNECTED_AUTH, then subscribes the node, change, trigger and update handlers, loads
        /// triggers, checks the host device records, and only then sets CONNECTED_DONE_INIT, which
        /// InterfaceStatus reports as OK. If authentication never happens, the loop never ends.
        /// </summary>
        internal static void ValidateDevices()
        {
            LogOutput("Waiting for connection status 4 or greater.");
            while (m_isy_info.CurrentConnectionStatus < (int)isy.CONNECTION_STATUS.CONNECTED_AUTH)
                Thread.Sleep(1000);
            // Handlers are attached only after authentication, so node updates are not delivered
            // before the connection is ready.
            m_isy_info.node_subscribers += new NodeUpdate(HSISYHandlers.NodeUpdateHandler);
            m_isy_info.change_subscribers += new NodeChange(HSISYHandlers.ConfigChangeHandler);
            m_isy_info.trigger_subscribers += new TriggerEvent(HSISYHandlers.TriggerEventHandler);
            m_isy_info.update_subscribers += new UpdateEvent(HSISYHandlers.UpdateEventHandler);

            TriggerUtils.GetTriggers();
            LogOutput("Verifying HomeSeer device records, this may take a while.");
            ISYInsteon.ValidateDevices();
            LogOutput("Device record verification complete.");
            m_isy_info.ConnectionStatus((int)isy.CONNECTION_STATUS.CONNECTED_DONE_INIT);
            isy_logger.WriteEntry("ISYInsteon Plug-in initialization complete.");
        }
        /// <summary>
        /// Stops the ISY connection first, then raises the static shutdown flag.
        /// </summary>
        public void ShutdownIO()
        {
            isy_logger.TraceEnter();
            m_isy_info.Stop();
            HSPI.bShutdown = true;
            isy_logger.TraceLeave();
        }
        /// <summary>
        /// Applies host control requests. Each control's device ref is turned into a node through
        /// the device address and its stored "Capability" number, and the value is set on that
        /// capability. If any device has no matching node, the method returns at once and the rest
        /// of the list is not applied.
        /// </summary>
        public void SetIOMulti(List<CAPI.CAPIControl> col_send)
        {
            isy_logger.TraceEnter();
            if (ISYInsteon.expired)
            {
                isy_logger.TraceLeave(" - Expired.");
                return;
            }

            node n;
            DeviceClass dc;
            int capability;
            PlugExtraData.clsPlugExtraData extra;
            foreach (CAPI.CAPIControl ctl in col_send)
            {
                isy_logger.Debug("SetIOMulti set " + ctl.Ref.ToString() + " to value " + ctl.ControlValue.ToString());
                dc = (DeviceClass)ISYInsteon.host.GetDeviceByRef(ctl.Ref);
                extra = dc.get_PlugExtraData_Get(ISYInsteon.host);
                // The capability number is kept in the device's extra data under "Capability". A
                // missing entry gives 0 through Convert.ToInt32.
                capability = Convert.ToInt32(extra.GetNamed("Capability"));
                n = m_isy_info.FindNode(dc.get_Address(ISYInsteon.host));

                if (n.Empty)
                {
                    isy_logger.Warning("ISY device mapping failure: No matching record for ID " + ctl.Ref.ToString());
                    isy_logger.TraceLeave(" - No matching node record found.");
                    return;
                }
                // For a thermostat's mode capability, control value 0 is sent as 8 and 1 as 7;
                // other values pass through unchanged.
                if (n.Category == node.insteon_type_t.TYPE_CLIMATE && capability == (int)node.interface_params_t.PARAM_CLIMATE_TSTAT_MODE)
                {
                    if (ctl.ControlValue == 0)
                        ctl.ControlValue = 8;
                    else if (ctl.ControlValue == 1)
                        ctl.ControlValue = 7;
                }
                n.SetValue(m_isy_info, capability, ctl.ControlValue);
            }
            isy_logger.TraceLeave();
        }
        /// <summary>
        /// Does nothing. When expired, it returns before TraceLeave, so the trace sees an enter
        /// with no matching leave.
        /// </summary>
        public void ButtonPress(string button_name, int dvref)
        {
            isy_logger.TraceEnter();
            if (ISYInsteon.expired)
            {
                return;
            }
            isy_logger.TraceLeave();
        }
        /// <summary>
        /// Returns the current value of the polled device's capability from the cached node state,
        /// or Device_Not_Found when the address matches no node.
        /// </summary>
        public IPlugInAPI.PollResultInfo PollDevice(int dvref)
        {
            IPlugInAPI.PollResultInfo ret;
            ret = new IPlugInAPI.PollResultInfo();

            isy_logger.TraceEnter(" - " + dvref.ToString());

            DeviceClass dc = (DeviceClass)ISYInsteon.host.GetDeviceByRef(dvref);
            PlugExtraData.clsPlugExtraData extra = dc.get_PlugExtraData_Get(ISYInsteon.host);
            int capability = Convert.ToInt32(extra.GetNamed("Capability"));
            node n = m_isy_info.FindNode(dc.get_Address(ISYInsteon.host));
            if (n.Empty)
            {
                ret.Result = IPlugInAPI.enumPollResult.Device_Not_Found;

            }
            else
            {
                ret.Result = IPlugInAPI.enumPollResult.OK;
                ret.Value = n.Value(capability);
            }
            isy_logger.TraceLeave();
        	return ret;
        }
        /// <summary>
        /// The old page interface is not used. Both GenPage and PagePut return empty strings, and
        /// pages are served through GetPagePlugin instead.
        /// </summary>
        public string GenPage(string link)
        {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
            return "";
        }
        public string PagePut(string data)
        {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
            return "";
        }
        /// <summary>
        /// Hands the request to plugin_page, which exists only after InitIO.
        /// </summary>
        public string GetPagePlugin(string page_name, string user, int user_rights, string query)
        {
            isy_logger.TraceEnter("Called with page " + page_name + " (HSPI)");
            string ret = plugin_page.ISYInsteonGetPage(page_name, user, user_rights, query);
            isy_logger.TraceLeave();
            return ret;
        }
        public string PostBackProc(string page_name, string data, string user, int user_rights)
        {
            isy_logger.TraceEnter("Called with page " + page_name);
            string ret = plugin_page.ISYInsteonPostBackProc(page_name,data,user, user_rights);
            isy_logger.TraceLeave();
	        return ret;
        }
        /// <summary>
        /// Handles only CONFIG_CHANGE. Element types 1 and 2 are passed on to
        /// TriggerUtils.TriggerChange on a new background thread, so the host's event call returns
        /// without waiting. Every other event and element type is ignored.
        /// </summary>
        public void HSEvent(Enums.HSEvent event_type, Object[] parms)
        {
            isy_logger.TraceEnter("Called for " + event_type.ToString());

            int el_type;
            int ref_num;
            int dac;
            string args;

            switch (event_type)
            {
                case (Enums.HSEvent.CONFIG_CHANGE):

                    // Reads the element type, reference number, dac value and reason text from
                    // fixed positions in parms: 1, 3, 4 and 5.
                    el_type = (int)parms[1];
                    ref_num = (int)parms[3];
                    dac = (int)parms[4];
                    args = parms[5].ToString();

                    if (el_type == 1 || el_type == 2)
                    {
                        TriggerUtils.TriggerChangeInfo tc = new TriggerUtils.TriggerChangeInfo();
                        tc.type = el_type;
                        tc.ref_num = ref_num;
                        tc.dac = dac;
                        tc.reason = args;
                        Thread thr = new Thread(new ParameterizedThreadStart(TriggerUtils.TriggerChange));
                        thr.IsBackground = true;
                        thr.Name = "ISY Trigger Change Hanndler";
                        thr.Start(tc);
                    }
                    break;
            }
            isy_logger.TraceLeave();
        }
	    public bool RaisesGenericCallbacks() {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
            return true;
	    }
        /// <summary>
        /// Registers the page with the host and adds a menu link. For example, link "_config"
        /// registers IFACE_NAME + INSTANCE_NAME + "_config", titled IFACE_NAME + " Plugin
        /// Configuration". Only "_config" is also registered as the plug-in's config link.
        /// </summary>
        internal static void RegisterISYInsteonWebPage(String name, String link)
        {
            ISYInsteon.host.RegisterPage(ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + link, ISYInsteon.IFACE_NAME, ISYInsteon.INSTANCE_NAME);

            WebPageDesc wpd = new WebPageDesc();
            wpd.link = ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + link;
            wpd.linktext = ISYInsteon.IFACE_NAME + name + ISYInsteon.INSTANCE_NAME;
            wpd.page_title = ISYInsteon.IFACE_NAME + name;
            wpd.plugInName = ISYInsteon.IFACE_NAME;
            wpd.plugInInstance = ISYInsteon.INSTANCE_NAME;
            ISYInsteon.callback.RegisterLink(wpd);
            if (link == "_config")
                ISYInsteon.callback.RegisterConfigLink(wpd);
        }
        /// <summary>
        /// Writes to the host log under the plug-in name. If the host call throws, for instance
        /// before the host is connected, the message goes to the console instead.
        /// </summary>
        internal static void LogOutput(string msg)
        {
            try
            {
                ISYInsteon.host.WriteLog(ISYInsteon.IFACE_NAME, msg);
            }
            catch
            {
                Console.WriteLine(msg);
            }
        }
        /// <summary>
        /// Counts nodes by kind for the status page and rebuilds both static device tables. Devices
        /// are counted per node and per category name, while "Unique Devices" counts distinct base
        /// addresses. GetDeviceTypesList then returns the per-description counts from this pass.
        /// </summary>
        internal static Dictionary<string, int> GetDeviceStats()
        {
            Dictionary<string, int> stats = new Dictionary<string, int>();
            string[] pieces;
            string adr;
            DStatsCount.Clear();
            DStatsType.Clear();
            
            // The fixed categories are added up front so they appear even with a count of zero.
            stats.Add("Scenes", 0);
            stats.Add("Programs", 0);
            stats.Add("Modules", 0);
            stats.Add("Network Resources", 0);
            stats.Add("ISY Devices", 0);
            stats.Add("Variables", 0);

            foreach (node n in m_isy_info.GetNodes())
            {
                switch (n.Category)
                {
                    case (node.insteon_type_t.TYPE_SCENE):
                        stats["Scenes"]++;
                        break;
                    case (node.insteon_type_t.TYPE_PROGRAM):
                        stats["Programs"]++;
                        break;
                    case (node.insteon_type_t.TYPE_NETWORK):
                        stats["Network Resources"]++;
                        break;
                    case (node.insteon_type_t.TYPE_INTEGER_VARIABLE):
                    case (node.insteon_type_t.TYPE_STATE_VARIABLE):
                        stats["Variables"]++;
                        break;
                    case (node.insteon_type_t.TYPE_WEATHER_MOD):
                    case (node.insteon_type_t.TYPE_ENERGY_MOD):
                    case (node.insteon_type_t.TYPE_WEB_MOD):
                    case (node.insteon_type_t.TYPE_FLEX_MOD):
                    case (node.insteon_type_t.TYPE_A10_MOD):
                    case (node.insteon_type_t.TYPE_IRRIGATION_MOD):
                    case (node.insteon_type_t.TYPE_ELK_MOD):
                        stats["Modules"]++;
                        break;
                    default:
                        stats["ISY Devices"]++;
                        // A space-separated address keeps only its first three pieces, joined by
                        // dots. For example, "A B C 2" becomes "A.B.C", so all nodes of one
                        // physical device share a key.
                        if(n.Address.Contains(" "))
                        {
                            pieces = n.Address.Split(' ');
                            adr = pieces[0] + "." + pieces[1] + "." + pieces[2];
                        }
                        else
                            adr = n.Address;
                        if (!DStatsType.ContainsKey(adr))
                            DStatsType.Add(adr, n.DeviceString());
                        // Device categories are also counted under the enum's own name, for
                        // example TYPE_DIMMER.
                        if(stats.ContainsKey(n.Category.ToString()))
                            stats[n.Category.ToString()]+=1;
                        else
                            stats.Add(n.Category.ToString(), 1);
                        break;

                }
            }
            // Each base address was recorded once, so this is the number of distinct physical
            // devices. The loop below then counts those devices per description string.
            stats.Add("Unique Devices", DStatsType.Count);
            foreach (string a in DStatsType.Keys)
            {
                if (DStatsCount.ContainsKey(DStatsType[a]))
                    DStatsCount[DStatsType[a]]++;
                else
                    DStatsCount.Add(DStatsType[a], 1);
            }   
            return stats;
        }
        /// <summary>
        /// Returns the shared table itself, not a copy, filled by the last GetDeviceStats call.
        /// </summary>
        internal static SortedDictionary<string, int> GetDeviceTypesList()
        {
            return DStatsCount;
        }
        /// <summary>
        /// Uses the same GetNodes call as ThermostatStatus and SetThermostat, so thermostat indices
        /// mean the same node in all three.
        /// </summary>
        internal static int ThermostatCount()
        {
            node[] nodes = m_isy_info.GetNodes(node.insteon_type_t.TYPE_CLIMATE, false);
            return nodes.Length;
        }
        /// <summary>
        /// Returns display fields for the thermostat at index th in the climate node list. An
        /// out-of-range index returns placeholder values instead; that placeholder set also has
        /// "setpoint" and "fanMode" keys that the real set lacks.
        /// </summary>
        internal static Dictionary<string, string> ThermostatStatus(int th)
        {
            Dictionary<string, string> status = new Dictionary<string, string>();
            node[] nodes = m_isy_info.GetNodes(node.insteon_type_t.TYPE_CLIMATE, false);
            if (nodes.Length >= 1 && th < nodes.Length)
            {
                string scale;
                thermostat_node tn = (thermostat_node)nodes[th];
                scale = tn.Units;
                try
                {
                    scale.Substring(0,1);
                }
                catch
                {
                }
                status.Add("name", nodes[th].Name);
                status.Add("primary", tn.Primary ? "true" : "false");
                status.Add("temp", tn.ToString((int)thermostat_node.THERMOSTAT_CAP.Temperature));
                status.Add("coolsetpoint", tn.ToString((int)thermostat_node.THERMOSTAT_CAP.CoolSetpoint));
                status.Add("heatsetpoint", tn.ToString((int)thermostat_node.THERMOSTAT_CAP.HeatSetpoint));
                status.Add("humidity", tn.ToString((int)thermostat_node.THERMOSTAT_CAP.Humidity));
                status.Add("mode", tn.ToString((int)thermostat_node.THERMOSTAT_CAP.Mode));
                status.Add("fan", tn.FanModeName);
                status.Add("state", tn.StateName);
                status.Add("units", scale );
            }
            else
            {
                status.Add("name", "Invalid thermostat num");
                status.Add("primary", "false");
                status.Add("temp", "0.0");
                status.Add("setpoint", "0.0");
                status.Add("coolsetpoint", "0.0");
                status.Add("heatsetpoint", "0.0");
                status.Add("humidity", "0.0");
                status.Add("mode", "Off");
                status.Add("fan", "");
                status.Add("fanMode", "");
                status.Add("units", "");
                status.Add("state", "Off");
            }
            return status;
        }
        /// <summary>
        /// Sends only the settings that differ from the node's current values, in the order mode,
        /// fan, cool setpoint, heat setpoint. After each send it waits up to 5 seconds for
        /// CommandCompleteEvent plus a further 500 ms, so commands are not sent back to back. An
        /// index outside the list is only logged.
        /// </summary>
        internal static void SetThermostat(int tstat, int mode, int fan, int coolsp, int heatsp)
        {
            node[] nodes = m_isy_info.GetNodes(node.insteon_type_t.TYPE_CLIMATE, false);
            isy_logger.TraceEnter();
            if (tstat < nodes.Length && tstat >= 0)
            {
                thermostat_node tn = (thermostat_node)nodes[tstat];
                if (tn.Value((int)thermostat_node.THERMOSTAT_CAP.Mode) != mode)
                {
                    m_isy_info.Control(nodes[tstat], "CLIMD", mode.ToString());
                    m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
                    Thread.Sleep(500);
                }
                if (tn.Value((int)thermostat_node.THERMOSTAT_CAP.Fan) != fan)
                {
                    m_isy_info.Control(nodes[tstat], "CLIFS", fan.ToString());
                    m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
                    Thread.Sleep(500);
                }
                if (tn.Value((int)thermostat_node.THERMOSTAT_CAP.CoolSetpoint) != coolsp)
                {
                    m_isy_info.Control(nodes[tstat], "CLISPC", coolsp.ToString());
                    m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
                    Thread.Sleep(500);
                }
                if (tn.Value((int)thermostat_node.THERMOSTAT_CAP.HeatSetpoint) != heatsp)
                {
                    m_isy_info.Control(nodes[tstat], "CLISPH", heatsp.ToString());
                    m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
                    Thread.Sleep(500);
                }
            }
            else
            {
                isy_logger.Error("Attempt to control an invalid thermostat - " + tstat.ToString());
            }
            isy_logger.TraceLeave();
        }
        /// <summary>
        /// Reads only the first weather module node and returns display name to value text for
        /// every reading not marked deprecated. It is empty when no weather module exists.
        /// </summary>
        internal static Dictionary<string, string> WeatherStatus()
        {
            Dictionary<string, string> status = new Dictionary<string, string>();
            Dictionary<int, string> WeaList;
            node[] nodes = m_isy_info.GetNodes(node.insteon_type_t.TYPE_WEATHER_MOD, false);
            if (nodes.Length > 0)
            {
                weather_node wn = (weather_node)nodes[0];
                WeaList = wn.WeatherList();
                foreach (int i in WeaList.Keys)
                {
                    if (!wn.Deprecated(i))
                        status.Add(wn.DisplayName(i), wn.ToString(i));
                }
            }
            return status;
        }
        /// <summary>
        /// Reports prices and channels 1 to 7 from the first energy module's meter. Prices are
        /// divided by 100 and formatted with "#.##", so a base price of 1250 shows as "$12.5". It
        /// is empty when no energy module exists.
        /// </summary>
        internal static Dictionary<string, string> EnergyStatus()
        {
            Dictionary<string, string> status = new Dictionary<string, string>();
            node[] nodes = m_isy_info.GetNodes(node.insteon_type_t.TYPE_ENERGY_MOD, false);
            if (nodes.Length > 0)
            {
                status.Add("Base Price","$" + (nodes[0].ElectricMeter.BasePrice/100.0).ToString("#.##"));
                status.Add("Price", "$" + (nodes[0].ElectricMeter.CurrentPrice / 100.0).ToString("#.##"));
                for (int i = 1; i < 8; i++)
                {

                    status.Add("Channel " + i.ToString(), nodes[0].ElectricMeter.GetUtilization(i).ToString("#.##") + "W, " +
                    nodes[0].ElectricMeter.GetPolarized(i).ToString("#.##") + "W, " +
                    nodes[0].ElectricMeter.GetTotal(i).ToString("#.##") + "kWh, " +
                    nodes[0].ElectricMeter.GetVoltage(i).ToString("#.##") + "V, " +
                    nodes[0].ElectricMeter.GetCurrent(i).ToString("#.##") + "A, ");
                }

            }
            return status;
        }
        /// <summary>
        /// Turns stored option codes into readable text for the status page. Location codes 0 to 4
        /// mean not set, folder, parent folder, parse from name and user-entered text, and unknown
        /// codes read "Unknown". Log level codes 0 to 7 get names, and others read "Invalid". The
        /// current and maximum queue backlogs come from the live connection.
        /// </summary>
        internal static Dictionary<string, string> ConfigurationInfo()
        {
            Dictionary<string, string> status = new Dictionary<string, string>();
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
            switch (cfg.GetOption("Location"))
            {
                case "0":
                    status.Add("HomeSeer Location", "Do Not Set");
                    break;
                case "1":
                    status.Add("HomeSeer Location", "Folder");
                    break;
                case "2":
                    status.Add("HomeSeer Location", "Parent Folder");
                    break;
                case "3":
                    status.Add("HomeSeer Location", "Parse from name");
                    break;
                case "4":
                    status.Add("HomeSeer Location", cfg.GetOption("UserLocation"));
                    break;
                default:
                    status.Add("HomeSeer Location", "Unknown");
                    break;
            }
            switch (cfg.GetOption("Location2"))
            {
                case "0":
                    status.Add("HomeSeer Location2", "Do Not Set");
                    break;
                case "1":
                    status.Add("HomeSeer Location2", "Folder");
                    break;
                case "2":
                    status.Add("HomeSeer Location2", "Parent Folder");
                    break;
                case "3":
                    status.Add("HomeSeer Location2", "Parse from name");
                    break;
                case "4":
                    status.Add("HomeSeer Location2", cfg.GetOption("UserLocation2"));
                    break;
                default:
                    status.Add("HomeSeer Location2", "Unknown");
                    break;
            }
            status.Add("Location Separator", cfg.GetOption("LocationDelimiter"));
            status.Add("Automatically add new devices", cfg.GetOption("AutoAdd"));
            status.Add("Type Descriptions", cfg.GetOption("LongNames"));
            switch (cfg.GetOption("LogLevel"))
            {
                case "0":
                    status.Add("ISY Insteon Plug-in Log Level", "None");
                    break;
                case "1":
                    status.Add("ISY Insteon Plug-in Log Level", "Errors Only");
                    break;
                case "2":
                    status.Add("ISY Insteon Plug-in Log Level", "Warnings and Errors");
                    break;
                case "3":
                    status.Add("ISY Insteon Plug-in Log Level", "Status Updates");
                    break;
                case "4":
                    status.Add("ISY Insteon Plug-in Log Level", "Informational Notices");
                    break;
                case "5":
                    status.Add("ISY Insteon Plug-in Log Level", "Debug Information");
                    break;
                case "6":
                    status.Add("ISY Insteon Plug-in Log Level", "Verbose Debug Information");
                    break;
                case "7":
                    status.Add("ISY Insteon Plug-in Log Level", "All");
                    break;
                default:
                    status.Add("ISY Insteon Plug-in Log Level", "Invalid");
                    break;
            }
            status.Add("Command Queue backlog", m_isy_info.CommandBacklog.ToString());
            status.Add("Max Command Queue backlog", m_isy_info.MaxCommandBacklog.ToString());
            status.Add("Event Queue backlog", m_isy_info.EventBacklog.ToString());
            status.Add("Max Event Queue backlog", m_isy_info.MaxEventBacklog.ToString());
            return status;
        }
        /// <summary>
        /// Returns true once the connection status is CONNECTED_DONE_INIT, that is, after device
        /// validation has finished.
        /// </summary>
        internal bool IsInitializing()
        {
            return (m_isy_info.CurrentConnectionStatus == (int) isy.CONNECTION_STATUS.CONNECTED_DONE_INIT);
        }
        /// <summary>
        /// Only per-device configuration is offered. Bulk configuration and adding devices are not.
        /// </summary>
        public bool SupportsConfigDevice()
        {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
            return true;
        }
	    public bool SupportsConfigDeviceAll() {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
            return false;
	    }
        public bool SupportsAddDevice()
	    {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
		    return false;
	    }
        /// <summary>
        /// Builds the per-device options HTML from the device's saved config. Dimmers, keypads and
        /// relays get the Toggle, Fast On and Fast Off checkboxes. Toggle-only devices such as I/O,
        /// irrigation, X10 and fans get the Toggle box. Scenes get all five boxes plus a member
        /// table. Other categories get an empty string.
        /// </summary>
        public string ConfigDevice(int refid, string user, int user_rights, bool new_device)
        {
            string ret = "";

            isy_logger.TraceEnter();

            DeviceClass dc = (DeviceClass)ISYInsteon.host.GetDeviceByRef(refid);
            PlugExtraData.clsPlugExtraData extra = dc.get_PlugExtraData_Get(ISYInsteon.host);
            int capability = Convert.ToInt32(extra.GetNamed("Capability"));
            ISYDeviceConfig cfg = ISYDeviceConfig.Deseralize((byte[]) extra.GetNamed("Config"));
            node n = m_isy_info.FindNode(dc.get_Address(ISYInsteon.host));
            switch (n.Category)
            {

                case node.insteon_type_t.TYPE_DIMMER:
                case node.insteon_type_t.TYPE_RELAY:
                case node.insteon_type_t.TYPE_KEYPAD:
                case node.insteon_type_t.TYPE_KEYPAD_RELAY:
                case node.insteon_type_t.TYPE_OUTLET_RELAY:
                    ret = CfgDimmer(n, cfg);
                    break;
                case node.insteon_type_t.TYPE_IRRIGATION:
                case node.insteon_type_t.TYPE_IO:
                case node.insteon_type_t.TYPE_EZIO8T:
                case node.insteon_type_t.TYPE_EZO4:
                case node.insteon_type_t.TYPE_EZIO2X4:
                case node.insteon_type_t.TYPE_EZIO8SA:
                case node.insteon_type_t.TYPE_X10:
                case node.insteon_type_t.TYPE_A10:
                case node.insteon_type_t.TYPE_FAN_SWITCH:
                    ret = CfgToggle(n, cfg);
                    break;
                case node.insteon_type_t.TYPE_SCENE:
                    ret = CfgScene(n, cfg);
                    break;
                default:
                    ret = "";
                    break;
            }
            isy_logger.TraceLeave();
            return ret;
        }
        /// <summary>
        /// Applies one checkbox change. The posted "id" names the checkbox, and its own value
        /// "checked" means hide, so that flag becomes false; any other value makes it true. The
        /// config is then stored back in the device's extra data and the device's controls are
        /// rebuilt from it.
        /// </summary>
        public Enums.ConfigDevicePostReturn ConfigDevicePost(int refid, string data, string user, int user_rights)
        {
            isy_logger.TraceEnter();

            DeviceClass dc = (DeviceClass)ISYInsteon.host.GetDeviceByRef(refid);
            PlugExtraData.clsPlugExtraData extra = dc.get_PlugExtraData_Get(ISYInsteon.host);
            int capability = Convert.ToInt32(extra.GetNamed("Capability"));
            ISYDeviceConfig cfg = ISYDeviceConfig.Deseralize((byte[])extra.GetNamed("Config"));
            NameValueCollection parts = HttpUtility.ParseQueryString(data);
            string sid = parts["id"];
            // An id that matches no checkbox leaves the config unchanged, but it is still saved
            // and the controls are still rebuilt.
            switch(sid)
            {
                case "hide_toggle":
                    cfg.toggle = !(parts[sid] == "checked");
                    break;
                case "hide_fast_on":
                    cfg.fast_on = !(parts[sid] == "checked");
                    break;
                case "hide_fast_off":
                    cfg.fast_off = !(parts[sid] == "checked");
                    break;
                case "hide_bright":
                    cfg.bright = !(parts[sid] == "checked");
                    break;
                case "hide_dim":
                    cfg.dim = !(parts[sid] == "checked");
                    break;
            }
            // The old entry is removed before the new bytes are added, so only one "Config" entry
            // stays in the extra data.
            extra.RemoveNamed("Config");
            extra.AddNamed("Config", ISYDeviceConfig.Seralize(cfg));
            dc.set_PlugExtraData_Set(ISYInsteon.host, extra);

            // The device's capability entry in HADeviceInfo is cast to the setup type and asked to
            // rebuild its controls, so the new hide settings take effect.
            node n = m_isy_info.FindNode(dc.get_Address(null));
            ((ISYInsteon.HSDeviceSetup)n.HADeviceInfo[capability]).ControlConfig();
            isy_logger.TraceLeave();
            return Enums.ConfigDevicePostReturn.DoneAndSave;
        }
        /// <summary>
        /// Each box is checked when the matching flag is false, because the boxes say "hide" while
        /// the flags say "show".
        /// </summary>
        private string CfgDimmer(node n, ISYDeviceConfig dev_cfg)
        {
            StringBuilder b = new StringBuilder();

            jqCheckBox h = new jqCheckBox("hide_toggle", "Hide Toggle button in web view", "deviceutility", true, true);
            if (!(dev_cfg.toggle))
                h.@checked = true;
            h.toolTip = "Don't render the Toggle control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            h = new jqCheckBox("hide_fast_on", "Hide Fast On button in web view", "deviceutility", true, true);
            if (!(dev_cfg.fast_on))
                h.@checked = true;
            h.toolTip = "Don't render the Fast On control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            h = new jqCheckBox("hide_fast_off", "Hide Fast Off button in web view", "deviceutility", true, true);
            if (!(dev_cfg.fast_off))
                h.@checked = true;
            h.toolTip = "Don't render the Fast Off control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            return b.ToString();
        }
        private string CfgToggle(node n, ISYDeviceConfig dev_cfg)
        {
            StringBuilder b = new StringBuilder();

            jqCheckBox h = new jqCheckBox("hide_toggle", "Hide Toggle button in web view", "deviceutility", true, true);
            if (!(dev_cfg.toggle))
                h.@checked = true;
            h.toolTip = "Don't render the Toggle control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            return b.ToString();
        }
        /// <summary>
        /// After the five hide boxes, it lists each scene member with its on level and ramp rate.
        /// When GetSceneProfiles returns null, the table holds only its header row.
        /// </summary>
        private string CfgScene(node n, ISYDeviceConfig dev_cfg)
        {
            StringBuilder b = new StringBuilder();

            jqCheckBox h = new jqCheckBox("hide_toggle", "Hide Toggle button in web view", "deviceutility", true, true);
            if (!(dev_cfg.toggle))
                h.@checked = true;
            h.toolTip = "Don't render the Toggle control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            h = new jqCheckBox("hide_fast_on", "Hide Fast On button in web view", "deviceutility", true, true);
            if (!(dev_cfg.fast_on))
                h.@checked = true;
            h.toolTip = "Don't render the Fast On control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            h = new jqCheckBox("hide_fast_off", "Hide Fast Off button in web view", "deviceutility", true, true);
            if (!(dev_cfg.fast_off))
                h.@checked = true;
            h.toolTip = "Don't render the Fast Off control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            h = new jqCheckBox("hide_bright", "Hide Bright button in web view", "deviceutility", true, true);
            if (!(dev_cfg.bright))
                h.@checked = true;
            h.toolTip = "Don't render the Bright control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            h = new jqCheckBox("hide_dim", "Hide Dim button in web view", "deviceutility", true, true);
            if (!(dev_cfg.dim))
                h.@checked = true;
            h.toolTip = "Don't render the Dim control as a button";
            b.Append(h.Build());
            b.Append("<br><br>");
            b.Append("<table>");
            b.Append("<tr><th>Scene Member</th><th>On Level</th><th>Ramp Rate</th></tr>");
            SceneProfile[] profile = m_isy_info.GetSceneProfiles(n.Address, "none");
            if (profile != null)
            {
                foreach (SceneProfile scn in profile)
                {
                    node sn;
                    sn = m_isy_info.FindNode(scn.node);
                    b.Append("<tr><td>" + sn.FullName + "</td>");
                    // The on level is scaled from 0 to 255 into a rounded percentage. For example,
                    // ol 128 gives round(50.2) = 50, so "50%".
                    b.Append("<td>" + Math.Round((scn.ol/255.0)*100, 0).ToString() + "%</td>");
                    b.Append("<td>" + RRtoString((int)scn.rr) + "</td></tr>");
                }
            }
            b.Append("</table>");
            return b.ToString();
        }
        /// <summary>
        /// Turns a ramp-rate code from 0 to 31 into text, with lower codes meaning slower ramps: 0
        /// is "9 minutes" and 31 is "0.1 seconds". Any other code returns an empty string, leaving
        /// an empty table cell.
        /// </summary>
        private string RRtoString(int rr)
        {
            switch(rr)
            {
                case 0:
                    return "9 minutes";
                case 1:
                    return "8 minutes";
                case 2:
                    return "7 minutes";
                case 3:
                    return "6 minutes";
                case 4:
                    return "5 minutes";                    

                case 5:
                    return "4.5 minutes";                    

                case 6:
                    return "4 minutes";                    

                case 7:
                    return "3.5 minutes";                    

                case 8:
                    return "3 minutes";                    

                case 9:
                    return "2.5 minutes";                    

                case 10:
                    return "2 minutes";                    

                case 11:
                    return "1.5 minutes";                    

                case 12:
                    return "1 minute";                    

                case 13:
                    return "47 seconds";                    

                case 14:
                    return "43 seconds";                    

                case 15:
                    return "38.5 seconds";                    

                case 16:
                    return "34 seconds";
                
                case 17:
                    return "32 seconds";
                
                case 18:
                    return "30 seconds";
                
                case 19:
                    return "28 seconds";
                
                case 20:
                    return "26 seconds";
                
                case 21:
                    return "23.5 seconds";
                
                case 22:
                    return "21.5 seconds";
                
                case 23:
                    return "19 seconds";
                
                case 24:
                    return "8.5 seconds";
                
                case 25:
                    return "6.5 seconds";
                
                case 26:
                    return "4.5 seconds";
                
                case 27:
                    return "2 seconds";
                
                case 28:
                    return "0.5 seconds";
                
                case 29:
                    return "0.3 seconds";
                
                case 30:
                    return "0.2 seconds";
                
                case 31:
                    return "0.1 seconds";
                default:
                    return "";
                
            }}
        /// <summary>
        /// Conditions are not supported. get_Condition returns false, set_Condition ignores the
        /// value, and get_HasConditions reports none.
        /// </summary>
        public bool get_Condition(IPlugInAPI.strTrigActInfo trigger_info)
        {
            isy_logger.Trace("Enter");




            isy_logger.Trace("Leave");
            return false;
        }

        public void set_Condition(IPlugInAPI.strTrigActInfo trigger_info, bool value)
        {
            isy_logger.Trace("Enter");




            isy_logger.Trace("Leave");
        }

        public bool get_HasConditions(int trigger_num)
        {
            isy_logger.Trace("Enter - trigger number = " + trigger_num.ToString());


            isy_logger.Trace("Leave");
            return false;
        }

        /// <summary>
        /// Always reports triggers. Their number comes from the ISY_TRIGGERS enum in TriggerCount.
        /// </summary>
        public bool HasTriggers
        {
            get
            {
                return true;
            }
        }

        public int TriggerCount
        {
            get 
            {
                // TRIGGER_NONE (0) is no trigger.
                return Enum.GetNames(typeof(ISYCommon.ISY_TRIGGERS)).Length - 1;
            }
        }

        /// <summary>
        /// Gives display names for the implemented ISY trigger types. The backup, group, link,
        /// fence, property, download and restart types, TRIGGER_NONE and unknown numbers return an
        /// empty name.
        /// </summary>
        public string get_TriggerName(int trigger_num)
        {
            isy_logger.Trace("Enter - trigger number = " + trigger_num.ToString());

            switch (trigger_num)
            {
                case (int)ISYCommon.ISY_TRIGGERS.ISY_DEVICE:
                    isy_logger.Trace("Leave, trigger #" + trigger_num.ToString());
                    return "An ISY Device Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_WEATHER:
                    isy_logger.Trace("Leave, trigger #" + trigger_num.ToString());
                    return "An ISY Weather Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_VARIABLE:
                    isy_logger.Trace("Leave, trigger #" + trigger_num.ToString());
                    return "An ISY Variable Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT:
                    isy_logger.Trace("Leave, Thermostat trigger #" + trigger_num.ToString());
                    return "An ISY Thermostat Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT_MODE:
                    isy_logger.Trace("Leave, Thermostat mode trigger #" + trigger_num.ToString());
                    return "An ISY Thermostat Mode Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_THERMOSTAT_CALL:
                    isy_logger.Trace("Leave, Thermostat call trigger #" + trigger_num.ToString());
                    return "An ISY Thermostat Call Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_PROGRAM:
                    return "An ISY Program Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_ENERGY:
                    return "An ISY Energy Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_X10:
                    return "An ISY X10 Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_IR:
                    return "An ISY IR Message Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_ELK:
                    return "An ISY ELK Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_FLEX:
                    return "An ISY Flex your power event is";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_NTP:
                    return "An ISY Time Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_COMM_ERROR:
                    return "An ISY Communication Error Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_FAN:
                    return "An ISY Fan Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_ALARM:
                    return "An ISY Alarm Event Happens";
                case (int)ISYCommon.ISY_TRIGGERS.ISY_ENERGY_USE:
                    return "An ISY Power Monitor Event Happens";

                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_BACKUP:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_GROUP:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_DEVICELINK:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_FENCE:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_PROPERTY:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_DOWNLOAD:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_RESTART:
                    isy_logger.Trace("Leave, unimplemented trigger #" + trigger_num.ToString());
                    return "";
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_NONE:
                default:
                    isy_logger.Trace("Leave, trigger unsupported");
                    return "";
            }
        }


        /// <summary>
        /// Every trigger reports zero sub-triggers, including energy.
        /// </summary>
        public int get_SubTriggerCount(int trigger_num)
        {
            isy_logger.Trace("Enter - trigger number = " + trigger_num.ToString());

            switch (trigger_num)
            {
                case (int)ISYCommon.ISY_TRIGGERS.ISY_ENERGY:
                    return 0;
            }
            isy_logger.TraceLeave();
            return 0;
        }

        /// <summary>
        /// Only energy has sub-trigger names, for numbers 1 to 4. Everything else returns an empty
        /// string.
        /// </summary>
        public string get_SubTriggerName(int trigger_num, int sub_trigger_num)
        {
            isy_logger.TraceEnter();


            switch (trigger_num)
            {
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_BACKUP:
                case (int)ISYCommon.ISY_TRIGGERS.ISY_PROGRAM:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_GROUP:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_DEVICELINK:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_FENCE:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_PROPERTY:
                case (int)ISYCommon.ISY_TRIGGERS.ISY_WEATHER:
                case (int)ISYCommon.ISY_TRIGGERS.ISY_VARIABLE:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_DOWNLOAD:
                case (int)ISYCommon.ISY_TRIGGERS.TRIGGER_RESTART:
                    break;
                case (int)ISYCommon.ISY_TRIGGERS.ISY_X10:
                case (int)ISYCommon.ISY_TRIGGERS.ISY_IR:
                case (int)ISYCommon.ISY_TRIGGERS.ISY_COMM_ERROR:
                    break;
                case (int)ISYCommon.ISY_TRIGGERS.ISY_ENERGY:
                    switch (sub_trigger_num)
                    {
                        case 1:
                            return "Utilization ?";
                        case 2:
                            return "Polarized Utilization?";
                        case 3:
                            return "Voltage ?";
                        case 4:
                            return "Current ?";
                        default:
                            return "";
                    }
            }
            isy_logger.TraceLeave();
            return "";
        }
        /// <summary>
        /// Each trigger method looks up the cached trigger under "evRef-UID", for example evRef 12
        /// and UID 3 give "12-3". When none is cached, it builds one from the trigger number and
        /// the saved data bytes, then asks the trigger object for its editor HTML.
        /// </summary>
        public string TriggerBuildUI(string u_id, IPlugInAPI.strTrigActInfo trigger_info)
        {
            StringBuilder sb = new StringBuilder();
            ISYTriggers thistrig;
            string trigString = trigger_info.evRef.ToString() + "-" + trigger_info.UID.ToString();

            isy_logger.TraceEnter();

            TriggerData td = ISYTriggers.TriggerFromData(trigger_info.DataIn);
            if (TriggerUtils.TriggerList.ContainsKey(trigString))
            {
                thistrig = TriggerUtils.TriggerList[trigString];
            }
            else
            {
                thistrig = TriggerUtils.NewTrigger((ISYCommon.ISY_TRIGGERS )trigger_info.TANumber, td);
            }

            sb = thistrig.UI(u_id);

            isy_logger.TraceLeave();

            return sb.ToString();
        }
        /// <summary>
        /// Returns the Configured flag of the cached or newly built trigger for this event.
        /// </summary>
        public bool get_TriggerConfigured(IPlugInAPI.strTrigActInfo trigger_info)
        {
            ISYTriggers thistrig;
            string trigString = trigger_info.evRef.ToString() + "-" + trigger_info.UID.ToString();

            isy_logger.TraceEnter();

            TriggerData td = ISYTriggers.TriggerFromData(trigger_info.DataIn);

            if (TriggerUtils.TriggerList.ContainsKey(trigString))
            {
                thistrig = TriggerUtils.TriggerList[trigString];
            }
            else
            {
                // create one
                thistrig = TriggerUtils.NewTrigger((ISYCommon.ISY_TRIGGERS)trigger_info.TANumber, td);
            }


            isy_logger.TraceLeave();


            return thistrig.Configured;
        }
        /// <summary>
        /// Always false: triggers are not reported as referencing any device.
        /// </summary>
        public bool TriggerReferencesDevice(IPlugInAPI.strTrigActInfo trigger_info, int dvref)
        {
            isy_logger.TraceEnter();

            isy_logger.TraceLeave();
            return false;
        }
        /// <summary>
        /// The saved data gets the host's UID before a fallback trigger is built from it. A trigger
        /// already in the cache is used as it is.
        /// </summary>
        public string TriggerFormatUI(IPlugInAPI.strTrigActInfo trigger_info)
        {
            string str = "This is a formatted trigger string";
            ISYTriggers thistrig;
            string trigString = trigger_info.evRef.ToString() + "-" + trigger_info.UID.ToString();

            isy_logger.TraceEnter();
            TriggerData td = ISYTriggers.TriggerFromData(trigger_info.DataIn);
            td.UID = trigger_info.UID;

            if (TriggerUtils.TriggerList.ContainsKey(trigString))
            {
                thistrig = TriggerUtils.TriggerList[trigString];
            }
            else
            {
                thistrig = TriggerUtils.NewTrigger((ISYCommon.ISY_TRIGGERS)trigger_info.TANumber, td);
            }

            str = thistrig.FormatUI();



            isy_logger.TraceLeave();
            return str;
        }

        /// <summary>
        /// Passes the whole post to the trigger, then returns its data re-serialized as the new
        /// stored bytes. An empty post returns the original bytes unchanged.
        /// </summary>
        public IPlugInAPI.strMultiReturn TriggerProcessPostUI(NameValueCollection post_data, IPlugInAPI.strTrigActInfo trigger_info)
        {
            IPlugInAPI.strMultiReturn mr;
            mr = new IPlugInAPI.strMultiReturn();

            ISYTriggers thistrig;
            string trigString = trigger_info.evRef.ToString() + "-" + trigger_info.UID.ToString();

            isy_logger.TraceEnter();

            mr.sResult = "";
            mr.DataOut = trigger_info.DataIn;
            mr.TrigActInfo = trigger_info;

            if (post_data == null || post_data.Count < 1)
            {
                isy_logger.Trace("Leave - no post data");
                return mr;
            }
            isy_logger.Trace("  - action " + trigger_info.TANumber.ToString() + ", " + trigger_info.evRef.ToString());

            TriggerData td = ISYTriggers.TriggerFromData(trigger_info.DataIn);

            if (TriggerUtils.TriggerList.ContainsKey(trigString))
            {
                thistrig = TriggerUtils.TriggerList[trigString];
            }
            else
            {
                thistrig = TriggerUtils.NewTrigger((ISYCommon.ISY_TRIGGERS )trigger_info.TANumber, td );
            }

            thistrig.PostProcess(post_data);

            // DataOut is rebuilt from the trigger object's Data after PostProcess, so any change
            // the trigger made during post processing is what gets saved.
            mr.DataOut = ISYTriggers.DataFromTrigger(thistrig.Data);
            
            isy_logger.TraceLeave();

            return mr;
        }

        /// <summary>
        /// Returns the trigger's CurrentState at the moment the host asks, from the cached trigger
        /// when one exists.
        /// </summary>
        public bool TriggerTrue(IPlugInAPI.strTrigActInfo trigger_info) 
        {
            ISYTriggers thistrig;
            string trigString = trigger_info.evRef.ToString() + "-" + trigger_info.UID.ToString();

            isy_logger.TraceEnter();
            TriggerData td = ISYTriggers.TriggerFromData(trigger_info.DataIn);

            if (TriggerUtils.TriggerList.ContainsKey(trigString))
            {
                thistrig = TriggerUtils.TriggerList[trigString];
            }
            else
            {
                thistrig = TriggerUtils.NewTrigger((ISYCommon.ISY_TRIGGERS)trigger_info.TANumber, td);
            }

            isy_logger.TraceLeave();
            return thistrig.CurrentState;
        }
        
    }
}
