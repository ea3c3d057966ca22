/*
 * Provides two row comparers for sorting string arrays, a power-meter node with two capabilities,
 * and a WebSocket client that subscribes to the ISY event stream. Start hooks the ISY status event
 * and launches a background connect thread. That thread waits until a status update marks the
 * connection ready, opens a TCP socket, sends an HTTP upgrade handshake and starts a receive loop.
 * The loop waits for data and issues asynchronous reads whose callback parses WebSocket frames,
 * raises notice events for XML notifications and answers pings and closes. Static flags and two
 * reset events coordinate these threads, and 120 seconds of silence makes the loop reconnect by
 * calling Connect again.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HSPI_ISYInsteon
{
    /// <summary>
    /// Orders string-array rows by one column using ordinal case-insensitive comparison, for use
    /// with non-generic sorts.
    /// </summary>
    class name_compare : IComparer
    {
        /// <summary>
        /// Column to compare; the parameterless constructor leaves it at column 0.
        /// </summary>
        int index = 0;
        public name_compare()
        { }
        public name_compare(int i)
        {
            index = i;
        }
        int IComparer.Compare(Object x, Object y)
        {
            string[] a = (string[])x;
            string[] b = (string[])y;
            // Only column 6 gets a tie-break: rows equal there are ordered by column 0, so rows
            // ending {"b",…,"x"} and {"a",…,"x"} sort "a" first.
            if ((index == 6) && (a[index] == b[index]))
                return String.Compare(a[0], b[0], StringComparison.OrdinalIgnoreCase);
            return String.Compare(a[index], b[index], StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Orders string-array rows numerically by one column, so "9" sorts before "10" where a string
    /// comparison would put "10" first.
    /// </summary>
    class number_compare : IComparer
    {
        int index = 0;
        public number_compare()
        { }
        public number_compare(int i)
        {
            index = i;
        }
        int IComparer.Compare(Object x, Object y)
        {
            string[] a = (string[])x;
            string[] b = (string[])y;
            // double.Parse uses the current culture and throws on empty or non-numeric cells,
            // which aborts the whole sort.
            double na = double.Parse(a[index]);
            double nb = double.Parse(b[index]);
            if (na < nb) return -1;
            if (na > nb) return 1;
            return 0;
        }
    }
}

namespace ISYCommon
{
    public class imeter_node : node
    {
        /// <summary>
        /// Reports the number of enum members, currently 2, so callers iterate capabilities 0 and
        /// 1.
        /// </summary>
        internal override int Capabilities { get { return capabilities; } }
        internal string Units { get; set; }
        internal bool Primary { get; set; }
        internal enum isy_power_cap_t { ISY_POWER_CPW, ISY_POWER_TPW }
        /// <summary>
        /// Holds one value slot per capability, filled by the constructor; a capability number
        /// outside the enum throws KeyNotFoundException on lookup.
        /// </summary>
        private Dictionary<isy_power_cap_t, imetervalues> t_data =
            new Dictionary<isy_power_cap_t, imetervalues>();
        private int capabilities = Enum.GetNames(typeof(isy_power_cap_t)).Length;

        /// <summary>
        /// Keeps one reading in double, int and string form and resynchronises all three whenever
        /// any one is assigned.
        /// </summary>
        class imetervalues
        {
            private double d_value;
            private int i_value;
            private string s_value;
            internal int ID { get; set; }
            internal imetervalues(double value)
            {
                d_value = value;
                // The int form truncates toward zero, so 3.9 is stored as 3.
                i_value = (int)value;
                s_value = value.ToString();
            }
            internal imetervalues(string value)
            {
                s_value = value;
                // Failed parses leave zero; "12.5" gives 12.5 as a double but 0 as an int because
                // int.TryParse rejects the decimal point.
                double.TryParse(value, out d_value);
                int.TryParse(value, out i_value);
            }
            internal double AsDouble { get { return d_value; } set { d_value = value; i_value = (int)value; s_value = value.ToString(); } }
            internal int AsInt { get { return i_value; } set { i_value = value; d_value = value; s_value = value.ToString(); } }
            internal string AsString { get { return s_value; } set { s_value = value; double.TryParse(value, out d_value); int.TryParse(value, out i_value); } }
        }

        /// <summary>
        /// Seeds every capability with 0.0 and ID 0, which IsConfigured treats as not configured.
        /// </summary>
        internal imeter_node()
        {
            foreach (isy_power_cap_t cap in (isy_power_cap_t[])Enum.GetValues(typeof(isy_power_cap_t)))
            {
                t_data.Add(cap, new imetervalues(0.0));
            }
        }

        internal override string DisplayName(int capability)
        {
            switch ((isy_power_cap_t)capability)
            {
                case isy_power_cap_t.ISY_POWER_CPW:
                    return Name + " - CPW";
                case isy_power_cap_t.ISY_POWER_TPW:
                    return Name + " - TPW";
                default:
                    return Name + " - Unknown";
            }
        }

        internal override string GetStatus(int cap)
        {
            // Returns the string form exactly as last assigned, not a reformatted number.
            return t_data[(isy_power_cap_t)cap].AsString;
        }

        internal override void SetStatus(int cap, string val)
        {
            // Assigning the string form also reparses it, so a non-numeric status makes GetValue
            // and Value return 0.
            t_data[(isy_power_cap_t)cap].AsString = val;
        }

        internal double GetValue(int cap)
        {
            return t_data[(isy_power_cap_t)cap].AsDouble;
        }

        /// <summary>
        /// Only two sentinel values trigger a command: -4 sends QUERY and -5 sends RESET, and any
        /// other value does nothing. parameter stays empty for both.
        /// </summary>
        internal override void SetValue(isy isy, int cap, double value)
        {
            string action = "";
            string parameter = "";
            if (value == -4)
                action = "QUERY";
            else if (value == -5)
                action = "RESET";

            if (action != "")
            {
                // Control failures are logged and swallowed, so callers get no error signal.
                try
                {
                    isy.Control(this, action, parameter);
                }
                catch (Exception e)
                {
                    isy_logger.Error("Failed to send " + action + " to " + parameter + ". " + e.Message);
                }
            }
        }

        internal override int Value(int cap)
        {
            // Truncates the double reading, so 1499.9 is reported as 1499.
            return (int)t_data[(isy_power_cap_t)cap].AsDouble;
        }

        internal override void SetID(int cap, int id)
        {
            isy_power_cap_t i = (isy_power_cap_t)cap;
            t_data[i].ID = id;
        }

        internal override int GetID(int cap)
        {
            return t_data[(isy_power_cap_t)cap].ID;
        }

        internal override bool IsConfigured(int cap)
        {
            isy_power_cap_t i = (isy_power_cap_t)cap;
            // A capability counts as configured only once it has a positive ID.
            return (t_data[i].ID > 0);
        }

        /// <summary>
        /// Returns true if any capability carries the ID; while both still have the default 0,
        /// MatchID(0) returns true.
        /// </summary>
        internal override bool MatchID(int id)
        {
            foreach (isy_power_cap_t cap in (isy_power_cap_t[])Enum.GetValues(typeof(isy_power_cap_t)))
            {
                if (t_data[cap].ID == id)
                    return true;
            }
            return false;
        }

        internal override string ToString(int c)
        {
            isy_power_cap_t i = (isy_power_cap_t)c;
            switch (i)
            {
                case isy_power_cap_t.ISY_POWER_CPW:
                    // Formats with no decimals and group separators, so 1234.6 becomes "1,235 W"
                    // under an English culture.
                    return t_data[i].AsDouble.ToString("N00") + " W";
                case isy_power_cap_t.ISY_POWER_TPW:
                    // The stored total is divided by 3600 before formatting, so 7200 becomes "2.00
                    // kW-h".
                    return (t_data[i].AsDouble / 3600.0).ToString("N02") + " kW-h";
            }
            return "Unknown iMeter SOLO capability";
        }
        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// Splits Type on dots and reads the third field as a byte: the high nibble is the major
        /// version and the low nibble the minor one. For example, "69" is 0x45, giving " V4.5".
        /// Fewer than three fields or a non-integer field throws.
        /// </summary>
        internal override string DeviceString()
        {
            string[] type = Type.Split('.');
            string version;
            int v_high = (int.Parse(type[2]) & 0xF0) >> 4;
            int v_low = (int.Parse(type[2]) & 0x0F);
            version = " V" + v_high + "." + v_low;
            return "iMeter Solo 2423A1" + version;
        }
    }

    /// <summary>
    /// Carries the buffer and socket through BeginReceive/ReceiveCallback; offset is the number of
    /// bytes of an unfinished frame already moved to the start of the buffer.
    /// </summary>
    class StateObject
    {
        internal const int bufsize = 1024;
        internal byte[] buffer = new byte[bufsize];
        internal TcpClient workSocket;
        internal int offset = 0;
    }

    /// <summary>
    /// WebSocket subscription client. Most state is static, so every instance shares the flags,
    /// events, threads and ISY reference, and a new instance overwrites the previous one's.
    /// </summary>
    class isy_subscription_ws
    {
        /// <summary>
        /// receiveDone is set by ReceiveCallback once a read's complete frames are handled, and
        /// ReceiveLoop waits on it before its next read. CloseDone is set whenever a close frame is
        /// sent, and ReceiveLoop waits on it before closing the socket.
        /// </summary>
        static ManualResetEvent receiveDone = new ManualResetEvent(false);
        static ManualResetEvent CloseDone = new ManualResetEvent(false);
        /// <summary>
        /// finished ends the receive loop, ready_to_connect gates Connect, and restart tells the
        /// loop to reconnect rather than wait for a close.
        /// </summary>
        static bool finished = false;
        static bool ready_to_connect = false;
        static bool restart = false;

        /// <summary>
        /// The constructor clears three of these four events but not trigger_subscribers, so
        /// handlers must be attached after construction to survive.
        /// </summary>
        internal static event NotificationEvent notice_subscribers;
        internal static event StartSceneCheck scene_subscribers;
        internal static event CommunicationError comm_err_subscribers;
        internal static event TriggerEvent trigger_subscribers;

        TcpClient client = null;
        /// <summary>
        /// Sent base64-encoded as Sec-WebSocket-Key; the server's accept value is not checked.
        /// </summary>
        string seckey = "di5kdaiynKWkf8cH";
        static Thread receive_thread;
        static Thread connect_thread;

        internal bool Started = false;
        /// <summary>
        /// Reflects only the ready flag set by status updates, not whether the socket is open.
        /// </summary>
        internal bool Running
        {
            get
            {
                return ready_to_connect;
            }
        }

        int Port = 0;
        string Path = "";
        internal string Host { get; set; }
        static isy m_isy = null;
        static string m_last_received = null;

        internal isy_subscription_ws()
        { }

        internal isy_subscription_ws(isy the_isy, string host, int port, string path)
        {
            m_isy = the_isy;
            Host = host;
            Port = port;
            Path = path;
            ready_to_connect = false;
            notice_subscribers = null;
            scene_subscribers = null;
            comm_err_subscribers = null;
        }

        /// <summary>
        /// The status handler is registered before the thread starts, so an update arriving right
        /// away still releases Connect's wait; the background thread does not keep the process
        /// alive.
        /// </summary>
        internal void Start()
        {
            m_isy.status_subscribers += new StatusUpdate(StatusChange);
            connect_thread = new Thread(this.Connect);
            connect_thread.IsBackground = true;
            connect_thread.Start();
        }

        /// <summary>
        /// Runs on the connect thread, and again on the receive thread when a silent connection is
        /// restarted.
        /// </summary>
        internal void Connect()
        {
            byte[] msg = new byte[512];
            bool shookhands = false;
            int count = 0;
            int attempts = 0;
            
            // If a connection is still marked started, it sends a close and sets finished so the
            // old receive loop exits and clears Started. It retries each second and gives up on
            // the twelfth check, after eleven closes, because attempts is compared before
            // incrementing.
            while (Started)
            {
                isy_logger.Warning("Attempt to start already active WebSocket connection " + attempts);
                if (attempts++ > 10)
                {
                    isy_logger.Error("Giving up after 10 attempts.");
                    return;
                }
                SendMessage(client, "close", 8/*close*/);
                finished = true;
                Thread.Sleep(1000);
            }
            // Polls once a second until StatusChange sets ready_to_connect; count is roughly the
            // seconds waited.
            while (!ready_to_connect)
            {
                Thread.Sleep(1000);
                count++;
            }
            isy_logger.Notice("Subscription thread waited " + count + " seconds for ready.");
            isy_logger.WriteEntry("Attempting to connect to " + Host + " at port " + Port);
            try
            {
                // The constructor connects synchronously; on SocketException Connect returns with
                // Started still false and nothing schedules a retry.
                client = new System.Net.Sockets.TcpClient(Host, Port);
            }
            catch (SocketException ex)
            {
                isy_logger.Error("Unable to connect to " + Host + " at port " + Port + ": " + ex.Message);
                return;
            }
            if (!client.Connected)
            {
                isy_logger.Error("Client not connected to " + Port);
            }
            isy_logger.WriteEntry("Starting communication with websocket server.");
            // Clearing finished before the receive loop starts keeps an earlier close or shutdown
            // from ending the new loop at once.
            finished = false;
            Started = true;
            byte[] secbytes = Encoding.UTF8.GetBytes(seckey);
            // Each handshake line is sent separately, and the empty line ends the request headers.
            client.Client.Send(Encoding.ASCII.GetBytes("GET " + Path + " HTTP/1.1" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Host: " + Host + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Upgrade: websocket" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Connection: Upgrade" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Pragma: no-cache" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Origin: com.universal-devices.websockets.isy" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Authorization: " + m_isy.Authorize() + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Cache-Control: no-cache" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Sec-WebSocket-Protocol: ISYSUB" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Sec-WebSocket-Key: " + Convert.ToBase64String(secbytes) + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("Sec-WebSocket-Version: 13" + "\r\n"));
            client.Client.Send(Encoding.ASCII.GetBytes("\r\n"));
            isy_logger.WriteEntry("    Waiting for handshake");
            // Polls without sleeping and reads the reply one byte at a time, so it stops exactly
            // at the blank line and leaves any following frame bytes in the socket for the receive
            // loop. The HTTP status code is only logged.
            while (!shookhands)
            {
                if (client.Client.Available > 0)
                {
                    int bytes = client.Client.Available;
                    int received = 0;
                    while (received < bytes)
                    {
                        client.Client.Receive(msg, received, 1, SocketFlags.None);
                        received++;
                        string msg_str = Encoding.ASCII.GetString(msg, 0, received);
                        if (msg_str.Contains("\r\n\r\n"))
                        {
                            shookhands = true;
                            isy_logger.WriteEntry(msg_str);
                            break;
                        }
                    }
                }
            }
            isy_logger.Debug("Status update: Subscribed to ISY Messages.");
            // The trigger event runs synchronously on this thread, while each scene handler is
            // started separately through BeginInvoke.
            if (trigger_subscribers != null)
            {
                trigger_subscribers(this, new triggerEventArgs(ISY_TRIGGERS.ISY_CONNECTION, "Connected", "Subscribed.", "", new node()));
            }
            if (scene_subscribers != null)
                foreach (StartSceneCheck handler in scene_subscribers.GetInvocationList())
                    handler.BeginInvoke(this, new System.EventArgs(), null, null);
            receive_thread = new Thread(this.ReceiveLoop);
            receive_thread.IsBackground = true;
            receive_thread.Start();
            isy_logger.WriteEntry("Websocket start has finished, receive loop started in background");
        }

        internal void Send(string message)
        {
            SendMessage(client, message, 1/*text*/);
        }

        /// <summary>
        /// A false status clears the ready flag again, so a later Connect waits until a true status
        /// arrives.
        /// </summary>
        private void StatusChange(object sender, statusEventArgs e)
        {
            isy_logger.WriteEntry("Got notification that it's time to start the subscription!");
            ready_to_connect = e.Status;
        }

        /// <summary>
        /// Sending the close frame also sets CloseDone, releasing a receive loop waiting for it.
        /// The 600 ms pause gives the loop time to see finished before the connect thread is joined
        /// for up to 5 seconds and then aborted.
        /// </summary>
        internal void Shutdown()
        {
            string message = "close";
            isy_logger.WriteEntry("*** Shuting down web socket.");
            SendMessage(client, message, 8/*close*/);
            finished = true;
            Thread.Sleep(600);
            try
            {
                if (connect_thread.IsAlive)
                {
                    connect_thread.Join(5000);
                    connect_thread.Abort();
                }
            }
            catch(Exception ex)
            {
                isy_logger.WriteEntry("Connection thread not active: " + ex.Message);
            }
        }

        private void ReceiveLoop()
        {
            StateObject so = new StateObject();
            int count = 0;
            int rl_time = 100; //100ms sub-second sleeps for subscriber receive loop
            isy_logger.WriteEntry("    Starting receive loop");
            so.workSocket = client;
            while(!finished)
            {
                // Waits on SubscribeEvent in 100 ms slices while no bytes are available. After
                // 120000 / 100 = 1200 consecutive timeouts, about 120 seconds, it flags a restart.
                // A signalled event is only logged and the wait continues.
                while (client.Client.Available == 0)
                {
                    if (!m_isy.SubscribeEvent.WaitOne(rl_time, false))
                    {
                        count++;
                        if (count > (120000 / rl_time))
                        {
                            isy_logger.Error("ISY subscription: No data for 120 seconds, restarting subscription.");
                            isy_logger.Error("Connection state = " + client.Client.Connected);
                            count = 0;
                            finished = true;
                            restart = true;
                            break;
                        }
                    }
                    else
                    {
                        isy_logger.Error("The subscription connection to ISY has failed.");
                    }
                }
                if (restart)
                    break;
                // Data is present, so the silence counter and carry-over offset are reset before
                // the asynchronous read. The loop blocks until the callback has handled every
                // complete frame, including extra reads the callback chains for split frames.
                count = 0;
                so.offset = 0;
                receiveDone.Reset();
                client.Client.BeginReceive(so.buffer, 0, StateObject.bufsize, SocketFlags.None, new AsyncCallback(ReceiveCallback), so);
                receiveDone.WaitOne();
            }
            
            // Clearing Started lets a pending Connect's close-retry loop proceed.
            Started = false;
            // On restart, the socket is closed and Connect runs on this thread, waiting for ready,
            // handshaking and starting a new receive thread before this thread exits.
            if (restart)
            {
                isy_logger.WriteEntry("Restarting subscription connection.");
                restart = false;
                client.Close();
                Thread.Sleep(500);
                Connect();
                return;
            }
            isy_logger.WriteEntry("   Waiting for server close.");
            // A normal exit waits until a close frame has been sent, by Shutdown or in reply to
            // the server, before closing the socket.
            CloseDone.WaitOne();
            client.Close();
            Thread.Sleep(500);
        }

        private static void ReceiveCallback(IAsyncResult ar)
        {
            isy.isyEvent new_event;
            StateObject so = (StateObject)ar.AsyncState;

            //Internal TCP Connection
            TcpClient client = so.workSocket;

            // Adding the carried-over offset makes the count cover the whole buffer from index 0.
            // A zero-byte read means the peer closed, and it only signals receiveDone.
            int bytesreceivd = client.Client.EndReceive(ar);

            if (bytesreceivd > 0)
            {
                bytesreceivd += so.offset;
                int indexOffset = 0;
                byte[] maskkey = new byte[4];

               // Parses consecutive frames while the next first byte has the FIN bit set; a
               // fragment without FIN stops the parse for this read.
               while (indexOffset < bytesreceivd && (so.buffer[indexOffset] & 0x80) == 0x80)
                {
                    int frameStart = indexOffset;
                    int opcode = so.buffer[indexOffset] & 0x0F;
                    // Only the 126 form of extended length is read, as a big-endian 16-bit value:
                    // bytes 81 7E 01 2C give a text frame of 300 bytes.
                    int len = so.buffer[indexOffset + 1] & 0x7F;
                    int mask = so.buffer[indexOffset + 1] & 0x80;
                    indexOffset += 2;
                    if (len == 126)
                        len = (so.buffer[indexOffset++] << 8) + so.buffer[indexOffset++];                    
                    if (mask == 0x80)
                    {
                        maskkey[0] = so.buffer[indexOffset++];
                        maskkey[1] = so.buffer[indexOffset++];
                        maskkey[2] = so.buffer[indexOffset++];
                        maskkey[3] = so.buffer[indexOffset++];
                    }
                    // The payload is unmasked in place, byte i XOR key[i % 4], only once the whole
                    // payload is in the buffer.
                    if (indexOffset + len <= bytesreceivd)
                    {
                        for (int i = 0; i < len; i++)
                        {
                            if (mask == 0x80)
                                so.buffer[indexOffset + i] = (byte)(so.buffer[indexOffset + i] ^ maskkey[i % 4]);
                        }
                        switch (opcode)
                        {
                            case 1: // text
                                {
                                    string message = Encoding.ASCII.GetString(so.buffer, indexOffset, len);

                                    m_last_received = string.Copy(message);
                                    isy_logger.Debug("GOT: " + message);
                                    isy_logger.WriteEntry("GOT: " + message);

                                    // Subscription acknowledgements are recognised and ignored.
                                    if (message.Contains("SubscriptionResponse"))
                                    {
                                    }
                                    else if (message.StartsWith("<?xml"))
                                    {
                                        // Skips the first 21 characters before building the event;
                                        // a shorter message throws here.
                                        string m_xml = message.Substring(21);
                                        isy_logger.Debug("m_xml = " + m_xml);

                                        isy_logger.Debug("Received ISY Notice.");
                                        new_event = new isy.isyEvent(m_isy, m_xml);
                                        // Subscribers are notified only for events that parse as
                                        // valid, but the watchdog is set for every XML
                                        // notification.
                                        if (new_event.Event.isValid && notice_subscribers != null)
                                            notice_subscribers(m_isy, new isyEventArgs(new_event));

                                        m_isy.WatchdogEvent.Set();
                                    }
                                    else isy_logger.Debug("Not XML data");
                                } break;
                            case 2: // binary

                                break;
                            case 0: // continutation
                                isy_logger.Error("Got a continuation opcode, currently not supported.");
                                break;
                            case 8: // close
                                {
                                    finished = true;
                                    isy_logger.WriteEntry("Got a close frame from the server.");
                                    // Echoes the close payload back with opcode 8, which also sets
                                    // CloseDone and lets ReceiveLoop finish.
                                    SendMessage(client, Encoding.ASCII.GetString(so.buffer, indexOffset, len), 8);
                                }break;
                            case 9: // ping
                                {
                                    // Answers a ping with a pong (opcode 10) that carries the same
                                    // payload.
                                    SendMessage(client, Encoding.ASCII.GetString(so.buffer, indexOffset, len), 10);
                                }break;
                        }//end switch data->opcode

                        indexOffset += len;
                    }
                    else
                    {
                        // Moves the unfinished frame to the buffer start and reads more after it,
                        // without setting receiveDone. For example, if 1024 bytes arrive and the
                        // last frame starts at 1000, then 24 bytes move to index 0 and the next
                        // read fills 24 to 1023.
                        isy_logger.WriteEntry("Need more data to complete frame");
                        so.offset = bytesreceivd - frameStart;
                        Buffer.BlockCopy(so.buffer, frameStart, so.buffer, 0, so.offset);
                        client.Client.BeginReceive(so.buffer, so.offset, StateObject.bufsize - so.offset, SocketFlags.None, new AsyncCallback(ReceiveCallback), so);
                        return;
                    }
                }
            }//end if(dataReceived > 0)
            receiveDone.Set();
        }//end ReceiveCallback

        /// <summary>
        /// Builds one masked frame with FIN set. Payloads up to 125 bytes use a 2-byte header and
        /// longer ones the 4-byte 16-bit form, each followed by a constant 4-byte mask. For
        /// example, "close" as opcode 8 gives 88 85, four key bytes and 5 masked bytes, 11 in all.
        /// </summary>
        private static void SendMessage(TcpClient client, string message, int type)
        {
            byte[] string_bytes = new byte[message.Length];
            // Eight spare bytes cover the larger header: 4 length bytes plus 4 mask bytes.
            byte[] b_frame = new byte[message.Length + 8];
            int o_index = 0;

            b_frame[0] = (byte)(0x80 | type);
            if (message.Length > 125)
            {
                b_frame[1] = 0xFE; // masked, 16-bit extended length
                b_frame[2] = (byte)((message.Length & 0xFF00) >> 8);
                b_frame[3] = (byte)(message.Length & 0xFF);
                b_frame[4] = 0x10;
                b_frame[5] = 0x10;
                b_frame[6] = 0x10;
                b_frame[7] = 0x10;
                o_index = 8;
            }
            else
            {
                b_frame[1] = (byte)(0x80 | message.Length);
                b_frame[2] = 0x10;
                b_frame[3] = 0x10;
                b_frame[4] = 0x10;
                b_frame[5] = 0x10;
                o_index = 6;
            }
            string_bytes = Encoding.ASCII.GetBytes(message);

            for (int i = 0; i < message.Length; i++)
            {
                b_frame[o_index + i] = (byte)(string_bytes[i] ^ 0x10);
            }
            client.Client.Send(b_frame, 0, message.Length + o_index, SocketFlags.None); //send our output to the server...
            // Sending any close frame signals CloseDone, which both shutdown and server-initiated
            // closes rely on to release ReceiveLoop.
            if (type == /*closeframe*/ 8)
                CloseDone.Set();

          }//end SendMessage
    }
 }//end namespace
