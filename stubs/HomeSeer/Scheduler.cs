// Stand-in for HomeSeer's Scheduler assembly: the device record, the device enumeration, the page
// builder and the jQuery form controls, with only the members this plug-in and the HomeSeer
// stand-in program use. Controls render plain HTML form elements.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using HomeSeerAPI;

namespace Scheduler.Classes
{
    /// <summary>A HomeSeer device record; the host argument of each accessor is not needed here.</summary>
    [Serializable]
    public class DeviceClass
    {
        private readonly int dvRef;
        private string address = "", name = "", iface = "", location = "", location2 = "", typeString = "", code = "", scaleText = "", oldValues = "", devString = "";
        private bool canDim, statusSupport;
        private double devValue;
        private int misc;
        private Enums.eRelationship relationship;
        private DeviceTypeInfo_m.DeviceTypeInfo typeInfo = new DeviceTypeInfo_m.DeviceTypeInfo();
        private PlugExtraData.clsPlugExtraData extraData = new PlugExtraData.clsPlugExtraData();
        private readonly List<int> associated = new List<int>();

        public DeviceClass(int dvref, string name)
        {
            dvRef = dvref;
            this.name = name;
        }

        public int get_Ref(IHSApplication hs) { return dvRef; }
        public string get_Address(IHSApplication hs) { return address; }
        public void set_Address(IHSApplication hs, string value) { address = value; }
        public string get_Name(IHSApplication hs) { return name; }
        public void set_Name(IHSApplication hs, string value) { name = value; }
        public string get_Interface(IHSApplication hs) { return iface; }
        public void set_Interface(IHSApplication hs, string value) { iface = value; }
        public string get_Location(IHSApplication hs) { return location; }
        public void set_Location(IHSApplication hs, string value) { location = value; }
        public string get_Location2(IHSApplication hs) { return location2; }
        public void set_Location2(IHSApplication hs, string value) { location2 = value; }
        public string get_Device_Type_String(IHSApplication hs) { return typeString; }
        public void set_Device_Type_String(IHSApplication hs, string value) { typeString = value; }
        public void set_DeviceType_Set(IHSApplication hs, DeviceTypeInfo_m.DeviceTypeInfo value) { typeInfo = value; }
        public void set_Code(IHSApplication hs, string value) { code = value; }
        public void set_Can_Dim(IHSApplication hs, bool value) { canDim = value; }
        public void set_Status_Support(IHSApplication hs, bool value) { statusSupport = value; }
        public Enums.eRelationship get_Relationship(IHSApplication hs) { return relationship; }
        public void set_Relationship(IHSApplication hs, Enums.eRelationship value) { relationship = value; }
        public void set_ScaleText(IHSApplication hs, string value) { scaleText = value; }
        public void set_OLD_Values(IHSApplication hs, string value) { oldValues = value; }
        public double get_devValue(IHSApplication hs) { return devValue; }
        public void set_devValue(IHSApplication hs, double value) { devValue = value; }
        public string get_devString(IHSApplication hs) { return devString; }
        public void set_devString(IHSApplication hs, string value) { devString = value; }
        public PlugExtraData.clsPlugExtraData get_PlugExtraData_Get(IHSApplication hs) { return extraData; }
        public void set_PlugExtraData_Set(IHSApplication hs, PlugExtraData.clsPlugExtraData value) { extraData = value; }
        public bool MISC_Check(IHSApplication hs, Enums.dvMISC flag) { return (misc & (int)flag) != 0; }
        public void MISC_Set(IHSApplication hs, Enums.dvMISC flag) { misc |= (int)flag; }
        public void MISC_Clear(IHSApplication hs, Enums.dvMISC flag) { misc &= ~(int)flag; }
        public void AssociatedDevice_Add(IHSApplication hs, int dvref) { if (!associated.Contains(dvref)) associated.Add(dvref); }
        public void AssociatedDevice_ClearAll(IHSApplication hs) { associated.Clear(); }
        public int[] get_AssociatedDevices(IHSApplication hs) { return associated.ToArray(); }
    }

    /// <summary>Walks a snapshot of the host's devices.</summary>
    public class clsDeviceEnumeration
    {
        private readonly List<DeviceClass> devices;
        private int next;

        public clsDeviceEnumeration(IEnumerable<DeviceClass> devices)
        {
            this.devices = new List<DeviceClass>(devices);
        }

        public bool Finished { get { return next >= devices.Count; } }

        public DeviceClass GetNext()
        {
            return Finished ? null : devices[next++];
        }
    }
}

namespace Scheduler.PageBuilderAndMenu
{
    /// <summary>Collects a page's header, body and footer and the divs a post-back updates.</summary>
    public class clsPageBuilder
    {
        private readonly string pageName;
        private readonly StringBuilder header = new StringBuilder(), body = new StringBuilder(), footer = new StringBuilder();
        public Dictionary<string, string> divToUpdate = new Dictionary<string, string>();
        public bool suppressDefaultFooter;

