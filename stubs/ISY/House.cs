// ISY stand-in (stubs/ISY), not part of the plug-in: the house it plays (folders, nodes, scenes,
// programs, variables, network resources, modules) loaded from the house file, the XML replies
// built from that state, and the state changes that commands make. Every change produces the
// events a controller would send; the caller pushes them to the subscribers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

namespace IsyStandIn
{
    class Folder { public string Address, Name, Parent; }

    class Node
    {
        public string Address, Name, Type, Parent;
        public int Flag = 128;
        public Dictionary<string, string> Props = new Dictionary<string, string>(); // ST, OL, CLISPH, ...

        public int Category
        {
            get { int c; int.TryParse(Type.Split('.')[0], out c); return c; }
        }
        public int Level
        {
            get { string v; int l = 0; if (Props.TryGetValue("ST", out v)) int.TryParse(v, out l); return l; }
        }
    }

    class Member { public string Node; public int OL, RR; }

    class Scene
    {
        public string Address, Name, Parent;
        public List<Member> Members = new List<Member>();
    }

    class Prog
    {
        public int Id, Parent;
        public string Name, Status = "31", LastRun = "", LastFinish = "";
        public bool IsFolder, Enabled = true;
    }

    class Variable { public int Type, Id, Value, Init; public string Name, Ts = ""; }
    class Resource { public int Id, Runs; public string Name; }
    class Feature { public int Id; public string Desc; public bool Installed; }

    class IsyEvent
    {
        public string Control, Action, Node, Info;
        public IsyEvent(string control, string action, string node, string info)
        { Control = control; Action = action; Node = node; Info = info; }
    }

    class House
    {
        // The REST readers cut exactly these 38 characters off a reply.
        public const string Decl = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        public readonly object Lock = new object();
        public List<Feature> Features = new List<Feature>();
        public List<Folder> Folders = new List<Folder>();
        public List<Node> Nodes = new List<Node>();
        public List<Scene> Scenes = new List<Scene>();
        public List<Prog> Programs = new List<Prog>();
        public List<Variable> Variables = new List<Variable>();
        public List<Resource> Resources = new List<Resource>();
        public string ProgramKey = DateTime.Now.Ticks.ToString("X");
        public string DebugLevel = "1";

        static string X(string s) { return SecurityElement.Escape(s ?? ""); }
        static string Now() { return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"); }

        public static House Load(string file)
        {
            House h = new House();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlNode x in doc.DocumentElement.ChildNodes)
            {
                XmlElement e = x as XmlElement;
                if (e == null) continue;
                switch (e.Name)
                {
                    case "feature":
                        h.Features.Add(new Feature { Id = int.Parse(e.GetAttribute("id")), Desc = e.GetAttribute("desc"), Installed = e.GetAttribute("installed") == "true" });
                        break;
                    case "folder":
                        h.Folders.Add(new Folder { Address = e.GetAttribute("address"), Name = e.GetAttribute("name"), Parent = e.GetAttribute("parent") });
                        break;
                    case "node":
                        Node n = new Node { Address = e.GetAttribute("address"), Name = e.GetAttribute("name"), Type = e.GetAttribute("type"), Parent = e.GetAttribute("parent") };
                        if (e.HasAttribute("flag")) n.Flag = int.Parse(e.GetAttribute("flag"));
                        foreach (XmlAttribute a in e.Attributes)
                            if (a.Name == a.Name.ToUpperInvariant()) n.Props[a.Name] = a.Value;
                        h.Nodes.Add(n);
                        break;
                    case "scene":
                        Scene s = new Scene { Address = e.GetAttribute("address"), Name = e.GetAttribute("name"), Parent = e.GetAttribute("parent") };
                        foreach (XmlNode m in e.SelectNodes("member"))
                            s.Members.Add(new Member { Node = ((XmlElement)m).GetAttribute("node"), OL = int.Parse(((XmlElement)m).GetAttribute("ol")), RR = int.Parse(((XmlElement)m).GetAttribute("rr")) });
                        h.Scenes.Add(s);
                        break;
                    case "program":
                        Prog p = new Prog { Id = int.Parse(e.GetAttribute("id")), Name = e.GetAttribute("name"), IsFolder = e.GetAttribute("folder") == "true" };
                        if (e.HasAttribute("parent")) p.Parent = int.Parse(e.GetAttribute("parent"));
                        if (e.HasAttribute("status")) p.Status = e.GetAttribute("status");
                        if (e.HasAttribute("enabled")) p.Enabled = e.GetAttribute("enabled") == "true";
                        h.Programs.Add(p);
                        break;
                    case "variable":
                        int v = int.Parse(e.GetAttribute("value"));
                        h.Variables.Add(new Variable { Type = int.Parse(e.GetAttribute("type")), Id = int.Parse(e.GetAttribute("id")), Name = e.GetAttribute("name"), Value = v, Init = v });
                        break;
                    case "resource":
                        h.Resources.Add(new Resource { Id = int.Parse(e.GetAttribute("id")), Name = e.GetAttribute("name") });
                        break;
                }
            }
            return h;
        }

