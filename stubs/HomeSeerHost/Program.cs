// Stand-in for the HomeSeer HS3 host program. It plays the host for the real plug-in: it opens
// the plug-in endpoint 127.0.0.1:10400 in this process, runs the plug-in's entry point on a
// thread, keeps devices and events in memory (saved to HomeSeerHost.db in the working folder on
// quit), calls InitIO once the plug-in has connected, and then reads typed commands that do what
// HomeSeer's pages and event engine would. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Web;
using HomeSeerAPI;
using HSCF.Communication.Scs.Communication.EndPoints.Tcp;
using HSCF.Communication.ScsServices.Service;
using Scheduler.Classes;

namespace HomeSeerHost
{
    [Serializable]
    class DeviceRecord
    {
        public DeviceClass Device;
        public List<VSVGPairs.VSPair> Pairs = new List<VSVGPairs.VSPair>();
    }

    [Serializable]
    class EventRecord
    {
        public int Ref;
        public string Name;
        public string TriggerPlugin, ActionPlugin;
        public IPlugInAPI.strTrigActInfo Trigger, Action;
    }

    [Serializable]
    class HostData
    {
        public Dictionary<int, DeviceRecord> Devices = new Dictionary<int, DeviceRecord>();
        public Dictionary<int, EventRecord> Events = new Dictionary<int, EventRecord>();
        public int NextRef = 1, NextUID = 1;
    }

    class Host : IHSApplication, IAppCallbackAPI
    {
        const string DataFile = "HomeSeerHost.db";
        readonly HostData data;
        readonly object sync = new object();
        internal IPlugInAPI Plugin;
        internal string PluginName;
        internal readonly ManualResetEvent Registered = new ManualResetEvent(false);
        bool configChangeCallback;

        internal Host()
        {
            data = File.Exists(DataFile) ? (HostData)new BinaryFormatter().Deserialize(new MemoryStream(File.ReadAllBytes(DataFile))) : new HostData();
        }

        internal void Save()
        {
            lock (sync)
            {
                MemoryStream ms = new MemoryStream();
                new BinaryFormatter().Serialize(ms, data);
                File.WriteAllBytes(DataFile, ms.ToArray());
            }
        }

        internal static void Print(string line)
        {
            lock (Console.Out)
                Console.WriteLine(line);
        }

        DeviceRecord Record(int dvref)
        {
            lock (sync)
            {
                DeviceRecord r;
                return data.Devices.TryGetValue(dvref, out r) ? r : null;
            }
        }

        // ---- IHSApplication ----
        public int APIVersion { get { return 3; } }
        /// <summary>
        /// The version is a fixed string in this stub, while HomeSeer reports the version of the
        /// HS3 software that is running.
        /// </summary>
        public string Version() { return "3.0.0.0"; }
        public short InterfaceVersion() { return 3; }
        public void WriteLog(string mtype, string message) { Print("LOG " + mtype + ": " + message); }

        public void Connect(string pluginName, string instanceName)
        {
            PluginName = pluginName;
            Print("Plug-in " + pluginName + " connected (instance '" + instanceName + "').");
            Registered.Set();
        }

        /// <summary>
        /// Every lookup gives back defaultValue here and no file is read, whereas HomeSeer looks
        /// the key up in the named INI file.
        /// </summary>
        public string GetINISetting(string section, string key, string defaultValue, string fileName) { return defaultValue; }
        /// <summary>
        /// FIRST_RUN is returned for any plug-in name in this stub; HomeSeer answers with that
        /// plug-in's actual license state.
        /// </summary>
        public Enums.REGISTRATION_MODES PluginLicenseMode(string pluginName) { return Enums.REGISTRATION_MODES.FIRST_RUN; }
        /// <summary>
        /// Only the recipient and subject are printed and no mail goes out, unlike HomeSeer, which
        /// sends the message.
        /// </summary>
        public void SendEmail(string to, string from, string cc, string bcc, string subject, string message, string attach) { Print("EMAIL to " + to + ": " + subject); }
        /// <summary>
        /// The page name is printed and 0 returned, but nothing is served; HomeSeer adds the page
        /// to its web server so that it can be opened in a browser.
        /// </summary>
        public int RegisterPage(string pageName, string pluginName, string pluginInstance) { Print("Page registered: " + pageName); return 0; }
        /// <summary>
        /// The header here is a bare html, head and body opening with the title, and the menu, tab
        /// and search flags are ignored, whereas HomeSeer's header carries its own menus unless
        /// those flags hide them.
        /// </summary>
        public string GetPageHeader(string pageName, string title, string extraMeta, string hTag, bool hideMenus, bool noHeader, bool noFooter, bool noTabs, bool noSearch) { return "<html><head><title>" + title + "</title></head><body>"; }
        public string GetPageFooter(bool hideFooter) { return "</body></html>"; }

