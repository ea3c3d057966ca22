/*
 * Keeps a lock-guarded record of the last ten device events, each an address and an event type, so
 * a caller can wait for an event from a given device. QueueDeviceEvent appends a record and drops
 * the oldest beyond ten, and Flush empties the list. Check polls the list every 100 ms until a
 * matching record appears or the timeout runs out, removing the record it matches.
 */
using System.Collections;


namespace ISYCommon
{
    static class ISYDeviceEvent
    {
        static private ArrayList m_device_event_queue = new ArrayList();

        struct EventRecord
        {
            internal string address;
            internal isy.EventTypes etype;
        }

        internal static void QueueDeviceEvent( string address, isy.EventTypes etype )
        {
            lock (m_device_event_queue)
            {
                EventRecord er = new EventRecord();
                er.address = address;
                er.etype = etype;

                m_device_event_queue.Add(er);

                // Adding an eleventh record drops the oldest, so at most ten are kept.
                if (m_device_event_queue.Count > 10)
                    m_device_event_queue.RemoveAt(0);
            }
        }

        internal static void Flush()
        {
            lock (m_device_event_queue)
            {
                m_device_event_queue.Clear();
            }
        }

        internal static bool Check(string address, int timeout)
        {
            return Check(address, isy.EventTypes.NONE, timeout);
        }

        /// <summary>
        /// Timeout is in milliseconds with a floor of 100. The list is rescanned after each 100 ms
        /// sleep, taken outside the lock so QueueDeviceEvent can add records meanwhile. With a
        /// timeout of 250 the list is scanned three times before false is returned.
        /// </summary>
        internal static bool Check(string address, isy.EventTypes e, int timeout)
        {
            if (timeout < 100)
                timeout = 100;

            while (timeout > 0)
            {
                lock (m_device_event_queue)
                {
                    for (int i = 0; i<m_device_event_queue.Count; i++)
                    {
                        EventRecord er = (EventRecord)m_device_event_queue[i];

                        if (er.address == address)
                        {
                            // 1. e == None where we don't care if a modification
                            //      or a confirmation occurred
                            // 2. ET == e for when we care
                            if ((e == isy.EventTypes.NONE) || ( e == er.etype))
                            {
                                // The matched record is consumed, so a second Check for the same
                                // event waits for a new one.
                                m_device_event_queue.RemoveAt(i);
                                return true;
                            }
                        }
                    }
                }

                System.Threading.Thread.Sleep(100);
                timeout -= 100;
            }

            return false;
        }
    }
}
