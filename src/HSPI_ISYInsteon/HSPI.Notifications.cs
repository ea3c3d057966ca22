/*
 * Bridges HomeSeer devices and ISY nodes in both directions. ButtonPressEx turns a HomeSeer button
 * label into an ISY command and sends it through m_isy_info.Control. ISYNotification takes node
 * updates and writes them back into HomeSeer value, status and string, using UpdateHSRecord for
 * on/off style nodes. ISYConfigChange handles node rename, add and delete, and ValidateTriggers
 * rewrites stored event strings into the current format. ISYTriggerEvent evaluates numeric trigger
 * conditions before handing triggers to HomeSeer. ButtonPressEx and ISYNotification share
 * scene_device_activated, and they pair DeviceEventWait with DeviceEventSet on the same
 * node-address and hc+dc keys.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Scheduler;
using Scheduler.Classes;
using ISYCommon;

namespace HSPI_ISYINSTEON
{
    public partial class HSPI : MarshalByRefObject
    {
        /// <summary>
        /// Every HomeSeer button press for a mapped device goes through here. The label selects cmd
        /// and parm, and most on/off/dim labels set the HomeSeer status first so the display
        /// changes before the ISY answers: 2 for on, 3 for off, 4 for a level in between. Program
        /// and network-resource labels act directly and leave cmd empty, so Control is skipped. An
        /// unsupported label is logged and the method returns without sending anything.
        /// </summary>
        public void ButtonPressEx(string button_name, DeviceClass dv) //every single device pass through here
        {
      
            // An empty cmd after the switch means nothing goes to Control; the If, Then, Else and
            // Run cases depend on this.
            string cmd="";
            string parm="";
            ISYCommon.node found = null;
            int saved_status;
            // True by default, so the method blocks in DeviceEventWait after sending. Bright and
            // Dim set it false so repeated steps return at once.
            bool wait = true;

            ISYCommon.isy_logger.WriteEntry(DEBUG, "In ButtonPressEx " + button_name + " pressed.");
            //
            // Scan the Insteon device list for the node
            //
            if (dv != null)
            {
                // The node is looked up by HomeSeer device ref. Its Name is checked next to tell a
                // mapped node, which has a non-empty name, from an unmapped one.
                found = m_isy_info.FindNodeByID(dv.@ref);

                if (found.Name != "")
                {
                    //
                    // Retrieve Device Status and clear general purpose flags in misc.
                    //
                    saved_status = dv.misc;

                    // Bits 14 and 15 (mask 0xC000) are cleared while the statuses below are set.
                    // saved_status holds the whole misc value so it can be written back after the
                    // switch.
                    dv.misc &= ~0xC000;  //  Clear general purpose flags. XPL_EVENT and XPL_WAIT

                    switch (button_name)
                    {
                        case "On":
                            //
                            // State + Command
                            //
                            if (found.Category == node.insteon_type_t.TYPE_CLIMATE)
                            {
                                // A climate node turns "On" into a fan-state command with
                                // parameter 7, not DON. The "Fan State" and "Auto" labels send the
                                // same command with 8.
                                cmd = "CLIFS";
                                parm = "7";
                            }
                            else
                            {
                                cmd = "DON";
                                parm = "";
                                //
                                // We can update the status here with the expected results
                                // in the case of KeyPadLCS and Switches, the events will push state changes
                                // into homeseer. This will close any race conditions.
                                //
                                if (hs.DeviceStatus(dv.hc + dv.dc) != 2)
                                {
                                    isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 2.");
                                    hs.SetDeviceStatus(dv.hc + dv.dc, 2);
                                }
                            }

                            break;

                        // Each status write is guarded by a comparison, so a device already at the
                        // target status gets no extra SetDeviceStatus call.
                        case "Off":
                            //
                            // State + Command
                            //
                            cmd = "DOF";
                            parm = "";

                            if (hs.DeviceStatus(dv.hc + dv.dc) != 3)
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 3.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 3);
                            }

                            break;

                        case "Fast On":
                            //
                            // State + Command
                            //
                            cmd = "DFON";
                            parm = "";

                            if (hs.DeviceStatus(dv.hc + dv.dc) != 2)
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 2.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 2);
                            }
                            break;

                        case "Fast Off":
                            //
                            // State + Command
                            //
                            cmd = "DFOF";
                            parm = "";

                            if (hs.DeviceStatus(dv.hc + dv.dc) != 3)
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 3.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 3);
                            }
                            break;

                        case "Bright":
                            //
                            // State + Command
                            //
                            cmd = "BRT";
                            parm = "";
                            // The device returns without waiting for an event and is marked 4, the
                            // same code ISYNotification uses for in-between levels. The node's ID
                            // 0 is stored in scene_device_activated. The next value change that
                            // reaches UpdateHSRecord passes its level to SetSceneValue and resets
                            // the field to 0.
                            wait = false;
                            if (hs.DeviceStatus(dv.hc + dv.dc) != 4)
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 4.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 4);
                            }
                            //
                            // This really only works for dimmers and switches, but we know the device address
                            // and can use that to update the scene field after the device actually moves.
                            //
                            scene_device_activated = found.GetID(0);
                            break;

                        case "Dim":
                            //
                            // State + Command
                            //
                            cmd = "DIM";
                            parm = "";
                            // Same handling as Bright: no wait, status 4, and the node ID recorded
                            // for the scene update.
                            wait = false;
                            if (hs.DeviceStatus(dv.hc + dv.dc) != 4)
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 4.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 4);
                            }
                            //
                            // This really only works for dimmers and switches, but we know the device address
                            // and can use that to update the scene field after the device actually moves.
                            //
                            scene_device_activated = found.GetID(0);
                            break;

                        // The direction comes from HomeSeer's current status, not from the ISY.
                        // Any status other than 2, including 3 or a dimmed 4, becomes DON with
                        // status 2. Status 2 becomes DOF with status 3. For example, a dimmed
                        // device at status 4 toggles to on.
                        case "Toggle":
                            //
                            // State + Command
                            //
                            if (hs.DeviceStatus(dv.hc + dv.dc) != 2)
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 2.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 2);
                                cmd = "DON";
                            }
                            else
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to 3.");
                                hs.SetDeviceStatus(dv.hc + dv.dc, 3);
                                cmd = "DOF";
                            }
                            parm = "";
                            break;

                        case "Fade Start":
                            // Manual fade start and stop leave the HomeSeer status alone. The
                            // resulting level arrives later through ISYNotification.
                            cmd = "BMAN";
                            parm = "";
                            break;

                        case "Fade Stop":
                            cmd = "SMAN";
                            parm = "";
                            break;

                        case "Up":
                            //
                            // State + Command
                            //
                            cmd = "BRT";
                            parm = "";
                            break;

                        case "Down":
                            //
                            // State + Command
                            //
                            cmd = "DIM";
                            parm = "";
                            break;

                        case "Setpoint +":
                            //
                            // State + Command
                            //
                            cmd = "BRT";
                            parm = "";
                            break;

                        case "Setpoint -":
                            //
                            // State + Command
                            //
                            cmd = "DIM";
                            parm = "";
                            break;

                        case "Setpoint":
                            // The setpoint, mode and humidity commands are sent with an empty
                            // parm. Any value would come from Control or from the node itself.
                            cmd = "CLISP";
                            parm = "";
                            break;

                        case "Heat Setpoint":
                            cmd = "CLISPH";
                            parm = "";
                            break;

                        case "Cool Setpoint":
                            cmd = "CLISPC";
                            parm = "";
                            break;

                        case "Fan State":
                        case "Auto":
                            cmd = "CLIFS";
                            parm = "8";
                            break;

                        case "Thermostate Mode":
                            cmd = "CLIMD";
                            parm = "";
                            break;

                        case "Humidity":
                            cmd = "CLIHUM";
                            parm = "";
                            break;

                        case "If":
                            //
                            // Only makes sense for programs
                            //
                            isy_logger.WriteEntry(NOTICE, "running program if clause.");
                            // The program clauses are run straight through D2DCommand. Clearing
                            // cmd afterwards keeps the generic Control call and its wait from
                            // running as well.
                            m_isy_info.D2DCommand(found, "runif");

                            cmd = "";
                            parm = "";
                            break;

                        case "Then":

                            //
                            // Only makes sense for programs
                            //
                            isy_logger.WriteEntry(NOTICE, "running program then clause.");
                            m_isy_info.D2DCommand(found, "runthen");

                            cmd = "";
                            parm = "";
                            break;

                        case "Else":
                            //
                            // Only makes sense for programs
                            //
                            isy_logger.WriteEntry(NOTICE, "running program else clause.");
                            m_isy_info.D2DCommand(found, "runelse");

                            cmd = "";
                            parm = "";
                            break;

                        case "Run":
                            isy_logger.WriteEntry(NOTICE, "activating network resource.");


                            //
                            // Only makes sense for Network Resources
                            // and REST can really only handle numbers
                            // right now...
                            //
                            var value = found.Address.Substring(3);
                            m_isy_info.RESTActivateNetworkResource(value);

                            cmd = "";
                            parm = "";
                            // After activation, the HomeSeer device is set to value 1 with the
                            // string "Available". cmd stays empty, so no further ISY command
                            // follows.
                            SetDeviceWrapper(dv.hc + dv.dc, 1, CA_THERM);
                            hs.SetDeviceString(dv.hc + dv.dc, "Available", true);
                            break;

                        case "Reset":
                            isy_logger.WriteEntry(NOTICE, "Reset device.");
                            // Reset and Query go out as plain commands and leave the HomeSeer
                            // status unchanged.
                            cmd = "RESET";
                            parm = "";
                            break;

                        case "Query":
                            isy_logger.WriteEntry(NOTICE, "Query device.");
                            cmd = "QUERY";
                            parm = "";
                            break;

                        case "High":
                            isy_logger.WriteEntry(NOTICE, "FanLinc speed high.");
                            // The fan speeds are sent as DON with a level parameter: 255 for high,
                            // 191 for medium and 63 for low.
                            cmd = "DON";
                            parm = "255";
                            break;

                        case "Med":
                            isy_logger.WriteEntry(NOTICE, "FanLinc speed medium.");
                            cmd = "DON";
                            parm = "191";
                            break;

                        case "Low":
                            isy_logger.WriteEntry(NOTICE, "FanLinc speed low.");
                            cmd = "DON";
                            parm = "63";
                            break;

                        case "Lock":
                            // Lock and Unlock use the same command, with parameter 1 or 0.
                            cmd = "SECMD";
                            parm = "1";
                            break;

                        case "Unlock":
                            cmd = "SECMD";
                            parm = "0";
                            break;

                        default:
                            // An unsupported label is logged as a warning and ends the call before
                            // anything is sent.
                            isy_logger.WriteEntry(WARNING, "ISY ButtonPress button <" + button_name + "> is not supported.");
                            return;
                    }
                    //
                    // Restore the original misc flags...
                    //
                    dv.misc = saved_status;
                    // Added this control to prevent sending control commands to Insteon Scenes.
                    // - There are only three valid commands to send to an Insteon scene DON, DOF, QUERY
                    // - Added IF,THEN,ELSE, and RUN commands to this short-list.
                    if (cmd!="")
                    {
                        // For program nodes, DON and DOF are rewritten to RunThen and runElse, so
                        // On, Off and Toggle run the program's Then or Else clause. Other commands
                        // pass through unchanged.
                        if (found.Category == node.insteon_type_t.TYPE_PROGRAM)
                        {
                            if (cmd == "DON")
                            {
                                cmd = "RunThen";
                            }
                            else if (cmd == "DOF")
                            {
                                cmd = "runElse";
                            }
                        }

                        //
                        // This is where we action changes to the devices
                        //
                        try
                        {
                            // All three arguments are passed by ref, so Control may replace them.
                            // The wait that follows uses found.Address as it stands after the
                            // call.
                            m_isy_info.Control(ref found, ref cmd, ref parm);

                            if (wait)
                            {
                                // Keyed by node address and hc+dc, the same pair ISYNotification
                                // gives DeviceEventSet once the resulting update has been written.
                                DeviceEventWait(found.Address, dv.hc + dv.dc);
                            }
                        }
                        catch
                        {
                            // Any exception from Control or the wait is logged and swallowed, so
                            // the button press does not raise an error to its caller.
                            isy_logger.WriteEntry(ERROR, "ISY control general failure.");
                        }
                    }

                }
                else
                {
                    // Reached when the node found for dv.@ref has an empty Name.
                    isy_logger.WriteEntry(ERROR, "ISY device mapping failure for " + dv.dc + "(" + dv.@ref + ")");
                }
            }
            else
            {
                // A null device is only logged; no lookup or command is attempted.
                isy_logger.WriteEntry(ERROR, "ISY ButtonPress function called with null device.");
            }

        }

        /// <summary>
        /// Writes a level and a status into the HomeSeer device, each only where it differs from
        /// the current value. When the level changes, the status is written first and the value
        /// second, through SetDeviceWrapper with 0x80. When the level is the same, only the status
        /// is checked. For example, a device at value 50 with status 4 that receives level 100 and
        /// status 2 gets status 2, then value 100.
        /// </summary>
        private void UpdateHSRecord(DeviceClass dv, updateEventArgs e, int level, int dstatus)
        {
            int val = 0;
            int stat = 0;
            string str = "";

            // The current value, status and string are read once, and the comparisons below work
            // from these copies.
            val = hs.DeviceValue(dv.hc + dv.dc);
            stat = hs.DeviceStatus(dv.hc + dv.dc);
            str = hs.DeviceString(dv.hc + dv.dc);

            if (val != level)
            {
                isy_logger.WriteEntry(DEBUG1, "  Setting " + e.Node.Name + " DeviceValue from " + val + " to " + level);

                if (stat != dstatus)
                {
                    isy_logger.WriteEntry(DEBUG1, "  Setting " + e.Node.Name + " DeviceStatus from " + stat + " to " + dstatus + ".");
                    hs.SetDeviceStatus(dv.hc + dv.dc, dstatus);
                }

                SetDeviceWrapper(dv.hc + dv.dc, level, 0x80);
                // Non-zero only after a Bright or Dim press. The first value change that reaches
                // this point passes its level to that scene, and the reset to 0 makes the update
                // happen once per press.
                if (scene_device_activated != 0)
                {
                    SetSceneValue(scene_device_activated, level);
                    scene_device_activated = 0;
                }

            }
            else
            {
                // With an unchanged level, only a status difference is written. For example, a
                // node reporting the same 0 level as before but a new off status of 3 only gets
                // its status set.
                if (stat != dstatus)
                {
                    isy_logger.WriteEntry(DEBUG1, "  DeviceStatus from " + hs.DeviceStatus(dv.hc + dv.dc) + " to " + dstatus + ".");
                    hs.SetDeviceStatus(dv.hc + dv.dc, dstatus);
                }
            }
        }

        /// <summary>
        /// Every ISY node update arrives here. The node and capability give a HomeSeer device ref
        /// through GetID; a negative ID or a disabled node is only logged. The node's category
        /// picks the value source, the second argument to SetDeviceWrapper (48, 32, 64, 80, 96, 128
        /// or 112) and the device string. Access, security and the default case go through
        /// UpdateHSRecord with status codes instead. The misc flags are restored afterwards and
        /// DeviceEventSet is signalled.
        /// </summary>
        private void ISYNotification(object sender, updateEventArgs e) //All events go here
        {
            int stored_misc = 0;
            int val = 0;
            int imp;
            int dstatus = 255;
            int dt = 0;
            DeviceClass dv;

            // The ID depends on both node and capability, so each capability of a multi-capability
            // node can map to its own HomeSeer device. A negative value means the pair is not
            // mapped.
            imp = e.Node.GetID(e.NodeCapability);  //Could be hc/dc or something else. we use this to find the ref

            if (imp >= 0 && e.Node.Enabled == true)
            {
                dv = hs.GetDeviceByRef(imp);  //get a ton of info out.

                if (dv != null)
                {
                    //
                    // Save general purpose flags, if any...
                    //
                    stored_misc = dv.misc & 0xC000;
                    // Only bits 14 and 15 are kept aside, and the OR after the switch puts them
                    // back. For example, misc 0xC005 is stored as 0xC000, cleared to 0x0005 for
                    // the updates, and restored to 0xC005.
                    dv.misc &= ~0xC000;    // Clear general purpose flags. XPL_EVENT and XPL_WAIT

                    switch (e.Node.Category)
                    {
                            //
                            // Climate Control Systems
                            //
                        case node.insteon_type_t.TYPE_CLIMATE:
                            // A climate capability takes its numeric value from Value and its text
                            // from the node's ToString for that same capability.
                            val = e.Node.Value(e.NodeCapability);
                            isy_logger.WriteEntry(DEBUG1, "Update " + DeviceFullName(dv) + " to " + val.ToString());
                            SetDeviceWrapper(dv.hc + dv.dc, val, 48);
                            hs.SetDeviceString(dv.hc + dv.dc, e.Node.ToString(e.NodeCapability), true);
                            break;
                            //
                            // Programs
                            //
                        case node.insteon_type_t.TYPE_PROGRAM:
                            // An empty program status skips the update completely. A non-numeric
                            // status is treated as 0, and the value is written only when it
                            // differs from HomeSeer's current value.
                            if (e.Node.GetStatus(e.NodeCapability) != "")
                            {
                                try
                                {
                                    val = Int32.Parse(e.Node.GetStatus(e.NodeCapability));
                                }
                                catch
                                {
                                    val = 0;
                                }
                                isy_logger.WriteEntry(NOTICE, "Update " + DeviceFullName(dv) + " to " + e.Node.ToString());


                                if (hs.DeviceValue(dv.hc + dv.dc) != val)
                                {
                                    isy_logger.WriteEntry(DEBUG1, "  Setting Program Status from " + hs.DeviceValue(dv.hc + dv.dc) + " to " + val + ".");
                                    SetDeviceWrapper(dv.hc + dv.dc, val, 32);
                                }
                            }
                            break;
                            //
                            // Weather
                            //
                        case node.insteon_type_t.TYPE_WEATHER_MOD:
                            isy_logger.WriteEntry(DEBUG1, "A Weather value was updated.");
                            // The int cast drops any fraction for the device value. The device
                            // string keeps the full temperature followed by its unit, so a reading
                            // of 21.7 gives value 21 and a string starting "21.7".
                            SetDeviceWrapper(dv.hc + dv.dc, (int)e.Node.Weather.Temperature, 64);
                            hs.SetDeviceString(dv.hc + dv.dc, e.Node.Weather.Temperature + e.Node.Weather.TemperatureUnit, true);
                            break;
                            //
                            // Energy Monitor
                            //
                        case node.insteon_type_t.TYPE_ENERGY_MOD:
                            isy_logger.WriteEntry(DEBUG1, "A Energy Monitor value was updated.");
                            // The meter total is handled the same way: truncated for the value,
                            // and shown in full with a "W" suffix in the string.
                            SetDeviceWrapper(dv.hc + dv.dc, (int)e.Node.ElectricMeter.Total, 80);
                            hs.SetDeviceString(dv.hc + dv.dc, e.Node.ElectricMeter.Total.ToString() + "W", true);
                            break;
                        //
                        // Flex Your Power
                        //
                        case node.insteon_type_t.TYPE_FLEX_MOD:
                            // The raw status text, not a formatted value, becomes the device
                            // string for this category.
                            val = e.Node.Value(e.NodeCapability);
                            isy_logger.WriteEntry(DEBUG1, "Flex Your Power Event Received.");
                            isy_logger.WriteEntry(DEBUG1, "    value -> " + val.ToString());
                            isy_logger.WriteEntry(DEBUG1, "    status-> " + e.Node.GetStatus(e.NodeCapability));
                            SetDeviceWrapper(dv.hc + dv.dc, val, 96);
                            hs.SetDeviceString(dv.hc + dv.dc, e.Node.GetStatus(e.NodeCapability), true);
                            break;
                        //
                        // Integer and State Variables
                        //
                        case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
                        case node.insteon_type_t.TYPE_STATE_VARIABLE:
                            // Integer and state variables share one path. Both take their value
                            // and string from the capability that raised the event.
                            val = e.Node.Value(e.NodeCapability);
                            SetDeviceWrapper(dv.hc + dv.dc, val, 128);
                            hs.SetDeviceString(dv.hc + dv.dc, e.Node.ToString(e.NodeCapability), true);
                            break;
                        //
                        // iMeter Solo
                        //
                        case node.insteon_type_t.TYPE_IMETER_SOLO:
                            val = e.Node.Value(e.NodeCapability);
                            SetDeviceWrapper(dv.hc + dv.dc, val, 112);
                            hs.SetDeviceString(dv.hc + dv.dc, e.Node.ToString(e.NodeCapability), true);
                            break;
                        //
                        // Access Control Devices (4 node capability)
                        // (Yale Module / Dual Gang Wall Module)
                        // and 
                        // Security Modules (Windoor / Motion)
                        //
                        case node.insteon_type_t.TYPE_ACCESS_CONTROL:
                        case node.insteon_type_t.TYPE_SECURITY:
                            // The level always comes from capability 0, whatever NodeCapability
                            // is. Status "0" maps to off (3) and any other text maps to on (2);
                            // there is no in-between code for these categories.
                            dt = e.Node.NormalizedValue(0);
                            isy_logger.WriteEntry(DEBUG1, "Update " + DeviceFullName(dv) + " to " + e.Node.Status + " (" + dt + ")");
                            if (e.Node.Status == "0")
                            {
                                dstatus = 3;
                            }
                            else
                            {
                                dstatus = 2;
                            }
                            UpdateHSRecord(dv, e, dt, dstatus);
                            break;
                        //
                        // Insteon Scene
                        // Fan Control
                        // Single Gang
                        // Double Gang
                        // Triple Gang
                        // Quad Gang
                        // Hexa Gang
                        //
                        default:
                            // Nodes with more than one capability that land in the default case
                            // are logged as a warning. They are still processed, using capability
                            // 0 for the level.
                            if (e.Node.Capabilities > 1)
                            {
                                isy_logger.WriteEntry("*WARNING* " + DeviceFullName(dv) + " is not being handled correctly by notification function.");
                                isy_logger.WriteEntry("            Trying to set status for capability " + e.NodeCapability.ToString());
                            }
                            dt = e.Node.NormalizedValue(0);
                            isy_logger.WriteEntry(DEBUG1, "Update " + DeviceFullName(dv) + " to " + e.Node.Status + " (" + dt + "[%])");
                            // Status "0" maps to 3, "255" to 2, and anything else to 4. For
                            // example, "128" gives status 4, with dt holding the normalized level
                            // from capability 0.
                            if (e.Node.Status == "0")
                            {
                                dstatus = 3;
                            }
                            else if (e.Node.Status == "255")
                            {
                                dstatus = 2;
                            }
                            else
                            {
                                //
                                // Intermediate Value of Device
                                //
                                dstatus = 4;
                            }
                            UpdateHSRecord(dv, e, dt, dstatus);
                            break;
                    }
                    //
                    // Restore general purpose flags, if any...
                    //
                    dv.misc |= stored_misc;
                    // Runs after the misc flags are restored, with the same address and hc+dc pair
                    // that ButtonPressEx waits on.
                    DeviceEventSet(e.NodeAddress, dv.hc + dv.dc);
                }
                else
                {
                    // GetID gave a ref, but HomeSeer has no device under it.
                    isy_logger.WriteEntry(WARNING, "ISY Message: invalid device reference for " + e.NodeAddress);
                }
            }
            else
            {
                isy_logger.WriteEntry(DEBUG, "ISY Message: " + e.NodeName + " not (yet) mapped to HomeSeer device.");
            }
        }

        /// <summary>
        /// Applies ISY configuration changes to HomeSeer devices, for enabled nodes only. The
        /// location settings are read first because both rename and add pass the delimiter on. A
        /// rename reconfigures the existing device through setup_device. An add creates a device on
        /// an unused hc from hc_list, only when AutoAddToHomeSeer is on. A delete removes the
        /// device by ref, and any other reason is logged.
        /// </summary>
        private void ISYConfigChange(object sender, updateEventArgs e) //Getting some config change events being mapped to devices
        {
            string delim = "";

            if (e.Node.Enabled == true)
            {
                //
                // Read device parsing parameters from ISY_SETTINGS.INI file
                //
                string location_parse = hs.GetINISetting("isy settings", "location_parsing", "-", "isy_settings.ini");
                // The default "-" also passes this check, but only a setting of exactly "1" reads
                // a delimiter. Any other value leaves delim empty.
                if (location_parse != "")
                {
                    if (location_parse == "1")
                    {
                        delim = hs.GetINISetting("isy settings", "location_delimiter", "", "isy_settings.ini");
                    }
                }

                if (e.Reason == "rename")
                {

                    // A rename changes only the existing device; when no HomeSeer device maps to
                    // the node, nothing is done.
                    DeviceClass dv = hs.GetDeviceByRef(e.Node.GetID(e.NodeCapability));
                    if (dv != null)
                    {

                        setup_device(ref dv, e.Node, e.NodeCapability, delim, false);
                    }
                }
                else if (e.Reason == "add")
                {
                    //Auto Add option.
                    if (AutoAddToHomeSeer)
                    {
                        isy_logger.WriteEntry(NOTICE, "ISYConfigChange: Adding " + e.NodeAddress);
                        create_device(e.Node, e.NodeCapability, delim, HSPI.hc_list.Unused());
                        // The thermostat page is registered again only after a climate node is
                        // added.
                        if (e.Node.Category == node.insteon_type_t.TYPE_CLIMATE)
                        {
                            RegisterThermostatPage();
                        }
                    }
                    else
                    {
                        isy_logger.WriteEntry(NOTICE, "ISYConfigChange: " + e.NodeAddress + " Auto Add off, not added.");
                    }
                }
                else if (e.Reason == "delete")
                {
                    isy_logger.WriteEntry(NOTICE, "ISYConfigChange: Deleting " + e.NodeAddress);
                    // The delete uses the node's mapped ref. A node whose GetID result no longer
                    // matches a device leaves HomeSeer unchanged apart from the log line.
                    hs.DeleteDevice(e.Node.GetID(e.NodeCapability));
                }
                else
                {
                    isy_logger.WriteEntry(WARNING, "ISY Message: configuration change request " + e.Reason + " ignored.");
                }
            }

        }


        /// <summary>
        /// Walks every HomeSeer event once and rewrites stored plugin strings in place. A trigger
        /// whose type name is not recognized is retried with its trailing 's' characters trimmed.
        /// Program trigger addresses, program action addresses and program condition device
        /// addresses that lack a leading "P" get one added. Trigger and action fields are separated
        /// by character code 2, and condition strings by '&amp;' and '='.
        /// </summary>
        private void ValidateTriggers()
        {
            string[] tmp, tmp1;
            int idx;

            ISYCommon.isy_logger.WriteEntry(NOTICE, "Verify trigger configuration.");

            Scheduler.clsEventEnumeration events = (Scheduler.clsEventEnumeration)hs.GetEventEnumerator();
            while (!events.Finished)
            {
                EventClass eee = events.GetNext();

                if (eee.pi_trigger != "") //if has an ISY trigger
                {
                    ISYCommon.isy_logger.WriteEntry(DEBUG, "-> trigger string:  " + eee.pi_trigger);
                    // Field 0 is the plugin name, field 1 the trigger type name and field 2 the
                    // address.
                    tmp = eee.pi_trigger.Split(Convert.ToChar(2));
                    if (tmp[0] == "ISY Insteon")
                    {
                        if (ISYCommon.triggerEventArgs.TriggerType(tmp[1]) == ISYCommon.ISY_TRIGGERS.ISY_UNKNOWN)
                        {
                            //Try removing an "s" for network resource trigger types
                            tmp[1] = tmp[1].TrimEnd('s');
                            // TrimEnd strips every trailing 's', not just one. The string is
                            // rebuilt only if the trimmed name is then recognized; otherwise the
                            // stored trigger stays as it was and only a warning is logged.
                            if (ISYCommon.triggerEventArgs.TriggerType(tmp[1]) == ISYCommon.ISY_TRIGGERS.ISY_UNKNOWN)
                            {
                                ISYCommon.isy_logger.WriteEntry(WARNING, "Trigger " + tmp[1] + " " + tmp[2] + " is unknown.");
                            }
                            else
                            {
                                ISYCommon.isy_logger.WriteEntry(DEBUG, "Fixing Trigger " + tmp[1] + " " + tmp[2]);
                                // The loop joins the fields with '\x0002', the same separator used
                                // for splitting, so the field count and order are preserved and
                                // only the changed field differs.
                                eee.pi_trigger = tmp[0];
                                for (idx = 1; idx < tmp.Length; idx++)
                                {
                                    eee.pi_trigger = (string)eee.pi_trigger + '\x0002' + tmp[idx];
                                }
                            }
                        }
                        else if (ISYCommon.triggerEventArgs.TriggerType(tmp[1]) == ISYCommon.ISY_TRIGGERS.ISY_PROGRAM)
                        {
                            //Add P prefix for unconverted program address 
                            if (!tmp[2].StartsWith("P"))
                            {
                                ISYCommon.isy_logger.WriteEntry("Trigger " + tmp[1] + " " + tmp[2] + " will be automatically fixed.");
                                // For example, address "12" becomes "P12". Addresses already
                                // starting with "P" are skipped, so running this again changes
                                // nothing.
                                tmp[2] = "P" + tmp[2];
                                eee.pi_trigger = tmp[0];
                                for (idx = 1; idx < tmp.Length; idx++)
                                {
                                    eee.pi_trigger = (string)eee.pi_trigger + '\x0002' + tmp[idx];
                                }
                                ISYCommon.isy_logger.WriteEntry(DEBUG, " -> " + eee.pi_trigger);
                            }
                        }
                    }
                }

                // Actions are checked for every event, including events with no ISY trigger.
                foreach (EventActionClass eac in eee.actions)
                {
                    if (eac.action_type == (Scheduler.Classes.action_type_value)ENUM_ISY_PI_MODE.ISY_PROGRAM)
                    {
                        tmp = eac.pi_actions.Split(Convert.ToChar(2));
                        // Only program actions whose plugin field is "ISY Insteon" and whose field
                        // 1 is "-" are rewritten. Their address is in field 3.
                        if ((tmp[0] == "ISY Insteon") && (tmp[1] == "-"))                  //tmp[0] is plugin name
                        {
                            if (!tmp[3].StartsWith("P"))  //tmp[3] is address
                            {
                                ISYCommon.isy_logger.WriteEntry("-> Fix action " + eac.pi_actions);
                                tmp[3] = "P" + tmp[3];

                                eac.pi_actions = tmp[0];
                                for (idx = 1; idx < tmp.Length; idx++)
                                {
                                    eac.pi_actions = eac.pi_actions + '\x0002' + tmp[idx];
                                }
                                ISYCommon.isy_logger.WriteEntry(DEBUG, " -> Fixed action " + eac.pi_actions);
                            }
                        }
                    }
                }

                foreach (Scheduler.Classes.EventConditionClass ec in (ArrayList)eee.ev_conditions)
                {
                    if (ec.plugin.Contains("ISY Program Conditions"))
                    {
                        // The part after the first '=' in the second '&'-separated field is taken
                        // as the address. That field is rewritten as "device=P" plus the address,
                        // so "x&device=12&y" becomes "x&device=P12&y".
                        tmp = ec.Save_String.Split('&');
                        tmp1 = tmp[1].Split('=');
                        string address = tmp1[1];
                        if (!address.StartsWith("P"))
                        {
                            ISYCommon.isy_logger.WriteEntry("-> Fix condition " + ec.Save_String);
                            tmp[1] = "device=P" + address;
                            ec.Save_String = tmp[0];
                            for (idx = 1; idx < tmp.Length; idx++)
                            {
                                ec.Save_String = ec.Save_String + "&" + tmp[idx];
                            }
                            ISYCommon.isy_logger.WriteEntry(DEBUG, " -> Fixed condition " + ec.Save_String);
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Builds the trigger string for the event and hands it to HomeSeer. For weather, energy,
        /// energy-use and variable events, it first fetches the configured triggers that match
        /// through PreCheckTrigger and compares the new value in e.Data with each one's threshold.
        /// The first trigger whose condition holds is fired with its own stored string, and the
        /// method returns. Otherwise control falls through to the final CheckTrigger.
        /// </summary>
        void ISYTriggerEvent(object sender, ISYCommon.triggerEventArgs e)
        {
            string[] str; string[] ctl;
            double val, trg;
            string cmp, value;
            int trg_idx = 0;
            // Character code 2 separates trigger fields, the same separator ValidateTriggers
            // splits on.
            char separator = Convert.ToChar(2);

            //
            // This is the entire trigger string shoved into a varible called trg1...
            //


            string trg1 = TriggerString(e);
            ISYCommon.isy_logger.WriteEntry(DEBUG1, "Chk Trigger: " + trg1);

            //
            //We need to go in and do some extra checking for these type of triggers. We need to have their conditions checked.
            //The remaining trigger types we can offload other processing to homeseer!
            
            if (e.Trigger == ISYCommon.ISY_TRIGGERS.ISY_WEATHER ||
                 e.Trigger == ISYCommon.ISY_TRIGGERS.ISY_ENERGY ||
                 e.Trigger == ISYCommon.ISY_TRIGGERS.ISY_ENERGY_USE ||
                 e.Trigger == ISYCommon.ISY_TRIGGERS.ISY_VARIABLE)
            {
                //
                // Get a list of triggers with the same info as this event...
                //
                ctl = callback.PreCheckTrigger(ref trg1);

                try
                {
                    // Each returned string is checked in order. An empty entry is logged and
                    // skipped.
                    if (ctl.Length > 0)
                    {
                        for (int i = 0; i <= ctl.Length - 1; i++)
                        {
                            //
                            // Process the trigger check only for the devices listed above.
                            //
                            //
                            // Break apart the base trigger string
                            //
                            if (ctl[i].Length > 0)
                            {
                                str = ctl[i].Split(separator);
                                //
                                // The ISY is sending in new data for weather, energy and variable events.
                                // Parse out the new data and hold it in the value variable
                                //
                                try
                                {
                                    // e.Data is parsed for each candidate. A non-numeric value
                                    // logs and returns, so the final CheckTrigger is not reached
                                    // either.
                                    val = double.Parse(e.Data);
                                }
                                catch
                                {
                                    ISYCommon.isy_logger.WriteEntry(ERROR, "ISY trigger parsing failed for " + e.Data);
                                    return;
                                }


                                // Field positions depend on the trigger type. Weather and energy
                                // use keep the comparator in field 4 and the threshold in 5, the
                                // energy monitor uses 5 and 6, and variables use 3 and 4. The
                                // threshold is saved before its field is overwritten with the
                                // received value.
                                if (str[1] == "ISY Weather Trigger")
                                {
                                    //
                                    // Adjust the array to drop in the new value that the ISY is giving us.
                                    //
                                    trg_idx = 4;
                                    cmp = str[4];
                                    value = str[5];
                                    str[5] = val.ToString();
                                }
                                else if (str[1] == "ISY Energy Monitor Trigger")
                                {
                                    //
                                    // Adjust the array to drop in the new value that the ISY is giving us.
                                    //
                                    trg_idx = 5;
                                    cmp = str[5];
                                    value = str[6];
                                    str[6] = val.ToString();
                                }
                                else if (str[1] == "ISY Energy Use Trigger")
                                {
                                    //
                                    // Adjust the array to drop in the new value that the ISY is giving us.
                                    //
                                    trg_idx = 4;
                                    cmp = str[4];
                                    value = str[5];
                                    str[5] = val.ToString();
                                }
                                else if (str[1] == "ISY Variable Trigger")
                                {
                                    //
                                    // Adjust the array to drop in the new value that the ISY is giving us.
                                    //
                                    trg_idx = 3;
                                    cmp = str[3];
                                    value = str[4];
                                    str[4] = val.ToString();
                                }
                                else
                                {
                                    // A type not in the list ends the whole call without a final
                                    // CheckTrigger.
                                    ISYCommon.isy_logger.WriteEntry(WARNING, "ISY trigger [" + str[1] + "] is not valid.");
                                    return;
                                }
                                //
                                // Put the string back together with the fixed up numeric strings
                                // in the fixed up structures...
                                //
                                trg1 = "";
                                // trg1 is rebuilt with the comparator field replaced by "#" and
                                // the threshold field holding the received value. For example, a
                                // variable trigger with comparator "<" and threshold "10" that
                                // receives 7 becomes the same fields with "#" and "7" in those two
                                // places.
                                trg1 = str[0];
                                for (int j = 1; j < str.Length; j++)
                                {

                                    if (j==trg_idx)
                                    {
                                        trg1 = trg1 + separator + "#";   //device event type
                                    }
                                    else
                                    {
                                        trg1 = trg1 + separator + str[j];


                                    }
                                }


                                //
                                // Evaluate the conditional here and issue the check
                                // trigger call as appropriate.
                                //
                                try
                                {
                                    // The threshold is parsed from the saved text. "<", ">" and
                                    // "=" compare as written, "!" means not equal, and "=" is an
                                    // exact double comparison. For example, "<" with threshold 10
                                    // and data 7 fires, because 7 < 10. Firing uses ctl[i]
                                    // unchanged, not the rebuilt trg1.
                                    trg = double.Parse(value);
                                    if (cmp == "<")
                                    {
                                        if (val < trg)
                                        {
                                            callback.CheckTrigger(ref ctl[i]);
                                            return;
                                        }
                                    }

                                    else if (cmp == ">")
                                    {
                                        if (val > trg)
                                        {
                                            callback.CheckTrigger(ref ctl[i]);
                                            return;
                                        }
                                    }

                                    else if (cmp == "=")
                                    {
                                        if (val == trg)
                                        {
                                            callback.CheckTrigger(ref ctl[i]);
                                            return;
                                        }
                                    }

                                    else if (cmp == "!")
                                    {
                                        if (val != trg)
                                        {
                                            callback.CheckTrigger(ref ctl[i]);
                                            return;
                                        }
                                    }

                                    else
                                    {
                                        ISYCommon.isy_logger.WriteEntry(WARNING, "ISY trigger unknown conditional: " + str[4]);
                                    }
                                }

                                catch
                                {
                                    // A non-numeric threshold is logged, and the loop moves on to
                                    // the next candidate.
                                    ISYCommon.isy_logger.WriteEntry(NOTICE, "ISY trigger parsing failed for " + value);


                                }
                            }
                            else
                            {

                                ISYCommon.isy_logger.WriteEntry(DEBUG, "Trigger string is null.");
                            }

                        }
                    }
                }
                catch
                {
                }
            }



            //
            // Check the trigger...
            //
            ISYCommon.isy_logger.WriteEntry(DEBUG, "Checking trigger: " + trg1);
            // Reached directly for the other trigger types, with the string from TriggerString.
            // After conditional candidates that did not fire, trg1 holds the rebuilt string of the
            // last one processed.
            callback.CheckTrigger(ref trg1);
           
        }

        //
        // End of Trigger Processing
        //
    }
}