        public object GetDeviceEnumerator()
        {
            lock (sync)
                return new clsDeviceEnumeration(data.Devices.Values.Select(r => r.Device));
        }

        public object GetDeviceByRef(int dvref)
        {
            DeviceRecord r = Record(dvref);
            return r == null ? null : r.Device;
        }

        public int NewDeviceRef(string name)
        {
            lock (sync)
            {
                int dvref = data.NextRef++;
                data.Devices[dvref] = new DeviceRecord { Device = new DeviceClass(dvref, name) };
                Print("Device " + dvref + " created: " + name);
                return dvref;
            }
        }

        public bool DeleteDevice(int dvref)
        {
            bool removed;
            lock (sync)
                removed = data.Devices.Remove(dvref);
            if (removed)
                Print("Device " + dvref + " deleted");
            return removed;
        }

        /// <summary>
        /// The trigger flag is ignored in this stub, so no event reacts to the new value; HomeSeer
        /// runs events that watch the device's value when trigger is true.
        /// </summary>
        public void SetDeviceValueByRef(int dvref, double value, bool trigger)
        {
            DeviceRecord r = Record(dvref);
            if (r == null)
                return;
            r.Device.set_devValue(this, value);
            Print("Device " + dvref + " " + r.Device.get_Name(this) + " value " + value);
        }

        public void SetDeviceString(int dvref, string value, bool reset)
        {
            DeviceRecord r = Record(dvref);
            if (r == null)
                return;
            r.Device.set_devString(this, value);
            if (value != "")
                Print("Device " + dvref + " " + r.Device.get_Name(this) + " string " + value);
        }

        public bool DeviceVSP_AddPair(int dvref, VSVGPairs.VSPair pair)
        {
            DeviceRecord r = Record(dvref);
            if (r == null)
                return false;
            lock (sync)
                r.Pairs.Add(pair);
            return true;
        }

        void RemovePairs(int dvref, Func<VSVGPairs.VSPair, bool> match)
        {
            DeviceRecord r = Record(dvref);
            if (r != null)
                lock (sync)
                    r.Pairs.RemoveAll(p => match(p));
        }

        public void DeviceVSP_ClearAll(int dvref, bool trueConfirm) { RemovePairs(dvref, p => true); }
        public void DeviceVSP_ClearBoth(int dvref, double value) { RemovePairs(dvref, p => p.ControlStatus == ePairStatusControl.Both && p.Value == value); }
        public void DeviceVSP_ClearControl(int dvref, double value) { RemovePairs(dvref, p => p.ControlStatus == ePairStatusControl.Control && p.Value == value); }
        public void DeviceVSP_ClearStatus(int dvref, double value) { RemovePairs(dvref, p => p.ControlStatus == ePairStatusControl.Status && p.Value == value); }

        public VSVGPairs.VSPair[] DeviceVSP_GetAllStatus(int dvref)
        {
            DeviceRecord r = Record(dvref);
            if (r == null)
                return new VSVGPairs.VSPair[0];
            lock (sync)
                return r.Pairs.ToArray();
        }

        // Graphic pairs are not kept, so there is nothing to clear.
        public void DeviceVGP_ClearAll(int dvref, bool trueConfirm) { }

        public CAPI.CAPIControl[] CAPIGetControl(int dvref)
        {
            return DeviceVSP_GetAllStatus(dvref).Where(p => p.ControlStatus != ePairStatusControl.Status)
                .Select(p => new CAPI.CAPIControl { Ref = dvref, ControlValue = p.PairType == VSVGPairs.VSVGPairType.Range ? p.RangeStart : p.Value, Label = p.Status }).ToArray();
        }

        public string EventName(int evref)
        {
            lock (sync)
                return data.Events.ContainsKey(evref) ? data.Events[evref].Name : "";
        }

