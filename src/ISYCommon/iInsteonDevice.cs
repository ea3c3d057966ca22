using System.Collections;
using HomeSeerAPI;
using HSCF;

namespace ISYCommon
{
    // Button press definations
    internal enum BUTTON_ID
    {
        /// <summary>
        /// The values are set explicitly and run from -1 down to -13 with no gaps, so none of them
        /// can equal zero or any positive number.
        /// </summary>
        TOGGLE = -1,
        THEN = -2,
        ELSE = -3,
        QUERY = -4,
        RESET = -5,
        BRIGHT = -6,
        DIM = -7,
        UP = -8,
        DOWN = -9,
        RUN = -10,
        RUNIF = -11,
        FAST_ON = -12,
        FAST_OFF = -13
    }

    // Function index's for switch statement
    internal enum iFunctionList
    {
        /// <summary>
        /// Entries take implicit values counting up from 0 in declaration order. Adding or moving
        /// an entry above another changes every later value, so place new entries just above LAST.
        /// </summary>
        CheckDeviceStatus,
        ProcessCommand,
        Start,
        Restart,
        Stop,
        GetDescURL,
        DeviceType,
        IsConfigured,
        ClearNodeList,
        Level2Percent,
        Percent2Level,
        SetISYLogLevel,

        // Initialize ISY
        Initialize,
        InitializeQuery,
        InitializeConfig,

        // Connect/ReConnect ISY
        ReSync,
        ConnectionStatus,
        IsyAutoDetect,
        FindISY,
        Authorize,
        FindNode,

        // Node status
        SetNodeStatus,
        Capability,
        NodesConfigured,
        EnableNode,
        DisableAllNodes,
        FindNodeByID,
        UpdateNode,
        DoNameParsing,

        // SOAP interface
        Query,
        Control,
        RenameNode,

        // Controlpoint node list
        Count,
        GetNodeByIndex,
        GetNodes,
        GetControllable,
        GetThermostatNodes,
        SetID,

        // Event Queue management
        FlushEvents,
        InitialGetNodes,
        IsBusy,
        delete_node,

        // Handle node description
        parse_desc,

        // Get Firmware version
        GetModulesConfig,
        FirmwareVersion,

        // Event Queue management
        QueueDeviceEvent,
        Flush,
        Check,

        // ISY Node Level Functions
        GetAllD2D,
        D2DCommand,
        GetAllD2DStatus,
        D2DStatusString,
        D2DKeyUpdate,
        QueryD2D,
        D2DNotify,

        // Variable Trigger functions
        TriggerName,
        TriggerType,
        trigger_string,

		//device management
		isThermostat,
		isIMeter,

		// Process event message
        parse_event,
        IsFiltered,
        FilterEventMessages,
        EventMessageName,
        ProcessEvent,

		// device management
		SetUtilization,
		SetPolarized,
		SetTotal,
		SetVoltage,
		SetCurrent,
		SetValue,
		thermostat,
		weather,
		SetUnit,
		GetValue,
		Label,
		electricity,
		
		// meter functions
		GetUtilization,
		GetUtilizationString,
		GetPolarized,
		GetPolarizedString,
		GetTotal,
		GetTotalString,
		GetVoltage,
		GetVoltageString,
		GetCurrent,
		GetCurrentString,

        // Base functions
        GetHashCode,
        ParseName,
        DisplayName,
        GetStatus,
        PrevGetStatus,
        SetStatus,
        Value,
        Percent,
        NormalizedValue,
        GetID,
        Info,
        MatchID,
        Add,
        match,
        IsMember,
        Members,
        MemberLevel,
        CompareTo,
        CompareToLoc,
        DeviceString,
        Compare,
        CapabilityName,
        InitializeCapabilities,
        InsteonCategory,
        ZWaveCategory,
        BrultechCategory,

        // REST functions
        REST,
        RESTActivateNetworkResource,
        RESTQueryNetworkResources,
        RESTAddNetworkResources,
        RESTQueryDevice,
        RESTNodes,
        RESTNodeInfo,
        RESTPgmInfo,
        RESTConfig,
        RESTQueryAllVariables,
        RESTQueryVariableNames,
        RESTQueryVariables,
        RESTSetIntegerVariable,
        RESTGetIntegerVariable,
        RESTGetProgramStatus,
        RESTGetPrograms,
        RESTUpdateProgramStatus,
        RESTAddVariables,

        // Soap functions
        GetAttribute,

		// Init variables used by plugin to manage the scenes
		SceneInit,
		CheckForSceneActivated,
		UpdateAllScenes,
		GetSceneInfo,
		
		// status change - parse soap/control response
		StatusChange,
		
		// Monitor the isy for connection and try to correct
		isy_watchdog,
		watchdog,

        /// <summary>
        /// Keep this entry last: with no explicit values above it, its value equals the number of
        /// entries before it.
        /// </summary>
        LAST
    };

}
