/*
 * Watches the controller's event traffic and forces a resubscription when it stops. A background
 * thread waits on WatchdogEvent, which the subscription reader sets whenever data arrives; if a
 * wait runs the full timeout unsignalled, the thread notifies timeout_event with a
 * WATCHDOG_TIMEDOUT event and sets SubscribeEvent, which makes the reader drop and rebuild its
 * connection.
 */
using System.Net.Sockets;
using System.Threading;

namespace ISYCommon
{
	class isy_watchdog
	{
		static private Thread m_watchdog_thread;
		static private bool m_ready = false;
		static private bool m_stopping = false;
		static private int m_timeout = 30 * 1000;

		static private isy m_isy;

		static private uint STATUS = 19;
		static private uint DEBUG1 = 21;

    static NotificationEvent timeout_event = null;
    static internal event NotificationEvent timeout_subscribers
    {
      add { timeout_event += value; }
      remove
      {
        if ( timeout_event != null )
          timeout_event -= value;
      }
    }

    internal isy_watchdog()
		{
			m_ready = false;
			m_stopping = false;
		}

		internal void Start( isy the_isy, int timeout )
		{
			m_isy = the_isy;
			m_timeout = timeout;
			// Handlers added before Start are dropped, so subscribe after calling it.
			timeout_event = null;

			if ( m_ready == false )
			{
				m_stopping = false;

				m_watchdog_thread = new Thread( new ThreadStart( watchdog ) );
				m_watchdog_thread.IsBackground = true;
				m_watchdog_thread.Name = "ISY Watchdog";
				m_watchdog_thread.Start();
			}
		}

		internal void Shutdown()
		{
			m_stopping = true;
			// Setting the event wakes the waiting thread at once, so it sees m_stopping without
			// sitting out the full timeout.
			m_isy.WatchdogEvent.Set();
			if ( m_watchdog_thread.IsAlive )
			{
				m_watchdog_thread.Join( 10 * 1000 );
				m_watchdog_thread.Abort();
			}
		}

		internal int Timeout
		{
			get { return m_timeout; }
			set
			{
				m_timeout = value;
				isy_logger.WriteEntry( STATUS,
					"Watchdog thread timeout: " + (m_timeout / 1000) + " seconds." );
			}
		}

		internal bool Running { get { return m_ready; } }

		private void watchdog()
		{
			isy.isyEvent timeout_notice = new isy.isyEvent( m_isy, isy.EventTypes.WATCHDOG_TIMEDOUT, 0, 0, 0 );
			isy_logger.WriteEntry( STATUS, "Watchdog thread started for " + (m_timeout / 1000) + " seconds." );
			m_ready = true;
			while ( m_stopping == false )
			{
				try
				{
					// With the default 30000 ms, 30 seconds without a signal counts as a timeout;
					// any signal just starts a new wait.
					if ( m_isy.WatchdogEvent.WaitOne( m_timeout, false ) == false )
					{
						NotificationEvent handler = timeout_event;
						if ( handler != null )
							handler( this, new isyEventArgs( timeout_notice ) );
						// Reset network subscription 
						m_isy.SubscribeEvent.Set();
					}
				}
				catch ( ThreadInterruptedException )
				{
					m_ready = false;
					return;
				}
				catch ( ThreadAbortException e )
				{
					// The runtime rethrows ThreadAbortException after this block, so the thread
					// still ends after logging.
					isy_logger.WriteEntry( DEBUG1, "Watchdog: Caught abort: " + e.Message );
				}
			}
			m_ready = false;
		}
	} // end watchdog
}
