using System;

namespace ISYCommon
{
	/// <summary>
	/// The ISY's own description of itself, as read by GetISYConfig.
	/// </summary>
	internal class configuration
	{
		internal DeviceSpecifications deviceSpecs;
		internal UPnPSpecifications upnpSpecs;
		internal string app;
		internal string app_version;
		internal string platform;
		internal string build_timestamp;
		internal Product product;
		internal Feature[] features;
	}

	internal class DeviceSpecifications
	{
		internal string make;
		internal string manufacturerURL;
		internal string model;
		internal string icon;
		internal string archive;
		internal string chart;
		internal bool queryOnInit;
		internal bool oneNodeAtATime;
	}

	internal class UPnPSpecifications
	{
		internal UPnPInfo upnpDevice;
		internal UPnPInfo upnpService;
	}

	internal class UPnPInfo
	{
		internal string utype;
		internal string version;
	}

	internal class Product
	{
		internal string id;
		internal string desc;
	}

	/// <summary>
	/// An optional module of the ISY; the ...Specified flags tell whether the reply held the value.
	/// </summary>
	internal class Feature
	{
		internal int id;
		internal string desc;
		internal bool isInstalled;
		internal bool isInstalledSpecified;
		internal bool isAvailable;
		internal bool isAvailableSpecified;
	}
}
