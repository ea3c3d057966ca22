/// Insteon ISY Library
///
/// This library provides the ability to communicate with the Insteon ISY-99
/// and ISY-26 home automation controllers. The library provides an interface
/// for sending control commands and checking the status of Insteon Switches,
/// Dimmers and Sensors. The library also provides a number of triggers that
/// can be set for specific control and sensor events. Triggers are registered
/// with the library and will be raised when the designated event occurs.
/// 
using System;
using System.Globalization;
using System.Xml;
using System.Windows.Forms;
using System.Threading;

namespace ISYCommon
{
    /// <summary>
    /// A class to provide events to registered subscribers. Events are things
    /// that happen on the ISY unit such a turning on/off devices or reading
    /// new values from an I/O module. We collect events in an event queue,
    /// then process them based on their type.
    /// </summary>
    internal sealed partial class isy
    {
        internal partial class isyEvent
        {
            public partial class RenameEvent : IisyEvents
            {
                public string Message
                {
                    get
                    {
                        if (changed)
                            return "Renamed " + old_name + " to " + new_name + " [" + theNode.Address + "]";
                        else
                            return theNode.Name + " [" + theNode.Address + "] not renamed to " + new_name;
                    }
                }

                public void UpdateNode()
                {
                    if (!valid)
                        return;

                    if (new_name != theNode.Name)
                    {
                        changed = true;
                        if (!i.IsFiltered(type))
                        {
                            isy_logger.WriteEntry(DEBUG1, "Device node " + theNode.Address + " renamed to " + new_name);
                        }

                        // create a trigger event
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_RENAME, theNode.Address, "Rename", new_name, theNode);

                        // update node name
                        theNode.Name = new_name;
                    }

                    // create an update event
                    uea = new updateEventArgs(theNode, "rename");
                }

                public void RaiseTriggers()
                {
                    if (!valid)
                        return;

                    // raise an event
                    if (changed && i.change_subscribers != null)
                        i.change_subscribers(this, uea);

                    // raise a trigger
                    if (changed && i.trigger_subscribers != null)
                        i.trigger_subscribers(this, tea);
                }
            }

            public class DeleteEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private string name;
                private updateEventArgs uea;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.DELETE;
                private bool valid = true;

                public DeleteEvent(isy parent, string n_addr)
                {
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (theNode.Empty)
                        {
                            isy_logger.WriteEntry(ERROR, "DeleteEvent unknown device " + n_addr);
                            valid = false;
                        }
                        name = theNode.Name;
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return theNode.Address;
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = tea.ToString();
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        return "Deleted " + name;
                    }
                }

                public void UpdateNode()
                {
                    if (!valid)
                        return;

                    if (!i.IsFiltered(type))
                    {
                        isy_logger.WriteEntry(DEBUG1, "Device node " + theNode.Address + " deleted.");
                    }

                    // create a trigger event
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_DELETE, theNode.Address, "Delete", "", theNode);
                    i.delete_node(theNode.Address);