        // ---- IAppCallbackAPI ----
        public void RegisterEventCB(Enums.HSEvent evType, string pluginName, string instanceName)
        {
            configChangeCallback |= evType == Enums.HSEvent.CONFIG_CHANGE;
            Print("Event callback registered: " + evType + " for " + pluginName);
        }

        /// <summary>
        /// Links are only printed here; HomeSeer adds them to the menus of its web interface.
        /// </summary>
        public void RegisterLink(WebPageDesc wpd) { Print("Link: " + wpd.link + " \"" + wpd.linktext + "\""); }
        public void RegisterConfigLink(WebPageDesc wpd) { Print("Config link: " + wpd.link); }

        public IPlugInAPI.strTrigActInfo[] GetTriggers(string pluginName)
        {
            lock (sync)
                return data.Events.Values.Where(e => e.TriggerPlugin == pluginName).Select(e => e.Trigger).ToArray();
        }

        /// <summary>
        /// Only the event's single stored action is run, and only when it belongs to the connected
        /// plug-in; HomeSeer runs the actions of a fired event whatever plug-in or built-in feature
        /// they come from.
        /// </summary>
        public void TriggerFire(string pluginName, IPlugInAPI.strTrigActInfo trigInfo)
        {
            Print("event " + trigInfo.evRef + " fired (" + EventName(trigInfo.evRef) + ")");
            EventRecord ev;
            lock (sync)
                data.Events.TryGetValue(trigInfo.evRef, out ev);
            if (ev != null && ev.ActionPlugin == PluginName)
                Print("event " + ev.Ref + " action: " + Plugin.HandleAction(ev.Action));
        }

        // ---- typed commands ----
        internal void Command(string line)
        {
            string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string arg1 = w.Length > 1 ? w[1] : "", rest = w.Length > 2 ? w[2] : "";
            switch (w[0])
            {
                case "devices":
                    lock (sync)
                        foreach (DeviceRecord r in data.Devices.Values)
                            Print(DeviceLine(r));
                    break;
                case "device":
                    ShowDevice(int.Parse(arg1));
                    break;
                case "control":
                    Control(int.Parse(arg1), double.Parse(rest));
                    break;
                case "poll":
                    IPlugInAPI.PollResultInfo poll = Plugin.PollDevice(int.Parse(arg1));
                    Print("poll " + arg1 + ": " + poll.Result + " " + poll.Value);
                    break;
                case "page":
                    SavePage(arg1, Plugin.GetPagePlugin(arg1, "admin", 1, rest));
                    break;
                case "post":
                    Print("post " + arg1 + ": " + Plugin.PostBackProc(arg1, rest, "admin", 1));
                    break;
                case "devicetab":
                    SavePage("device" + arg1, Plugin.ConfigDevice(int.Parse(arg1), "admin", 1, false));
                    break;
                case "devicepost":
                    Print("devicepost " + arg1 + ": " + Plugin.ConfigDevicePost(int.Parse(arg1), rest, "admin", 1));
                    break;
                case "triggers":
                    for (int t = 1; t <= Plugin.TriggerCount; t++)
                    {
                        Print("trigger " + t + ": " + Plugin.get_TriggerName(t));
                        for (int s = 1; s <= Plugin.get_SubTriggerCount(t); s++)
                            Print("  sub " + s + ": " + Plugin.get_SubTriggerName(t, s));
                    }
                    break;
                case "event":
                    NewEvent(arg1 + (rest == "" ? "" : " " + rest));
                    break;
                case "trigger":
                    SetTrigger(int.Parse(arg1), rest);
                    break;
                case "triggerpost":
                    PostTrigger(int.Parse(arg1), rest);
                    break;
                case "action":
                    SetAction(int.Parse(arg1), int.Parse(rest));
                    break;
                case "actionpost":
                    PostAction(int.Parse(arg1), rest);
                    break;
                case "run":
                    Print("run " + arg1 + ": " + Plugin.HandleAction(Event(int.Parse(arg1)).Action));
                    break;
                case "deleteevent":
                    lock (sync)
                        data.Events.Remove(int.Parse(arg1));
                    ConfigChange(int.Parse(arg1), 2, "event deleted");
                    break;
                case "events":
                    lock (sync)
                        foreach (EventRecord e in data.Events.Values)
                            Print("event " + e.Ref + " " + e.Name + " trigger " + e.Trigger.TANumber + "/" + e.Trigger.SubTANumber + " action " + e.Action.TANumber);
                    break;
                case "function":
                    Print("function " + arg1 + ": " + (Plugin.PluginFunction(arg1, Args(rest)) ?? "(null)"));
                    break;
                case "property":
                    Print("property " + arg1 + ": " + (Plugin.PluginPropertyGet(arg1, Args(rest)) ?? "(null)"));
                    break;
                case "setproperty":
                    Plugin.PluginPropertySet(arg1, Value(rest));
                    Print("property " + arg1 + " set");
                    break;
                case "status":
                    IPlugInAPI.strInterfaceStatus st = Plugin.InterfaceStatus();
                    Print("status: " + st.intStatus + " " + st.sStatus);
                    Print("name: " + Plugin.Name + " capabilities: " + Plugin.Capabilities() + " access level: " + Plugin.AccessLevel());
                    break;
                default:
                    Print("unknown command: " + w[0]);
                    break;
            }
        }

