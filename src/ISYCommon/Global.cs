using System;

namespace ISYCommon
{
  class updateEventArgs : EventArgs
  {
    private node m_node;
    private string m_reason;
    private int m_capability;

    /// <summary>
    /// Without a reason the update is treated as "status" with capability 0.
    /// </summary>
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

    internal string NodeName { get { return (m_node.Name); } }
    /// <summary>
    /// Each read logs a deprecation warning, so frequent callers fill the log.
    /// </summary>
    internal string NodeStatus
    {
      get
      {
        isy_logger.WriteEntry( "*WARNING* Using deprecated property NodeStatus." );
        return (m_node.Status);
      }
    }
    internal string NodeAddress { get { return (m_node.Address); } }
    internal int NodeCapability { get { return (m_capability); } }
    internal string Reason { get { return (m_reason); } }
    internal node Node { get { return (m_node); } }
  }

  /// <summary>
  /// Carries the ISY ready state; true lets the subscription thread start connecting.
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
  /// Wraps one parsed ISY notice for notification and watchdog timeout listeners.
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