                    // create an update event
                    uea = new updateEventArgs(theNode, "delete");
                }

                public void RaiseTriggers()
                {
                    if (!valid)
                        return;

                    // raise an event
                    if (i.change_subscribers != null)
                        i.change_subscribers(this, uea);

                    // raise a trigger
                    if (i.trigger_subscribers != null)
                        i.trigger_subscribers(this, tea);
                }
            }
            
            public class AddEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private string m_name;
                private string m_addr;
                private string m_group;
                private string m_elk;
                private string m_type;
                private string m_flag;
                private updateEventArgs uea;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.ADD;
                private bool valid = true;

                public AddEvent(isy parent, string n_addr, XmlNode info, string act)
                {
                    i = parent;
                    if (act == "ND")
                    {
                        try
                        {
                            XmlNode n = info.SelectNodes("node")[0];
                            if (!i.IsFiltered(type))
                            {
                                isy_logger.WriteEntry(DEBUG1, "** ADD node = " + n.InnerXml);
                            }
                            m_addr = n["address"].InnerText;
                            m_name = n["name"].InnerText;
                            m_type = n["type"].InnerText;
                            try
                            {
                                m_elk = n["ELK_ID"].InnerText;
                            }
                            catch
                            {
                                m_elk = "";
                            }
                            try
                            {
                                m_flag = n.Attributes.GetNamedItem("flag").Value;
                            }
                            catch
                            {
                                m_flag = "0";
                            }

                        }
                        catch
                        {
                            isy_logger.WriteEntry(ERROR, "AddEvent failed to parse message: " + info.InnerXml);
                            type = EventTypes.NONE;
                            valid = false;
                            return;
                        }
                    }
                    else if(act == "GD")
                    {
                        m_addr = n_addr;
                        m_group = m_addr;
                        m_elk = "";
                        m_flag = "0";
                        try
                        {
                            m_name = info["groupName"].InnerText;
                            m_type = info["groupType"].InnerText;
                        }
                        catch
                        {
                            isy_logger.WriteEntry(ERROR, "AddEvent failed to parse message: " + info.InnerXml);
                            type = EventTypes.NONE;
                            valid = false;
                            return;
                        }
                    }
                    else if (act == "FD")
                    {
                        type = EventTypes.NONE;
                    }
                    else
                    {
                        type = EventTypes.NONE;
                        valid = false;
                    }
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return m_addr;
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = tea.ToString();
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        return "Adding device/group node " + m_name;
                    }
                }
                public void UpdateNode()
                {
                    if (!valid)
                        return;

                    try
                    {
                        theNode = node.NewNode(i.m_name_parse_delim, 0, m_type, m_addr);
                        theNode.Name = m_name;
                        theNode.Address = m_addr;
                        theNode.ElkID = m_elk;
                        theNode.Type = m_type;
                        theNode.Flag = Int32.Parse(m_flag);
                        theNode.Group = m_group;
                        theNode.SetType();
                        theNode.Enabled = i.EnableDefault;
                        theNode.Empty = false;
                        theNode.ISYDevice = true;
                        i.isy_node.Add(theNode);
                    
                        // create an update event
                        uea = new updateEventArgs(theNode, "add");

                        // create a trigger event
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_ADD, m_addr, "Add", "", theNode);
                    }
                    catch 
                    {
                        isy_logger.WriteEntry(ERROR, "Creating new node for " + m_addr + " / " + m_name +" failed.");
                    }

                }

                public void RaiseTriggers()
                {
                    if (!valid)
                        return;

                    // raise an event
                    if (i.change_subscribers != null)
                        i.change_subscribers(this, uea);

                    // raise a trigger
                    if (i.trigger_subscribers != null)
                        i.trigger_subscribers(this, tea);
                }
            }

            public class UpdateEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private int cap;
                private string status;
                private updateEventArgs uea;
                private triggerEventArgs tea;
                private EventTypes type = EventTypes.UPDATE;
                private bool valid = true;

                public UpdateEvent(isy parent, string n_addr, string st)
                {
                    i = parent;
                    theNode = parent.FindNode(n_addr);
                    if(theNode.Empty)
                    {
                        isy_logger.WriteEntry(ERROR, "UpdateEvent unknown device " + n_addr);
                        valid = false;
                    }

                    switch (theNode.Category)
                    {
                        case node.insteon_type_t.TYPE_FAN_SWITCH:
                            cap = 0;
                            break;
                        default:
                            cap = 0;
                            break;
                    }

                    status = st;

                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return theNode.Address;
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        try
                        {
                            items[0] = tea.ToString();
                        }
                        catch
                        {
                            items[0] = "UpdateEvent: Trigger not defined.";
                        }
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        return theNode.FullName + " now set to " + status;
                    }
                }

                public void UpdateNode()
                {
                    if (!valid)
                        return;

                    // update node status
                    if (status != theNode.GetStatus(cap))
                    {
                        theNode.SetStatus(cap, status);
                    }

                    // create an update event
                    uea = new updateEventArgs(theNode, cap);
                    
                    // create a trigger event
                    tea = new triggerEventArgs(ISY_TRIGGERS.ISY_DEVICE_UPDATE, theNode.Address, "Status", status, theNode);
                }

                public void RaiseTriggers()
                {
                    if (!valid)
                        return;

                    // if scene tracking turned on
                    // check to see if this device status matches
                    // any scene status
                    if (i.SceneTracking)
                    {
                        if (!i.IsFiltered(type))
                        {
                            isy_logger.WriteEntry(DEBUG1, "SceneTracking Enabled: " + theNode.Address);
                        }

                        i.CheckForSceneActivated(theNode.Address);
                        
                    }

                    // raise an event
                    if (i.node_subscribers != null)
                        i.node_subscribers(this, uea);

                    // raise a trigger
                    if (i.trigger_subscribers != null)
                        i.trigger_subscribers(this, tea);
                }
            }

            public class TriggerEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private string status = "";
                private string trigger_str;
                private int capability;
                triggerEventArgs tea;
                private EventTypes type = EventTypes.TRIGGER;
                private bool valid = true;
                private bool fanlinc = false;

                public TriggerEvent(isy parent, string n_addr, string t, string s)
                {
                    i = parent;

                    theNode = parent.FindNode(n_addr);
                    if (!theNode.Empty)
                    {
                        status = s;

                        switch (theNode.Category)
                        {
                            case node.insteon_type_t.TYPE_CONTROLLER:
                            case node.insteon_type_t.TYPE_DIMMER:
                            case node.insteon_type_t.TYPE_RELAY:
                            case node.insteon_type_t.TYPE_SENSOR:
                                capability = parent.Capability(theNode.Category, t);
                                trigger_str = trigger_string(t);
                                break;
                            case node.insteon_type_t.TYPE_KEYPAD:
                            case node.insteon_type_t.TYPE_KEYPAD_RELAY:
                            case node.insteon_type_t.TYPE_SECURITY:
                            case node.insteon_type_t.TYPE_IO:
                            case node.insteon_type_t.TYPE_EZIO8T:
                            case node.insteon_type_t.TYPE_EZIO2X4:
                            case node.insteon_type_t.TYPE_EZIO8SA:
                                capability = parent.Capability(theNode.Category, t);
                                trigger_str = trigger_string(t);
                                break;
                            case node.insteon_type_t.TYPE_IMETER_SOLO: 
                            case node.insteon_type_t.TYPE_BRULTECH:
                                capability = parent.Capability(theNode.Category, t);
                                if (t == "ST")
                                {
                                    trigger_str = "CPW";
                                }
                                else
                                {
                                    trigger_str = t;
                                }
                                type = EventTypes.NONE;
                                break;
                            case node.insteon_type_t.TYPE_FAN_SWITCH:
                                fanlinc = true;
                                trigger_str = trigger_string(t);
                                isy_logger.WriteEntry("FANLINC trigger string = " + trigger_str + " (" + t + ")");
                                if (t == "ST")
                                {
                                    if (s == "0")
                                    {
                                        trigger_str = "off";
                                    }
                                    else if (s == "63")
                                    {
                                        trigger_str = "low";
                                    }
                                    else if (s == "191")
                                    {
                                        trigger_str = "medium";
                                    }
                                    else if (s == "255")
                                    {
                                        trigger_str = "high";
                                    }
                                    else
                                    {
#if DEBUG
                                        Console.WriteLine("Unknown Fanlinc trigger: " + s);
#endif
                                    }
                                }
                                break;
                            case node.insteon_type_t.TYPE_DRAPES:
                            case node.insteon_type_t.TYPE_ACCESS_CONTROL:
                            case node.insteon_type_t.TYPE_SCENE:
                            case node.insteon_type_t.TYPE_PROGRAM:
                            case node.insteon_type_t.TYPE_WEATHER_MOD:
                            case node.insteon_type_t.TYPE_ENERGY_MOD:
                            case node.insteon_type_t.TYPE_EZO4:
                            default:
                                trigger_str = "";
                                type = EventTypes.NONE;
                                break;

                        }
                    }
                    else
                    {
                        if (!i.IsFiltered(type))
                        {
                            isy_logger.WriteEntry("****** Trigger event [" + n_addr + "] [" + t + "] [" + s + "]");
                        }
                        valid = false;
                    }
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return theNode.Address;
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = tea.ToString();
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        return theNode.FullName + " sent " + status;
                    }
                }
                public void UpdateNode()
                {
                    if (!valid)
                        return;

                    // create a trigger event
                    if (!fanlinc)
                    {
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_DEVICE, theNode.Address, trigger_str, status, theNode);
                    }
                    else
                    {
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_FAN, theNode.Address, trigger_str, status, theNode);
                    }
                }

                public void RaiseTriggers()
                {
                    if (!valid)
                        return;

                    if (!i.IsFiltered(type))
                    {
                        isy_logger.WriteEntry(DEBUG1, "Notify subscribers of device trigger event.");
                    }

                    // raise a trigger
                    if (i.trigger_subscribers != null)
                        i.trigger_subscribers(this, tea);
                }

                private string trigger_string(string t)
                {
                    switch (t) 
                    {
                        case "DON":
                            return "on";
                        case "DOF":
                            return "off";
                        case "DFON":
                            return "faston";
                        case "DFOF":
                            return "fastoff";
                        case "DIM":
                            return "dim";
                        case "BRT":
                            return "bright";
                        case "BMAN":
                            return "bman";
                        case "SMAN":
                            return "sman";
                        case "ST":
                            return "status";
                        default:
                            return t;
                    }
                }
            }

            public class SystemEvent : IisyEvents
            {
                private isy i;
                private bool system_state;
                private EventTypes type = EventTypes.SYSTEM;
                private bool valid = true;

                public SystemEvent(isy parent, bool state)
                {
                    i = parent;
                    system_state = state;
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return "";
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = "System event";
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        if (system_state)
                        {
                            return "ISY is now busy.";
                        }
                        else
                        {
                            return "ISY is now idle.";
                        }
                    }
                }
                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                }
            }

            public class InternetEvent : IisyEvents
            {
                private isy i;
                private string i_state;
                private EventTypes type = EventTypes.INTERNET;
                private bool valid = true;

                public InternetEvent(isy parent, string state)
                {
                    i = parent;
                    i_state = state;
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return "";
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = "Internet event";
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        if (i_state == "0")
                        {
                            return "ISY internet access is disabled.";
                        }
                        else if (i_state == "1")
                        {
                            return "ISY internet access is enabled.";
                        }
                        else if (i_state == "2")
                        {
                            return "ISY internet access failed.";
                        }
                        return "ISY internet status is unknown.";
                    }
                }

                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                }
            }

            public class ProgressEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private EventTypes type = EventTypes.PROGRESS;
                private bool valid = true;

                public ProgressEvent(isy parent, node n)
                {
                    i = parent;
                    theNode = n;
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return theNode.Address;
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = "Progress event";
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        return "Progress event";
                    }
                }

                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                }
            }

            public class SecurityEvent : IisyEvents
            {
                private isy i;
                private string trigger;
                triggerEventArgs tea;
                private EventTypes type = EventTypes.SECURITY;
                private bool valid = true;

                public SecurityEvent(isy parent, string t)
                {
                    i = parent;
                    try
                    {
                        switch (t)
                        {
                            case "0":
                                trigger = "Disconnected";
                                break;
                            case "1":
                                trigger = "Connected";
                                break;
                            case "DA":
                                trigger = "Disarmed";
                                break;
                            case "AW":
                                trigger = "Armed Away";
                                break;
                            case "AS":
                                trigger = "Armed Stay";
                                break;
                            case "ASI":
                                trigger = "Armed Stay Instant";
                                break;
                            case "AN":
                                trigger = "Armed Night";
                                break;
                            case "ANI":
                                trigger = "Armed Night Instant";
                                break;
                            case "AV":
                                trigger = "Armed Vacation";
                                break;
                            default:
                                isy_logger.WriteEntry(ERROR, "Invalid security action " + t);
                                trigger = "";
                                valid = false;
                                break;
                        }
                        tea = new triggerEventArgs(ISY_TRIGGERS.ISY_ELK, "ELK", "Security", trigger, new node());
                     }
                    catch
                    {
                        valid = false;
                    }
                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return "";
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items = new string[1];
                        items[0] = tea.ToString();
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        return "Security panel at " + trigger;
                    }
                }

                public void UpdateNode()
                {
                }

                public void RaiseTriggers()
                {
                    if (!valid)
                        return;

                    // raise a trigger
                    if (!i.IsFiltered(type))
                    {
                        isy_logger.WriteEntry(DEBUG1, "Notify subscri}bers of ELK security trigger event.");
                    }
                    if (i.trigger_subscribers != null)
                        i.trigger_subscribers(this, tea);
                }
            }

            public partial class EnergyEvent : IisyEvents
            {
                private isy i;
                private node theNode;
                private string trigger = "";
                private int ch_num;
                private int capability;
                private string status;
                private double utilization;
                private double total;
                private double polarized;
                private double voltage;
                private double current;
                string u_units;
                string t_units;
                string p_units;
                string v_units;
                string c_units;
                private string channel;
                string num_channels;
                private int meter_type = -1;

                private string temp;

                private EventTypes type = EventTypes.ENERGY;
                private string message = "";
                triggerEventArgs[] tea = new triggerEventArgs[5];
                private bool valid = true;

                public EnergyEvent(isy parent, string n_addr, string st, int cap)
                {
                    i = parent;
                    try
                    {
                        theNode = parent.FindNode(n_addr);
                        if (theNode.Empty)
                        {
                            isy_logger.WriteEntry(ERROR, "EnergyEvent: Unknown device " + n_addr);
                            valid = false;
                        }
                        capability = cap;
                        status = st;

                        meter_type = 0;

                        if (cap == 0)
                        {
                            trigger = "Current Power";
                        }
                        else
                        {
                            trigger = "Total Power";
                        }
                        message = theNode.FullName + " " + trigger + " now at " + theNode.GetStatus(cap);
                    }
                    catch
                    {
                        valid = false;
                    }
                }

                public EnergyEvent(isy parent, node n, string t, double total, double watts, double volts, double amps)
                {
                    i = parent;
                    theNode = n;
                    trigger = t;
                    
                    meter_type = 1;

                    valid = false;
                }

                public EnergyEvent(isy parent, string action, XmlNode info)
                {
                    i = parent;

                    int meter_num = 21011;

                    try
                    {
                        // Set the Node:
                        theNode = parent.FindNode(meter_num.ToString());
                        if (theNode.Empty)
                        {
                            isy_logger.WriteEntry(ERROR, "Power monitoring module not installed.");
                        }
                        else
                        {
                            XmlNode channelNode, valueNode;
                            if (!(i.FirmwareVersion(i.m_configuration.app_version) < i.FirmwareVersion("2.8.0")))
                            {
                                temp = info.InnerXml;

                                meter_type = 3; // We will send 5 separate triggers for all data values.

                                trigger = "channel data";

                                switch (action)
                                {
                                    case "1":	// Meter Base: Number of channels
                                        num_channels = info["numChannels"].InnerText;
                                        ch_num = Int32.Parse(num_channels);

                                        message = theNode.FullName + " number of channels now at " + num_channels;
                                        trigger = "channels";

                                        meter_type = 2;
                                        break;
                                    case "2":	// Channel Data
                                        channelNode = info["channel"];

                                        channel = channelNode.Attributes["num"].Value;
                                        ch_num = Int32.Parse(channel);

                                        utilization = Double.Parse(channelNode["power"].InnerText, CultureInfo.InvariantCulture);
                                        u_units = channelNode["power"].Attributes["unit"].Value;
                                        total = Double.Parse(channelNode["total"].InnerText, CultureInfo.InvariantCulture);
                                        t_units = channelNode["total"].Attributes["unit"].Value;
                                        voltage = Double.Parse(channelNode["voltage"].InnerText, CultureInfo.InvariantCulture);
                                        v_units = channelNode["voltage"].Attributes["unit"].Value;

                                        if (ch_num < 3)
                                        {
                                            // For non-voltage channels (1 and 2) we also have these values:
                                            polarized = Double.Parse(channelNode["polarized"].InnerText, CultureInfo.InvariantCulture);
                                            p_units = channelNode["polarized"].Attributes["unit"].Value;
                                            current = Double.Parse(channelNode["current"].InnerText, CultureInfo.InvariantCulture);
                                            c_units = channelNode["current"].Attributes["unit"].Value;
                                        }

                                        message = theNode.FullName + " channel " + channel + " data updated.";

                                        break;
                                    case "7": // Read Only Request
                                        // We can ignore these message since we don't really have to do anything.
                                        type = EventTypes.NONE;
                                        break;
                                }

                            }
                            else
                            {
                                valueNode = info["value"];

                                meter_type = 4;

                                if (action != "1")
                                {
                                    channel = info["channel"].InnerText;
                                    ch_num = Int32.Parse(channel);
                                }
                                switch (action)
                                {
                                    case "1":	// Meter Base: Number of channels
                                        num_channels = valueNode["value"].Value;

                                        message = theNode.FullName + " number of channels now at " + num_channels;
                                        trigger = "channels";
                                        break;
                                    case "2":	// Channel Utilization
                                        utilization = Double.Parse(valueNode["value"].Value, CultureInfo.InvariantCulture);
                                        u_units = valueNode["unit"].Value;

                                        message = theNode.FullName + " channel " + channel + " utilization now at " + utilization.ToString() + " " + u_units;
                                        trigger = "utilization";
                                        break;
                                    case "3":	// Channel Total
                                        total = Double.Parse(valueNode["value"].Value, CultureInfo.InvariantCulture);
                                        t_units = valueNode["unit"].Value;

                                        message = theNode.FullName + " channel " + channel + " total now at " + total.ToString() + " " + t_units;
                                        trigger = "total";
                                        break;
                                    case "4":	// Channel Voltage
                                        voltage = Double.Parse(valueNode["value"].Value, CultureInfo.InvariantCulture);
                                        v_units = valueNode["unit"].Value;

                                        message = theNode.FullName + " channel " + channel + " voltage now at " + voltage.ToString() + " " + v_units;
                                        trigger = "voltage";
                                        break;
                                    case "5":	// Channel Polarized
                                        polarized = Double.Parse(valueNode["value"].Value, CultureInfo.InvariantCulture);
                                        p_units = valueNode["unit"].Value;

                                        message = theNode.FullName + " channel " + channel + " polarized now at " + polarized.ToString() + " " + p_units;
                                        trigger = "polarized";
                                        break;
                                    case "6":	// Channel Current
                                        current = Double.Parse(valueNode["value"].Value, CultureInfo.InvariantCulture);
                                        c_units = valueNode["unit"].Value;

                                        message = theNode.FullName + " channel " + channel + " current now at " + current.ToString() + " " + c_units;
                                        trigger = "current";
                                        break;
                                }

                                try
                                {
                                    capability = Int32.Parse(action);
                                }
                                catch
                                {
                                    capability = 0;
                                }
                            }

                            }
                    }
                    catch 
                    {
                        valid = false;
                    }
                }

                public EnergyEvent(isy parent, node n, string t, string s, int ch)
                {
                    // received number of Monitor channels
                    i = parent;
                    theNode = n;
                    trigger = t;
                    status = s;
                    num_channels = s;
                    ch_num = ch;
                
                    meter_type = 2; // Number of channels message type;

                }

                public EventTypes Type
                {
                    get
                    {
                        return type;
                    }
                }

                public bool isValid
                {
                    get
                    {
                        return valid;
                    }
                }

                public string Address
                {
                    get
                    {
                        return theNode.Address;
                    }
                }

                public string[] ToString
                {
                    get
                    {
                        string[] items;
                        if (meter_type == 3)
                        {
                            items = new string[5];
                            items[0] = tea[0].ToString();
                            items[1] = tea[1].ToString();
                            items[2] = tea[2].ToString();
                            items[3] = tea[3].ToString();
                            items[4] = tea[4].ToString();
                         }
                        else
                        {
                            items = new string[1];
                            items[0] = tea[0].ToString();
                        }
                        return items;
                    }
                }

                public string Message
                {
                    get
                    {
                        if (message != "")
                        {
                            return message;
                        }
                        else // should not happen
                        {
                            return "<<< meter type = " + meter_type.ToString() + " >>>";
                        }
                    }
                }

                public void UpdateNode()
                {
                    if (!valid)
                        return;

#if DEBUG
                    Console.WriteLine("EnergyEvent update for: " + theNode.Address + " [" + ch_num + "] " + trigger + " = " + status);
#endif
                        switch (meter_type)
                        {
                            case 0: // older firmware response
                                theNode.SetStatus(capability, status);

                                if (trigger == "Status" || trigger == "Current Power")
                                {
                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY_USE, theNode.Address, "CPW", status, theNode);
                                }
                                else if (trigger == "Total Power")
                                {
                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY_USE, theNode.Address, "TPW", status, theNode);
                                }
                                else
                                {
                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY_USE, theNode.Address, "Unknown", status, theNode);
                                }
                                break;
                            case 1: // Unknown
                                break;
                            case 2: //  Number of Monitor channels
                                theNode.ElectricMeter.Channels = ch_num;

                                tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, "channels", num_channels, theNode);
                                break;
                            case 3: //  Bulk trigger for channel data:
                                theNode.ElectricMeter.SetUtilization(ch_num, utilization, u_units);
                                tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, "utilization", utilization.ToString(), theNode,channel);
                                theNode.ElectricMeter.SetTotal(ch_num, total, t_units);
                                tea[1] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, "total", total.ToString(), theNode, channel);                               
                                theNode.ElectricMeter.SetPolarized(ch_num, polarized, p_units);
                                tea[2] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, "polarized", polarized.ToString(), theNode, channel);
                                theNode.ElectricMeter.SetVoltage(ch_num, voltage, v_units);
                                tea[3] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, "voltage", voltage.ToString(), theNode, channel);
                                theNode.ElectricMeter.SetCurrent(ch_num, current, c_units);
                                tea[4] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, "current", current.ToString(), theNode, channel);
                                break;
                            case 4:
                                if (capability == 1) // 1 == Number of Monitor channels
                                {
                                    theNode.ElectricMeter.Channels = ch_num;

                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, trigger, status, theNode, ch_num.ToString());
                                }
                                else if (capability == 2) // 2 == Channel utilization
                                {
                                    theNode.ElectricMeter.SetUtilization(ch_num, utilization, u_units);

                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, trigger, status, theNode, ch_num.ToString());
                                }
                                else if (capability == 3) // 3 == Channel total
                                {
                                    theNode.ElectricMeter.SetTotal(ch_num, total, t_units);

                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, trigger, status, theNode, ch_num.ToString());
                                }
                                else if (capability == 4) // 4 == voltage
                                {
                                    theNode.ElectricMeter.SetVoltage(ch_num, voltage, v_units);

                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, trigger, status, theNode, ch_num.ToString());
                                }
                                else if (capability == 5) // 5 == polarized
                                {
                                    theNode.ElectricMeter.SetPolarized(ch_num, polarized, p_units);

                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, trigger, status, theNode, ch_num.ToString());
                                }
                                else if (capability == 6) // 6 == current
                                {
                                    theNode.ElectricMeter.SetCurrent(ch_num, current, c_units);

                                    tea[0] = new triggerEventArgs(ISY_TRIGGERS.ISY_ENERGY, theNode.Address, trigger, status, theNode, ch_num.ToString());
                                }
                                break;
                        }
                }
            }

        }
    }
}
