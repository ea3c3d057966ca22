// ISY stand-in (stubs/ISY), not part of the plug-in: a plain program that plays the ISY controller
// on 127.0.0.1:PORT for runs and tests. It serves GET /desc (no auth), SOAP POST /services, the
// REST paths under /rest/ and the kept-open event subscription, all behind Basic auth; it sends a
// heartbeat and reads typed commands on stdin. No UPnP discovery.
//   mono ISY.exe PORT USER PASSWORD [HOUSEFILE [HEARTBEAT_SECONDS]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace IsyStandIn
{
    static class Program
    {
        static House house;
        static int port;
        static string auth;
        static TcpListener listener;
        static Timer heartbeat;
        static readonly List<Stream> subscribers = new List<Stream>();
        static int seqnum;

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono ISY.exe PORT USER PASSWORD [HOUSEFILE [HEARTBEAT_SECONDS]]");
                return 2;
            }
            port = int.Parse(args[0]);
            auth = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(args[1] + ":" + args[2]));
            string file = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "house.xml");
            int beat = args.Length > 4 ? int.Parse(args[4]) : 20;
            house = House.Load(file);

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            heartbeat = new Timer(_ => Push(new List<IsyEvent> { new IsyEvent("_0", beat.ToString(), "", "") }), null, beat * 1000, beat * 1000);

            Console.WriteLine("ISY stand-in listening on 127.0.0.1:" + port);
            Console.Out.Flush();
            ReadCommands();
            Thread.Sleep(Timeout.Infinite);   // stdin closed: keep serving until killed
            return 0;
        }

        // ---------------- HTTP ----------------

        static void AcceptLoop()
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        static string ReadLine(Stream s)
        {
            List<byte> line = new List<byte>();
            int b;
            while ((b = s.ReadByte()) != -1 && b != '\n')
                if (b != '\r') line.Add((byte)b);
            if (b == -1 && line.Count == 0) return null;
            return Encoding.ASCII.GetString(line.ToArray());
        }

        static void Serve(TcpClient client)
        {
            NetworkStream s = client.GetStream();
            bool keep = false;
            try
            {
                string first = ReadLine(s);
                if (first == null) return;
                string[] parts = first.Split(' ');
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while ((line = ReadLine(s)) != null && line != "")
                {
                    int i = line.IndexOf(':');
                    if (i > 0) headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
                string v;
                int length = headers.TryGetValue("Content-Length", out v) ? int.Parse(v) : 0;
                if (headers.TryGetValue("Expect", out v) && v.ToLowerInvariant() == "100-continue")
                {
                    byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    s.Write(cont, 0, cont.Length);
                }
                byte[] body = new byte[length];
                for (int got = 0, n; got < length; got += n)
                    if ((n = s.Read(body, got, length - got)) <= 0) break;

                string method = parts[0], path = parts.Length > 1 ? parts[1] : "/";
                if (path.Contains("?")) path = path.Substring(0, path.IndexOf('?'));

                if (method == "GET" && path == "/desc")
                    Reply(s, 200, house.Desc(port));
                else if (!headers.TryGetValue("Authorization", out v) || v != auth)
                {
                    Console.WriteLine("request: " + method + " " + path + " refused (401)");
                    Reply(s, 401, null);
                }
                else if (method == "POST" && path == "/services")
                    keep = Soap(s, Encoding.UTF8.GetString(body));
                else if (method == "GET" && path.StartsWith("/rest/"))
                    Rest(s, path);
                else
                    Reply(s, 404, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("request failed: " + e.Message);
            }
            finally
            {
                if (!keep) client.Close();
            }
        }

        static void Reply(Stream s, int code, string body, bool keepOpen = false)
        {
            string reason = code == 200 ? "OK" : code == 401 ? "Unauthorized" : code == 404 ? "Not Found" : "Internal Server Error";
            // Error bodies are not XML, so the subscription reader never takes them for an event.
            if (body == null) body = "<html><body>" + code + " " + reason + "</body></html>";
            byte[] b = Encoding.UTF8.GetBytes(body);
            string head = "HTTP/1.1 " + code + " " + reason + "\r\n"
                + "Content-Type: " + (code == 200 ? "text/xml" : "text/html") + "; charset=\"utf-8\"\r\n"
                + "Content-Length: " + b.Length + "\r\n"
                + (code == 401 ? "WWW-Authenticate: Basic realm=\"/\"\r\n" : "")
                + (keepOpen ? "" : "Connection: close\r\n") + "\r\n";
            byte[] h = Encoding.ASCII.GetBytes(head);
            s.Write(h, 0, h.Length);
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        static string Done(string action)
        {
            return House.Decl + "<" + action + "Response><status>200</status></" + action + "Response>";
        }

        // Returns true when the socket stays open as an event channel (Subscribe).
        static bool Soap(Stream s, string text)
        {
            // The plug-in's Subscribe envelope uses the prefix s: without declaring it, so the
            // body is read with namespaces off and prefixes are dropped by hand.
            XmlDocument doc = new XmlDocument();
            XmlElement call = null;
            try
            {
                doc.Load(new XmlTextReader(new StringReader(text)) { Namespaces = false });
                XmlNode b = doc.DocumentElement.FirstChild;
                while (b != null && Local(b) != "Body") b = b.NextSibling;
                call = b == null ? null : b.FirstChild as XmlElement;
            }
            catch { }
            if (call == null) { Reply(s, 500, null); return false; }

            string action = Local(call);
            Dictionary<string, string> p = new Dictionary<string, string>();
            StringBuilder log = new StringBuilder("request: SOAP " + action);
            foreach (XmlNode x in call.ChildNodes)
                if (x is XmlElement)
                {
                    p[Local(x)] = x.InnerText;
                    log.Append(" " + Local(x) + "=" + (x.FirstChild is XmlElement ? x.InnerXml : x.InnerText));
                }
            if (action == "Subscribe")
            {
                Console.WriteLine(log);
                Subscribe(s);
                return true;
            }

            string reply = null;
            List<IsyEvent> ev = new List<IsyEvent>();
            lock (house.Lock)
            {
                switch (action)
                {
                    case "GetISYConfig": reply = house.Config(); break;
                    case "GetNodesConfig": reply = house.NodesXml(); break;
                    case "GetSceneProfiles": reply = house.SceneProfiles(Param(p, "controller")); break;
                    case "GetAllD2D": reply = house.AllD2D(); break;
                    case "GetAllD2DStatus": reply = house.AllD2DStatus(); break;
                    case "GetDebugLevel": reply = house.DebugLevelXml(); break;
                    case "SetDebugLevel": house.DebugLevel = Param(p, "option"); reply = Done(action); break;
                    case "GetSystemTime": reply = house.SystemTime(); break;
                    case "UDIService":
                        if (house.Command(Param(p, "control"), Param(p, "action"), Param(p, "node"), ev)) reply = Done(action);
                        break;
                    case "QueryAll":
                        if (house.Query(Param(p, "node"), ev)) reply = Done(action);
                        break;
                    case "RenameNode":
                    case "RenameGroup":
                        if (house.Rename(Param(p, "id"), Param(p, "name"), ev)) reply = Done(action);
                        break;
                    case "D2DCommand":
                        XmlNode cmd = call.SelectSingleNode("cmd");      // <cmd><runif /></cmd>, sent as raw XML
                        if (cmd != null && cmd.FirstChild != null && house.ProgramCommand(Param(p, "id"), cmd.FirstChild.Name, ev)) reply = Done(action);
                        break;
                }
            }
            Console.WriteLine(log);
            Reply(s, reply == null ? 500 : 200, reply);
            Push(ev);
            return false;
        }

        static string Local(XmlNode x) { return x.Name.Substring(x.Name.IndexOf(':') + 1); }

        static string Param(Dictionary<string, string> p, string name)
        {
            string v;
            return p.TryGetValue(name, out v) ? v : "";
        }

        static void Rest(Stream s, string path)
        {
            string[] q = path.Trim('/').Split('/');
            string reply = null;
            List<IsyEvent> ev = new List<IsyEvent>();
            int a = 0, b = -1, c = 0;
            lock (house.Lock)
            {
                try
                {
                    if (q.Length == 2 && q[1] == "nodes")
                        reply = house.NodesXml();
                    else if (q.Length == 4 && q[1] == "vars" && q[2] == "definitions" && int.TryParse(q[3], out a))
                        reply = house.VariableDefinitions(a);
                    else if ((q.Length == 4 || q.Length == 5) && q[1] == "vars" && q[2] == "get" && int.TryParse(q[3], out a) && (q.Length == 4 || int.TryParse(q[4], out b)))
                        reply = house.VariableValues(a, b);
                    else if (q.Length == 6 && q[1] == "vars" && q[2] == "set" && int.TryParse(q[3], out a) && int.TryParse(q[4], out b) && int.TryParse(q[5], out c))
                        reply = house.SetVariable(a, b, c, ev) ? RestOk() : null;
                    else if (q.Length == 2 && q[1] == "programs")
                        reply = house.RestPrograms(null);
                    else if (q.Length == 3 && q[1] == "programs")
                        reply = house.RestPrograms(q[2]);
                    else if (q.Length == 3 && q[1] == "networking" && q[2] == "resources")
                        reply = house.ResourcesXml();
                    else if (q.Length == 4 && q[1] == "networking" && q[2] == "resources" && int.TryParse(q[3], out a))
                    {
                        Resource r = house.RunResource(a);
                        if (r != null)
                        {
                            Console.WriteLine("network resource " + r.Id + " \"" + r.Name + "\" run (" + r.Runs + ")");
                            reply = RestOk();
                        }
                    }
                }
                catch (FormatException) { reply = null; }
            }
            Console.WriteLine("request: REST " + path);
            Reply(s, reply == null ? 404 : 200, reply);
            Push(ev);
        }

        static string RestOk() { return House.Decl + "<RestResponse succeeded=\"true\"><status>200</status></RestResponse>"; }

        // ---------------- subscription ----------------

        static void Subscribe(Stream s)
        {
            int sid;
            lock (subscribers)
            {
                sid = subscribers.Count + 1;
                Reply(s, 200, House.Decl + "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><SubscriptionResponse><SID>uuid:"
                    + sid + "</SID><duration>0</duration></SubscriptionResponse></s:Body></s:Envelope>", true);
                // A new subscriber gets the current values of every node, as a controller sends them.
                List<IsyEvent> now = new List<IsyEvent>();
                lock (house.Lock) house.Query("", now);
                foreach (IsyEvent e in now) Send(s, e);
                subscribers.Add(s);
            }
            Console.WriteLine("subscriber connected (" + subscribers.Count + " open)");
            try { while (s.ReadByte() != -1) { } } catch { }
            lock (subscribers) subscribers.Remove(s);
            Console.WriteLine("subscriber closed (" + subscribers.Count + " open)");
            s.Close();
        }

        static void Send(Stream s, IsyEvent e)
        {
            string body = "<?xml version=\"1.0\"?><Event seqnum=\"" + (++seqnum) + "\" sid=\"uuid:1\"><control>" + Esc(e.Control)
                + "</control><action>" + Esc(e.Action) + "</action><node>" + Esc(e.Node) + "</node><eventInfo>" + e.Info + "</eventInfo></Event>";
            byte[] b = Encoding.UTF8.GetBytes(body);
            byte[] h = Encoding.ASCII.GetBytes("POST reuse_socket HTTP/1.1\r\nContent-Type: text/xml; charset=\"utf-8\"\r\nContent-Length: " + b.Length + "\r\n\r\n");
            s.Write(h, 0, h.Length);
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        static string Esc(string v) { return System.Security.SecurityElement.Escape(v ?? ""); }

        static void Push(List<IsyEvent> events)
        {
            if (events.Count == 0) return;
            lock (subscribers)
            {
                foreach (Stream s in subscribers.ToArray())
                {
                    try { foreach (IsyEvent e in events) Send(s, e); }
                    catch { subscribers.Remove(s); }
                }
            }
        }

        // ---------------- typed commands ----------------

        static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "") continue;
                int sp = line.IndexOf(' ');
                string verb = sp < 0 ? line : line.Substring(0, sp);
                string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                try { Console.WriteLine(Run(verb, rest)); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                Console.Out.Flush();
            }
        }

        static string Run(string verb, string rest)
        {
            List<IsyEvent> ev = new List<IsyEvent>();
            string answer, tail, address;
            lock (house.Lock)
            {
                switch (verb)
                {
                    case "state":
                        answer = house.Describe(rest == "" ? null : rest);
                        if (answer == "") answer = "error: unknown address " + rest;
                        else if (rest == "") answer += "\nsubscribers " + subscribers.Count;
                        break;
                    case "event":
                        string[] t = rest.Split(new[] { ' ' }, 3);
                        if (t.Length < 2) return "error: event CONTROL ACTION NODE [EVENTINFO-XML]";
                        string r = t.Length > 2 ? t[2] : "";
                        int lt = r.IndexOf('<');
                        string node = (lt < 0 ? r : r.Substring(0, lt)).Trim();
                        house.Store(t[0], t[1], node);
                        ev.Add(new IsyEvent(t[0], t[1], node, lt < 0 ? "" : r.Substring(lt)));
                        answer = "ok event " + t[0] + " " + t[1] + " [" + node + "]";
                        break;
                    case "set":
                        int last = rest.LastIndexOf(' ');
                        if (last < 0) return "error: set ADDRESS VALUE";
                        address = rest.Substring(0, last).Trim();
                        answer = house.SetStatus(address, rest.Substring(last + 1), ev) ? "ok " + address + " ST=" + rest.Substring(last + 1) : "error: unknown node " + address;
                        break;
                    case "rename":
                        address = house.SplitAddress(rest, out tail);
                        answer = address != null && tail != "" && house.Rename(address, tail, ev) ? "ok " + address + " renamed \"" + tail + "\"" : "error: rename ADDRESS NEW NAME (known address)";
                        break;
                    case "add":
                        Match m = Regex.Match(rest, @"^(.+?) (\d+\.\d+\.\d+\.\d+) (.+)$");
                        if (!m.Success) return "error: add ADDRESS TYPE NAME";
                        answer = house.Add(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, ev) ? "ok added " + m.Groups[1].Value : "error: " + m.Groups[1].Value + " exists";
                        break;
                    case "remove":
                        answer = house.Remove(rest, ev) ? "ok removed " + rest : "error: unknown address " + rest;
                        break;
                    case "quit":
                        listener.Stop();
                        lock (subscribers) foreach (Stream s in subscribers) s.Close();
                        Console.WriteLine("bye");
                        Console.Out.Flush();
                        Environment.Exit(0);
                        return "";
                    default:
                        return "error: commands are state [ADDRESS], event CONTROL ACTION NODE [EVENTINFO-XML], set ADDRESS VALUE, rename ADDRESS NEW NAME, add ADDRESS TYPE NAME, remove ADDRESS, quit";
                }
            }
            Push(ev);
            return answer;
        }
    }
}
