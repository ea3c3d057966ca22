/*
 * Defines the event-argument types passed from the ISY connection code to its listeners: node
 * updates, trigger events, ready-state changes and parsed ISY notifications. Each one is a wrapper
 * whose constructors fix its values and whose properties only read them back.
 */
using System;

namespace ISYCommon
{
  /// <summary>
  /// Describes a change to a node; Reason defaults to "status" and NodeCapability to 0 when the
  /// constructor leaves them out.
  /// </summary>
  class updateEventArgs : EventArgs
  {
    private node m_node;
    private string m_reason;
    private int m_capability;
    private string m_address;

    internal updateEventArgs( node n )
    {
      m_node = n;
      m_reason = "status";
      m_capability = 0;
    }
    internal updateEventArgs( node n, string what )
    {
      m_node = n;
      m_reason = what;
      m_capability = 0;
    }
    internal updateEventArgs( node n, string what, int cap )
    {
      m_node = n;
      m_reason = what;
      m_capability = cap;
    }
    internal updateEventArgs( node n, int cap )
    {
      m_node = n;
      m_reason = "status";
      m_capability = cap;
    }
    /// <summary>
    /// A "replace": the device at address takes the place of n.
    /// </summary>
    internal updateEventArgs( node n, string what, string address ) : this( n, what )
    {
      m_address = address;
    }

    /// <summary>
    /// NodeName and NodeAddress read through to the wrapped node, so they throw
    /// NullReferenceException if the event was built with a null node.
    /// </summary>
    internal string NodeName { get { return (m_node.Name); } }
    internal string NodeStatus
    {
      get
      {
        // Each read writes a warning to the log, so every access costs one log write.
        isy_logger.WriteEntry( "*WARNING* Using deprecated property NodeStatus." );
        return (m_node.Status);
      }
    }
    internal string NodeAddress { get { return (m_node.Address); } }
    internal int NodeCapability { get { return (m_capability); } }
    /// <summary>
    /// Only the replace constructor sets this; every other constructor leaves it null.
    /// </summary>
    internal string Address { get { return (m_address); } }
    internal string Reason { get { return (m_reason); } }
    internal node Node { get { return (m_node); } }
  }

  /// <summary>
  /// An ISY event that may fire triggers: its kind, the address it came from, what happened
  /// (reason), the value (data) and, for multi-channel devices, the channel (instance).
  /// </summary>
  class triggerEventArgs : EventArgs
  {
    private ISY_TRIGGERS m_trigger;
    private string m_address;
    private string m_reason;
    private string m_data;
    private node m_node;
    private string m_instance;

    internal triggerEventArgs( ISY_TRIGGERS trigger, string address, string reason, string data, node n )
      : this( trigger, address, reason, data, n, "" )
    {
    }
    internal triggerEventArgs( ISY_TRIGGERS trigger, string address, string reason, string data, node n, string instance )
    {
      m_trigger = trigger;
      m_address = address;
      m_reason = reason;
      m_data = data;
      m_node = n;
      m_instance = instance;
    }

    internal ISY_TRIGGERS Trigger { get { return (m_trigger); } }
    internal string Address { get { return (m_address); } }
    internal string Reason { get { return (m_reason); } }
    internal string Data { get { return (m_data); } }
    internal string Instance { get { return (m_instance); } }
    internal node Node { get { return (m_node); } }

    public override string ToString()
    {
      // Example: ISY_CONNECTION, address "Connected", reason "Subscribed.", empty data and empty
      // instance give "ISY_CONNECTION Connected Subscribed. = "; an instance of "2" adds " [2]".
      return m_trigger.ToString() + " " + m_address + " " + m_reason + " = " + m_data + (m_instance != "" ? " [" + m_instance + "]" : "");
    }
  }

  /// <summary>
  /// Carries the controller's ready flag; the subscription code copies it into its own ready state,
  /// which releases its waiting thread.
  /// </summary>
  class statusEventArgs : EventArgs
  {
    private bool m_status;
    internal statusEventArgs( bool s )
    {
      m_status = s;
    }
    internal bool Status
    {
      get { return (m_status); }
    }
  }

  /// <summary>
  /// Wraps one parsed ISY event, such as a pushed notification or a watchdog timeout, for
  /// NotificationEvent handlers.
  /// </summary>
  class isyEventArgs : EventArgs
  {
    private isy.isyEvent notification;
    internal isyEventArgs( isy.isyEvent n )
    {
      notification = n;
    }
    internal isy.isyEvent Notice
    {
      get { return (notification); }
    }
  }
}
