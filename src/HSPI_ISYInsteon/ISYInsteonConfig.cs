/*
 * Loads and saves the plugin's settings as four binary-serialized dictionaries under
 * Data/ISYInsteon: string options, on/off flags per event type for message filtering, on/off flags
 * per traced function, and hidden/locked flags per device address. The single instance is reached
 * through Instance, and VerifyDatabase must run before any getter or device method, because it
 * fills every field either from its file or from a default builder. Reads go through ConfigBinder,
 * which limits the types the formatter may create. Device flag changes are written to disk by
 * WriteDeviceInfo, while options, filters and tracing are written only when their Save method is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ISYCommon;

namespace HSPI_ISYInsteon
{
    internal sealed class ISYInsteonConfig
    {
        /// <summary>
        /// Built during type initialization; with the constructor private, this is the only
        /// instance, handed out by Instance.
        /// </summary>
        private static readonly ISYInsteonConfig _instance = new ISYInsteonConfig();

        // private ctor to prevent instance creation
        private ISYInsteonConfig()
        {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
        }

        ~ISYInsteonConfig()
        {
            isy_logger.TraceEnter();
            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Marked serializable so BinaryFormatter can write it as a dictionary value. Because it is
        /// a struct, DeviceInfo[address] yields a copy, so every change must assign the whole value
        /// back.
        /// </summary>
        [Serializable]
        struct device_info
        {
            internal bool hidden { get; set; }
            internal bool locked { get; set; }
        }

        /// <summary>
        /// The formatter asks this binder for each type named in the stream. From mscorlib it
        /// accepts only System.Collections.Generic types, String, Boolean and Int32. From any other
        /// assembly it accepts a type only when that assembly's simple name matches this class's
        /// assembly. Anything else throws SerializationException, which escapes from
        /// VerifyDatabase.
        /// </summary>
        private sealed class ConfigBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Reduces the full display name, with its version, culture and key token, to the
                // simple name, so the comparisons below ignore version.
                string assembly = new AssemblyName(assemblyName).Name;
                bool allowed;

                if (assembly == "mscorlib")
                {
                    // An ordinal prefix match admits any type in that namespace, such as the
                    // generic Dictionary and its comparers.
                    allowed = typeName.StartsWith("System.Collections.Generic.", StringComparison.Ordinal)
                        || typeName == "System.String"
                        || typeName == "System.Boolean"
                        || typeName == "System.Int32";
                }
                else
                {
                    allowed = assembly == typeof(ISYInsteonConfig).Assembly.GetName().Name;
                }

                if (allowed == false)
                {
                    throw new SerializationException("Unexpected type " + typeName + " in configuration data.");
                }

                // Rebuilds the assembly-qualified name. The true argument makes an unresolvable
                // name throw rather than return null.
                return Type.GetType(typeName + ", " + assemblyName, true);
            }
        }

        /// <summary>
        /// All four dictionaries stay null until VerifyDatabase assigns them, so any earlier call
        /// to a getter or device method fails.
        /// </summary>
        private Dictionary<string, string> Options;
        private Dictionary<isy.EventTypes, bool> MessageFilters;
        private Dictionary<string, bool> TraceFunctions;
        private Dictionary<string, device_info> DeviceInfo;

        internal static ISYInsteonConfig Instance { get { return _instance; } }

        /// <summary>
        /// Each file is handled on its own, so any mix of present and missing files works. Paths
        /// are relative to the current working directory. A read or deserialize error is not
        /// caught, so it stops the method and leaves the later dictionaries unset.
        /// </summary>
        internal void VerifyDatabase()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // The binder is set before the first Deserialize, so all four reads go through its
            // type check.
            formatter.Binder = new ConfigBinder();

            if (File.Exists("Data/ISYInsteon/options.db") == true)
            {
                FileInfo file = new FileInfo("Data/ISYInsteon/options.db");
                using (FileStream f = file.OpenRead())
                {
                    Options = (Dictionary<string, string>)formatter.Deserialize(f);
                    f.Close();

                    // A stored options file can lack this key. Adding it here with the default
                    // keeps GetOption from logging a miss and returning an empty string. The
                    // addition stays in memory until SaveOptions writes it.
                    if( Options.ContainsKey("HiResLogging") == false)
                    {
                        Options.Add("HiResLogging", "false");
                    }
                }
            }
            else
            {
                DefaultOptions();
            }

            if (File.Exists("Data/ISYInsteon/device_info.db") == true)
            {
                FileInfo file = new FileInfo("Data/ISYInsteon/device_info.db");
                using (FileStream f = file.OpenRead())
                {
                    DeviceInfo = (Dictionary<string, device_info>)formatter.Deserialize(f);
                    f.Close();
                }
            }
            else
            {
                // Unlike the other default builders, this one also writes an empty device_info.db
                // right away.
                DefaultDeviceInfo();
            }

            if (File.Exists("Data/ISYInsteon/message_filters.db") == true)
            {
                FileInfo file = new FileInfo("Data/ISYInsteon/message_filters.db");
                using (FileStream f = file.OpenRead())
                {
                    MessageFilters = (Dictionary<isy.EventTypes, bool>)formatter.Deserialize(f);
                    f.Close();
                }
            }
            else
            {
                DefaultMessageFilters();
            }

            if (File.Exists("Data/ISYInsteon/tracing.db") == true)
            {
                FileInfo file = new FileInfo("Data/ISYInsteon/tracing.db");
                using (FileStream f = file.OpenRead())
                {
                    TraceFunctions = (Dictionary<string, bool>)formatter.Deserialize(f);
                    f.Close();
                }
            }
            else
            {
                DefaultTraceFunctions();
            }

        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's edits change the options
        /// in memory directly.
        /// </summary>
        internal Dictionary<string, string> GetOptions()
        {
            return Options;
        }

        /// <summary>
        /// Serializes the dictionary that is passed in, not the Options field, so the values in
        /// memory change only if the caller edited the instance returned by GetOptions. The
        /// directory is created first if it is missing.
        /// </summary>
        internal void SaveOptions(Dictionary<string, string> options)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileInfo file = new FileInfo("Data/ISYInsteon/options.db");
            file.Directory.Create();
            using (FileStream f = file.OpenWrite())
            {
                formatter.Serialize(f, options);
                f.Flush();
                f.Close();
            }
        }

        /// <summary>
        /// An unknown key is logged and answered with an empty string instead of an exception.
        /// </summary>
        internal string GetOption(string option)
        {
            if (Options.ContainsKey(option) == true)
            {
                return Options[option];
            }
            else
            {
                isy_logger.WriteEntry("Attempt to access option named " + option + " which doesn't exist.");
                return "";
            }
        }

        /// <summary>
        /// Every value is stored as text, and readers parse it as needed. Each key is added once,
        /// since Add throws on a duplicate.
        /// </summary>
        private void DefaultOptions()
        {
            Options = new Dictionary<string, string>();
            Options.Add("Verson", "2");
            Options.Add("Logging", "true");
            Options.Add("LogLevel", "2");
            Options.Add("LogOutput", "0");
            Options.Add("Profiling", "false");
            Options.Add("Tracing", "false");
            Options.Add("IPAddress", "");
            Options.Add("Username", "");
            Options.Add("Password", "");
            Options.Add("Location", "");
            Options.Add("Location2", "");
            Options.Add("LocationParsing", "");
            Options.Add("UserLocation", "");
            Options.Add("UserLocation2", "");
            Options.Add("LocationDelimiter", "");
            Options.Add("SceneTracking", "true");
            Options.Add("SortBy", "2");
            Options.Add("ColumnOrder", "6,1,2,3,4,5,6");
            Options.Add("LongNames", "false");
            Options.Add("AutoAdd", "true");
            Options.Add("SubTimeout", "90000");
            Options.Add("EventThreshold", "10");
            Options.Add("CommandThreshold", "10");
            Options.Add("WatchdogTimeout", "60000");
            Options.Add("ISYInsteonVersion", HSPI.VERSION);
            Options.Add("HiResLogging", "false");
        }


        /// <summary>
        /// Builds a new address-to-hidden snapshot, so later changes to DeviceInfo are not
        /// reflected in it.
        /// </summary>
        internal Dictionary<string, bool> GetDeviceHidden()
        {
            Dictionary<string, bool> hidden = new Dictionary<string, bool>();
            foreach (string address in DeviceInfo.Keys)
            {
                hidden.Add(address, DeviceInfo[address].hidden);
            }
            return hidden;
        }

        /// <summary>
        /// An address with no entry counts as not hidden.
        /// </summary>
        internal bool GetDeviceHidden(string address)
        {
            if (DeviceInfo.ContainsKey(address) == true)
            {
                return DeviceInfo[address].hidden;
            }
            else
            {
                return false;
            }
        }

        internal Dictionary<string, bool> GetDeviceLocked()
        {
            Dictionary<string, bool> locked = new Dictionary<string, bool>();
            foreach (string address in DeviceInfo.Keys)
            {
                locked.Add(address, DeviceInfo[address].locked);
            }
            return locked;
        }

        /// <summary>
        /// An address with no entry counts as not locked.
        /// </summary>
        internal bool GetDeviceLocked(string address)
        {
            if (DeviceInfo.ContainsKey(address) == true)
            {
                return DeviceInfo[address].locked;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Changes only the copy in memory and writes nothing to disk. For example, an entry with
        /// hidden false and locked true becomes hidden true and stays locked true. A new address
        /// starts with locked false.
        /// </summary>
        internal void AddDeviceHidden(string address, bool hidden)
        {
            device_info info = new device_info();
            info.hidden = hidden;
            if (DeviceInfo.ContainsKey(address) == true)
            {
                info.locked = DeviceInfo[address].locked;
                DeviceInfo[address] = info;
            }
            else
            {
                info.locked = false;
                DeviceInfo.Add(address, info);
            }
        }

        /// <summary>
        /// Merges the given flags into DeviceInfo: addresses not in the argument keep their
        /// entries, and new addresses get a default struct whose locked flag is false. The whole
        /// dictionary is then written out.
        /// </summary>
        internal void SaveDeviceHidden(Dictionary<string, bool> hidden)
        {
            device_info info;
            foreach (string address in hidden.Keys)
            {
                info = new device_info();
                if (DeviceInfo.ContainsKey(address) == true)
                {
                    // Takes a copy of the stored struct. Its other flag survives because the copy
                    // is assigned back below.
                    info = DeviceInfo[address];
                }
                info.hidden = hidden[address];
                DeviceInfo[address] = info;
            }
            WriteDeviceInfo();
        }

        /// <summary>
        /// Same merge as SaveDeviceHidden, applied to the locked flag. New addresses start with
        /// hidden false.
        /// </summary>
        internal void SaveDeviceLocked(Dictionary<string, bool> locked)
        {
            device_info info;
            foreach (string address in locked.Keys)
            {
                info = new device_info();
                if (DeviceInfo.ContainsKey(address) == true)
                {
                    info = DeviceInfo[address];
                }
                info.locked = locked[address];
                DeviceInfo[address] = info;
            }
            WriteDeviceInfo();
        }

        /// <summary>
        /// Removing an absent address does nothing, but the file is still rewritten.
        /// </summary>
        internal void DeleteDeviceInfo(string addres)
        {
            DeviceInfo.Remove(addres);
            WriteDeviceInfo();
        }

        /// <summary>
        /// Writes the full DeviceInfo dictionary. Directory.Create does nothing when the folder
        /// already exists.
        /// </summary>
        private void WriteDeviceInfo()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileInfo file = new FileInfo("Data/ISYInsteon/device_info.db");
            file.Directory.Create();
            using (FileStream f = file.OpenWrite())
            {
                formatter.Serialize(f, DeviceInfo);
                f.Flush();
                f.Close();
            }
        }

        private void DefaultDeviceInfo()
        {
            DeviceInfo = new Dictionary<string, device_info>();
            WriteDeviceInfo();
        }


        /// <summary>
        /// Returns the live dictionary, so the caller's changes reach MessageFilters directly.
        /// </summary>
        internal Dictionary<isy.EventTypes, bool> GetMessageFilters()
        {
            return MessageFilters;
        }

        /// <summary>
        /// Writes the MessageFilters field to message_filters.db.
        /// </summary>
        internal void SaveMessageFilters(Dictionary<isy.EventTypes, bool> filters)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileInfo file = new FileInfo("Data/ISYInsteon/message_filters.db");
            using (FileStream f = file.OpenWrite())
            {
                formatter.Serialize(f, MessageFilters);
                f.Flush();
                f.Close();
            }
        }

        /// <summary>
        /// Every event type starts as false.
        /// </summary>
        private void DefaultMessageFilters()
        {
            MessageFilters = new Dictionary<isy.EventTypes, bool>();
            // Covers enum values 0 through LAST, one entry per event type.
            for (isy.EventTypes type = isy.EventTypes.NONE; type <= isy.EventTypes.LAST; type++)
            {
                MessageFilters.Add(type, false);
            }
        }

        internal Dictionary<string, bool> GetTraceFunctions()
        {
            return TraceFunctions;
        }

        /// <summary>
        /// Writes the TraceFunctions field to tracing.db.
        /// </summary>
        internal void SaveTraceFunctions(Dictionary<string, bool> functions)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileInfo file = new FileInfo("Data/ISYInsteon/tracing.db");
            using (FileStream f = file.OpenWrite())
            {
                formatter.Serialize(f, TraceFunctions);
                f.Flush();
                f.Close();
            }
        }

        /// <summary>
        /// Adds one false entry for each function name currently registered in
        /// isy_logger.FunctionList.
        /// </summary>
        private void DefaultTraceFunctions()
        {
            TraceFunctions = new Dictionary<string, bool>();
            foreach (string function in isy_logger.FunctionList.Keys)
            {
                TraceFunctions.Add(function, false);
            }
        }
    }
}