        public clsPageBuilder(string pagename)
        {
            pageName = pagename;
        }

        public void reset()
        {
            header.Clear();
            body.Clear();
            footer.Clear();
            divToUpdate.Clear();
        }

        public void AddHeader(string html) { header.Append(html); }
        public void AddBody(string html) { body.Append(html); }
        public void AddFooter(string html) { footer.Append(html); }

        public string BuildPage()
        {
            string end = suppressDefaultFooter ? "" : "<hr/>" + pageName;
            return header.ToString() + body + footer + end;
        }

        /// <summary>Answers a post-back with the divs to replace, one "id: html" block each.</summary>
        public virtual string postBackProc(string page, string data, string user, int userRights)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> div in divToUpdate)
                sb.Append("<div id=\"" + div.Key + "\">" + div.Value + "</div>\n");
            divToUpdate.Clear();
            return sb.ToString();
        }

        public string DivStart(string name, string options) { return "<div id=\"" + name + "\" " + options + ">"; }
        public string DivEnd() { return "</div>"; }

        public string FormStart(string name, string page, string method, string options)
        {
            return "<form id=\"" + name + "\" name=\"" + name + "\" action=\"" + page + "\" method=\"" + method + "\" " + options + ">";
        }

        public string FormEnd() { return "</form>"; }

        public static string TextBox(string name, string id, string type, string value, int size)
        {
            return "<input type=\"" + type + "\" id=\"" + id + "\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(value) + "\" size=\"" + size + "\">";
        }
    }
}

namespace Scheduler.clsJQuery
{
    /// <summary>A button that posts its form with id=name.</summary>
    public class jqButton
    {
        private readonly string name, label;

        /// <summary>
        /// pagename and submit are ignored in this stub. Build always renders a plain form submit
        /// button, not the jQuery button with its post-back script that the real control emits.
        /// </summary>
        public jqButton(string name, string label, string pagename, bool submit)
        {
            this.name = name;
            this.label = label;
        }

        public string Build()
        {
            return "<button type=\"submit\" name=\"id\" value=\"" + name + "\">" + label + "</button>";
        }
    }

    /// <summary>A check box; when posted, name=checked or name=unchecked is sent.</summary>
    public class jqCheckBox
    {
        private readonly string name, label;
        public bool @checked;
        public string toolTip = "";

        public jqCheckBox(string name, string label, string pagename, bool submit, bool submitForm)
        {
            this.name = name;
            this.label = label;
        }

        public string Build()
        {
            return "<input type=\"checkbox\" id=\"" + name + "\" name=\"" + name + "\" value=\"checked\" title=\"" + HttpUtility.HtmlAttributeEncode(toolTip) + "\"" + (@checked ? " checked" : "") + "> " + label;
        }
    }

    public class jqDropList
    {
        private readonly string name;
        private readonly StringBuilder items = new StringBuilder();
        public string toolTip = "";

        public jqDropList(string name, string pagename, bool submit)
        {
            this.name = name;
        }

        public void AddItem(string text, string value, bool selected)
        {
            items.Append("<option value=\"" + HttpUtility.HtmlAttributeEncode(value) + "\"" + (selected ? " selected" : "") + ">" + HttpUtility.HtmlEncode(text) + "</option>");
        }

        public string Build()
        {
            return "<select id=\"" + name + "\" name=\"" + name + "\" title=\"" + HttpUtility.HtmlAttributeEncode(toolTip) + "\">" + items + "</select>";
        }
    }

    public class jqTextBox
    {
        private readonly string name, type, text;
        private readonly int size;
        public string toolTip = "";
        public bool enabled = true;
        public bool submitForm;

        public jqTextBox(string name, string type, string default_text, string pagename, int size, bool submit)
        {
            this.name = name;
            this.type = type;
            text = default_text;
            this.size = size;
        }

        public string Build()
        {
            return "<input type=\"" + type + "\" id=\"" + name + "\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\" size=\"" + size + "\" title=\"" + HttpUtility.HtmlAttributeEncode(toolTip) + "\"" + (enabled ? "" : " disabled") + ">";
        }
    }

    public class Tab
    {
        public string tabTitle;
        public string tabContent;
    }

    /// <summary>Renders each tab as a titled section.</summary>
    public class jqTabs
    {
        private readonly string name;
        public List<Tab> tabs = new List<Tab>();
        public bool postOnTabClick;
        public string defaultTab;

        /// <summary>
        /// postOnTabClick and defaultTab are ignored in this stub. All tabs render one after
        /// another, not as the jQuery UI tab set the real control produces.
        /// </summary>
        public jqTabs(string name, string pagename)
        {
            this.name = name;
        }

        public string Build()
        {
            StringBuilder sb = new StringBuilder("<div id=\"" + name + "\">");
            foreach (Tab tab in tabs)
                sb.Append("<div class=\"tab\"><h3>" + tab.tabTitle + "</h3>" + tab.tabContent + "</div>");
            return sb.Append("</div>").ToString();
        }
    }
}