        public Node FindNode(string a) { return Nodes.Find(n => n.Address == a); }
        public Scene FindScene(string a) { return Scenes.Find(s => s.Address == a); }
        Folder FindFolder(string a) { return Folders.Find(f => f.Address == a); }
        Prog FindProgram(int id) { return Programs.Find(p => p.Id == id); }
        Variable FindVariable(int t, int id) { return Variables.Find(v => v.Type == t && v.Id == id); }

        // The longest known address at the start of text (addresses hold spaces); tail gets the rest.
        public string SplitAddress(string text, out string tail)
        {
            string best = null;
            foreach (string a in AllAddresses())
                if ((text == a || text.StartsWith(a + " ")) && (best == null || a.Length > best.Length))
                    best = a;
            tail = best == null ? text : text.Substring(best.Length).Trim();
            return best;
        }

        IEnumerable<string> AllAddresses()
        {
            foreach (Node n in Nodes) yield return n.Address;
            foreach (Scene s in Scenes) yield return s.Address;
            foreach (Folder f in Folders) yield return f.Address;
        }

        // ---------------- replies ----------------

        public string Desc(int port)
        {
            return "<?xml version=\"1.0\"?><root><specVersion><major>1</major><minor>0</minor></specVersion>"
                + "<URLBase>http://127.0.0.1:" + port + "</URLBase><device>"
                + "<deviceType>urn:udi-com:device:X_Insteon_Lighting_Device:1</deviceType>"
                + "<friendlyName>ISY stand-in</friendlyName><manufacturer>ISY stand-in</manufacturer>"
                + "<modelDescription>ISY stand-in</modelDescription><modelName>ISY stand-in</modelName>"
                + "<modelNumber>1</modelNumber><UDN>uuid:00:00:00:00:00:01</UDN><serviceList><service>"
                + "<serviceType>urn:udi-com:service:X_Insteon_Lighting_Service:1</serviceType>"
                + "<serviceId>urn:udi-com:serviceId:X_Insteon_Lighting_Service</serviceId>"
                + "<controlURL>/services</controlURL><eventSubURL>/eventing</eventSubURL>"
                + "</service></serviceList></device></root>";
        }

        public string Config()
        {
            StringBuilder b = new StringBuilder(Decl + "<configuration><deviceSpecs><make>ISY stand-in</make>"
                + "<manufacturerURL>http://127.0.0.1</manufacturerURL><model>ISY stand-in</model>"
                + "<icon>/icon.png</icon><archive>/archive.jar</archive><chart>/chart.jar</chart>"
                + "<queryOnInit>true</queryOnInit><oneNodeAtATime>true</oneNodeAtATime></deviceSpecs>"
                + "<upnpSpecs><upnpDevice><utype>urn:udi-com:device:X_Insteon_Lighting_Device:1</utype><version>1</version></upnpDevice>"
                + "<upnpService><utype>urn:udi-com:service:X_Insteon_Lighting_Service:1</utype><version>1</version></upnpService></upnpSpecs>"
                + "<app>ISY stand-in</app><app_version>4.5.4</app_version><platform>ISY stand-in</platform>"
                + "<build_timestamp>2024-01-01-00:00:00</build_timestamp>"
                + "<product><id>1</id><desc>ISY stand-in</desc></product><features>");
            foreach (Feature f in Features)
                b.Append("<feature><id>" + f.Id + "</id><desc>" + X(f.Desc) + "</desc><isInstalled>" + (f.Installed ? "true" : "false")
                    + "</isInstalled><isAvailable>true</isAvailable></feature>");
            return b.Append("</features></configuration>").ToString();
        }