        static object[] Args(string rest)
        {
            return rest == "" ? null : rest.Split(' ').Select(Value).ToArray();
        }

        // A typed word, as a script would pass it: a whole number, true/false, or text.
        static object Value(string word)
        {
            int i;
            bool b;
            if (int.TryParse(word, out i))
                return i;
            return bool.TryParse(word, out b) ? (object)b : word;
        }

        string DeviceLine(DeviceRecord r)
        {
            DeviceClass d = r.Device;
            return "device " + d.get_Ref(this) + " \"" + d.get_Name(this) + "\" address " + d.get_Address(this) + " location " + d.get_Location(this) + "/" + d.get_Location2(this)
                + " type \"" + d.get_Device_Type_String(this) + "\" " + d.get_Relationship(this) + " value " + d.get_devValue(this) + " \"" + d.get_devString(this) + "\"";
        }

        void ShowDevice(int dvref)
        {
            DeviceRecord r = Record(dvref);
            if (r == null)
            {
                Print("no device " + dvref);
                return;
            }
            Print(DeviceLine(r));
            foreach (int a in r.Device.get_AssociatedDevices(this))
                Print("  associated " + a);
            PlugExtraData.clsPlugExtraData extra = r.Device.get_PlugExtraData_Get(this);
            foreach (string key in extra.GetNamedKeys())
                Print("  extra " + key + " = " + (extra.GetNamed(key) is byte[] ? "(data)" : extra.GetNamed(key)));
            foreach (VSVGPairs.VSPair p in DeviceVSP_GetAllStatus(dvref))
                Print("  pair " + p.ControlStatus + " " + (p.PairType == VSVGPairs.VSVGPairType.Range ? p.RangeStart + "-" + p.RangeEnd : p.Value.ToString()) + " \"" + p.Status + "\" " + p.ControlUse + " " + p.Render);
        }

        void Control(int dvref, double value)
        {
            CAPI.CAPIControl ctl = null;
            foreach (VSVGPairs.VSPair p in DeviceVSP_GetAllStatus(dvref).Where(p => p.ControlStatus != ePairStatusControl.Status))
                if (p.PairType == VSVGPairs.VSVGPairType.Range ? value >= p.RangeStart && value <= p.RangeEnd : value == p.Value)
                    ctl = new CAPI.CAPIControl { Ref = dvref, ControlValue = value, Label = p.Status };
            if (ctl == null)
            {
                Print("device " + dvref + " has no control for " + value);
                return;
            }
            Plugin.SetIOMulti(new List<CAPI.CAPIControl> { ctl });
            Print("control " + dvref + " " + value + " sent");
        }

        static void SavePage(string name, string html)
        {
            string file = name + ".html";
            File.WriteAllText(file, html);
            Print("saved " + html.Length + " characters to " + Path.GetFullPath(file));
        }

        EventRecord Event(int evref)
        {
            lock (sync)
                return data.Events[evref];
        }

        void NewEvent(string name)
        {
            EventRecord e;
            lock (sync)
            {
                e = new EventRecord { Ref = data.NextRef++, Name = name };
                data.Events[e.Ref] = e;
            }
            Print("event " + e.Ref + " created: " + name);
        }

        // The unique id of an event control: _<event>_<T|A><uid>_
        static string ControlId(IPlugInAPI.strTrigActInfo info, string kind)
        {
            return "_" + info.evRef + "_" + kind + info.UID + "_";
        }

