/*
 * Holds plain data records filled from XML replies, plus helpers that read typed values out of
 * XmlNode elements. UDNode carries the fields shared by devices, folders and groups, and the nodes
 * class holds one array for each kind. Several records pair a value with a Boolean "Specified"
 * flag, which records whether that value was present. XmlParseFunc turns a missing element or text
 * that does not parse into a default value, so callers never handle an exception or a null.
 */
using System;
using System.Xml;
using System.Globalization;

namespace ISYCommon
{
	#region XML Parser Classes

	/// <summary>
	/// Base record for everything listed in nodes. iNode, iFolder and iGroup all derive from it, so
	/// the address, name, parent, ELK_ID, flag and family properties are available on all three.
	/// </summary>
	internal class UDNode
	{
		private string _address;
		private string _name;
		/// <summary>
		/// The parent is held as a NodeParent object rather than as an address string.
		/// </summary>
		private NodeParent _parent;
		private string _elk_id;
		private short _flag;
		private short _family;


		public UDNode ()
		{
		}

		internal string address
		{
			get
			{
				return _address;;
			}
			set
			{
				_address = value;
			}
		}

		internal string name
		{
			get
			{
				return _name;;
			}
			set
			{
				_name = value;
			}
		}

		internal NodeParent parent
		{
			get
			{
				return _parent;
			}
			set
			{
				_parent = value;
			}
		}

		internal string ELK_ID
		{
			get
			{
				return _elk_id;;
			}
			set
			{
				_elk_id = value;
			}
		}

		internal short flag
		{
			get
			{
				return _flag;
			}
			set
			{
				_flag = value;
			}
		}

		internal short family
		{
			get
			{
				return _family;
			}
			set
			{
				_family = value;
			}
		}
	}

	/// <summary>
	/// One entry of an iGroup's link array. type is only meaningful when typeSpecified is true,
	/// because a short defaults to 0 whether or not a type was given.
	/// </summary>
	internal class UDLink
	{
		private short _type;
		private Boolean _typeSpecified;
		private string _value;

		public UDLink ()
		{
		}

		internal short type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		internal Boolean typeSpecified
		{
			get
			{
				return _typeSpecified;
			}
			set
			{
				_typeSpecified = value;
			}
		}

		internal string value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
	}

	/// <summary>
	/// Device record. Each of enabled, wattage and dcPeriod has a matching Specified flag. The
	/// flag, not the value, tells whether the field was read, since an unread int reads as 0 and an
	/// unread bool as false.
	/// </summary>
	internal class iNode : UDNode
	{
		private string _type;
		private Boolean _enabled;
		private Boolean _enabledSpecified;
		private Boolean _wattageSpecified;
		private int _wattage;
		private Boolean _dcPeriodSpecified;
		private int _dcPeriod;
		private string _deviceClass;
		private DeviceType _deviceType;

		public iNode ()
		{
		}

		internal string type
		{
			get
			{
				return _type;;
			}
			set
			{
				_type = value;
			}
		}