        // Same payload for SOAP GetNodesConfig and REST /rest/nodes.
        public string NodesXml()
        {
            StringBuilder b = new StringBuilder(Decl + "<nodes><root>ISY stand-in</root>");
            foreach (Folder f in Folders)
                b.Append("<folder><address>" + X(f.Address) + "</address><name>" + X(f.Name) + "</name>" + ParentXml(f.Parent) + "</folder>");
            foreach (Node n in Nodes)
            {
                b.Append("<node flag=\"" + n.Flag + "\"><address>" + X(n.Address) + "</address><name>" + X(n.Name) + "</name><type>" + X(n.Type)
                    + "</type><enabled>true</enabled><deviceClass>0</deviceClass>" + ParentXml(n.Parent));
                foreach (KeyValuePair<string, string> p in n.Props)
                    b.Append("<property id=\"" + X(p.Key) + "\" value=\"" + X(p.Value) + "\"/>");
                b.Append("</node>");
            }
            for (int i = 0; i < Scenes.Count; i++)
            {
                Scene s = Scenes[i];
                b.Append("<group flag=\"132\"><address>" + X(s.Address) + "</address><name>" + X(s.Name) + "</name><deviceGroup>" + (i + 1) + "</deviceGroup>" + ParentXml(s.Parent) + "<members>");
                foreach (Member m in s.Members) b.Append("<link type=\"16\">" + X(m.Node) + "</link>");
                b.Append("</members></group>");
            }
            return b.Append("</nodes>").ToString();
        }

        // Parent type 1 is a node (sub-node of a device), 3 a folder.
        string ParentXml(string parent)
        {
            if (string.IsNullOrEmpty(parent)) return "";
            return "<parent type=\"" + (FindNode(parent) != null ? 1 : 3) + "\">" + X(parent) + "</parent>";
        }

        public string SceneProfiles(string group)
        {
            StringBuilder b = new StringBuilder(Decl + "<SceneProfiles>");
            Scene s = FindScene(group);
            if (s != null)
                foreach (Member m in s.Members)
                    b.Append("<SP><node>" + X(m.Node) + "</node><OL>" + m.OL + "</OL><RR>" + m.RR + "</RR></SP>");
            return b.Append("</SceneProfiles>").ToString();
        }

        // No declaration: the GetAllD2D reader takes the document's first child as this wrapper.
        public string AllD2D()
        {
            StringBuilder b = new StringBuilder("<D2D><key>" + ProgramKey + "</key><programs>");
            foreach (Prog p in Programs)
                b.Append("<program><d2d><id>" + p.Id + "</id><name>" + X(p.Name) + "</name><parent>" + p.Parent + "</parent>"
                    + (p.IsFolder ? "<folder/>" : "") + "</d2d></program>");
            return b.Append("</programs></D2D>").ToString();
        }

        public string AllD2DStatus()
        {
            StringBuilder b = new StringBuilder(Decl + "<D2DStatus>");
            foreach (Prog p in Programs) b.Append("<status>" + ProgramInfo(p) + "</status>");
            return b.Append("</D2DStatus>").ToString();
        }

        // id hex, s = high digit 2 true / 3 false, low digit 1 idle / 2 running then / 3 running else.
        string ProgramInfo(Prog p)
        {
            return "<id>" + p.Id.ToString("X4") + "</id><s>" + p.Status + "</s><r>" + p.LastRun + "</r><f>" + p.LastFinish + "</f>" + (p.Enabled ? "<on/>" : "");
        }

        public string RestPrograms(string hexId)
        {
            StringBuilder b = new StringBuilder(Decl + "<programs>");
            foreach (Prog p in Programs)
            {
                if (hexId != null && p.Id != Convert.ToInt32(hexId, 16)) continue;
                b.Append("<program id=\"" + p.Id.ToString("X4") + "\"" + (p.IsFolder ? " folder=\"true\"" : "")
                    + (p.Parent != 0 ? " parentId=\"" + p.Parent.ToString("X4") + "\"" : "")
                    + " status=\"" + (p.Status.StartsWith("2") ? "true" : "false") + "\" enabled=\"" + (p.Enabled ? "true" : "false")
                    + "\" running=\"" + (p.Status.EndsWith("2") ? "then" : p.Status.EndsWith("3") ? "else" : "idle") + "\"><name>" + X(p.Name) + "</name>"
                    + "<lastRunTime>" + p.LastRun + "</lastRunTime><lastFinishTime>" + p.LastFinish + "</lastFinishTime></program>");
            }
            return b.Append("</programs>").ToString();
        }

