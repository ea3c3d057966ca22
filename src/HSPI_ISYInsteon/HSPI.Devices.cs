/*
 * Keeps HomeSeer devices owned by this interface in step with the ISY node list held in
 * m_isy_info, and reports node counts and thermostat state. A device is tied to a node through
 * iomisc, which holds the node address, optionally followed by "::" and a capability index that
 * ParseCapability decodes. validate_devices records existing device refs in each node's capability
 * slots, then creates, refreshes or hides devices from the "<address>_enabled" keys in
 * isy_settings.ini, then deletes interface devices whose node is missing or disabled. Other
 * methods repair stored mappings, set locations, persist enable flags and message filters, and
 * drive thermostats. GetDeviceStats must run before GetNextDeviceType, because it builds the
 * shared DStatsEnum that GetNextDeviceType reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Scheduler;
using Scheduler.Classes;
using ISYCommon;


namespace HSPI_ISYINSTEON
{
  public partial class HSPI : MarshalByRefObject
  {
    /// <summary>
    /// Runs three passes in a fixed order. The mapping pass must come first so that GetID shows
    /// which capabilities already have a device. The cleanup pass must come last so that devices
    /// created for enabled nodes are kept.
    /// </summary>
    internal static void validate_devices( String delim )
    {
      //
      // If we reach this code, an ISY is connected.
      //
      String devkey;
      String val;
      object setting;
      int dev_ref;
      String[] command;
      int cap;
      Scheduler.Classes.DeviceClass device;


      command = new string[1];
      command[0] = "::";
      
      int capability;

      byte[] test;

      // An empty delimiter skips name parsing, leaving node locations as they were.
      if (delim != "")
      {
        m_isy_info.DoNameParsing(delim);
      }


      // hc_list is reset so that Unused() sees only the house codes counted in the loop below.
      hc_list.Init();

      isy_logger.WriteEntry( DEBUG, "Entering do_device_enumeration (initialize)" );
      clsDeviceEnumeration devices = (clsDeviceEnumeration)hs.GetDeviceEnumerator();
      while (!devices.Finished)
      {
        device = devices.GetNext();

        // Devices belonging to other interfaces are never touched by any pass.
        if (device.@interface == IFACE_NAME)
        {
          //
          // Check for isy managed information.
          //
          test = Encoding.ASCII.GetBytes(device.hc);

          // An ASCII round trip turns every non-ASCII character into '?', so a mismatch means hc
          // held such characters. The device is then given the converted code.
          if (Encoding.ASCII.GetString(test) != device.hc)
          {
            isy_logger.WriteEntry( WARNING, device.Name + " may have a corrupt house code. Changing hc = " + device.hc + " to ascii = " + Encoding.ASCII.GetString( test ) );
            device.hc = Encoding.ASCII.GetString( test );
          }

          // Counts the first byte of the house code so that hc_list.Unused() can later hand a free
          // code to create_device.
          hc_list.Increment( test[0] );

          // The node is looked up by the full iomisc string. The capability comes from the text
          // after "::", or 0 when there is none.
          ISYCommon.node node_info = m_isy_info.FindNode(device.iomisc);
          capability = ParseCapability(device.iomisc);
          if (node_info.Name != "")
          {
            // A ref above 0 that differs from this device means two devices claim the same node
            // and capability. The later one in enumeration order wins.
            if (node_info.GetID(capability) > 0 && node_info.GetID(capability) != device.@ref)
            {
              isy_logger.WriteEntry(WARNING, "Found duplicate mapping. " + node_info.FullName + " is already mapped to a HomeSeer device (" + node_info.GetID(capability).ToString() + ").");
              isy_logger.WriteEntry(WARNING, "The previous mapping is being overwritten by this one and will not be used.");
            }
            node_info.SetID( capability, device.@ref );
          }
          else
          {
            isy_logger.WriteEntry(WARNING, device.Name + "(" + device.iomisc  + ") not found in node list.");
          }
        }
      }

      // Creation pass. All capabilities of a node share the single "<address>_enabled" INI key.
      node[] nodes = m_isy_info.GetNodes();
      foreach (node info in nodes)
      {
        for (cap = 0; cap < info.Capabilities; cap++)
        {
          devkey = info.Address + "_enabled";
          // An ID below 1 means the first pass found no HomeSeer device for this node and
          // capability.
          if (info.GetID(cap) < 1)
          {
            val = hs.GetINISetting("isy settings", devkey, "", "isy_settings.ini");
            isy_logger.WriteEntry(DEBUG, devkey + " = " + val);

            //
            // If auto add is on, and nothing is set in enabled. Create the device as if we were on.
            // OR If auto add is on, but the setting is set to true. Create the device as if we were on.
            if ((val == "" && AutoAddToHomeSeer) || (val.Equals("true", System.StringComparison.CurrentCultureIgnoreCase)))
            {
              // create_device returns -1 on failure. continue then moves on to the next capability
              // and leaves the INI and enable state unchanged.
              dev_ref = create_device(info, cap, delim, hc_list.Unused() );
              if (dev_ref == -1)
                continue;
              m_isy_info.EnableNode(info.Address, "true");
              isy_logger.WriteEntry(DEBUG, "Creating new HomeSeer device for " + info.Name + " with ID " + dev_ref.ToString());
              val = "true";
              setting = val;
              hs.SaveINISetting("isy settings", devkey, ref setting, "isy_settings.ini");

              Scheduler.Classes.DeviceClass dv = hs.GetDeviceByRef(dev_ref);
              // push an update here.
              UpdateHomeSeerRecord(dv);
            }
            else
            {
              isy_logger.WriteEntry(NOTICE, info.Name + " is hidden from HomeSeer.");
              // The node is marked "no" here rather than "false".
              m_isy_info.EnableNode(info.Address, "no");
            }
          }
          else
          {
              // The default is "true" here, so a node that already has a device stays visible
              // unless the INI says otherwise.
              val = hs.GetINISetting("isy settings", devkey, "true", "isy_settings.ini");
              m_isy_info.EnableNode(info.Address, val );
              device = hs.GetDeviceByRef(info.GetID(cap));

              //
              // Check to see if the device needs to be updated.
              // And reset device name information.
              // Or create it if it needs to be created.
              //
              if (device != null && val.Equals("true", System.StringComparison.CurrentCultureIgnoreCase))
              {
                 isy_logger.WriteEntry(DEBUG, "Updating " + info.Name + " HomeSeer device.");
                 setup_device(ref device, info, cap, delim, false);
                 // push an update here.
                 UpdateHomeSeerRecord(device);
              }
              else if (device == null && val.Equals("true", System.StringComparison.CurrentCultureIgnoreCase))
              {
                  dev_ref = create_device(info, cap, delim, hc_list.Unused() );
                  if (dev_ref == -1)
                    continue;
                  m_isy_info.EnableNode(info.Address, "true" );

                  isy_logger.WriteEntry(DEBUG, "Creating new HomeSeer device for " + info.Name + " with ID " + dev_ref.ToString());
                  device = hs.GetDeviceByRef(dev_ref);

                  // push an update here.
                  UpdateHomeSeerRecord(device);
              }
              else
              {
                isy_logger.WriteEntry( NOTICE, info.Name + " is hidden from HomeSeer.");
              }
          }
        }
      }

      // Written only after the creation pass has finished.
      setting = DeviceVersion;
      hs.SaveINISetting("isy settings", "DeviceVersioning", ref setting, "isy_settings.ini");

      isy_logger.WriteEntry( DEBUG, "Entering do_device_enumeration (cleanup)" );

      // cleanup device enumerration
      devices = (clsDeviceEnumeration)hs.GetDeviceEnumerator();
      // Cleanup pass, using a new enumerator.
      while (!devices.Finished)
      {
        device = devices.GetNext();

        if (device.@interface == IFACE_NAME)
        {
          ISYCommon.node node_info = m_isy_info.FindNode(device.iomisc);
          // An empty Name means FindNode did not match. The device is deleted in that case, or
          // when the node is not Enabled.
          if ((node_info.Name == "") || !node_info.Enabled)
          {
            isy_logger.WriteEntry(NOTICE,  "Device " + device.Name + " [" + device.iomisc + "]  (" + device.hc + device.dc + ") should be deleted.");
            hs.DeleteDevice(device.@ref);
          }
          else
          {
              isy_logger.WriteEntry(NOTICE, "ISY Insteon will manage device: " + DeviceFullName( device ) );
          }
        }
      }
    }

    internal void set_username(string uname)
    {
      username = uname;
    }

    internal void set_password(string pword)
    {
      password = pword;
    }

    //
    // Called FROM HomeSeer after device changes.
    //
    internal static void EnableDevice(string address, string flag)
    {
      m_isy_info.EnableNode(address, flag);
    }

    internal static void DisableAllDevices()
    {
      m_isy_info.DisableAllNodes();
    }

    /// <summary>
    /// Writes each node's Enabled value through bool.ToString as "True" or "False".
    /// validate_devices compares against "true" ignoring case, so "False" reads back as hidden.
    /// </summary>
    internal static void UpdateDeviceINI()
    {
      node[] nodes = m_isy_info.GetNodes();
      foreach (node info in nodes)
      {
        string devkey = info.Address + "_enabled";
        string val = info.Enabled.ToString();
        object setting = val;
        hs.SaveINISetting("isy settings", devkey, ref setting, "isy_settings.ini");
      }
    }

    /// <summary>
    /// state 1 turns filtering on and any other value turns it off. The raw integer is stored under
    /// the event type's name in the "message filters" section.
    /// </summary>
    internal static void MessageFilter(isy.EventTypes msgtype, int state)
    {
      m_isy_info.FilterEventMessages(msgtype, state == 1);
      object setting = state;
      hs.SaveINISetting("message filters", msgtype.ToString(), ref setting, "isy_settings.ini");
    }

    /// <summary>
    /// Reads m_filtered at the index given by the enum's integer value.
    /// </summary>
    internal static bool MessageFilter(isy.EventTypes msgtype)
    {
      return m_isy_info.m_filtered[(int)msgtype];
    }

    /// <summary>
    /// Applies the Location setting to the location field of every node capability's device.
    /// </summary>
    internal static void UpdateLocation()
    {
      int cap;
      node[] nodes = m_isy_info.GetNodes();
      foreach (node info in nodes)
      {
        for (cap = 0; cap < info.Capabilities; cap++)
        {
          SetLocation(info, false, cap);
        }
      }
    }

    /// <summary>
    /// Same as UpdateLocation, but applies Location2 to location2.
    /// </summary>
    internal static void UpdateLocation2()
    {
      int cap;
      node[] nodes = m_isy_info.GetNodes();
      foreach (node info in nodes)
      {
        for (cap = 0; cap < info.Capabilities; cap++)
        {
          SetLocation(info, true, cap);
        }
      }
    }

    /// <summary>
    /// Returns the integer between the first and second "::". "X::2" gives 2, "X::2::5" also gives
    /// 2, and "X" or "X::abc" give 0, because TryParse leaves 0 on failure.
    /// </summary>
    internal static int ParseCapability( String iomisc )
    {
      int cap;
      String [] command;

      command = new string[1];
      command[0] = "::";

      cap = 0;
      if (iomisc.Contains("::"))
      {
        int.TryParse(iomisc.Split( command, StringSplitOptions.None )[1], out cap );
      }

      return cap;
    }

    /// <summary>
    /// The mode comes from Location or Location2: "0" ignores, "1" uses the folder, "2" the parent
    /// folder, "3" the name-parsed location, and "4" a user value from the INI. Any other value is
    /// only logged.
    /// </summary>
    private static void SetLocation(node a_node, bool two, int cap)
    {
      string stype;
      string val = "";

      if (two)
        stype = Location2;
      else
        stype = Location;

      // The device is found through the ref stored for this capability. No device means only an
      // error is logged.
      DeviceClass dev = hs.GetDeviceByRef( a_node.GetID( cap ) );
      if (dev != null)
      {
        switch (stype)
        {
          case "0":
            if (!two)
            {
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Ignoring location.");
            }
            else
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Ignoring location 2." );
            break;
          case "1":
            if (!two)
            {
              dev.location = ConvertName(a_node.Folder);
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Setting location to Folder.");
            }
            else
            {
              dev.location2 = ConvertName(a_node.Folder);
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Setting location 2 to Folder.");
            }
            break;
          case "2":
            if (!two)
            {
              dev.location = ConvertName(a_node.ParentFolder);
              isy_logger.WriteEntry(DEBUG1, a_node.Name  + " => Setting location to Parent Folder.");
            }
            else
            {
              dev.location2 = ConvertName(a_node.ParentFolder);
              isy_logger.WriteEntry(DEBUG1, a_node.Name  + " => Setting location 2 to Parent Folder.");
            }
            break;
          case "3":
            if (!two)
            {
              dev.location = ConvertName(a_node.Location);
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Setting location to Name Parsed Location.");
            }
            else
            {
              // For location2 in mode "3", the node's Location2 is used only when the primary
              // Location mode is also "3". Otherwise the parsed Location fills location2.
              if ( Location == "3" )
                dev.location2 = ConvertName(a_node.Location2);
              else
                dev.location2 = ConvertName(a_node.Location);
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Setting location 2 to Name Parsed Location.");
            }
            break;
          case "4":
            if (!two)
            {
              // Reads user_location, or user_location2 for location2, with an empty default.
              val = hs.GetINISetting("isy settings", "user_location", "", "isy_settings.ini");
              dev.location = ConvertName(val);
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Setting location to " + val + ".");
            }
            else
            {
              val = hs.GetINISetting("isy settings", "user_location2", "", "isy_settings.ini");
              dev.location2 = ConvertName(val);
              isy_logger.WriteEntry(DEBUG1, a_node.Name + " => Setting location2 to " + val + ".");
            }
            break;
          default:
            isy_logger.WriteEntry(DEBUG, a_node.Name + " => Location = " + stype + " arg = " + two.ToString());
            break;
        }
      }
      else
        isy_logger.WriteEntry(ERROR, "Unable to set HomeSeer location for " + a_node.Name + " Because no HomeSeer device is configured.");
    }

    /// <summary>
    /// Reapplies setup_device to every interface device and holds DevicesNeedUpdate true while it
    /// runs. An exception for one device is logged and the loop goes on to the next.
    /// </summary>
    static internal void ResetDeviceInfo()
    {
      DeviceClass device;
      int capability;
      String delim = LocationDelimiter();

      DevicesNeedUpdate = true;
      clsDeviceEnumeration devices = (clsDeviceEnumeration)hs.GetDeviceEnumerator();
      devices.Restart();
      while (!devices.Finished)
      {
        device = devices.GetNext();
        isy_logger.WriteEntry(NOTICE, "Enumerated:   " + DeviceFullName(device));
        // continue inside the try still moves to the next device.
        try
        {
          if (device.@interface != IFACE_NAME)
            continue;

          ISYCommon.node node_info = m_isy_info.FindNode(device.iomisc);
          // When the plain lookup fails, the lookup is retried with a "P" prefix. For a program
          // node, iomisc is rewritten with that prefix and the enabled value is copied across. For
          // example, iomisc "12" becomes "P12", and "12_enabled" is copied to "P12_enabled".
          if (node_info.Empty)
          {
            node_info = m_isy_info.FindNode("P" + device.iomisc);
            if (!node_info.Empty)
            { 
              if (node_info.Category == node.insteon_type_t.TYPE_PROGRAM)
              {
                //
                // Version 1 of the plug-in didn't correctly distinguish between programs and devices.
                //
                isy_logger.WriteEntry(NOTICE, "Fixing HomeSeer program device ID for " + node_info.FullName);
                device.iomisc = "P" + device.iomisc;
                //
                // Let's make sure that the enabled flag is correct, because the structure changed up just a tad.
                //
                string key = node_info.Address.TrimStart('P') + "_enabled";
                string val = hs.GetINISetting("isy settings", key, "", "isy_settings.ini");
                // The value is copied only when the old key has one. The old key itself is left in
                // the INI.
                if (val != "")
                {
                    key = node_info.Address + "_enabled";
                    object setting = val;
                    hs.SaveINISetting("isy settings", key, ref setting, "isy_settings.ini");
                }
              }
            }
          }

          // Capability is parsed from iomisc after any "P" rewrite.
          if (!(node_info.Empty))
          {
            capability = ParseCapability(device.iomisc);
            setup_device(ref device, node_info, capability, delim, false );
          }
        }
        catch (Exception ex)
        {
          isy_logger.WriteEntry(WARNING, "ISY configuration device info update failed: " + ex.Message );
        }
      }
      DevicesNeedUpdate = false;
    }

    /// <summary>
    /// Splits the address on spaces. It returns true only when there are at least four parts and
    /// the fourth is "1": "1A 2B 3C 1" gives true, while "1A 2B 3C" gives false.
    /// </summary>
    internal static bool isKPLoad(node a_node)
    {
      string[] comp;
      string str = a_node.Address;

      comp = str.Split(' ');
      if (comp.Length < 4)
        return false;
      if (comp[3] == "1")
        return true;
      return false;
    }

    /// <summary>
    /// Collects the devices of primary climate nodes into one 7-slot array per address, indexed by
    /// capability. Slot 6 starts at -1 and changes only if a device with capability 6 exists. Slots
    /// that are never filled stay 0.
    /// </summary>
    internal static void FixThermostats()
    {
      DeviceClass device;
      clsDeviceEnumeration devices;
      ISYCommon.node node_info;
      int capability = 0;
      int[] IDs;
      string devkey = "";
      object val = "True";

      Dictionary<string, int[]> thermo_ids = new Dictionary<string, int[]>();

      devices = (clsDeviceEnumeration)hs.GetDeviceEnumerator();
      while (!devices.Finished)
      {
        device = devices.GetNext();
        if (device.@interface == IFACE_NAME)
        {
          node_info = m_isy_info.FindNode(device.iomisc);
          if (node_info.Name != "" && node_info.Category == ISYCommon.node.insteon_type_t.TYPE_CLIMATE)
          {
            if (node_info.Thermostat.Primary)
            {
              if (thermo_ids.ContainsKey(node_info.Address))
              {
                IDs = thermo_ids[node_info.Address];
              }
              else
              {
                IDs = new int[7];
                IDs[6] = -1;
                thermo_ids.Add(node_info.Address, IDs);
              }
              capability = ParseCapability(device.iomisc);
              IDs[capability] = device.@ref;
            }
          }
        }
      }

      foreach (string address in thermo_ids.Keys)
      {
        isy_logger.WriteEntry("Thermostat: " + address);
        IDs = thermo_ids[address];

        // A slot 6 still at -1 marks ThermostatFixed and returns at once, so any remaining
        // addresses are not examined.
        if (IDs[6] == -1)
        {
          isy_logger.WriteEntry(DEBUG, "Looks like thermostat is good, not fixing.");
          hs.SaveINISetting("isy settings", "ThermostatFixed", ref val, "isy_settings.ini");
          return;
        }

        // Otherwise the capability-2 device is deleted, and the devices at capabilities 3 to 6
        // each move down by one.
        device = hs.GetDeviceByRef(IDs[2]);
        isy_logger.WriteEntry(DEBUG, "Delete " + device.Name + "(" + IDs[2].ToString() + ")");
        hs.DeleteDevice(device.@ref);

        for (int i = 3; i < 7; i++)
        {
          // A slot holding 0 finds no device and is skipped.
          device = hs.GetDeviceByRef(IDs[i]);
          if (device == null)
            continue;
          // For example, the device at i = 5 gets iomisc "<address>::4".
          devkey = address + "::" + (i - 1).ToString();
          isy_logger.WriteEntry(DEBUG, "Change " + device.Name + " " + device.iomisc + " to " + devkey);
          device.iomisc = devkey;
        }
      }
      hs.SaveINISetting("isy settings", "ThermostatFixed", ref val, "isy_settings.ini");
      return;
     }

    /// <summary>
    /// Compares iomisc exactly with "&lt;address&gt;::&lt;capability&gt;". A device whose iomisc
    /// has no "::" suffix never matches, even for capability 0.
    /// </summary>
    internal static bool DeviceExist(node a_node, int capability)
    {
      DeviceClass device;
      clsDeviceEnumeration devices;
      string address = a_node.Address + "::" + capability.ToString();

      devices = (clsDeviceEnumeration)hs.GetDeviceEnumerator();
      while (!devices.Finished)
      {
        device = devices.GetNext();
        if (device.@interface == IFACE_NAME)
        {
          if (device.iomisc == address)
          {
            isy_logger.WriteEntry("A HomeSeer device already exist:");
            isy_logger.WriteEntry("  " + a_node.DisplayName(capability));
            isy_logger.WriteEntry("  " + device.Name);
            isy_logger.WriteEntry("  " + device.@ref.ToString());
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Deletes each interface device whose ref differs from the ID recorded on its node for that
    /// capability, so it depends on IDs already set by validate_devices. The first device with no
    /// matching node stops the whole scan.
    /// </summary>
    internal static void FindDuplicates()
    {
      DeviceClass device;
      clsDeviceEnumeration devices;
      ISYCommon.node node_info;
      int capability = 0;

      devices = (clsDeviceEnumeration)hs.GetDeviceEnumerator();
      while (!devices.Finished)
      {
        device = devices.GetNext();
        if (device.@interface == IFACE_NAME)
        {
          node_info = m_isy_info.FindNode(device.iomisc);
          if (node_info.Empty)
          {
            isy_logger.WriteEntry("FindDuplicates: " + device.Name + " [" + device.iomisc + "] is owned by ISYInsteon, but doesn't map to an ISY device." );
            return;
          }

          capability = ParseCapability(device.iomisc);

          if (device.@ref != node_info.GetID(capability))
          {
            isy_logger.WriteEntry("FindDuplicates: " + device.Name + " [" + device.iomisc + "] is likely a duplicate, removed.");
            hs.DeleteDevice(device.@ref);
          }
        }
      }
      return;
    }

    /// <summary>
    /// Counts nodes by category. Nodes in the default category are counted as ISY Devices and also
    /// keyed by the first three space-separated address parts, so several nodes of one physical
    /// device count once. DStatsCount then counts those unique devices per DeviceString.
    /// </summary>
    internal static Dictionary<string, int> GetDeviceStats()
    {
      string devkey;
      Dictionary<string, int> ret = new Dictionary<string, int>();

      DStatsCount.Clear();
      DStatsType.Clear();

      ret.Add("Scenes", 0);
      ret.Add("Programs", 0);
      ret.Add("Modules", 0);
      ret.Add("Network Resources", 0);
      ret.Add("ISY Devices", 0);
      ret.Add("Variables", 0);

      node[] nodes = m_isy_info.GetNodes();
      foreach (node info in nodes)
      {
        switch (info.Category)
        {
          case node.insteon_type_t.TYPE_SCENE:
            ret["Scenes"]++;
            break;
          case node.insteon_type_t.TYPE_PROGRAM:
            ret["Programs"]++;
            break;
          case node.insteon_type_t.TYPE_WEATHER_MOD:
          case node.insteon_type_t.TYPE_ENERGY_MOD:
          case node.insteon_type_t.TYPE_WEB_MOD:
          case node.insteon_type_t.TYPE_FLEX_MOD:
          case node.insteon_type_t.TYPE_A10_MOD:
          case node.insteon_type_t.TYPE_IRRIGATION_MOD:
          case node.insteon_type_t.TYPE_ELK_MOD:
            ret["Modules"]++;
            break;
          case node.insteon_type_t.TYPE_NETWORK:
            ret["Network Resources"]++;
            break;
          case node.insteon_type_t.TYPE_INTEGER_VARIABLE:
          case node.insteon_type_t.TYPE_STATE_VARIABLE:
            ret["Variables"]++;
            break;
          default:
            ret["ISY Devices"]++;
            // unique devices
            if (info.Address.Contains(" "))
            {
              // For example, "1A 2B 3C 1" and "1A 2B 3C 2" both give the key "1A.2B.3C". The first
              // node's DeviceString is the one kept.
              string[] oid = info.Address.Split(' ');
              devkey = oid[0] + "." + oid[1] + "." + oid[2];
            }
            else
              devkey = info.Address;

            if (!DStatsType.ContainsKey(devkey))
            {
              DStatsType.Add(devkey, info.DeviceString());
            }
            break;
        }
      }
      ret.Add("Unique Devices", DStatsType.Count );
      foreach (string key in DStatsType.Keys)
      {
        if (DStatsCount.ContainsKey( DStatsType[key] ))
        {
          DStatsCount[DStatsType[key]]++;
        }
        else
          DStatsCount.Add(DStatsType[key], 1);
      }
      // This enumerator is kept for GetNextDeviceType to read one entry per call.
      DStatsEnum = (IDictionaryEnumerator)DStatsCount.GetEnumerator();

      return ret;
    }

	/// <summary>
	/// Returns the next device type and its count. Once the enumerator is exhausted, it returns
	/// ("done", 0).
	/// </summary>
	internal static KeyValuePair<string, int> GetNextDeviceType()
    {
      KeyValuePair<string, int> error = new KeyValuePair<string, int>("done", 0);
      if (DStatsEnum.MoveNext())
        return (KeyValuePair<string, int>)DStatsEnum.Current;
      return error;
	}

    /// <summary>
    /// Recounts every node on each call. Unlike GetDeviceStats, ELK modules and variables fall into
    /// devices and are also tallied in others under their category enum name. type must match
    /// exactly, and an unmatched type logs a warning and returns 0.
    /// </summary>
    internal static int DeviceCount(string type)
    {
      int scenes = 0;
      int programs = 0;
      int devices = 0;
      int modules = 0;
      int network = 0;
      string [] id;
      string key;
      Dictionary<string, int> others = new Dictionary<string, int>();
      Dictionary<string, string> uniquedev = new Dictionary<string, string>();

      // don't call this every time, only once per type.
      node[] nodes = m_isy_info.GetNodes();
      foreach (node info in nodes)
      {
        if (info.Category == node.insteon_type_t.TYPE_SCENE)
        {
          scenes++;
          continue;
        }

        if (info.Category == node.insteon_type_t.TYPE_PROGRAM)
        {
          programs++;
          continue;
        }

        if (info.Category == node.insteon_type_t.TYPE_WEATHER_MOD)
        {
          modules++;
          continue;
        }

        if (info.Category == node.insteon_type_t.TYPE_A10_MOD)
        {
          modules++;
          continue;
        }

        if (info.Category == node.insteon_type_t.TYPE_FLEX_MOD)
        {
          modules++;
          continue;
        }
        if (info.Category == node.insteon_type_t.TYPE_WEB_MOD)
        {
          modules++;
          continue;
        }

        if (info.Category == node.insteon_type_t.TYPE_ENERGY_MOD)
        {
          modules++;
          continue;
        }
        if (info.Category == node.insteon_type_t.TYPE_IRRIGATION_MOD)
        {
          modules++;
          continue;
        }

        if (info.Category == node.insteon_type_t.TYPE_NETWORK)
        {
          network++;
          continue;
        }
        devices++;
        if (others.ContainsKey(info.Category.ToString()))
        {
          others[info.Category.ToString()]++;
        }
        else
        {
          others.Add(info.Category.ToString(), 1);
        }

        // The three-part key is used only when the address has more than two parts. Otherwise the
        // whole address is the key.
        id = info.Address.Split(' ');
        if (id.Length > 2)
          key = id[0] + "." + id[1] + "." + id[2];
        else
          key = info.Address; 
        if (!uniquedev.ContainsKey(key))
        {
          uniquedev.Add(key, info.DeviceString());
        }
      }

      switch (type)
      {
        case "PROGRAMS":
          return programs;
         case "SCENES":
          return scenes;
        case "MODULES":
          return modules;
        case "NETWORKS":
          return network;
        case "DEVICES":
          return devices;
        case "UDEVICES":
          return uniquedev.Count;
        default :
          if ( others.ContainsKey( type ))
          {
            return others[type];
          }
          break;
      }
      isy_logger.WriteEntry(WARNING, "ISY internal unknown node type: " + type );

      return 0;
    }

    //
    // Thermostats are all nodes with a valid primary node.
    //
    // Everyone of these may be different.
    //
    internal static int ThermostatCount()
    {
      // The count of climate nodes. ThermostatStatus and SetThermostat index the same GetNodes
      // call.
      node[] thermos = m_isy_info.GetNodes( node.insteon_type_t.TYPE_CLIMATE, false );
      return thermos.Length;
    }

    /// <summary>
    /// th indexes the climate node list, and item picks the field. Numbers use "#.#", so 72.5 gives
    /// "72.5 Degrees", 72.0 gives "72 Degrees", and 0 gives " Degrees". An unknown item, or a
    /// HeatCoolState other than 0, 1 or 2, returns "".
    /// </summary>
    internal static string ThermostatStatus(int th, string item )
    {
      node[] thermos = m_isy_info.GetNodes( node.insteon_type_t.TYPE_CLIMATE, false );

      // this shouldn't happen.
      if (thermos.Length < 1)
        return "";

      switch ( item )
      {
        case "primary":
          if (thermos[th].Thermostat.Primary )
            return "true";
          else
            return "false";
        case "temp":
          return thermos[th].Thermostat.Temperature.ToString("#.#") + " Degrees";
        case "setpoint":
          return thermos[th].Thermostat.SetPoint.ToString("#.#") + " Degrees";
        case "coolsetpoint":
          return thermos[th].Thermostat.CoolSetPoint.ToString("#.#") + " Degrees";
        case "heatsetpoint":
          return thermos[th].Thermostat.HeatSetPoint.ToString("#.#") + " Degrees";
        case "humidity":
          return thermos[th].Thermostat.Humidity.ToString("#.#") + "%";
        case "mode":
          return thermos[th].Thermostat.ModeName;
        case "fan":
            // Reads the node's FanMode rather than Thermostat.Fan and returns it as integer text.
            int tempint = thermos[th].FanMode;
            return tempint.ToString();
        case "name":
          return thermos[th].Name;
        case "state":
          if (thermos[th].Thermostat.HeatCoolState == 0)
            return "Off";
          else if (thermos[th].Thermostat.HeatCoolState == 1)
            return "Heat On";
          else if (thermos[th].Thermostat.HeatCoolState == 2)
            return "Cool On";
          break;
        case "fanmode":
          return thermos[th].Thermostat.FanModeName;
        case "coolsp":
          return thermos[th].Thermostat.CoolSetPoint.ToString("#.#");
        case "heatsp":
          return thermos[th].Thermostat.HeatSetPoint.ToString("#.#");
        case "units":
          return thermos[th].Thermostat.Units;
        }
      return "";
    }

    // thermo is a 0 based array.
    internal static void SetThermostat(int thermostat, int mode, int fan, int cool, int heat )
    {
      node[] thermos = m_isy_info.GetNodes( node.insteon_type_t.TYPE_CLIMATE, false );
      string cmd, val;
      if (thermostat < thermos.Length && thermostat >= 0)
      {
        isy_logger.WriteEntry(NOTICE, "ISY updating thermostat: " + thermostat.ToString() + " -- " + thermos[thermostat].FullName);
        if (thermos[thermostat].Thermostat.Mode != mode)
        {
          cmd = "CLIMD";
          val = mode.ToString();

          m_isy_info.Control(ref thermos[thermostat], ref cmd, ref val);
          m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
          Thread.Sleep(500);
        }

        if (thermos[thermostat].Thermostat.Fan != fan)
        {
          cmd = "CLIFS";
          val = fan.ToString();

          m_isy_info.Control(ref thermos[thermostat], ref cmd, ref val);
          m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
          Thread.Sleep(500);
        }

        if (thermos[thermostat].Thermostat.CoolSetPoint != cool)
        {
          cmd = "CLISPC";
          val = cool.ToString();

          m_isy_info.Control(ref thermos[thermostat], ref cmd, ref val);
          m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
          Thread.Sleep(500);
        }

        if (thermos[thermostat].Thermostat.HeatSetPoint != heat)
        {
          cmd = "CLISPH";
          val = heat.ToString();

          m_isy_info.Control(ref thermos[thermostat], ref cmd, ref val);
          m_isy_info.CommandCompleteEvent.WaitOne(5000, false);
          Thread.Sleep(500);
        }
      }
      else
      {
        isy_logger.WriteEntry(ERROR, "ISY Thermostat Control: Invalid thermostat " + thermostat.ToString());
      }
    }

    /// <summary>
    /// Returns true only when exactly one irrigation module node exists. Zero nodes, or two or
    /// more, give false.
    /// </summary>
    internal static bool IrrigationStatus()
    {
      node[] irrig = m_isy_info.GetNodes( node.insteon_type_t.TYPE_IRRIGATION_MOD, false );
      if (irrig.Length == 1)
      {
        return true;
      }
      return false;
    }


  }
}
