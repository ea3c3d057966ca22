/*
 * Declares shared enums, small parameter structs, an event interface and event delegate signatures
 * used across the ISY side of the plug-in. Log codes are formed by OR-ing a LOG_MODULE bit with a
 * LOG_LEVELS value. Device classes and capabilities are bit flags that can be combined.
 * ISY_DEVICE_CLASS and LOG_LEVELS are public, and every other type here is internal.
 */
using System;

namespace ISYCommon
{
    /// <summary>
    /// Values start at 1, so a default-initialised 0 matches none of the command types.
    /// </summary>
    internal enum COMMAND_TYPES
    {
        I_DEVICE_CMD = 1,
        I_PROGRAM_CMD = 2,
        I_QUERY_CMD = 3,
        I_REST_CMD = 4
    }

    internal delegate void CommunicationError(object sender);

    /// <summary>
    /// Values are implicit and start at 0 in declaration order, so inserting or reordering a member
    /// renumbers every member after it.
    /// </summary>
    internal enum ControlTypes
    {
        DON,
        DFON,
        DOF,
        DFOF,
        ST,
        OL,
        RR,
        BMAN,
        SMAN,
        BEEP,
        CLISP,
        CLISPH,
        CLISPC,
        CLIFS,
        CLIMD,
        CLIHUM,
        CLIHCS,
        BRT,
        DIM,
        X10,
        UOM,
        RESET,
        CPW,
        TPW,
        ERR,
        BATLVL,
        UAC,
        PPW,
        PF,
        CC,
        CV,
        ADRPST,
        SECMD,
        CLIEMD,
        CLIFRS,
        CLIFSO,
        CLISMD,
        CLITEMP
    }

    internal struct D2DParam
    {
        internal string id;
        internal string key;
        internal string command;
    }

    internal struct IDNameParam
    {
        internal string id;
        internal string name;
    }

    /// <summary>
    /// One bit per class so several can be combined, e.g. WASHER | DRYER = 4096 | 8192 = 12288;
    /// UNKNOWN is the empty set.
    /// </summary>
    public enum ISY_DEVICE_CLASS
    {
        UNKNOWN = 0,
        HVAC_THERMOSTAT = (1 << 0),
        STRIP_HEATER = (1 << 1),
        WATER_HEATER = (1 << 2),
        POOL_PUMP = (1 << 3),
        SMART_APPLIANCE = (1 << 4),
        IRRIGATION_PUMP = (1 << 5),
        MANAGED_LOAD = (1 << 6),
        SIMPLE = (1 << 7),
        EXTERIOR_LIGHTING = (1 << 8),
        INTERIOR_LIGHTING = (1 << 9),
        ELECTRIC_VEHICLE = (1 << 10),
        GENERATION_SYSTEM = (1 << 11),
        WASHER = (1 << 12),
        DRYER = (1 << 13),
        OVEN = (1 << 14),
        REFRIGERATOR = (1 << 15)
    }

    /// <summary>
    /// HomeSeer numbers a plug-in's triggers from 1, so the first value is no trigger.
    /// </summary>
    internal enum ISY_TRIGGERS
    {
        /// <summary>
        /// Values are implicit, so ISY_THERMOSTAT is 1 and TRIGGER_RESTART is 32; inserting a
        /// member shifts every later number.
        /// </summary>
        TRIGGER_NONE,
        ISY_THERMOSTAT,
        ISY_THERMOSTAT_MODE,
        ISY_THERMOSTAT_CALL,
        ISY_PROGRAM,
        ISY_DEVICE,
        ISY_WEATHER,
        ISY_ENERGY,
        ISY_X10,
        ISY_IR,
        ISY_ELK,
        ISY_FLEX,
        ISY_NTP,
        ISY_ENERGY_USE,
        ISY_VARIABLE,
        ISY_COMM_ERROR,
        ISY_CONNECTION,
        ISY_DEVICE_UPDATE,
        ISY_ADD,
        ISY_DELETE,
        ISY_RENAME,
        ISY_PROGRAM_KEY,
        ISY_INTERNET,
        ISY_FAN,
        ISY_ALARM,
        ISY_UNKNOWN,
        TRIGGER_BACKUP,
        TRIGGER_GROUP,
        TRIGGER_DEVICELINK,
        TRIGGER_FENCE,
        TRIGGER_PROPERTY,
        TRIGGER_DOWNLOAD,
        TRIGGER_RESTART
    }

    /// <summary>
    /// What a plain device can do, one bit each; a plain device's update is passed on when
    /// node.Capabilities has one of these bits.
    /// </summary>
    internal static class Capability
    {
        /// <summary>
        /// With [Flags], combined values print as the set bits, e.g. Dimmable | Switch = 3 prints
        /// "Dimmable, Switch".
        /// </summary>
        [Flags]
        internal enum offset
        {
            Dimmable = 1 << 0,
            Switch = 1 << 1,
            Responder = 1 << 2,
            Custom = 1 << 3,
            Cover = 1 << 4
        }
    }

    internal interface IisyEvents
    {
        void UpdateNode();
        void RaiseTriggers();
        string Message { get; }
        isy.EventTypes Type { get; }
        string Address { get; }
        /// <summary>
        /// A property that returns an array of strings, unlike the single string returned by
        /// object.ToString().
        /// </summary>
        string[] ToString { get; }
        bool isValid { get; }
    }

    /// <summary>
    /// Levels occupy the low four bits (0–15), and DEBUG is an alias with the same value as DEBUG1,
    /// which is 5.
    /// </summary>
    public enum LOG_LEVELS
    {
        INFO = 0,
        ERROR = 1,
        WARNING = 2,
        STATUS = 3,
        NOTICE = 4,
        DEBUG1 = 5,
        DEBUG2 = 6,
        DEBUG3 = 7,
        DEBUG = DEBUG1,
        ALL = 8,
        TEST = 15
    }

    /// <summary>
    /// Module bits start at 16, above the level range, so OR-ing a module with a level keeps both
    /// readable. For example, THRM | WARNING = 32 | 2 = 34.
    /// </summary>
    internal enum LOG_MODULE
    {
        MAIN = 16,
        THRM = 32,
        INIT = 64,
        CONF = 128,
        HSPI = 256,
        EVNT = 512,
        CMDQ = 1024
    }

    internal delegate void NodeChange(object sender, updateEventArgs e);
    internal delegate void NodeUpdate(object sender, updateEventArgs e);
    internal delegate void NotificationEvent(object sender, isyEventArgs e);

    internal struct QueryParam
    {
        internal string node;
        internal sbyte flag;
    }

    internal delegate void ReadyEvent(object sender);
    internal delegate void StartSceneCheck(object sender, EventArgs e);
    internal delegate void StatusUpdate(object sender, statusEventArgs e);
    internal delegate void TriggerEvent(object sender, triggerEventArgs e);
    internal delegate void UpdateEvent(object sender, updateEventArgs e);

    internal enum configurationSecurity
    {
        SSL,
        UPNP
    }
}
