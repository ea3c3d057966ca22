/*
 * Queues commands for an isy instance and runs them one at a time on a background thread. Each
 * isyCmdArgs carries one command. Callers call Start with the isy and then Add commands; Add
 * appends under the list's lock and signals the worker. The worker drains the list from the front,
 * calling ProcessCommand and then setting CommandCompleteEvent, and raises COMMAND_QUEUE_EMPTY
 * once the list is drained. All queue state is static, so every CommandQueue instance shares one
 * list and one worker.
 */
using System;
using System.Collections;
using System.Threading;

namespace ISYCommon {

    #region isy command related classes
    /// <summary>
    /// Holds the single string value sent with an I_REST_CMD command.
    /// </summary>
    internal class VariableParam {
        private string _value;
        internal string value { get => _value;
                                set => _value = value;
        }
    }

    internal class isyCmdArgs : EventArgs {
        private COMMAND_TYPES _Type;
        private string _Address;
        private UDIServiceParam _ControlParams;
        private D2DParam _D2DParams;
        private QueryParam _QueryParams;
        private VariableParam _VariableParams;
        private bool _Wait;
        private string _Request;
        private string _Command;
        private string _FullName;

        internal COMMAND_TYPES Type { get => _Type; set => _Type = value; }
        internal string Address { get => _Address; set => _Address = value; }
        internal UDIServiceParam ControlParams { get => _ControlParams; set => _ControlParams = value; }
        internal D2DParam D2DParams { get => _D2DParams; set => _D2DParams = value; }
        internal QueryParam QueryParams { get => _QueryParams; set => _QueryParams = value; }
        internal VariableParam VariableParams { get => _VariableParams; set => _VariableParams = value; }
        internal bool Wait { get => _Wait; set => _Wait = value; }
        internal string Request { get => _Request; set => _Request = value; }
        internal string Command { get => _Command; set => _Command = value; }
        internal string FullName { get => _FullName; set => _FullName = value; }

        /// <summary>
        /// The overload chosen sets Type: UDIServiceParam gives I_DEVICE_CMD, D2DParam
        /// I_PROGRAM_CMD, QueryParam I_QUERY_CMD and VariableParam I_REST_CMD. Only the matching
        /// parameter property is set and the others stay null; only this overload lets the caller
        /// choose Wait.
        /// </summary>
        internal isyCmdArgs(string address, string full_name, UDIServiceParam control, bool wait) { this.Type = COMMAND_TYPES.I_DEVICE_CMD; this.Wait = wait; this.FullName = full_name; this.Address = address; this.ControlParams = control; }
        internal isyCmdArgs(string address, string full_name, D2DParam control) { this.Type = COMMAND_TYPES.I_PROGRAM_CMD; this.Wait = false; this.FullName = full_name; this.Address = address; this.D2DParams = control; }
        internal isyCmdArgs(string address, string full_name, QueryParam control) { this.Type = COMMAND_TYPES.I_QUERY_CMD; this.Wait = false; this.FullName = full_name; this.Address = address; this.QueryParams = control; }
        internal isyCmdArgs(string address, string full_name, VariableParam control) { this.Type = COMMAND_TYPES.I_REST_CMD; this.Wait = false; this.FullName = full_name; this.Address = address; this.VariableParams = control; }
    }

    internal class CommandQueue {
        static isy the_isy;
        static ArrayList queue;
        static bool running;
        static bool flushing;
        static Thread q_thread;
        static EventWaitHandle wait_on_notice = new AutoResetEvent(false);
        static uint NOTICE = 1028u;
        static uint DEBUG2 = 1029u;

        /// <summary>
        /// The fields are static, so constructing any instance replaces the shared list and clears
        /// running, which lets the next Start launch a worker thread.
        /// </summary>
        internal CommandQueue() {
            flushing = false;
            queue = new ArrayList();
            running = false;
        }
        internal void Start(isy i) {
            the_isy = i;
            // While running is set, repeated Start calls only replace the_isy and start no second
            // thread.
            if (!running) {
                running = true;
                q_thread = new Thread(new ThreadStart(QueueLoop));
                q_thread.IsBackground = true;
                q_thread.Name = "ISY Command Queue";
                q_thread.Start();
            }
        }
        internal void Add(object sender, isyCmdArgs command) {
            // Before Start, or after Shutdown, the command is dropped without any notice.
            if (running) {
                lock (queue.SyncRoot) {
                    queue.Add(command);
                }
                isy_logger.WriteEntry(DEBUG2, "Command for " + command.FullName + " added to queue. Queue size = " + queue.Count.ToString());
                // Records the size the list had just after this add; for example, two pending
                // commands plus this one gives 3.
                the_isy.MaxCommandBacklog = queue.Count;
                // The AutoResetEvent collapses several Sets into one wake-up, which is enough
                // because the worker drains the whole list each time it wakes.
                wait_on_notice.Set();
            }
        }
        internal int Backlog() {
            isy_logger.WriteEntry(NOTICE, "The current command backlog is " + queue.Count.ToString() + " commands.");
            return queue.Count;
        }
        internal void Flush() {
            flushing = true;
            // Returns only after the worker has removed every entry; while flushing is set, those
            // entries are removed without being passed to ProcessCommand.
            while (queue.Count > 0) { }
            flushing = false;
        }
        internal void Shutdown() {
            running = false;
            if (q_thread.IsAlive) {
                // The loop notices running is false within its 250 ms wait, unless a command is
                // still being processed.
                q_thread.Join(10000);
                q_thread.Abort();
            }
        }
        private void QueueLoop() {
            try {
                while (running) {
                    // The timeout lets the loop recheck running even when no command arrives.
                    if (wait_on_notice.WaitOne(250, false)) {
                        while (queue.Count > 0) {
                            isyCmdArgs c;

                            // The lock is held while ProcessCommand runs, so concurrent Add calls
                            // block until the command finishes.
                            lock (queue.SyncRoot) {
                                c = (isyCmdArgs)queue[0];
                                if (!flushing) {
                                    isy_logger.WriteEntry(DEBUG2, "Processing Command for " + c.FullName + ". Queue size = " + queue.Count.ToString());
                                    the_isy.ProcessCommand(this, c);
                                    the_isy.CommandCompleteEvent.Set();
                                }
                                isy_logger.WriteEntry(DEBUG2, "Command for " + c.FullName + " finished and removed from queue. Queue size = " + queue.Count.ToString());
                                // Removal happens after processing, so queue.Count still includes
                                // the command in progress.
                                queue.RemoveAt(0);
                            }
                        }
                        // Raised after each drained wake-up, including one where flushing emptied
                        // the list.
                        the_isy.ProcessEvent(this, new isyEventArgs(new isy.isyEvent(the_isy, isy.EventTypes.COMMAND_QUEUE_EMPTY,
                                                                                     the_isy.ThresholdCommandBacklog,
                                                                                     the_isy.CurCommandBacklog, the_isy.MaxCommandBacklog)));
                    }
                }
            } catch (ThreadInterruptedException) { }
        }
    }
    #endregion isy command related classes
}