        public string VariableDefinitions(int type)
        {
            if (type != 1 && type != 2) return null;
            StringBuilder b = new StringBuilder(Decl + "<CList type=\"" + (type == 1 ? "VAR_INT" : "VAR_STATE") + "\">");
            foreach (Variable v in Variables)
                if (v.Type == type) b.Append("<e id=\"" + v.Id + "\" name=\"" + X(v.Name) + "\"/>");
            return b.Append("</CList>").ToString();
        }

        public string VariableValues(int type, int id)
        {
            if (type != 1 && type != 2) return null;
            if (id >= 0)
            {
                Variable one = FindVariable(type, id);
                return one == null ? null : Decl + VariableXml(one);
            }
            StringBuilder b = new StringBuilder(Decl + "<vars>");
            foreach (Variable v in Variables)
                if (v.Type == type) b.Append(VariableXml(v));
            return b.Append("</vars>").ToString();
        }

        static string VariableXml(Variable v)
        {
            return "<var type=\"" + v.Type + "\" id=\"" + v.Id + "\"><init>" + v.Init + "</init><val>" + v.Value + "</val><ts>" + v.Ts + "</ts></var>";
        }

        public string ResourcesXml()
        {
            StringBuilder b = new StringBuilder(Decl + "<NetConfig>");
            foreach (Resource r in Resources) b.Append("<NetRule><name>" + X(r.Name) + "</name><id>" + r.Id + "</id></NetRule>");
            return b.Append("</NetConfig>").ToString();
        }

        public string DebugLevelXml()
        {
            return Decl + "<DBG><current>" + DebugLevel + "</current><options><option>1</option></options>"
                + "<options><option>2</option></options><options><option>3</option></options></DBG>";
        }

        public string SystemTime()
        {
            DateTime now = DateTime.Now, epoch = new DateTime(1900, 1, 1);
            long ntp = (long)(DateTime.UtcNow - epoch).TotalSeconds;
            long offset = (long)TimeZoneInfo.Local.GetUtcOffset(now).TotalSeconds;
            // Sunrise and sunset are fixed at 6:30 and 19:30 local time each day, and the latitude
            // and longitude sent below are fixed too. A real controller works these times out from
            // its configured location and the date.
            long sunrise = (long)(now.Date.AddHours(6.5).ToUniversalTime() - epoch).TotalSeconds;
            long sunset = (long)(now.Date.AddHours(19.5).ToUniversalTime() - epoch).TotalSeconds;
            return Decl + "<DT><NTP>" + ntp + "</NTP><TMZOffset>" + offset + "</TMZOffset><DST>" + (TimeZoneInfo.Local.IsDaylightSavingTime(now) ? "true" : "false")
                + "</DST><Lat>40.0</Lat><Long>-75.0</Long><Sunrise>" + sunrise + "</Sunrise><Sunset>" + sunset + "</Sunset></DT>";
        }

        // ---------------- state changes ----------------

        void Set(Node n, string control, string value, List<IsyEvent> ev)
        {
            n.Props[control] = value;
            ev.Add(new IsyEvent(control, value, n.Address, ""));
        }

        static int Clamp(int l) { return l < 0 ? 0 : l > 255 ? 255 : l; }

