using Scheduler;
using HomeSeerAPI;
using Scheduler.Classes;
using HSCF;
using System.Net.Mail;

namespace HSPI_ISYInsteon
{
    internal enum mFunctionList
    {
        VerifyDatabase,
        GetOption,
        GetOptions,
        SaveOptions,
        DefaultOptions,
        GetDeviceHidden,
        AddDeviceHidden,
        SaveDeviceHidden,
        GetDeviceLocked,
        SaveDeviceLocked,
        DeleteDeviceInfo,
        WriteDeviceInfo,
        DefaultDeviceInfo,
        GetMessageFilters,
        SaveMessageFilters,
        DefaultMessageFilters,
        GetTraceFunctions,
        SaveTraceFunctions,
        DefaultTraceFunctions,

        // start ISY thread
        StartISYThread,

        // Start the ISY queue
        StartISY,

        // validate devices
        ValidateDevices,

        // Create an additional device
        CreateDevice,

        // Setup device routines
        SetupDevice,
        UpdateHomeSeerRecord,

        // Device routines
        DeviceExist,

        // Node handler
        NodeUpdateHandler,

        TriggerEventHandler,

        UpdateEventHandler,

        // ISY Confiuration Change handler
        ConfigChangeHandler,

        // Get Device Information
        GetDeviceStats,

        // Get next device type
        GetNextDeviceType,

        // Thermostat device count
        ThermostatCount,

        // Thermostat device routines
        ThermostatStatus,
        SetThermostat,
        WeatherStatus,
        ConfigurationInfo,
        EnergyStatus,
        ISYTrigger,

        // Device Routines
        InitIO,
        SetIOMulti,
        ShutdownIO,
        ButtonPress,
        ConfigDevice,
        ConfigDevicePostReturn,

        // Web Page Routines
        GenPage,
        PagePut,
        GetPagePlugin,
        PostBackProc,
        HSEvent,

        // HTML Functions
        ISYInsteonGetPage,
        ISYInsteonWebPage,
        ISYInsteonPostBackProc,
        UpdateThermostats,
        UpdateOptions,
        UpdateFilters,
        UpdateLogging,
        UpdateDeviceList,
        UpdateDeviceListSort,
        DeviceFilterDiv,
        postBackProc,
        GenerateStatusPage,
        GenerateConfigPage,
        GenerateThermostatPage,
        GenerateLogPage,
        NodeList,
        GetNodesEnabled,
        SetNodesEnabled,

        // Trigger Functions
        TriggerProcessPostUI,
        TriggerFromData,
        GetTriggers,
        get_TriggerName,
        get_TriggerConfigured,
        TriggerBuildUI,
        LAST
    };

}
