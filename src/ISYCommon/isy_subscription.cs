/*
 * Keeps a long-lived event subscription to the ISY controller over a raw TCP socket and turns its
 * pushed XML messages into notification events. Start hooks the controller's ready state and
 * launches a background thread that waits for readiness, connects, sends a SOAP Subscribe request
 * and then reads the same socket line by line, parsing headers and Content-Length bodies. Incoming
 * data feeds the controller's WatchdogEvent, and the watchdog signals SubscribeEvent when traffic
 * stops, which makes read drop the connection so the thread reconnects. Thread handles, flags and
 * handler lists are static, so all instances share them.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace ISYCommon
{
  internal class isy_subscription
  {
    static private Thread m_sub_thread = null;
    static private Thread m_sub_restart = null;

    /// <summary>
    /// The add/remove accessors keep handlers in static delegates shared by every instance; Start
    /// resets all of them except trigger_event to null, so subscribe to those after calling Start.
    /// </summary>
    static NotificationEvent notice_event = null;
    static internal event NotificationEvent notice_subscribers
    {
      add { notice_event += value; }
      remove
      {
        if ( notice_event != null )
          notice_event -= value;
      }
    }
    static StartSceneCheck scene_event = null;
    static internal event StartSceneCheck scene_subscribers
    {
      add { scene_event += value; }
      remove
      {
        if ( scene_event != null )
          scene_event -= value;
      }
    }
    static CommunicationError comm_error = null;
    static internal event CommunicationError comm_err_subscribers
    {
      add { comm_error += value; }
      remove
      {
        if ( comm_error != null )
          comm_error -= value;
      }
    }
    static TriggerEvent trigger_event = null;
    static internal event TriggerEvent trigger_subscribers
    {
      add { trigger_event += value; }
      remove
      {
        if ( trigger_event != null )
          trigger_event -= value;
      }
    }

    static private bool m_ready = false;
    static private bool m_stopping = false;
    static private bool m_running = false;
    static private bool m_restart = false;
    static private string m_ip_address;
    static private TcpClient client;
    static private isy m_isy;

    static private int m_isy_timeout = 90 * 1000;
    static private uint ERROR = 17;
    static private uint WARNING = 18;
    static private uint NOTICE = 20;
    static private uint DEBUG1 = 21;
    static private uint DEBUG2 = 22;
    static private uint DUMP = 24;

    /// <summary>
    /// An instance field, so the Restart thread started by this instance can log the last body this
    /// instance read.
    /// </summary>
    private string m_last_received = "";
    internal isy_subscription()
    {
      m_ready = false;
      m_stopping = false;
      m_running = false;
    }
    internal void Start( isy the_isy, string ip )
    {
      m_isy = the_isy;
      m_ip_address = ip;
      // Handlers added before this point are dropped; trigger_event is not reset, so trigger
      // handlers survive a Start.
      notice_event = null;
      scene_event = null;
      comm_error = null;
      m_ready = false;

      // m_running is cleared only by Shutdown or by an unexpected exception in the thread, so a
      // second Start while the thread is live only logs a warning.
      if ( m_running == false )
      {
        if ( m_sub_thread != null ) // Pedantic check for a running thread
        {
          if ( m_sub_thread.IsAlive )
          {
            isy_logger.WriteEntry( "***   Subscription thread is still running!" );
            m_sub_thread.Join( 10 * 1000 );
            m_sub_thread.Abort();
          }
        }
        m_stopping = false;

        // Subscribing to ISY StatusUpdates
        m_isy.status_subscribers += new StatusUpdate( StatusChange );

        m_sub_thread = new Thread( new ThreadStart( SubscribeToISY ) );
        m_sub_thread.IsBackground = true;
        m_sub_thread.Name = "ISY Subscription";
        m_sub_thread.Start();
        m_running = true;
      }
      else
        isy_logger.WriteEntry( WARNING, "Subscription thread already running." );
    }

    internal void Shutdown()
    {
      m_stopping = true;
      // The pause gives the read loop, which rechecks m_stopping after each 100 ms poll, time to
      // leave on its own; Start must have run first, since m_sub_thread is dereferenced without a
      // null check.
      Thread.Sleep(600);
      if ( m_sub_thread.IsAlive )
      {
        m_sub_thread.Join( 5 * 1000 );
        m_sub_thread.Abort();
      }
      m_running = false;
    }

    /// <summary>
    /// Reports the controller's ready flag from StatusChange, not whether the subscription thread
    /// or socket is alive.
    /// </summary>
    internal bool Running { get { return (m_ready); } }

    internal int TimeOut
    {
      get { return m_isy_timeout; }
      set { m_isy_timeout = value; }
    }

    internal string IPAddress { set { m_ip_address = value; } }

    private void StatusChange( object sender, statusEventArgs e )
    {
      m_ready = e.Status;
    }

    /// <summary>
    /// Runs on its own thread after the first successful resubscribe that follows a watchdog-forced
    /// drop, and only logs the body that arrived last before that drop.
    /// </summary>
    private void Restart()
    {
      isy_logger.WriteEntry( ERROR, "Last message received before restart" );
      isy_logger.WriteEntry( ERROR, "  -> " + m_last_received );
    }
    private void SubscribeToISY()
    {
      StreamWriter writer = null;

      #region testing
      if ( trigger_event != null )
        trigger_event( this, new triggerEventArgs( ISY_TRIGGERS.ISY_CONNECTION,
          "Disconnected", "Subscription not started", "", new node() ) );
      #endregion

      try
      {
        isy_logger.WriteEntry( NOTICE, "Subscription thread started" );
        // Polls once per second until StatusChange reports the controller ready; this wait ignores
        // m_stopping, so only Shutdown's Join timeout and Abort end it.
        while ( m_ready == false )
          Thread.Sleep( 1000 );
        Thread.Sleep( 2 * 1000 );

        while ( m_stopping == false )
        {
          // If stopping is requested during connect, it returns an unconnected client; GetStream
          // then throws, the catch continues, and the loop test ends the thread.
          client = connect();
          try
          {
            writer = new StreamWriter( client.GetStream() );
          }
          catch ( Exception e )
          {
            isy_logger.WriteEntry( ERROR, "ISY network communication failure: Failed to create subscription write stream." );
            isy_logger.WriteEntry( ERROR, "  - " + e.Message );
            client.Close();
            continue;
          }

          if ( subscribe( writer ) == false )
          {
            writer.Close();
            client.Close();
            continue;
          }
          isy_logger.WriteEntry( DEBUG1, "Status update: Subscribed to ISY Messages." );

          #region testing
          if ( trigger_event != null )
            trigger_event( this, new triggerEventArgs( ISY_TRIGGERS.ISY_CONNECTION,
              "Connected", "Subscribed.", "", new node() ) );
          #endregion

          // Each scene-check handler is started separately with BeginInvoke, so slow checks run on
          // pool threads and do not delay reading events.
          if ( scene_event != null )
            foreach ( StartSceneCheck handler in scene_event.GetInvocationList() )
              handler.BeginInvoke( this, new EventArgs(), null, null );

          if ( m_restart == true )
          {
            m_restart = false;
            m_sub_restart = new Thread( new ThreadStart( Restart ) );
            m_sub_restart.IsBackground = true;
            m_sub_restart.Start();
          }

          // read returns true only when m_stopping ended it; any failure returns false, and this
          // loop then reconnects and resubscribes.
          bool exit = read( client, writer );
          isy_logger.WriteEntry( "Read exited with " + exit );

          writer.Close();
          isy_logger.WriteEntry( "Attemp to close TcpClient" );
          client.Close();

          if ( exit == true )
          {
            isy_logger.WriteEntry( "Return from subscription thread" );
            return;
          }
          else
            isy_logger.WriteEntry( "Bottom of subscription thread loop" );
        }
      }
      catch ( ThreadAbortException )
      {
      }
      catch ( Exception e )
      {
        // Any other exception ends the thread; clearing m_running lets a later Start launch a new
        // one.
        isy_logger.WriteEntry( DEBUG1, "Subscribe: Exception: " + e.Message );
        m_running = false;
        #region testing
        if ( trigger_event != null )
          trigger_event( this, new triggerEventArgs( ISY_TRIGGERS.ISY_CONNECTION,
            "Disconnected", "Connection to ISY has failed.", "", new node() ) );
        #endregion
      }
      return;
    }

    /// <summary>
    /// Retries until a connection succeeds or stopping is requested, sleeping 2 minutes after each
    /// failure. The counter is checked before each try, so after 5 failed tries (about 10 minutes)
    /// it raises comm_error, waits 5 minutes and starts counting again.
    /// </summary>
    private TcpClient connect()
    {
      int attempts = 0;
      client = new TcpClient();

      while ( m_stopping == false )
      {
        if ( attempts++ == 5 )
        {
          if ( comm_error != null )
            comm_error( this );
          isy_logger.WriteEntry( ERROR, "ISY Network Communication: Multiple connection failures. Retry in 5 minutes." );
          Thread.Sleep( 5 * 60 * 1000 );
          attempts = 0;
        }

        try
        {
          isy_logger.WriteEntry( NOTICE, "Connecting to " + m_ip_address );
          // An address such as "isy:8080" connects to port 8080, while a bare host uses 80; a
          // non-numeric port throws FormatException, which the general catch turns into a 2-minute
          // retry.
          if ( m_ip_address.Contains( ":" ) )
          {
            string[] isy_url = m_ip_address.Split( ':' );
            client.Connect( isy_url[0], Int32.Parse( isy_url[1] ) );
          }
          else
            client.Connect( m_ip_address, 80 );
        }
        catch ( SocketException e )
        {
          isy_logger.WriteEntry( WARNING, "Subscription Connect: Socket failure " + e.ErrorCode );
          Thread.Sleep( 2 * 60 * 1000 );
          continue;
        }
        catch ( Exception e )
        {
          isy_logger.WriteEntry( WARNING, "Subscription Connect: " + e.Message );
          isy_logger.WriteEntry( NOTICE, "Will retry connection in 2 minutes." );
          Thread.Sleep( 2 * 60 * 1000 );
          continue;
        }
        return client;
      }
      return client;
    }
    /// <summary>
    /// Sends one HTTP POST carrying a SOAP Subscribe whose reportURL of REUSE_SOCKET asks the
    /// controller to push events back over this same socket, which read then consumes. It returns
    /// false if any write fails, and the caller then closes the socket and reconnects.
    /// </summary>
    private bool subscribe( StreamWriter writer )
    {
      string sub_msg = "<s:Envelope><s:Body>";
      sub_msg += "<u:Subscribe";
      sub_msg += " xmlns:u='urn:udi-com:service:X_Insteon_Lighting_Service:1'>";
      sub_msg += "<reportURL>REUSE_SOCKET</reportURL>";
      sub_msg += "<duration>infinite</duration>";
      sub_msg += "</u:Subscribe></s:Body></s:Envelope>\r\n";
      try
      {
        writer.WriteLine( "POST /services HTTP/1.1" );
        writer.WriteLine( "ContentType: text/xml; charset=utf-8" );
        writer.WriteLine( "Authorization: " + m_isy.Authorize() );
        writer.WriteLine( "Content-Length: " + sub_msg.Length );
        writer.WriteLine( "SOAPAction: urn:udi-com:device:X_Insteon_Lighting_Service:1#Subscribe" );
        writer.WriteLine();
        writer.Write( sub_msg );
        writer.Flush();
        return true;
      }
      catch ( Exception e )
      {
        isy_logger.WriteEntry( ERROR, "ISY network communication failure: Subscription request write failed." );
        isy_logger.WriteEntry( ERROR, "  - " + e.Message );
        return false;
      }
    }
    /// <summary>
    /// Case-insensitive substring test; a null or empty needle counts as found.
    /// </summary>
    private static bool Contains( string source, string toCheck, StringComparison comp )
    {
      if ( string.IsNullOrEmpty( toCheck ) )
      {
        return true;
      }
      return source.IndexOf( toCheck, comp ) >= 0;
    }

    /// <summary>
    /// Reads the subscription socket until stopping, a drop or a watchdog signal. Headers arrive
    /// one line at a time; a Content-Length line arms a body read, and the next blank line triggers
    /// reading exactly that many bytes, which become a notification if they are event XML. Returns
    /// true only when stopping, false otherwise.
    /// </summary>
    private bool read( TcpClient client, StreamWriter writer )
    {
      NetworkStream stream;
      int content_length = 0;
      isy.isyEvent notice;
      string m_xml;

      string msg;
      bool read_data = false;
      try
      {
        stream = client.GetStream();
      }
      catch ( Exception e )
      {
        isy_logger.WriteEntry( ERROR, "ISY network communication: Failed to create subscription read stream." );
        isy_logger.WriteEntry( ERROR, "  - " + e.Message );
        return false;
      }

      int interval = 100;
      int count = 0;
      byte[] b = new byte[1];
      while ( m_stopping == false )
      {
        try
        {
          if ( stream.DataAvailable )
          {
            msg = "";
            // The watchdog is fed whenever data is waiting, so it fires only after the socket has
            // been silent for its whole timeout.
            m_isy.WatchdogEvent.Set();
            // The one-byte buffer makes each line be read byte by byte up to LF, with CR and LF
            // left out of msg.
            do
            {
              if ( stream.Read( b, 0, 1 ) <= 0 )
              {
                isy_logger.WriteEntry( ERROR, "The subscription connection to ISY has dropped." );
                stream.Close();
                return false;
              }
              if ( b[0] != '\r' && b[0] != '\n' )
                msg += Encoding.UTF8.GetString( b );
            }
            while ( b[0] != '\n' );
            count = 0; // reset inactive counter
          }
          else
          {
            if ( m_stopping == true )
            {
              isy_logger.WriteEntry( "Subscription thread stopping" );
              stream.Close();
              return true;
            }
            else if ( client.Connected == false )
            {
              isy_logger.WriteEntry( ERROR, "The subscription connection to ISY has dropped." );
              stream.Close();
              return false;
            }
            else if ( m_isy.SubscribeEvent.WaitOne( interval, false ) == true )
            {
              isy_logger.WriteEntry( ERROR, "The subscription connection to ISY has failed." );
              stream.Close();
              m_restart = true;
              return false;
            }
            else
            {
              // 120 * 1000 / 100 gives 1200 idle polls, about 120 seconds; the warning only logs
              // and resets the count, leaving the connection open.
              if ( ++count > (120 * 1000 / interval) )
              {
                isy_logger.WriteEntry( WARNING, "ISY subscription: No data for 120 seconds, network problem?." );
                count = 0;
              }
              continue;
            }
          }
        }
        catch ( Exception e )
        {
          isy_logger.WriteEntry( ERROR, "ISY network communication:: " + e.Message );
          stream.Close();
          return false;
        }

        if ( msg == null )
        {
          isy_logger.WriteEntry( WARNING, "ISY network communication: Read returned NULL, forcing subscription restart." );
          stream.Close();
          return false;
        }

        isy_logger.WriteEntry( DUMP, "Got a message of: " + msg );
        // Content header always preceded by a blank line
        if ( Contains( msg, "CONTENT-LENGTH", StringComparison.OrdinalIgnoreCase ) )
        {
          // Skips 15 characters, the length of "Content-Length:", so "Content-Length: 512" parses
          // " 512" to 512; Int32.Parse accepts the leading space.
          content_length = (Int32.Parse( msg.Substring( 15 ) ));
          read_data = true;
          isy_logger.WriteEntry( DUMP, "Found content length of " + content_length );
        }
        else if ( msg == "" )
        {
          // The body is read only if a Content-Length line came before this blank line and gave a
          // positive size; every blank line clears the armed state afterwards.
          if ( read_data && content_length > 0 )
          {
            isy_logger.WriteEntry( DUMP, "Reading content length size block" );
            byte[] data;
            try
            {
              using ( MemoryStream body = new MemoryStream() )
              {
                byte[] chunk = new byte[4096];
                int offset = 0;
                // Read may return fewer bytes than asked, so this loops until the full length
                // arrives; if the stream ends early, the partial body is kept.
                while ( offset < content_length )
                {
                  int got = stream.Read( chunk, 0, Math.Min( chunk.Length, content_length - offset ) );
                  if ( got <= 0 )
                    break;
                  body.Write( chunk, 0, got );
                  offset += got;
                }
                body.Write( new byte[2], 0, 2 );
                data = body.ToArray();
              }
            }
            catch ( Exception e )
            {
              isy_logger.WriteEntry( ERROR, "ISY network communication: Failed to read message data: " + e.Message );
              return false;
            }

            read_data = false; 
            content_length = 0; 
            string m = Encoding.UTF8.GetString( data );
            m_last_received = string.Copy( m );
            isy_logger.WriteEntry( DUMP, "Read block: " + m );
            if ( m.Contains( "SubscriptionResponse" ) )
            {
              // IGNORE
            }
            else if ( m.StartsWith( "<?xml" ) )
            {
              // The first 21 characters of the block, which begins with the XML declaration, are
              // cut before the rest is parsed into an isyEvent.
              m_xml = m.Substring( 21 );
              isy_logger.WriteEntry( DUMP, "m_xml = " + m_xml );
              isy_logger.WriteEntry( DEBUG2, "Received ISY Notice." );
              notice = new isy.isyEvent( m_isy, m_xml );
              // Only events that parse as valid reach notice_event, but the watchdog is fed either
              // way.
              if ( notice.Event.isValid )
              {
                if ( notice_event != null )
                  notice_event( this, new isyEventArgs( notice ) );
              }
              m_isy.WatchdogEvent.Set();
            }
            else
            {
              isy_logger.WriteEntry( DEBUG2, "Not XML data" );
            }
          }
          read_data = false;
        }
        else
          isy_logger.WriteEntry( DUMP, "Ignoring: " + msg );
      } // end subscription thread

      // Reached only after m_stopping is set, so the caller treats true as a request to end the
      // thread.
      isy_logger.WriteEntry( NOTICE, "ISY network communication: Exit subscription monitoring." );
      stream.Close();

      return true;
    }
    // Subscribe ends
  }
}
