/*
 * Bridges ISY controller events into HomeSeer. Node status changes become device value and string
 * updates, ISY trigger events fire matching HomeSeer event triggers through the plugin callback,
 * system events revalidate devices, and configuration changes rename, add, delete or replace
 * HomeSeer devices. Each handler receives the node and capability number in its event arguments
 * and maps that pair to a HomeSeer device reference with GetID. The handlers share the config and
 * ISY singletons, the host and callback objects, and the global trigger list.
 */
using System;
using System.Timers;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using Scheduler;
using Scheduler.Classes;
using HomeSeerAPI;

namespace HSPI_ISYInsteon
{
    internal static class HSISYHandlers {
	    
        /// <summary>
        /// Supplies the AutoAdd and LocationDelimiter options read when a node is added.
        /// </summary>
        private static ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
	/// <summary>
	/// Used to look up nodes by address after an add or replace.
	/// </summary>
	private static ISYCommon.isy m_isy_info = ISYCommon.isy.Instance;

	/// <summary>
	/// Writes a node capability's new state to its mapped HomeSeer device, choosing how to read the
	/// value from the node's category; nodes without a mapping (negative reference) or disabled
	/// nodes are ignored.
	/// </summary>
	internal static void NodeUpdateHandler(object sender, ISYCommon.updateEventArgs e ) {
	    DeviceClass device;
	    int dev_ref;
	    int new_value=0;
	    double status;

	    ISYCommon.isy_logger.TraceEnter(e.ToString());
	    dev_ref = e.Node.GetID(e.NodeCapability);
	    if (dev_ref >= 0 && e.Node.Enabled) {

		device = (DeviceClass)ISYInsteon.host.GetDeviceByRef(dev_ref);
		if (device != null) {
		    // Read up front because the program branch compares against it and the default branch
		    // logs it.
		    status = device.get_devValue(ISYInsteon.host);

		    switch (e.Node.Category) {
		    case (ISYCommon.node.insteon_type_t.TYPE_PROGRAM) :
			// An empty status leaves the device alone; a status that is not an integer is treated
			// as 0, so "1" gives 1 but "true" gives 0.
			if (e.Node.GetStatus(e.NodeCapability) != "") {
			    try {
				new_value = System.Int32.Parse(e.Node.GetStatus(e.NodeCapability));
			    } catch {
				new_value = 0;
			    }
			    ISYCommon.isy_logger.Notice("Update " + e.Node.FullName + " to " + e.Node.ToString());
			    // Writes only on a real change, e.g. device at 0 and status "1" sets 1, while a
			    // repeated "1" does nothing.
			    if (status != new_value) {
				ISYCommon.isy_logger.Debug("  Setting program status from " + status +" to " + new_value);
				ISYInsteon.host.SetDeviceValueByRef(dev_ref,new_value,true);
			    } 
			}
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_CLIMATE) :
			// The cast relies on climate-category nodes being thermostat_node objects.
			ISYCommon.thermostat_node thermomod =(ISYCommon.thermostat_node)e.Node;
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,thermomod.GetValue(e.NodeCapability),true);
			// A temperature update also refreshes the units, and a fan update also shows the fan
			// mode name as the display string.
			if (e.NodeCapability == (int)ISYCommon.thermostat_node.THERMOSTAT_CAP.Temperature) {
			    ISYInsteon.ThermostatUnits(e.Node);
			}
			if (e.NodeCapability == (int)ISYCommon.thermostat_node.THERMOSTAT_CAP.Fan) {
			    ISYInsteon.host.SetDeviceString(dev_ref,thermomod.FanModeName,true);
			} 
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_WEATHER_MOD) :
			ISYCommon.weather_node weathermod =(ISYCommon.weather_node)e.Node;
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,weathermod.GetValue(e.NodeCapability),true);
			ISYInsteon.host.SetDeviceString(dev_ref,e.Node.ToString(e.NodeCapability),true);
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_ENERGY_MOD) :
			// The meter total is used whatever the capability, and the string appends a unit, so a
			// total of 150 shows "150W".
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,e.Node.ElectricMeter.Total,true);
			ISYInsteon.host.SetDeviceString(dev_ref,e.Node.ElectricMeter.Total + "W",true);
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_FLEX_MOD) :
		    case (ISYCommon.node.insteon_type_t.TYPE_IMETER_SOLO) :
		    case (ISYCommon.node.insteon_type_t.TYPE_ENERGY_MGMT) :
			new_value = e.Node.Value(e.NodeCapability);
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,new_value,true);
			ISYInsteon.host.SetDeviceString(dev_ref,e.Node.ToString(e.NodeCapability),true);
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_MULTI_SENSOR) :
			ISYCommon.multisensor_node mymultisensor =(ISYCommon.multisensor_node)e.Node;
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,mymultisensor.GetValue(e.NodeCapability),true);
			ISYInsteon.host.SetDeviceString(dev_ref,e.Node.ToString(e.NodeCapability),true);
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_SECURITY) :
			// Security nodes always read capability 0, not the capability carried by the event.
			new_value = e.Node.NormalizedValue(0);
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,new_value,true);
			break;
		    case (ISYCommon.node.insteon_type_t.TYPE_INTEGER_VARIABLE) :
		    case (ISYCommon.node.insteon_type_t.TYPE_STATE_VARIABLE) :
			new_value = e.Node.Value(e.NodeCapability);
			ISYInsteon.host.SetDeviceValueByRef(dev_ref,new_value,true);
			break;
		    default :
			// Only nodes with at least one of the five listed capability bits are updated; any
			// other node in an unlisted category is skipped.
			int caps=e.Node.Capabilities;
			if ((((ISYCommon.Capability.offset)caps & ISYCommon.Capability.offset.Dimmable) > 0) ||
			    (((ISYCommon.Capability.offset)caps & ISYCommon.Capability.offset.Switch) > 0) ||
			    (((ISYCommon.Capability.offset)caps & ISYCommon.Capability.offset.Responder) > 0) ||
			    (((ISYCommon.Capability.offset)caps & ISYCommon.Capability.offset.Custom) > 0) ||
			    (((ISYCommon.Capability.offset)caps & ISYCommon.Capability.offset.Cover) > 0)) {
			    new_value = e.Node.NormalizedValue(0);
			    ISYCommon.isy_logger.Debug("  Updating " + e.Node.Name + " from " + status + " to " + new_value);
			    ISYInsteon.host.SetDeviceValueByRef(dev_ref,new_value,true);
			    // Clear the value string so homeseer updates it
			    ISYCommon.isy_logger.Debug("Set deviceString?  " + new_value);
			    ISYInsteon.host.SetDeviceString(dev_ref,"",false);
			}
			break;
		    }
		}
	    }
	    ISYCommon.isy_logger.TraceLeave();
        }

	/// <summary>
	/// Fires every registered HomeSeer trigger whose type matches the event and whose Check accepts
	/// the reason, address, data and instance. With a known node it first tries the trigger keys
	/// stored on that node, and only if none fired does it scan the whole list filtered by address;
	/// with an empty node it scans the whole list with no address filter.
	/// </summary>
	internal static void TriggerEventHandler(object sender, ISYCommon.triggerEventArgs e) {
	    HomeSeerAPI.IPlugInAPI.strTrigActInfo NewInfo;

	    ISYCommon.isy_logger.TraceEnter(e.ToString());

	    ISYCommon.isy_logger.Debug("TRIGGER: " + e.ToString());
	    ISYCommon.isy_logger.Debug("       Reason ["  + e.Reason   + "]  Trigger [" + e.Trigger + "]  Data [" + e.Data +
				       "]   instance [" + e.Instance + "]");

	    if (!e.Node.Empty) {
		// First check all triggers on the node (trigger name is written at creation, so is static)
		bool trig_fired = false;
		ISYCommon.isy_logger.Debug("TRIGGER: Checking triggers on " + e.Node.Name + " TriggerList " + e.Node.Category.ToString());
		foreach (string t_key in e.Node.TriggerList) {
		    ISYTriggers t = TriggerUtils.TriggerList[t_key];
		    if ((t.Data.TriggerType == e.Trigger) &&
			(t.Check(e.Reason, e.Address, e.Data, e.Instance))){
			NewInfo = new HomeSeerAPI.IPlugInAPI.strTrigActInfo();
			NewInfo.evRef = t.Data.evRef;
			// TANumber is the trigger type enum cast to its integer value.
			NewInfo.TANumber = (int)t.Data.TriggerType;
			NewInfo.SubTANumber = t.Data.SubTANumber;
			NewInfo.UID = t.Data.UID;
			NewInfo.DataIn = ISYTriggers.DataFromTrigger(t.Data);
			ISYInsteon.callback.TriggerFire(ISYInsteon.IFACE_NAME,NewInfo);
			ISYCommon.isy_logger.Debug("TRIGGER_FIRE: " + e.Node.FullName + "-> " + t.FormatUI());
			trig_fired=true;
		    }
		}
		// The fallback runs only when no node-listed trigger fired, so a trigger is not fired
		// twice by both passes.
		if(!trig_fired){
		    // No trigger on the node fired, do a manual search.
		    ISYCommon.isy_logger.Debug("TRIGGER: Checking all triggers for " + e.Node.Name + " - " + e.Trigger);
		    foreach (ISYTriggers t in TriggerUtils.TriggerList.Values) {
			// Unlike the empty-node scan, this pass also requires the trigger's stored address to
			// equal the event address.
			if ((t.Data.TriggerType == e.Trigger) &&
			    (t.Data.Address == e.Address) &&
			    (t.Check(e.Reason, e.Address, e.Data, e.Instance))){
			    NewInfo = new HomeSeerAPI.IPlugInAPI.strTrigActInfo();
			    NewInfo.evRef = t.Data.evRef;
			    NewInfo.TANumber = (int)t.Data.TriggerType;
			    NewInfo.SubTANumber = t.Data.SubTANumber;
			    NewInfo.UID = t.Data.UID;
			    NewInfo.DataIn = ISYTriggers.DataFromTrigger(t.Data);
			    ISYInsteon.callback.TriggerFire(ISYInsteon.IFACE_NAME,NewInfo);
			    ISYCommon.isy_logger.Debug("TRIGGER_FIRE: " + e.Node.FullName + "-> " + t.FormatUI());
			}
		    }
		}
	    } else {
		    // No node is known, so Check alone decides which triggers match.
		    ISYCommon.isy_logger.Debug("TRIGGER: Searching full trigger list for match.");
		    foreach (ISYTriggers t in TriggerUtils.TriggerList.Values) {
			if ((t.Data.TriggerType == e.Trigger) &&
			    (t.Check(e.Reason, e.Address, e.Data, e.Instance))){
			    NewInfo = new HomeSeerAPI.IPlugInAPI.strTrigActInfo();
			    NewInfo.evRef = t.Data.evRef;
			    NewInfo.TANumber = (int)t.Data.TriggerType;
			    NewInfo.SubTANumber = t.Data.SubTANumber;
			    NewInfo.UID = t.Data.UID;
			    NewInfo.DataIn = ISYTriggers.DataFromTrigger(t.Data);
			    ISYInsteon.callback.TriggerFire(ISYInsteon.IFACE_NAME,NewInfo);
			    ISYCommon.isy_logger.Debug("TRIGGER_FIRE: " + e.Node.FullName + "-> " + t.FormatUI());
			}
		    }
	    }
	    ISYCommon.isy_logger.TraceLeave();
        }

	internal static void UpdateEventHandler(Object sender, ISYCommon.updateEventArgs e) {
	    ISYCommon.isy_logger.TraceEnter("Received System Event notification");
	    // Devices are revalidated only once the connection status is at least CONNECTED_AUTH.
	    if (HSPI.m_isy_info.CurrentConnectionStatus >= (int)ISYCommon.isy.CONNECTION_STATUS.CONNECTED_AUTH) {
		ISYInsteon.ValidateDevices();
	    }
	    ISYCommon.isy_logger.TraceLeave();
	}

	/// <summary>
	/// Applies an ISY configuration change to HomeSeer according to the exact reason string; events
	/// for disabled nodes do nothing.
	/// </summary>
	internal static void ConfigChangeHandler(Object sender, ISYCommon.updateEventArgs e) {
	    ISYCommon.isy_logger.TraceEnter("Received Change Event notification " + e.Reason);
	    ISYCommon.node _d;
            if (e.Node.Enabled) {
		if (e.Reason == "rename") {
		    ISYCommon.isy_logger.Notice("RENAME device " + e.Node.Address);
		    ((ISYInsteon.HSDeviceSetup)e.Node.HADeviceInfo[e.NodeCapability]).ControlConfig();
		    ((ISYInsteon.HSDeviceSetup)e.Node.HADeviceInfo[e.NodeCapability]).CheckName();
		} else if (e.Reason == "add") {
		    // Only the exact string "true" enables automatic adding.
		    if (cfg.GetOption("AutoAdd") == "true") {
			ISYCommon.isy_logger.Notice("Adding " + e.NodeAddress);
			// Creation and setup are in separate try blocks, so a failed create is logged and
			// setup is still attempted; neither error leaves the handler.
			try {
			    ISYInsteon.CreateDevice(e.Node, e.NodeCapability, cfg.GetOption("LocationDelimiter"));
			} catch(Exception ex) {
			    ISYCommon.isy_logger.Error("Create device failed: " + ex.Message);
			}
			try {
			    _d = m_isy_info.FindNode(e.NodeAddress);
			    if (!_d.Empty) {				    
				// The setup object is stored under the capability; the rename branch reads it back
				// from HADeviceInfo by the same key.
				_d.HADeviceInfo.Add(e.NodeCapability,ISYInsteon.HSDeviceSetup.setup(_d, e.NodeCapability, true));
			    }
			} catch(Exception ex) {
			    ISYCommon.isy_logger.Error("setup failed: " + ex.Message);
			}
		    } else {
			ISYCommon.isy_logger.Notice(e.NodeAddress + " not added, Auto Add is disabled.");
		    }
		} else if (e.Reason == "delete") {
		    ISYCommon.isy_logger.Notice("Deleting " + e.NodeAddress);
		    // The node is disabled after deletion, so later updates and changes for it are skipped
		    // by the Enabled checks.
		    ISYInsteon.host.DeleteDevice(e.Node.GetID(e.NodeCapability));
		    e.Node.Enabled = false;
		} else if (e.Reason == "replace") {
		    ISYCommon.isy_logger.Notice("Replace device " + e.Node.Address + " with " + e.Address);
		    // Replacement always uses capability 0, and the returned reference is stored on the
		    // new node under capability 0 so its updates reach that device.
		    int new_ref = ISYInsteon.ReplaceDevice(e.Node, 0, e.Address);
		    ISYCommon.node _new = m_isy_info.FindNode(e.Address);
		    _new.SetID(0, new_ref);
		} else {
		    // Any other reason is only logged.
		    ISYCommon.isy_logger.Warning("configuration change request " + e.Reason + " was ignored.");
		}
	    }
	    ISYCommon.isy_logger.TraceLeave();
	}
    };
}