		internal Boolean enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
			}
		}


		internal Boolean enabledSpecified
		{
			get
			{
				return _enabledSpecified;
			}
			set
			{
				_enabledSpecified = value;
			}
		}

		internal Boolean wattageSpecified
		{
			get
			{
				return _wattageSpecified;
			}
			set
			{
				_wattageSpecified = value;
			}
		}

		internal int wattage
		{
			get
			{
				return _wattage;
			}
			set
			{
				_wattage = value;
			}
		}

		internal Boolean dcPeriodSpecified
		{
			get
			{
				return _dcPeriodSpecified;
			}
			set
			{
				_dcPeriodSpecified = value;
			}
		}

		internal int dcPeriod
		{
			get
			{
				return _dcPeriod;
			}
			set
			{
				_dcPeriod = value;
			}
		}

		internal string deviceClass
		{
			get
			{
				return _deviceClass;
			}
			set
			{
				_deviceClass = value;
			}
		}

		internal DeviceType deviceType
		{
			get
			{
				return _deviceType;
			}
			set
			{
				_deviceType = value;
			}
		}
	}

	/// <summary>
	/// Adds nothing to UDNode; the separate type is what marks a folder.
	/// </summary>
	internal class iFolder : UDNode
	{
		 public iFolder ()
		{
		}
	}

	/// <summary>
	/// Group record. Its members are listed in the link array, which stays null until it is
	/// assigned.
	/// </summary>
	internal class iGroup : UDNode
	{
		private string _deviceGroup;
		private UDLink[] _link;

		public iGroup ()
		{
		}
	
		internal string deviceGroup
		{
			get
			{
				return _deviceGroup;
			}
			set
			{
				_deviceGroup = value;
			}
		}

		internal UDLink[] link
		{
			get
			{
				return _link;
			}
			set
			{
				_link = value;
			}
		}
	}

	/// <summary>
	/// Container for a node listing. Each array stays null until it is set, so callers must check
	/// for null before iterating.
	/// </summary>
	internal class nodes
	{

		private string _root;
		private iFolder[] _folder;
		private iNode[] _node;
		private iGroup[] _group;

		public nodes ()
		{
		}

		internal string root
		{
			get
			{
				return _root;;
			}
			set
			{
				_root = value;
			}
		}

		internal iFolder[] folder
		{
			get
			{
				return _folder;;
			}
			set
			{
				_folder = value;
			}
		}

		internal iNode[] node
		{
			get
			{
				return _node;;
			}
			set
			{
				_node = value;
			}
		}

		internal iGroup[] group
		{
			get
			{
				return _group;;
			}
			set
			{
				_group = value;
			}
		}
	}
	#endregion

	#region Obsolete XML Classes
	/// <summary>
	/// ol and rr are each paired with a Specified flag, because 0.0 is a valid Double and cannot
	/// mark a missing value.
	/// </summary>
	internal class SceneProfile
	{
		private string _node;
		private Double _ol;
		private Boolean _olSpecified;
		private Double _rr;
		private Boolean _rrSpecified;


		public SceneProfile ()
		{
		}

		internal string node
		{
			get
			{
				return _node;
			}
			set
			{
				_node = value;
			}
		}

		internal Double ol
		{
			get
			{
				return _ol;
			}
			set
			{
				_ol = value;
			}
		}

		internal Boolean olSpecified
		{
			get
			{
				return _olSpecified;
			}
			set
			{
				_olSpecified = value;
			}
		}

		internal Double rr
		{
			get
			{
				return _rr;
			}
			set
			{
				_rr = value;
			}
		}

		internal Boolean rrSpecified
		{
			get
			{
				return _rrSpecified;
			}
			set
			{
				_rrSpecified = value;
			}
		}
	}

	#endregion




	#region Other XMLParser Classes
	/// <summary>
	/// One variable record. val and init are kept as strings, and ts holds the timestamp as a
	/// DateTime.
	/// </summary>
	internal class Variable
	{
		private string _val;
		private string _init;
		private DateTime _ts;
		private string _id;
		private int _type;

		public Variable ()
		{
		}

		internal string val 
		{
			get 
			{ 
				return _val;
			}
			set
			{
				_val = value;
			}
		}

		internal string init 
		{
			get 
			{ 
				return _init;
			}
			set
			{
				_init = value;
			}
		}

		internal DateTime ts 
		{
			get 
			{ 
				return _ts;
			}
			set
			{
				_ts = value;
			}
		}

		internal string id 
		{
			get 
			{ 
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		internal int type
		{
			get 
			{ 
				return _type;
			}
			set
			{
				_type = value;
			}
		}

	}


	/// <summary>
	/// Time and location record. sunrise and sunset are only meaningful when their Specified flags
	/// are true, and the lon value is exposed as the longitude property.
	/// </summary>
	internal class UDIDateTime
	{
		private Int64 _nTP;
		private Int32 _tMZOffset;
		private Boolean _dST;
		private float _lat;
		private float _lon;
		private Int64 _sunrise;
		private Boolean _sunriseSpecified;
		private Int64 _sunset;
		private Boolean _sunsetSpecified;

        public UDIDateTime ()
		{
		}


		internal Int64 nTP 
		{
			get 
			{ 
				return _nTP;
			}
			set
			{
				_nTP = value;
			}
		}

		internal Int32 tMZOffset
		{
			get 
			{ 
				return _tMZOffset;
			}
			set
			{
				_tMZOffset = value;
			}
		}

		internal Boolean dST
		{
			get 
			{ 
				return _dST;
			}
			set
			{
				_dST = value;
			}
		}

		internal float lat 
		{
			get 
			{ 
				return _lat;
			}
			set
			{
				_lat = value;
			}
		}

		internal float longitude
		{
			get 
			{ 
				return _lon;
			}
			set
			{
				_lon = value;
			}
		}

		internal Int64 sunrise
		{
			get 
			{ 
				return _sunrise;
			}
			set
			{
				_sunrise = value;
			}
		}

		internal Boolean sunriseSpecified
		{
			get 
			{ 
				return _sunriseSpecified;
			}
			set
			{
				_sunriseSpecified = value;
			}
		}

		internal Int64 sunset
		{
			get 
			{ 
				return _sunset;
			}
			set
			{
				_sunset = value;
			}
		}

		internal Boolean sunsetSpecified
		{
			get 
			{ 
				return _sunsetSpecified;
			}
			set
			{
				_sunsetSpecified = value;
			}
		}


	}

	/// <summary>
	/// A type with no members, usable wherever a record is expected but nothing needs to be read.
	/// </summary>
	internal class Empty
	{
		public Empty ()
		{
		}

	}

	/// <summary>
	/// Holds a list of option strings and the one currently selected.
	/// </summary>
	internal class DBG
	{
		private string[] _options;
		private string _current;

		public DBG ()
		{
		}

		internal string[] options
		{
			get
			{
				return _options;
			}
			set
			{
				_options = value;
			}
		}

		internal string current
		{
			get
			{
				return _current;
			}
			set
			{
				_current = value;
			}
		}

	}


	/// <summary>
	/// Status counters and a safe-mode flag, all defaulting to 0 or false until they are set.
	/// </summary>
	internal class SystemStatus
	{
		private int _Stat;
		private int _NumRemainingOps;
		private int _DelayBetweenOps;
		private Boolean _InSafeMode;

		public SystemStatus ()
		{
		}


		internal int Stat
		{
			get
			{
				return _Stat;;
			}
			set
			{
				_Stat = value;
			}
		}

		internal int NumRemainingOps
		{
			get
			{
				return _NumRemainingOps;;
			}
			set
			{
				_NumRemainingOps = value;
			}
		}

		internal int DelayBetweenOps
		{
			get
			{
				return _DelayBetweenOps;;
			}
			set
			{
				_DelayBetweenOps = value;
			}
		}

		internal Boolean InSafeMode
		{
			get
			{
				return _InSafeMode;;
			}
			set
			{
				_InSafeMode = value;
			}
		}
	}





	/// <summary>
	/// Service parameters: a ControlTypes value, the action and node as strings, and a signed byte
	/// flag.
	/// </summary>
	internal class UDIServiceParam
	{
		private ControlTypes _control;
		private string _action;
		private string _node;
		private SByte _flag;

		public UDIServiceParam ()
		{
		}

		internal ControlTypes control
		{
			get
			{
				return _control;
			}
			set
			{
				_control = value;
			}
		}

		internal string action
		{
			get
			{
				return _action;
			}
			set
			{
				_action = value;
			}
		}

		internal string node
		{
			get
			{
				return _node;
			}
			set
			{
				_node = value;
			}
		}

		internal SByte flag
		{
			get
			{
				return _flag;
			}
			set
			{
				_flag = value;
			}
		}

	}




	/// <summary>
	/// Every helper returns 0 (or false) for a null element. TryParse also writes 0 to its out
	/// value when parsing fails, so bad text yields 0 as well.
	/// </summary>
	internal static class XmlParseFunc
	{
		/// <summary>
		/// Uses the default integer style and the current culture, so "1,000" fails to parse and
		/// returns 0, as does any value outside the Int64 range.
		/// </summary>
		internal static Int64 GetLong(XmlNode element)
		{
			Int64 nval = 0;
			if (element != null)
			{
				Int64.TryParse(element.InnerText, out nval);
			}

			return nval;
		}

		internal static Int32 GetInt(XmlNode element)
		{
			Int32 nval = 0;
			if (element != null)
			{
				Int32.TryParse(element.InnerText, out nval);
			}

			return nval;
		}

		/// <summary>
		/// Out-of-range text such as "70000" fails Int16 parsing and returns 0, not a clipped
		/// value.
		/// </summary>
		internal static Int16 GetShort(XmlNode element)
		{
			Int16 nval = 0;
			if (element != null)
			{
				Int16.TryParse(element.InnerText, out nval);
			}

			return nval;
		}

		/// <summary>
		/// The range is -128 to 127, so "200" returns 0.
		/// </summary>
		internal static SByte GetSbyte(XmlNode element)
		{
			SByte nval = 0;
			if (element != null)
			{
				SByte.TryParse(element.InnerText, out nval);
			}

			return nval;
		}

		/// <summary>
		/// Thousands separators are allowed here, so "1,234.5" gives 1234.5, while unparsable text
		/// gives 0.
		/// </summary>
		internal static float GetFloat(XmlNode element)
		{
			float nval = 0;
			if (element != null)
			{
				// Parses with the invariant culture's number format, so the period is the decimal
				// separator regardless of the machine's regional settings.
				Single.TryParse(element.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out nval);
			}

			return nval;
		}


		/// <summary>
		/// This is an ordinal, case-sensitive substring test. "true" and "untrue" both give true,
		/// while "True" and "1" give false.
		/// </summary>
		internal static Boolean GetBool(XmlNode element)
		{
			Boolean BVal = false;
			if (element != null)
			{
				if (element.InnerText.Contains("true"))
				{
					BVal = true;
				}
			}

			return BVal;
		}



	}
	#endregion
}
