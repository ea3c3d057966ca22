/*
 * A static logger. Each call passes a control word whose low 4 bits are the level and whose upper
 * bits are a source tag. Entries at or below the configured level get a tag prefix and go to the
 * string listeners and the (level, string) clients. While Enabled is set, they are also stored in
 * a buffer capped at 100000 entries. Pausing holds back delivery, and resuming replays the
 * buffered entries. Tracing and profiling look up the calling method's name in a traceinfo
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ISYCommon
{
	internal static class isy_logger
	{
		/// <summary>
		/// Source tags occupy bit 4 and above and are ORed with a level. For example, IL_EVNT |
		/// IL_DEBUG1 is 0x200 | 5, which is 0x205.
		/// </summary>
		public const uint	IL_ISY		= 0x1<<4;
		public const uint	IL_THRM		= 0x1<<5;
		public const uint	IL_INIT		= 0x1<<6;
		public const uint	IL_CONF		= 0x1<<7;
		public const uint	IL_HSPI		= 0x1<<8;
		public const uint	IL_EVNT		= 0x1<<9;
		public const uint	IL_CMDQ	    = 0x1<<10;

		/// <summary>
		/// Levels live in the low 4 bits, and smaller numbers pass more filters. IL_INFO is 0, so
		/// it passes at every threshold.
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

		/// <summary>
		/// The buffer of logEntry objects. WriteEntry, GetEvent, Clear and Save access it under
		/// logger_lock.
		/// </summary>
		public static ArrayList Events = new ArrayList();

        private static readonly Object logger_lock = new Object();

		private class logEntry
		{
			DateTime _TimeStamp;
			string _Message;
			uint _Level;

			internal uint Level {
				get { return _Level; }
				set { _Level = value; }
			}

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
		/// <summary>
		/// The default threshold is IL_WARNING, so levels 0 to 2 (info, error and warning) pass.
		/// </summary>
		private static int m_level = (int)IL_WARNING;
		private static bool m_add_timestamps = false;
		private static bool m_pause = false;
		/// <summary>
		/// Position in Events where the current pause began. Resuming replays from here.
		/// </summary>
		private static int m_index = 0;
		private static bool m_trace_started = false;
		private static Dictionary<string, traceinfo> m_functions = new Dictionary<string, traceinfo>();

		/// <summary>
		/// Multicast delegates built with Delegate.Combine and called through DynamicInvoke. A null
		/// value means nobody is registered.
		/// </summary>
		private static Delegate m_listeners = null;
		private static Delegate m_clients = null;


		public static bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public static LOG_LEVELS Level
		{
			get { return (LOG_LEVELS)m_level; }
			set { m_level = (int)value; }
		}

		/// <summary>
		/// Trace lines are written for the enabled functions of FunctionList.
		/// </summary>
		public static bool TraceEnabled { get; set; }

		/// <summary>
		/// Time and count the calls of the functions of FunctionList.
		/// </summary>
		public static bool Profiling { get; set; }

		/// <summary>
		/// Timestamps carry milliseconds.
		/// </summary>
		public static bool HiResolutionLogging { get; set; }

		/// <summary>
		/// The traceable functions, by name.
		/// </summary>
		public static Dictionary<string, traceinfo> FunctionList
		{
			get { return m_functions; }
		}

		/// <summary>
		/// Index of the newest buffered entry; -1 when the buffer is empty.
		/// </summary>
		public static int EventLogCount
		{
			get { return Events.Count - 1; }
		}

		public static bool UseTimeStamps
		{
			get { return m_add_timestamps; }
			set { m_add_timestamps = value; }
		}

		/// <summary>
		/// Pausing records the buffer length. Resuming sends each entry stored since then to
		/// listeners and clients, with its stored level, but without a timestamp prefix.
		/// </summary>
		public static bool Pause {
			set { 
				m_pause = value; 
				if (m_pause) 
					{ m_index = Events.Count; }
				else 
				{ 
					// Replays entries stored while paused, with their level; the text has no
					// timestamp prefix.
					for (int i = m_index; i < Events.Count; i++) 
					{
						logEntry e = (logEntry)Events[i];
						if (m_listeners != null) 
							m_listeners.DynamicInvoke(new object[] {e.Message} );
						if (m_clients != null) 
							m_clients.DynamicInvoke(new object[] {e.Level, e.Message} );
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
			WriteEntry(IL_INFO, msg);
		}


		public static void WriteEntry (uint control, string msg)
		{
			lock (logger_lock)
			{
				// The level is the lower 4 bits of control
				uint level = control & 0x0f;
				// For example, with the default threshold of 2, control 0x205 has level 5 and is
				// dropped entirely: it is neither delivered nor buffered.
				if (level <= m_level)
				{
					string m = "";

					// Add the timestamp
					if (m_add_timestamps)
					{
						// The timestamp has millisecond precision only when HiResolutionLogging is
						// set. Otherwise it uses DateTime's default format.
						m = (HiResolutionLogging ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") : DateTime.Now.ToString()) + "\t " ;
					}

					// Add the Source Tag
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

					// Live delivery is held back during a pause only while buffering is enabled.
					// With buffering off, nothing could be replayed later, so delivery goes ahead.
					if (m_listeners != null && (!m_pause || !m_enabled))
						m_listeners.DynamicInvoke(new object[] {m} );

					if (m_clients != null && (!m_pause || !m_enabled))
						m_clients.DynamicInvoke(new object[] {level, m} );

					// The stored message is rebuilt without the timestamp prefix, because the time
					// is kept separately in TimeStamp.
					if (m_enabled)
					{
						// logEntry entries require a timestamp.
						logEntry newEvent = new logEntry();
						newEvent.TimeStamp = DateTime.Now;
						newEvent.Level = level;
         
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

						// Past 100000 entries the oldest is dropped. m_index moves back by one so
						// that a pending replay still starts at the same entry.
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


		public static void Error (string msg) { WriteEntry(IL_ERROR, msg); }
		public static void Warning (string msg) { WriteEntry(IL_WARNING, msg); }
		public static void Status (string msg) { WriteEntry(IL_STATUS, msg); }
		public static void Notice (string msg) { WriteEntry(IL_NOTICE, msg); }
		public static void Debug (string msg) { WriteEntry(IL_DEBUG1, msg); }

		/// <summary>
		/// Makes list the set of traceable functions; count is the number of entries in it.
		/// </summary>
		public static void CreateFunctionList (Dictionary<string, traceinfo> list, int count)
		{
			// The dictionary is kept by reference, so entries the caller later adds or changes are
			// seen by Trace.
			m_functions = list;
		}

		/// <summary>
		/// Starts (true) or stops tracing and profiling; a start clears the profile counters.
		/// </summary>
		public static void TraceStart (bool start)
		{
			m_trace_started = start;
			if (start)
			{
				// Starting a trace zeroes the Count and TimeInFunction of every traceinfo.
				foreach (traceinfo t in m_functions.Values)
				{
					t.Count = 0;
					t.TimeInFunction = TimeSpan.Zero;
				}
			}
		}

		/// <summary>
		/// The stack frame is only taken when tracing or profiling is on.
		/// </summary>
		public static void Trace (string msg) { if (Tracing) Trace(Caller(), msg); }

		public static void Trace (string function, string msg)
		{
			traceinfo t;
			// Writes at IL_INFO (level 0), so trace lines pass any level threshold.
			if (m_trace_started && TraceEnabled && m_functions.TryGetValue(function, out t) && t.Enabled)
				WriteEntry(IL_INFO, "TRACE " + function + ": " + msg);
		}

		public static void TraceEnter () { if (Tracing) TraceEnter(Caller(), ""); }
		public static void TraceEnter (string msg) { if (Tracing) TraceEnter(Caller(), msg); }
		public static void TraceLeave () { if (Tracing) TraceLeave(Caller(), ""); }
		public static void TraceLeave (string msg) { if (Tracing) TraceLeave(Caller(), msg); }

		/// <summary>
		/// Whether the calling function is looked up at all.
		/// </summary>
		private static bool Tracing
		{
			get { return m_trace_started && (TraceEnabled || Profiling); }
		}

		private static void TraceEnter (string function, string msg)
		{
			traceinfo t;
			// Profiling records the entry time, and the matching TraceLeave calls UpdateTime on
			// the same traceinfo. Both are looked up by method name, so overloads share one entry.
			if (m_trace_started && Profiling && m_functions.TryGetValue(function, out t))
				t.EnterTime = DateTime.Now;
			Trace(function, "enter " + msg);
		}

		private static void TraceLeave (string function, string msg)
		{
			traceinfo t;
			if (m_trace_started && Profiling && m_functions.TryGetValue(function, out t))
				t.UpdateTime();
			Trace(function, "leave " + msg);
		}

		private static string Caller ()
		{
			// Frame 0 is Caller, frame 1 is the public Trace/TraceEnter/TraceLeave wrapper, and
			// frame 2 is the method being traced.
			return new StackFrame(2).GetMethod().Name;
		}

		/// <summary>
		/// One buffered entry: date/time, message and level.
		/// </summary>
		public static string[] GetEvent (int index)
		{
			lock (logger_lock)
			{
				// An index outside 0 to EventLogCount makes the ArrayList indexer throw
				// ArgumentOutOfRangeException.
				logEntry e = (logEntry)Events[index];
				return new string[] { e.TimeStamp.ToString(), e.Message, ((LOG_LEVELS)e.Level).ToString() };
			}
		}

		/// <summary>
		/// Stops every output: listeners, clients and the buffer.
		/// </summary>
		public static void ClearOutputs ()
		{
			m_listeners = null;
			m_clients = null;
			// With m_enabled false, entries are no longer buffered and pausing no longer holds
			// back delivery to listeners or clients added later.
			m_enabled = false;
		}

		public static void Clear()
		{
			lock (logger_lock)
			{
				Events.Clear();
			}
		}
     
		/// <summary>
		/// Hides object.ToString with a static method. Entries are separated by '\r' alone.
		/// </summary>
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
					// FileMode.Create overwrites an existing file. Each line holds the timestamp,
					// a tab, a space and the message.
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
				// A failure is reported only to string listeners. Clients get nothing, and nothing
				// is reported when no listener is registered.
				if (m_listeners != null)
					m_listeners.DynamicInvoke(new object[] {"Failed to save Log: " + e.Message });
			}
		}
	}
}