        void SetTrigger(int evref, string numbers)
        {
            string[] n = numbers.Split(' ');
            EventRecord e = Event(evref);
            lock (sync)
                e.Trigger = new IPlugInAPI.strTrigActInfo { evRef = evref, UID = data.NextUID++, TANumber = int.Parse(n[0]), SubTANumber = n.Length > 1 ? int.Parse(n[1]) : 0 };
            e.TriggerPlugin = PluginName;
            SavePage("trigger" + evref, Plugin.TriggerBuildUI(ControlId(e.Trigger, "T"), e.Trigger));
            ConfigChange(evref, 1, "trigger added");
        }

        void PostTrigger(int evref, string post)
        {
            EventRecord e = Event(evref);
            IPlugInAPI.strMultiReturn mr = Plugin.TriggerProcessPostUI(HttpUtility.ParseQueryString(post), e.Trigger);
            e.Trigger.DataIn = mr.DataOut;
            // As HomeSeer, the summary is asked for only once the trigger says it is configured.
            bool configured = Plugin.get_TriggerConfigured(e.Trigger);
            Print("trigger " + evref + " configured " + configured + (configured ? ": " + Plugin.TriggerFormatUI(e.Trigger) : ""));
            SavePage("trigger" + evref, Plugin.TriggerBuildUI(ControlId(e.Trigger, "T"), e.Trigger));
            // Told last, as for a new trigger: the plug-in's change thread takes the trigger out of
            // its list and files it anew, which the calls above must not meet.
            ConfigChange(evref, 3, "trigger changed");
        }

        void SetAction(int evref, int number)
        {
            EventRecord e = Event(evref);
            lock (sync)
                e.Action = new IPlugInAPI.strTrigActInfo { evRef = evref, UID = data.NextUID++, TANumber = number };
            e.ActionPlugin = PluginName;
            SavePage("action" + evref, Plugin.ActionBuildUI(ControlId(e.Action, "A"), e.Action));
        }

        void PostAction(int evref, string post)
        {
            EventRecord e = Event(evref);
            IPlugInAPI.strMultiReturn mr = Plugin.ActionProcessPostUI(HttpUtility.ParseQueryString(post), e.Action);
            e.Action.DataIn = mr.DataOut;
            ConfigChange(evref, 3, "action changed");
            Print("action " + evref + " configured " + Plugin.ActionConfigured(e.Action) + ": " + Plugin.ActionFormatUI(e.Action));
            SavePage("action" + evref, Plugin.ActionBuildUI(ControlId(e.Action, "A"), e.Action));
        }

        // Tells the plug-in that an event changed: dac 1 added, 2 removed, 3 changed.
        void ConfigChange(int evref, int dac, string reason)
        {
            if (configChangeCallback)
                Plugin.HSEvent(Enums.HSEvent.CONFIG_CHANGE, new object[] { (int)Enums.HSEvent.CONFIG_CHANGE, 1, "", evref, dac, reason });
        }
    }

    static class Program
    {
        // HomeSeerHost.exe [path to the plug-in exe] [plug-in arguments such as log=debug]
        static int Main(string[] args)
        {
            string exe = args.Length > 0 && args[0].EndsWith(".exe") ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HSPI_ISYInsteon.exe");
            string[] pluginArgs = args.Where(a => a != exe).ToArray();
            Host host = new Host();
            ScsServiceHost endpoint = ScsServiceHost.Open(new ScsTcpEndPoint("127.0.0.1", 10400), host, client => host.Plugin = (IPlugInAPI)client);
            Host.Print("HomeSeer stand-in listening on 127.0.0.1:10400, starting " + exe);

            MethodInfo main = Assembly.LoadFrom(exe).EntryPoint;
            Thread plugin = new Thread(() => main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { pluginArgs }));
            plugin.IsBackground = true;
            plugin.Start();

            new Thread(() =>
            {
                host.Registered.WaitOne();
                Host.Print("InitIO returned \"" + host.Plugin.InitIO("") + "\"");
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim() == "")
                    continue;
                try
                {
                    host.Command(line.Trim());
                }
                catch (Exception ex)
                {
                    Host.Print("error: " + (ex.InnerException ?? ex).Message);
                }
            }

            if (host.Plugin != null)
                host.Plugin.ShutdownIO();
            Host.Print(plugin.Join(30000) ? "Plug-in exited." : "Plug-in did not exit.");
            endpoint.Close();
            host.Save();
            return 0;
        }
    }
}
