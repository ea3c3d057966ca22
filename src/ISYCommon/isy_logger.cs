using System;
using System.Collections;
using System.IO;

namespace ISYCommon
{
	internal static class isy_logger
	{
		/// <summary>
		/// Source tags use bits 4 and up and the level sits in the low 4 bits, so a control word is
		/// tag | level, e.g. IL_EVNT | IL_DEBUG1 = 0x200 | 5 = 0x205.
		/// </summary>
		public const uint	IL_ISY		= 0x1<<4;
		public const uint	IL_THRM		= 0x1<<5;
		public const uint	IL_INIT		= 0x1<<6;
		public const uint	IL_CONF		= 0x1<<7;
		public const uint	IL_HSPI		= 0x1<<8;
		public const uint	IL_EVNT		= 0x1<<9;
		/// <summary>
		/// No case in WriteEntry matches IL_CMDQ, so its messages carry no prefix.
		/// </summary>
		public const uint	IL_CMDQ	    = 0x1<<10;

		/// <summary>
		/// A message passes only when its level is at most Level; lower numbers are more important.
		/// </summary>
		public const uint	IL_INFO		=  0;
		public const uint	IL_ERROR	=  1;
		public const uint	IL_WARNING	=  2;
		public const uint	IL_STATUS	=  3;
		public const uint	IL_NOTICE	=  4;
		public const uint	IL_DEBUG1	=  5;
		public const uint	IL_DEBUG2	=  6;
		public const uint	IL_DEBUG3	=  7;
		public const uint	IL_ALL		=  8;

		public delegate void EventClient (string msg);
		public delegate void EventClientEx (uint level, string msg);

		public static ArrayList Events = new ArrayList();

        private static readonly Object logger_lock = new Object();

		private class logEntry
		{
			DateTime _TimeStamp;
			string _Message;

			internal DateTime TimeStamp {
				get { return _TimeStamp; }
				set { _TimeStamp = value; }
			}

			internal string Message {
				get { return _Message; }
				set { _Message = value; }
			}
		}

		private static bool m_enabled = true;
		private static int m_level = (int)IL_WARNING;
		private static bool m_add_timestamps = false;
		private static bool m_pause = false;
		private static int m_index = 0;

		private static Delegate m_listeners = null;
		private static Delegate m_clients = null;


		public static bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public static int Level
		{
			get { return m_level; }
			set { m_level = value; }
		}

		public static bool UseTimeStamps
		{
			get { return m_add_timestamps; }
			set { m_add_timestamps = value; }
		}

		public static bool Pause {
			set { 
				m_pause = value; 
				if (m_pause) 
					{ m_index = Events.Count; }
				else 
				{ 
					// Replays entries stored while paused. Clients get level 0 because the
					// original level is not stored, and the text has no timestamp prefix.
					for (int i = m_index; i < Events.Count; i++) 
					{
						logEntry e = (logEntry)Events[i];
						if (m_listeners != null) 
							m_listeners.DynamicInvoke(new object[] {e.Message} );
						if (m_clients != null) 
							m_clients.DynamicInvoke(new object[] {0u, e.Message} );
					}
				} 
			}
		}


		public static void AddListener (EventClient client)
		{
            m_listeners = Delegate.Combine(m_listeners, client);
		}
	
		public static void RemoveListener (EventClient client)
		{
            m_listeners = Delegate.Remove(m_listeners, client);
		}


		public static void AddClient (EventClientEx client)
		{
            m_clients = Delegate.Combine(m_clients, client);
		}
	
		public static void RemoveClient (EventClientEx client)
		{
            m_clients = Delegate.Remove(m_clients, client);
		}


		public static void WriteEntry (string msg)
		{
			WriteEntry(0, msg);
		}


		public static void WriteEntry (uint control, string msg)
		{
			lock (logger_lock)
			{
				// The level is the lower 4 bits of control
				uint level = control & 0x0f;
				// The uint and int operands are widened to long, so a negative Level suppresses
				// every message.
				if (level <= m_level)
				{
					string m = "";

					// Add the timestamp
					if (m_add_timestamps)
					{
						m = DateTime.Now.ToString() + "\t " ;
					}

					// Add the Source Tag
					switch (control & 0xFFFFFFF0)	// just extacted the control mask
					{
						// Only a control whose upper bits equal exactly one listed tag gets a
						// prefix; two tags combined fall through to default.
						case isy_logger.IL_ISY: m += "COMM: " + msg; break;
						case isy_logger.IL_THRM: m += "THRM: " + msg; break;
						case isy_logger.IL_INIT: m += "INIT: " + msg; break;
						case isy_logger.IL_CONF: m += "CONF: " + msg; break;
						case isy_logger.IL_HSPI: m += "MAIN: " + msg; break;
						case isy_logger.IL_EVNT: m += "EVNT: " + msg; break;
						default: m += msg; break;
					}

					// Listeners and clients run inside logger_lock, so a slow one delays logging
					// on every other thread.
					if (m_listeners != null)
						m_listeners.DynamicInvoke(new object[] {m} );

					if (m_clients != null)
						m_clients.DynamicInvoke(new object[] {level, m} );

					if (m_enabled)
					{
						// logEntry entries require a timestamp.
						logEntry newEvent = new logEntry();
						newEvent.TimeStamp = DateTime.Now;
         
						// Add the Source Tag
						m = "";
						switch (control & 0xFFFFFFF0)	// just extacted the control mask
						{
							case isy_logger.IL_ISY: m += "COMM: " + msg; break;
							case isy_logger.IL_THRM: m += "THRM: " + msg; break;
							case isy_logger.IL_INIT: m += "INIT: " + msg; break;
							case isy_logger.IL_CONF: m += "CONF: " + msg; break;
							case isy_logger.IL_HSPI: m += "MAIN: " + msg; break;
							case isy_logger.IL_EVNT: m += "EVNT: " + msg; break;
							default: m += msg; break;
						}

						newEvent.Message = m;
						Events.Add(newEvent);

						// Caps memory at 100000 entries: the oldest is dropped and m_index shifted
						// so a pending replay still starts at the same entry.
						if (Events.Count > 100000)
						{
							Events.RemoveAt(0);
							if (m_index > 0)
								m_index--;
						}
					}
				}
			}
		}


		public static void Clear()
		{
			lock (logger_lock)
			{
				Events.Clear();
			}
		}
     
		public new static string ToString()
		{
			string s = "";

			if (Events.Count > 0)
			{
				for (int i = 0; i <= Events.Count - 1; i++)
				{
					logEntry e = (logEntry)Events[i];
					s += e.TimeStamp.ToString() + '\t' + " " + e.Message + '\r' ;
				}

				return s;
			}
			else
				return "";
		}

		public static void Save (string fname)
		{
			try
			{
				lock (logger_lock)
				{
					// FileMode.Create overwrites an existing file. Any failure is reported to
					// listeners only and never thrown.
					FileStream f = new FileStream(fname, FileMode.Create);
					StreamWriter w = new StreamWriter(f);

					for (int i = 0; i <= Events.Count - 1; i++)
					{
						logEntry e = (logEntry)Events[i];
						w.WriteLine( e.TimeStamp.ToString() + '\t' + " " + e.Message );
					}

					w.Close();
					f.Close();
				}
			}
			catch (Exception e)
			{
				if (m_listeners != null)
					m_listeners.DynamicInvoke(new object[] {"Failed to save Log: " + e.Message });
			}
		}
	}
}