        // UDIService: device commands change ST (or the thermostat values); scene commands set
        // each member to its on-level. Returns false for an unknown address.
        public bool Command(string control, string action, string address, List<IsyEvent> ev)
        {
            int level;
            int.TryParse(action, NumberStyles.Integer, CultureInfo.InvariantCulture, out level);
            Scene s = FindScene(address);
            if (s != null)
            {
                foreach (Member m in s.Members)
                {
                    Node mn = FindNode(m.Node);
                    if (mn == null) continue;
                    int cur = mn.Level;
                    switch (control)
                    {
                        case "DON": cur = m.OL; break;
                        case "DFON": cur = 255; break;
                        case "DOF": case "DFOF": cur = 0; break;
                        case "BRT": cur = Clamp(cur + 8); break;
                        case "DIM": cur = Clamp(cur - 8); break;
                    }
                    Set(mn, "ST", cur.ToString(), ev);
                }
                return true;
            }
            Node n = FindNode(address);
            if (n == null) return false;
            switch (control)
            {
                case "DON":
                    string ol;
                    if (level <= 0) level = n.Props.TryGetValue("OL", out ol) ? int.Parse(ol) : 255;
                    int cat = n.Category;
                    if (cat == 2 || cat == 7 || cat == 15 || cat == 16) level = 255;  // on/off devices
                    Set(n, "ST", Clamp(level).ToString(), ev);
                    break;
                case "DFON": Set(n, "ST", "255", ev); break;
                case "DOF": case "DFOF": Set(n, "ST", "0", ev); break;
                case "SECMD": Set(n, "ST", action == "1" ? "255" : "0", ev); break;
                case "BRT":
                case "DIM":
                    int step = control == "BRT" ? 1 : -1;
                    if (n.Category == 5 && n.Props.ContainsKey("CLISPH"))
                    {   // one degree on both set points (values are doubled)
                        Set(n, "CLISPH", (int.Parse(n.Props["CLISPH"]) + 2 * step).ToString(), ev);
                        Set(n, "CLISPC", (int.Parse(n.Props["CLISPC"]) + 2 * step).ToString(), ev);
                    }
                    else Set(n, "ST", Clamp(n.Level + 8 * step).ToString(), ev);
                    break;
                case "CLISPH": case "CLISPC": case "CLIMD": case "CLIFS": case "CLIHCS": case "CLIHUM":
                    Set(n, control, action, ev);
                    break;
                case "RESET" when n.Props.ContainsKey("TPW"):   // an energy meter clears its total
                    Set(n, "TPW", "0", ev);
                    break;
                default:   // BEEP, RESET, BMAN, SMAN, X10, ...: no change; the device reports its status
                    Report(n, ev);
                    break;
            }
            return true;
        }

        void Report(Node n, List<IsyEvent> ev)
        {
            foreach (KeyValuePair<string, string> p in n.Props) ev.Add(new IsyEvent(p.Key, p.Value, n.Address, ""));
        }

        // QueryAll: every value of one node, or of all nodes when the address is empty.
        public bool Query(string address, List<IsyEvent> ev)
        {
            if (string.IsNullOrEmpty(address))
            {
                foreach (Node a in Nodes) Report(a, ev);
                return true;
            }
            Node n = FindNode(address);
            if (n == null) return false;
            Report(n, ev);
            return true;
        }

        // Typed "set": store ST and report it.
        public bool SetStatus(string address, string value, List<IsyEvent> ev)
        {
            Node n = FindNode(address);
            if (n == null) return false;
            Set(n, "ST", value, ev);
            return true;
        }

        // A raw event that names one of a node's values also stores it.
        public void Store(string control, string action, string address)
        {
            Node n = FindNode(address);
            if (n != null && (control == "ST" || n.Props.ContainsKey(control))) n.Props[control] = action;
        }

        public bool Rename(string address, string name, List<IsyEvent> ev)
        {
            string kind;
            Node n = FindNode(address); Scene s = FindScene(address); Folder f = FindFolder(address);
            if (n != null) { n.Name = name; kind = "NN"; }
            else if (s != null) { s.Name = name; kind = "GN"; }
            else if (f != null) { f.Name = name; kind = "FN"; }
            else return false;
            ev.Add(new IsyEvent("_3", kind, address, "<newName>" + X(name) + "</newName>"));
            return true;
        }

        public bool Add(string address, string type, string name, List<IsyEvent> ev)
        {
            if (FindNode(address) != null || FindScene(address) != null) return false;
            Node n = new Node { Address = address, Type = type, Name = name, Parent = "" };
            n.Props["ST"] = "0";
            Nodes.Add(n);
            ev.Add(new IsyEvent("_3", "ND", address, "<node flag=\"" + n.Flag + "\"><address>" + X(address) + "</address><name>" + X(name)
                + "</name><type>" + X(type) + "</type><enabled>true</enabled></node>"));
            return true;
        }

