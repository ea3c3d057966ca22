/*
 * Buffers events on a single background thread so that each one reaches the_isy.ProcessEvent in
 * the order it was added. Add appends under the list's lock and sets an auto-reset event. The loop
 * wakes on that event, drains the list front to back and then reports an EVENT_QUEUE_EMPTY event
 * carrying the backlog figures. Flush makes the loop drop pending events instead of processing
 * them, and waits until the list is empty. Every field is static, so all instances share one list,
 * one thread and one running flag.
 */
using System.Collections;
using System.Threading;

namespace ISYCommon
{
	internal class EventQueue 
	{
		private static readonly uint DEBUG2 = isy_logger.IL_EVNT | isy_logger.IL_DEBUG1;

		private static ISYCommon.isy the_isy;
		private static ArrayList queue;
		private static bool running;
		private static bool flushing;
		private static Thread q_thread;
		/// <summary>
		/// An auto-reset event, so each Set wakes the loop once. Several Adds made before the loop
		/// waits again collapse into one wake-up, and that single drain handles them all.
		/// </summary>
		private static EventWaitHandle wait_on_notice = new AutoResetEvent(false);

		internal EventQueue ()
		{
			flushing = false;
			queue = new ArrayList();
			running = false;
		}

		/// <summary>
		/// Replaces the_isy on every call, but creates the thread only when the queue is not
		/// already running. Events still pending from an earlier run are cleared.
		/// </summary>
		internal void Start(ISYCommon.isy i)
		{
			the_isy = i;

			// Calling Add before Start does nothing, because running is still false and the event
			// is discarded.
			if  (! running)
			{
				running = true;
				queue.Clear();
				q_thread = new Thread(new ThreadStart(QueueLoop));
		        q_thread.IsBackground = true;
		        q_thread.Name = "ISY Event Queue";
		        q_thread.Start();
			}
		}


		internal void Add(object sender, isyEventArgs evnt)
		{
			if (running)
			{
				lock (queue.SyncRoot)
				{
					queue.Add(evnt);
				}

				isy_logger.WriteEntry(DEBUG2, "Event added to queue. Queue size = " + queue.Count.ToString());
				// Passes the current list length, including the event just added, to
				// the_isy.MaxEventBacklog.
				the_isy.MaxEventBacklog = queue.Count;
				wait_on_notice.Set();
			}
		}


		internal int Backlog()
		{
			isy_logger.WriteEntry(DEBUG2, "The current event backlog is " + queue.Count.ToString() + " events.");
			return queue.Count;
		}

		internal void Flush()
		{
			// While flushing is set, the loop removes each event without calling ProcessEvent.
			// This method polls every 10 ms until the list is empty.
			flushing = true;
			while (queue.Count > 0)
			{
				Thread.Sleep(10);
			}
			flushing = false;
		}

		internal void Shutdown()
		{
			running = false;
			if (q_thread.IsAlive)
			{
				// Waits up to 10 seconds for the loop to see running as false, which it checks at
				// least every 250 ms, then aborts the thread.
				q_thread.Join(10000);
				q_thread.Abort();
			}
		}

		private void QueueLoop()
		{

			while(running) 
			{
				// Wait for an add
				if (wait_on_notice.WaitOne(250, false)) 
				{

					// Pop em off the queue
					isyEventArgs evt;

					while (queue.Count > 0)
					{
						lock(queue.SyncRoot)
						{
							// Even during a flush the event is removed below, so the loop always
							// makes progress through the list.
							if (!flushing)
							{
								evt = (isyEventArgs)queue[0];
						
								// Call event handler
								the_isy.ProcessEvent(this, evt);
							}

							// Remove the Event from the queue only after it is processed.
							queue.RemoveAt(0);
							isy_logger.WriteEntry(DEBUG2, "Event removed from queue. Queue size = " + queue.Count.ToString());
						}

					}

					// Signal queue empty condition.
					the_isy.ProcessEvent(this, new isyEventArgs(new isy.isyEvent(the_isy, isy.EventTypes.EVENT_QUEUE_EMPTY, the_isy.ThresholdEventBacklog, the_isy.CurEventBacklog, the_isy.MaxEventBacklog)));

				}

			}
		}
	}
}
