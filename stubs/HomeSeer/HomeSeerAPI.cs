// Stand-in for HomeSeer's HomeSeerAPI assembly: only the types and members that this plug-in and
// the HomeSeer stand-in program use. The host program implements IHSApplication/IAppCallbackAPI.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace HomeSeerAPI
{
    /// <summary>What the host calls on a plug-in.</summary>
    public interface IPlugInAPI
    {
        [Serializable]
        struct strTrigActInfo
        {
            public int evRef;
            public int UID;
            public int TANumber;
            public int SubTANumber;
            public byte[] DataIn;
        }

        struct strMultiReturn
        {
            public byte[] DataOut;
            public string sResult;
            public strTrigActInfo TrigActInfo;
        }

        enum enumInterfaceStatus { OK, INFO, FATAL }

        struct strInterfaceStatus
        {
            public enumInterfaceStatus intStatus;
            public string sStatus;
        }

        enum enumPollResult { OK, Device_Not_Found }

        class PollResultInfo
        {
            public enumPollResult Result;
            public double Value;
        }

        string Name { get; }
        int Capabilities();
        int AccessLevel();
        strInterfaceStatus InterfaceStatus();
        string InitIO(string port);
        void ShutdownIO();
        void SetIOMulti(List<CAPI.CAPIControl> colSend);
        PollResultInfo PollDevice(int dvref);
        string GetPagePlugin(string page, string user, int userRights, string queryString);
        string PostBackProc(string page, string data, string user, int userRights);
        string ConfigDevice(int dvref, string user, int userRights, bool newDevice);
        Enums.ConfigDevicePostReturn ConfigDevicePost(int dvref, string data, string user, int userRights);
        void HSEvent(Enums.HSEvent eventType, object[] parms);
        object PluginFunction(string procName, object[] parms);
        object PluginPropertyGet(string procName, object[] parms);
        void PluginPropertySet(string procName, object value);
        int TriggerCount { get; }
        string get_TriggerName(int triggerNumber);
        int get_SubTriggerCount(int triggerNumber);
        string get_SubTriggerName(int triggerNumber, int subTriggerNumber);
        string TriggerBuildUI(string uniqueControlId, strTrigActInfo trigInfo);
        strMultiReturn TriggerProcessPostUI(NameValueCollection postData, strTrigActInfo trigInfo);
        bool get_TriggerConfigured(strTrigActInfo trigInfo);
        string TriggerFormatUI(strTrigActInfo trigInfo);
        int ActionCount();
        string get_ActionName(int actionNumber);
        string ActionBuildUI(string uniqueControlId, strTrigActInfo actInfo);
        strMultiReturn ActionProcessPostUI(NameValueCollection postData, strTrigActInfo actInfo);
        bool ActionConfigured(strTrigActInfo actInfo);
        string ActionFormatUI(strTrigActInfo actInfo);
        bool HandleAction(strTrigActInfo actInfo);
    }

    /// <summary>What a plug-in calls on the host.</summary>
    public interface IHSApplication
    {
        int APIVersion { get; }
        string Version();
        short InterfaceVersion();
        void WriteLog(string mtype, string message);
        void Connect(string pluginName, string instanceName);
        string GetINISetting(string section, string key, string defaultValue, string fileName);
        Enums.REGISTRATION_MODES PluginLicenseMode(string pluginName);
        void SendEmail(string to, string from, string cc, string bcc, string subject, string message, string attach);
        int RegisterPage(string pageName, string pluginName, string pluginInstance);
        string GetPageHeader(string pageName, string title, string extraMeta, string hTag, bool hideMenus, bool noHeader, bool noFooter, bool noTabs, bool noSearch);
        string GetPageFooter(bool hideFooter);
        object GetDeviceEnumerator();
        object GetDeviceByRef(int dvref);
        int NewDeviceRef(string name);
        bool DeleteDevice(int dvref);
        void SetDeviceValueByRef(int dvref, double value, bool trigger);
        void SetDeviceString(int dvref, string value, bool reset);
        bool DeviceVSP_AddPair(int dvref, VSVGPairs.VSPair pair);
        void DeviceVSP_ClearAll(int dvref, bool trueConfirm);
        void DeviceVSP_ClearBoth(int dvref, double value);
        void DeviceVSP_ClearControl(int dvref, double value);
        void DeviceVSP_ClearStatus(int dvref, double value);
        VSVGPairs.VSPair[] DeviceVSP_GetAllStatus(int dvref);
        void DeviceVGP_ClearAll(int dvref, bool trueConfirm);
        CAPI.CAPIControl[] CAPIGetControl(int dvref);
        string EventName(int evref);
    }

    /// <summary>The host's callback channel.</summary>
    public interface IAppCallbackAPI
    {
        int APIVersion { get; }
        void RegisterEventCB(Enums.HSEvent evType, string pluginName, string instanceName);
        void RegisterLink(WebPageDesc wpd);
        void RegisterConfigLink(WebPageDesc wpd);
        IPlugInAPI.strTrigActInfo[] GetTriggers(string pluginName);
        void TriggerFire(string pluginName, IPlugInAPI.strTrigActInfo trigInfo);
    }

    public class Enums
    {
        public enum CAPIControlType { Not_Specified, Button, TextBox_Number, Single_Text_from_List, ValuesRangeSlider }
        public enum ConfigDevicePostReturn { DoneAndSave }
        public enum HSEvent { CONFIG_CHANGE = 0x4000 }
        public enum REGISTRATION_MODES { UNKNOWN, FIRST_RUN, READY_TO_REGISTER, REGISTERED, TRIAL }
        [Flags]
        public enum dvMISC { SHOW_VALUES = 1, STATUS_ONLY = 2, AUTO_VOICE_COMMAND = 4, SHOW_TIMer_MENU = 8 }
        public enum eCapabilities { CA_IO = 4 }
        public enum eRelationship { Not_Set, Parent_Root, Standalone, Child }
    }

    public enum ePairStatusControl { Status = 1, Control = 2, Both = 3 }

    public enum ePairControlUse
    {
        Not_Specified, _On, _Off, _Dim, _On_Alternate, _DoorLock, _DoorUnLock,
        _ThermModeOff, _ThermModeHeat, _ThermModeCool, _ThermModeAuto, _ThermFanAuto, _ThermFanOn,
        _HeatSetPoint, _CoolSetPoint
    }

    public class VSVGPairs
    {
        public enum VSVGPairType { SingleValue, Range }

        [Serializable]
        public class VSPair
        {
            public VSPair(ePairStatusControl controlStatus) { ControlStatus = controlStatus; }

            public ePairStatusControl ControlStatus { get; }
            public VSVGPairType PairType;
            public ePairControlUse ControlUse;
            public Enums.CAPIControlType Render;
            public ePairStatusControl NewControlStatusUpdateForUtilityOnly;
            public double Value;
            public string Status = "";
            public double RangeStart;
            public double RangeEnd;
            public string RangeStatusPrefix = "";
            public string RangeStatusSuffix = "";
            public int RangeStatusDecimals;
            public bool IncludeValues;
            public bool HasScale;
            public double ValueOffset;
        }
    }

    public class PlugExtraData
    {
        [Serializable]
        public class clsPlugExtraData
        {
            private readonly Dictionary<string, object> named = new Dictionary<string, object>();

            public bool AddNamed(string key, object obj)
            {
                if (named.ContainsKey(key))
                    return false;
                named[key] = obj;
                return true;
            }

            public object GetNamed(string key)
            {
                object obj;
                return named.TryGetValue(key, out obj) ? obj : null;
            }

            public string[] GetNamedKeys()
            {
                return new List<string>(named.Keys).ToArray();
            }

            public bool RemoveNamed(string key)
            {
                return named.Remove(key);
            }
        }
    }

    public class CAPI
    {
        public class CAPIControl
        {
            public int Ref;
            public double ControlValue;
            public string Label = "";
        }
    }

    public class DeviceTypeInfo_m
    {
        [Serializable]
        public class DeviceTypeInfo
        {
            public enum eDeviceAPI { Plug_In = 4, Thermostat = 16 }
            public enum eDeviceType_Thermostat { Root = 99, Temperature = 2, Setpoint = 3, Mode_Set = 4, Fan_Mode_Set = 5, Operating_State = 6 }

            public eDeviceAPI Device_API;
            public int Device_Type;
            public int Device_SubType;
            public string Device_SubType_Description = "";
        }
    }

    public class WebPageDesc
    {
        public string link;
        public string linktext;
        public string page_title;
        public string plugInName;
        public string plugInInstance;
    }

    public class SearchReturn
    {
    }
}