        public bool Remove(string address, List<IsyEvent> ev)
        {
            Node n = FindNode(address);
            Scene s = FindScene(address);
            if (n != null)
            {
                Nodes.Remove(n);
                foreach (Scene sc in Scenes) sc.Members.RemoveAll(m => m.Node == address);
                ev.Add(new IsyEvent("_3", "NR", address, ""));
            }
            else if (s != null)
            {
                Scenes.Remove(s);
                ev.Add(new IsyEvent("_3", "GR", address, ""));
            }
            else return false;
            return true;
        }

        // D2DCommand: a run goes through "running" and ends idle, true after then, false after else.
        public bool ProgramCommand(string id, string command, List<IsyEvent> ev)
        {
            int n;
            if (!int.TryParse(id, out n)) return false;
            Prog p = FindProgram(n);
            if (p == null) return false;
            switch (command.ToLowerInvariant())
            {
                case "runif":     // programs here have no conditions: the condition counts as true
                case "runthen":
                    Run(p, "2", ev);
                    break;
                case "runelse":
                    Run(p, "3", ev);
                    break;
                case "stop": p.Status = p.Status.Substring(0, 1) + "1"; break;
                case "enable": p.Enabled = true; break;
                case "disable": p.Enabled = false; break;
            }
            ev.Add(new IsyEvent("_1", "0", "", ProgramInfo(p)));
            return true;
        }

        /// <summary>
        /// No program body is carried out. The status moves straight from running to idle, and
        /// LastRun and LastFinish are taken moments apart. A real controller performs the program's
        /// actions between those two points, and those actions can change devices and send events
        /// of their own.
        /// </summary>
        void Run(Prog p, string result, List<IsyEvent> ev)
        {
            p.LastRun = Now();
            p.Status = result + result;
            ev.Add(new IsyEvent("_1", "0", "", ProgramInfo(p)));
            p.LastFinish = Now();
            p.Status = result + "1";
        }

        public bool SetVariable(int type, int id, int value, List<IsyEvent> ev)
        {
            Variable v = FindVariable(type, id);
            if (v == null) return false;
            v.Value = value;
            v.Ts = DateTime.Now.ToString("yyyyMMdd HH:mm:ss");
            ev.Add(new IsyEvent("_1", "6", "", "<var type=\"" + type + "\" id=\"" + id + "\"><val>" + value + "</val><ts>" + v.Ts + "</ts></var>"));
            return true;
        }

        public Resource RunResource(int id)
        {
            Resource r = Resources.Find(x => x.Id == id);
            if (r != null) r.Runs++;
            return r;
        }

        // ---------------- typed "state" ----------------

        public string Describe(string address)
        {
            StringBuilder b = new StringBuilder();
            foreach (Folder f in Folders)
                if (address == null || f.Address == address) b.AppendLine("folder " + f.Address + " \"" + f.Name + "\"" + (f.Parent != "" ? " in " + f.Parent : ""));
            foreach (Node n in Nodes)
            {
                if (address != null && n.Address != address) continue;
                b.Append("node " + n.Address + " \"" + n.Name + "\" " + n.Type);
                foreach (KeyValuePair<string, string> p in n.Props) b.Append(" " + p.Key + "=" + p.Value);
                b.AppendLine();
            }
            foreach (Scene s in Scenes)
            {
                if (address != null && s.Address != address) continue;
                b.Append("scene " + s.Address + " \"" + s.Name + "\"");
                foreach (Member m in s.Members) b.Append(" [" + m.Node + " OL=" + m.OL + " RR=" + m.RR + "]");
                b.AppendLine();
            }
            if (address == null)
            {
                foreach (Prog p in Programs)
                    b.AppendLine((p.IsFolder ? "program-folder " : "program ") + p.Id + " \"" + p.Name + "\" parent=" + p.Parent + " s=" + p.Status + (p.Enabled ? " enabled" : " disabled"));
                foreach (Variable v in Variables)
                    b.AppendLine("variable " + v.Type + " " + v.Id + " \"" + v.Name + "\" = " + v.Value);
                foreach (Resource r in Resources)
                    b.AppendLine("resource " + r.Id + " \"" + r.Name + "\" runs=" + r.Runs);
                foreach (Feature f in Features)
                    b.AppendLine("module " + f.Id + " \"" + f.Desc + "\"" + (f.Installed ? " installed" : ""));
            }
            return b.ToString().TrimEnd();
        }
    }
}
