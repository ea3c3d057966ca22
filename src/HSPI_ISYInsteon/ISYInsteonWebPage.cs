/*
 * Serves the plug-in's web pages and applies what users post back from them. ISYInsteonGetPage
 * wraps one of five generated bodies (status, config, thermostats, profiles, log) in the host's
 * header and footer, choosing the body by a word in the page name. postBackProc passes each form
 * post to ISYInsteonPostBackProc, which picks a handler by page name and by the posted "id" field.
 * Each handler parses the form with HttpUtility.ParseQueryString, merges it into dictionaries read
 * from the ISYInsteonConfig singleton, saves them, and then pushes the same values into runtime
 * state held by isy_logger, HSPI and ISYInsteon. Unchecked HTML checkboxes are not posted at all,
 * so most handlers first reset every flag to false and then switch on only the keys that arrived.
 * Field names written by the generators, such as "ID-n", "traceList", "deviceID" or "mode:n", are
 * the exact keys the handlers read, so both sides must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Scheduler;
using ISYCommon;
using System.Collections.Specialized;
using clsPageBuilder = Scheduler.PageBuilderAndMenu.clsPageBuilder;
using jqButton = Scheduler.clsJQuery.jqButton;
using jqTabs = Scheduler.clsJQuery.jqTabs;
using Tab = Scheduler.clsJQuery.Tab;

namespace HSPI_ISYInsteon
{
    /// <summary>
    /// Page builder for every plug-in page; reset, AddHeader, AddBody, AddFooter, BuildPage,
    /// DivStart, FormStart and divToUpdate used below are members inherited from clsPageBuilder.
    /// </summary>
    public class ISYInsteonWebPage : clsPageBuilder
    {

        /// <summary>
        /// The page name is handed unchanged to the clsPageBuilder constructor; this class keeps no
        /// state of its own.
        /// </summary>
        public ISYInsteonWebPage(string pagename) : base(pagename)
        {

        }

        /// <summary>
        /// Adapter with the listener signature that UpdateLogging registers when the LogOutput
        /// option is "0", so logger lines go to the host log under IFACE_NAME.
        /// </summary>
        internal void LogOutput(string msg)
        {
            ISYInsteon.host.WriteLog(ISYInsteon.IFACE_NAME, msg);
        }

        /// <summary>
        /// Host entry point for form posts; all real work happens in ISYInsteonPostBackProc, and
        /// this wrapper only guards it against exceptions.
        /// </summary>
        public override string postBackProc(string page, string data, string user, int userRights)
        {
            isy_logger.TraceEnter();

            try
            {
                // On success the handler's own return value is passed on, which is already the
                // result of base.postBackProc.
                string ret = ISYInsteonPostBackProc(page, data, user, userRights);
                isy_logger.TraceLeave();
                return ret;
            }
            catch
            {
                // Any exception thrown by a handler ends up here, so one bad field cannot break
                // the post; TraceLeave is not reached on this path.
                isy_logger.Error("From postBackProc, call to ISYInsteonPostBackProc failed");
            }
            // Fallback so the host still gets the base response after a failed handler.
            return base.postBackProc(page, data, user, userRights);
        }

        internal string ISYInsteonPostBackProc(string page, string data, string user, int userRights)
        {
            isy_logger.TraceEnter(page);

            // Turns the URL-encoded form body into field-name/value pairs; a field posted several
            // times comes back from the indexer as one comma-joined string.
            NameValueCollection parts = HttpUtility.ParseQueryString(data);

            // Page names are IFACE_NAME + INSTANCE_NAME + a suffix, the same strings passed to
            // FormStart and jqButton when the pages are built, so a suffix must change in both
            // places.
            if (page == (ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_thermostats"))
            {
                // The thermostat page has only one kind of post, so no "id" check is needed here.
                UpdateThermostats(page, ref parts, user, userRights);
            }
            else if (page == (ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_status"))
            {

            }
            else if (page == (ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_config"))
            {
                // The config page holds several forms in tabs; the "id" value names the button
                // that posted, and each button id maps to one handler.
                if (parts["id"] == "save_options")
                {
                    // save options
                    UpdateOptions(page, ref parts, user, userRights);
                }
                else if (parts["id"] == "save_filters")
                {
                    // save filters
                    UpdateFilters(page, ref parts, user, userRights);
                }
                else if (parts["id"] == "save_functions")
                {
                    // save functions
                    UpdateLogging(page, data, user, userRights);
                }
                else if (parts["id"] == "save_functions_1")
                {
                    // Both trace save buttons sit inside the same TraceForm and post the same
                    // fields, so they share one handler.
                    UpdateLogging(page, data, user, userRights);
                }
                else if (parts["id"].Contains("sort_by"))
                {
                    // This handler gets the raw data string and parses it again itself.
                    UpdateDeviceListSort(page, data, user, userRights);

                    // Queues freshly built table HTML for the element with id "device_list", the
                    // div that GenerateConfigPage wraps around the same DeviceFilterDiv output, so
                    // the list shows the new sort order.
                    divToUpdate.Add("device_list", DeviceFilterDiv(page));
                }
                else if(parts["id"].Contains("save_hidden"))
                {
                    // saved deviceList changes.
                    UpdateDeviceList(page, data, user, userRights);
                }
            }
            else if (page == (ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_profiles"))
            {

            }
            else
            {
                // Unknown pages are only logged; the base response is still returned below.
                isy_logger.Debug("***Add processing for page " + page);
            }

            isy_logger.TraceLeave();
            // Reached after every branch, including the empty status and profiles branches.
            return base.postBackProc(page, data, user, userRights);
        }

        /// <summary>
        /// Stores which node field the device list is sorted on; DeviceFilterDiv reads SortBy back
        /// and passes it to name_compare.
        /// </summary>
        private void UpdateDeviceListSort(string page, string data, string user, int userRights)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
            isy_logger.TraceEnter();

            Dictionary<string, string> options;

            // Only the keys of the posted form are checked; a key named sort_by_N for N from 0 to
            // 6 sets SortBy to "N", and if several arrive, the last one in key order wins.
            NameValueCollection parts = HttpUtility.ParseQueryString(data);

            // The dictionary is changed in place and then handed back whole to SaveOptions, so
            // every other option is saved with its current value.
            options = cfg.GetOptions();

            foreach (string key in parts.Keys)
            {
                if (key == "sort_by_0")
                {
                    options["SortBy"] = "0";
                }
                else if (key == "sort_by_1")
                {
                    options["SortBy"] = "1";
                }
                else if (key == "sort_by_2")
                {
                    options["SortBy"] = "2";
                }
                else if (key == "sort_by_3")
                {
                    options["SortBy"] = "3";
                }
                else if (key == "sort_by_4")
                {
                    options["SortBy"] = "4";
                }
                else if (key == "sort_by_5")
                {
                    options["SortBy"] = "5";
                }
                else if (key == "sort_by_6")
                {
                    options["SortBy"] = "6";
                }
            }

            // Saved even when no sort key matched, which leaves SortBy as it was.
            cfg.SaveOptions(options);
        }

        /// <summary>
        /// Applies the Device Filters tab: the set of checked deviceID boxes becomes the hidden
        /// map, and checked deviceLOCKED boxes mark nodes locked. The two parts run in separate try
        /// blocks, so a failure in one still lets the other run.
        /// </summary>
        private void UpdateDeviceList(string page, string data, string user, int userRights)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;

            // nodeHidden is filled from ISYInsteon below; hiddenIDs starts empty and gets one
            // entry per known node.
            Dictionary<string, bool> nodeHidden, hiddenIDs = new Dictionary<string, bool>();

            isy_logger.TraceEnter();

            NameValueCollection parts = HttpUtility.ParseQueryString(data);

            string[] deviceIDs;

            try
            {
                // A browser leaves out the deviceID field when no box is checked, so this case
                // falls back to one empty string, and every node then gets false.
                if (data.Contains("deviceID"))
                {
                    // Checked boxes post their node ID value; several arrive comma-joined, for
                    // example "1A,2B" splits into two IDs.
                    deviceIDs = parts["deviceID"].Split(',');
                }
                else
                {
                    deviceIDs = new string[1];
                    deviceIDs[0] = "";
                }
                // Logged before the loop, so the raw list is recorded even if a later call throws.
                isy_logger.Debug("Hide devices = " + parts["deviceID"]);

                // get a list of device names and if they are hidden from config
                // then add any device hidden host selection to list
                nodeHidden = ISYInsteon.GetNodesEnabled();

                // The keys of GetNodesEnabled define which nodes get an entry; posted IDs that are
                // not among them are ignored, and each known node gets exactly one true or false.
                foreach (string name in nodeHidden.Keys)
                {   // set hidden to true or false as indicated in page data
                    if (deviceIDs.Contains(name))
                    {
                        // A node whose ID was posted maps to true.
                        hiddenIDs.Add(name, true);
                    }
                    else
                    {
                        hiddenIDs.Add(name, false);
                    }
                }
                // save the class deviceHidden list
                cfg.SaveDeviceHidden(hiddenIDs);
                // delete any device marked hidden
                ISYInsteon.DeleteDevices(hiddenIDs);
                // save any hide changes to ISYInsteon's info list.
                ISYInsteon.SetNodesEnabled(hiddenIDs);
            }
            catch (Exception ex)
            {
                // Only the hidden part is abandoned; the lock part below still runs.
                isy_logger.Error("Device Filter bad hidden data: " + ex.Message);
            }
            try
            {   // now do the same with locked devices.
                Dictionary<string, bool> nodeLocked;

                // Starts from the current lock map, so nodes with no checked box keep whatever
                // value this call returns.
                nodeLocked = ISYInsteon.GetNodesLocked(true);

                // Without any deviceLOCKED field the map is saved unchanged.
                if (data.Contains("deviceLOCKED"))
                {
                    deviceIDs = parts["deviceLOCKED"].Split(',');
                    // Iterates a copy of the keys, so assigning through the indexer does not
                    // change the collection being enumerated.
                    foreach (string name in nodeLocked.Keys.ToArray())
                    {
                        if (deviceIDs.Contains(name))
                        {
                            nodeLocked[name] = true;
                        }
                    }
                }
                // Saved to config first and then applied to ISYInsteon's runtime list with the
                // same dictionary.
                cfg.SaveDeviceLocked(nodeLocked);
                ISYInsteon.SetNodesLocked(nodeLocked);
            }
            catch (Exception ex)
            {
                isy_logger.Error("Device Fitler bad lock data: " + ex.Message);
            }
            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Applies the Options tab: every posted field other than the id and button keys is copied
        /// into options under its own name, then saved. If the address, user name or password
        /// differ from the stored ones, the connection is restarted with the new values.
        /// </summary>
        private void UpdateOptions(string page, ref NameValueCollection parts, string user, int userRights)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
            Dictionary<string, string> options;
            
            isy_logger.TraceEnter();
            // Set only by the three credential fields below.
            bool credentialsChanged = false;
            
            options = cfg.GetOptions();

            // These settings are hidden and do not have default processing logic,
            // thus set them to disabled here if not sent in data.
            options["LongNames"] = "false";
            options["AutoAdd"] = "false";

            // InputTableRow uses the option key as the field name, so a posted field such as
            // "LocationDelimiter" lands on the option with that name.
            foreach (string key in parts.Keys)
            {
                if (key != "id" && key != "save_options")
                {
                    // Each comparison runs before the overwrite below; after it the values would
                    // always match.
                    if (key == "IPAddress" && parts[key] != options[key])
                        credentialsChanged = true;
                    if (key == "Username" && parts[key] != options[key])
                        credentialsChanged = true;
                    if (key == "Password" && parts[key] != options[key])
                        credentialsChanged = true;

                    // The indexer adds a key that is not yet present, so an unexpected posted
                    // field also becomes a saved option.
                    options[key] = parts[key]; // update our dictionary of options, then save them
                }
            }
            // save the new options.
            cfg.SaveOptions(options);

            // if IP credentials have changed we need to re-init the interface
            if (credentialsChanged)
            {
                // A validation still waiting for the connection (InitIO's) takes the new one; a
                // second would subscribe the event handlers twice.
                bool validated = HSPI.m_isy_info.CurrentConnectionStatus >= (int)isy.CONNECTION_STATUS.CONNECTED_AUTH;
                // Options are already saved at this point; the restart takes its three credentials
                // from the merged dictionary, not from the form directly.
                ISYInsteon.StartISY(options["Username"], options["Password"], options["IPAddress"], true);
                // validated is read before StartISY, so it reflects the state of the old
                // connection.
                if (validated)
                {
                    // Validation runs on its own background thread, so the post returns without
                    // waiting for it, and the thread does not keep the process alive at shutdown.
                    Thread valThread = new Thread(HSPI.ValidateDevices);
                    valThread.IsBackground = true;
                    valThread.Name = "Device Validation";
                    valThread.Start();
                }
            }
            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Applies the Status Message Filters tab: every event type is first set to false, then
        /// each posted "ID-n" checkbox with value "1" sets type n to true. The result is saved and
        /// then copied into HSPI.m_isy_info.m_filtered, which is indexed by the enum's integer
        /// value.
        /// </summary>
        private void UpdateFilters(string page, ref NameValueCollection parts, string user, int userRights)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
            isy_logger.TraceEnter();
            Dictionary<string, string> options = cfg.GetOptions();

            // The map is loaded only to be overwritten; the reset loop below writes an entry for
            // every event type.
            Dictionary<isy.EventTypes, bool> filters = cfg.GetMessageFilters();

            // check all messages as filtered
            for (isy.EventTypes evt = isy.EventTypes.NONE; evt <= isy.EventTypes.LAST; evt++)
            {
                filters[evt] = false;
            }
            // update our dictionary to reflect the boxes that were checked.
            foreach (string key in parts.Keys)
            {
                // Skips the id and button fields so only checkbox names reach the parse below.
                if (key != "id" && key != "save_filters" && key != "" && key != "" && key.Length != 0)
                {
                    try
                    {
                        // The number after the dash is the enum's integer value, as written by
                        // GenerateConfigPage; for example "ID-7" selects (isy.EventTypes)7. A key
                        // without a dash throws and is only logged.
                        int id = int.Parse(key.Split('-')[1]);
                        
                        if (parts[key] == "1")
                            filters[(isy.EventTypes)id] = true;
                        else
                            filters[(isy.EventTypes)id] = false;
                    }
                    catch (Exception ex)
                    {
                        isy_logger.Error("Failed to parse filter index: " + ex.Message);
                    }
                }
            }
            // Saved before the runtime copy, so the stored map and m_filtered hold the same
            // values.
            cfg.SaveMessageFilters(filters); // save config change

            for (isy.EventTypes evt = isy.EventTypes.NONE; evt <= isy.EventTypes.LAST; evt++)
            {
                // m_filtered must have at least (int)LAST + 1 slots, because it is indexed by each
                // enum value.
                HSPI.m_isy_info.m_filtered[(int)evt] = filters[evt]; // update runtime filters
            }

            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Applies the Logging/Debugging/Tracing tab. Every trace function and the four on/off
        /// flags are first cleared, then switched on again from the posted keys. The result is
        /// saved, and the logger is then reconfigured: level, tracing, extra pages and exactly one
        /// output.
        /// </summary>
        private void UpdateLogging(string page, string data, string user, int userRights)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;

            isy_logger.TraceEnter();

            Dictionary<string, string> options;

            NameValueCollection parts = HttpUtility.ParseQueryString(data);

            options = cfg.GetOptions();
            // tfuncs is the saved per-function trace map, kept in step with the runtime
            // FunctionList.
            Dictionary<string, bool> tfuncs = cfg.GetTraceFunctions();

            // disable all functions so we can re-enable selected to profile
            foreach (string key in isy_logger.FunctionList.Keys)
            {
                // Runtime flag and saved flag are cleared together, so the two cannot disagree
                // after the save.
                isy_logger.FunctionList[key].Enabled = false;
                tfuncs[key] = false;
            }

            // Only the checkbox flags are reset; TraceLevel, LogLevel and LogOutput come from
            // select lists, which always post a value.
            options["Logging"] = "false";
            options["Tracing"] = "false";
            options["Profiling"] = "false";
            options["HiResLogging"] = "false";

            foreach (string key in parts.Keys)
            {
                if (key != "id" && key != "save_functions" && key != "save_functions_1")
                {
                    if (key == "Tracing")
                        options["Tracing"] = "true";
                    else if (key == "Profiling")
                    {
                        // Profiling forces Tracing on as well, matching the "requires tracing"
                        // label on the form.
                        options["Profiling"] = "true";
                        options["Tracing"] = "true";
                    }
                    else if (key == "TraceLevel")
                        options["TraceLevel"] = parts[key];
                    else if (key == "HiResLogging")
                        options["HiResLogging"] = "true";
                    else if (key == "LogOutput")
                        options["LogOutput"] = parts[key];
                    else if (key == "LogLevel")
                        options["LogLevel"] = parts[key];
                    else if (key == "Logging")
                        options["Logging"] = "true";
                    else if (key == "traceList")
                    {
                        try
                        {
                            // Checked trace boxes post their function names comma-joined; a name
                            // missing from FunctionList throws here, leaving the names before it
                            // enabled and the rest disabled.
                            string[] functions = parts[key].Split(',');
                            foreach(string function in functions)
                            {
                                // Enables the function in the live logger and records it in the
                                // map that is saved below.
                                isy_logger.FunctionList[function].Enabled = true;
                                tfuncs[function] = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            isy_logger.Error("Failed to parse function index: " + ex.Message);
                        }
                    }
                }
            }
            
            // Trace functions are saved before the options; both come from the state built above.
            cfg.SaveTraceFunctions(tfuncs);
            cfg.SaveOptions(options);

            isy_logger.Profiling = (options["Profiling"] == "true");
            // LogLevel holds the index of the chosen LogLevels entry, for example "3" for
            // "Status", cast straight to LOG_LEVELS.
            isy_logger.Level = (LOG_LEVELS)int.Parse(options["LogLevel"]);

            isy_logger.TraceStart(true);

            isy_logger.TraceEnabled = (options["Tracing"] == "true");
            isy_logger.HiResolutionLogging = (options["HiResLogging"] == "true");

            // The HSPI flags keep each extra page registered at most once per process; turning the
            // option off later does not unregister it.
            if (!HSPI.ProfilePageRegistered && options["Profiling"] == "true")
            {
                HSPI.RegisterISYInsteonWebPage(" Function Profiles ", "_profiles");
                HSPI.ProfilePageRegistered = true;
            }

            // LogOutput "2" is the built-in log, which GenerateLogPage renders on the _log page.
            if (!HSPI.LogPageRegistered && options["LogOutput"] == "2")
            {
                isy_logger.WriteEntry("Registering web page for log output.");
                HSPI.RegisterISYInsteonWebPage(" Log ", "_log");
                HSPI.LogPageRegistered = true;
            }

            // Outputs are cleared first, and then one branch below adds one; the value is the
            // index of the chosen LogOutputs entry.
            isy_logger.ClearOutputs();

            if (options["LogOutput"] == "0")
            {
                // Index 0 sends lines through LogOutput to the host log; timestamps are turned off
                // on this path.
                isy_logger.AddListener(LogOutput);
                isy_logger.UseTimeStamps = false;
                isy_logger.WriteEntry("Logging to HomeSeer Log Enabled.");
            }
            else if (options["LogOutput"] == "1")
            {
                // Index 1 writes to the console with timestamps.
                isy_logger.AddListener(Console.WriteLine);
                isy_logger.UseTimeStamps = true;
                isy_logger.WriteEntry("Logging to Console Enabled.");
            }
            else if (options["LogOutput"] == "2")
            {
                // Index 2 adds no listener; it turns on the logger itself, and entries are read
                // back through GetEvent.
                isy_logger.Enabled = true;
                isy_logger.WriteEntry("Logging to ISYPlugin Enabled.");
            }
            else
            {
                // Any other value falls back to the console, the same as index 1.
                isy_logger.AddListener(Console.WriteLine);
                isy_logger.UseTimeStamps = true;
                isy_logger.WriteEntry("Logging to Console Enabled (default).");
            }

            tfuncs = cfg.GetTraceFunctions();
            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Applies one thermostat row. The posted value starting with "savethermo_" carries the row
        /// index x that GenerateThermostatPage put into its field names. For example,
        /// "savethermo_2" gives Id 2, and the handler then reads "mode:2", "coolsp:2", "heatsp:2"
        /// and "fanmode:2".
        /// </summary>
        private void UpdateThermostats(string page, ref NameValueCollection parts, string user, int userRights)
        {
            int Id = -1;
            isy_logger.TraceEnter();

            foreach (string key in parts.Keys)
            {
                isy_logger.Trace(key + " = " + parts[key]);
                // Values are searched rather than keys, because the button id arrives as a field
                // value.
                if (parts[key].StartsWith("savethermo_"))
                {
                    // The text after the first underscore is the row index.
                    int.TryParse(parts[key].Split('_')[1], out Id);
                }
            }
            if (Id != -1)
            {
                int mode = -1, cool_sp = -1, heat_sp = -1, fan_mode = -1;

                // The index is turned back into text to build the same field names the page used.
                string ctrl = Id.ToString();

                int.TryParse(parts["mode:" + ctrl], out mode);
                int.TryParse(parts["coolsp:" + ctrl], out cool_sp);
                int.TryParse(parts["heatsp:" + ctrl], out heat_sp);
                int.TryParse(parts["fanmode:" + ctrl], out fan_mode);
                if (mode != -1 && cool_sp != -1 && heat_sp != -1 && fan_mode != -1)
                {
                    // The row index is passed as the thermostat number; note the call order: mode,
                    // fan mode, then cool and heat setpoints.
                    HSPI.SetThermostat(Id, mode, fan_mode, cool_sp, heat_sp);
                }
            }

            isy_logger.TraceLeave();
        }

        /// <summary>
        /// Builds a whole page for the host: reset, the host header plus a shared style block, one
        /// generated body chosen by the page name, then the host footer. The query string is parsed
        /// and passed to the body generator; any exception makes the method return the literal
        /// "error".
        /// </summary>
        internal string ISYInsteonGetPage(string page_name, string user, int user_rights, string query)
        {
            StringBuilder stb = new StringBuilder();
            isy_logger.TraceEnter();
            try
            {
                // Clears the builder before any header or body is added for this request.
                reset();
                NameValueCollection parts;

                // An empty query gives an empty collection, so the generators never receive null.
                if (query != "")
                    parts = HttpUtility.ParseQueryString(query);
                else
                    parts = new NameValueCollection();

                AddHeader(ISYInsteon.host.GetPageHeader(page_name, "ISYInsteon Plugin", "", "", false, true, false, false, false));

                // These styles define the .row layout: a 10em floating label with its field
                // indented to match.
                AddHeader("<style type=\"text/css\">\n");
                AddHeader(".row { clear: left; padding: 6px; border: 1px solid black; }\n");
                AddHeader(".row label { float: left; width: 10em; vertical-align: middle;}\n");
                AddHeader(".row .field { display: block; margin-left: 10em; }\n");
                AddHeader(".row .field input, .row .field select { width: 100%; box-sizing: border-box;\n");
                AddHeader("-moz-box-sizing: border-box; -webkit-box-sizing: border-box; -khtml-box-sizing: border-box; }\n");
                AddHeader("#Options { width: 500px; }\n");
                AddHeader("</style>\n");

                // Matching is by substring, checked in this order; a name that holds two of these
                // words goes to the first branch, and "log" is tested last.
                if (page_name.Contains("status"))
                {
                    AddBody(GenerateStatusPage(parts));
                }
                else if (page_name.Contains("config"))
                {
                    AddBody(GenerateConfigPage(parts));
                }
                else if (page_name.Contains("thermostats"))
                {
                    AddBody(GenerateThermostatPage(parts));
                }
                else if (page_name.Contains("profiles"))
                {
                    AddBody(GenerateProfilePage(parts));
                }
                else if (page_name.Contains("log"))
                {
                    AddBody(GenerateLogPage(parts));
                }
                else
                {
                    isy_logger.Error("No handler for page " + page_name);
                }

                AddFooter(ISYInsteon.host.GetPageFooter(false));
                // The host footer is added explicitly, so the builder's own default footer is
                // switched off.
                suppressDefaultFooter = true;
                isy_logger.TraceLeave();
                // TraceLeave runs before BuildPage, so a failure inside BuildPage is logged
                // without a matching leave.
                return BuildPage();
            }
            catch (Exception ex)
            {
                isy_logger.Error("Web page Error: " + ex.Message);
                isy_logger.TraceLeave("with error");
                return "error";
            }
        }

        /// <summary>
        /// Builds the status body as a stack of 500px tables: version and connection info, then
        /// device counts, primary thermostats, weather, energy and settings. Until the connection
        /// status reaches CONNECTED_DONE_INIT only the first table is shown. Any exception returns
        /// an empty string, so the page shows just header and footer.
        /// </summary>
        private string GenerateStatusPage(NameValueCollection data)
        {
            StringBuilder stb = new StringBuilder();
            try
            {
                stb.Append(DivStart("ISYInsteonStatus", ""));
                // An empty errormessage div gives the page builder a place for messages.
                stb.Append(DivStart("errormessage", "class='errormessage'"));
                stb.Append(DivEnd());

                stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr><td colspan='2' style='background-color: #cdcdcd; text-align: left'><br /></td></tr>");
                // The server's local time when the page was built, formatted in the current
                // culture.
                stb.Append("<tr><td colspan='2'><div id='current_time'>" + DateTime.Now.ToString() + "</div></td></tr>");
                stb.Append("<tr><td>ISYInsteon Version</td><td>" + HSPI.VERSION + "</td></tr>");
                stb.Append("<tr><td>ISY:</td><td>" + HSPI.m_isy_info.Description + "</td></tr>");
                stb.Append("<tr><td>ISY Firmware:</td><td>" + HSPI.m_isy_info.ModelNumber + "</td></tr>");
                stb.Append("<tr><td>ISY Time:</td><td>" + HSPI.m_isy_info.ISYTime.ToString() + "</td></tr>");
                // Closes the table and the outer div before returning early, so the partial markup
                // stays balanced.
                if (HSPI.m_isy_info.CurrentConnectionStatus < (int)isy.CONNECTION_STATUS.CONNECTED_DONE_INIT)
                {
                    stb.Append("<tr><td colspan='2'>ISY Insteon Initialization in progress...</td></tr>");
                    stb.Append("</table>");
                    stb.Append(DivEnd());

                    return stb.ToString();
                }
                stb.Append("</table>");

                stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr><td colspan='2' style='background-color: #cdcdcd; text-align: left'>Device Statistics</td></tr>");
                // Each key read below must exist in this dictionary; a missing one throws and
                // empties the whole status body through the catch.
                Dictionary<string, int> dict = HSPI.GetDeviceStats();
                stb.Append("<tr><td>ISY Devices:</td><td>" + dict["ISY Devices"].ToString() + "</td></tr>");
                stb.Append("<tr><td>Unique Devices:</td><td>" + dict["Unique Devices"].ToString() + "</td></tr>");
                // Per-type counts are indented with a dash under the unique-device total.
                foreach (KeyValuePair<string, int> item in HSPI.GetDeviceTypesList())
                {
                    stb.Append("<tr><td>&nbsp;- " + item.Key + ":</td><td>" + item.Value.ToString() + "</td></tr>");
                }
                stb.Append("<tr><td>Scenes:</td><td>" + dict["Scenes"].ToString() + "</td></tr>");
                stb.Append("<tr><td>Programs:</td><td>" + dict["Programs"].ToString() + "</td></tr>");
                stb.Append("<tr><td>Network Resources:</td><td>" + dict["Network Resources"].ToString() + "</td></tr>");
                stb.Append("<tr><td>Modules:</td><td>" + dict["Modules"].ToString() + "</td></tr>");
                stb.Append("<tr><td>Variables:</td><td>" + dict["Variables"].ToString() + "</td></tr>");
                stb.Append("</table>");

                // Row indexes x are the same ones GenerateThermostatPage uses in its field names.
                for (int x = 0; x < HSPI.ThermostatCount(); x++)
                {
                    Dictionary<string, string> thermo_dict = HSPI.ThermostatStatus(x);
                    
                    // Only thermostats flagged primary are shown, the same filter as on the
                    // thermostat page.
                    if (thermo_dict["primary"] == "true")
                    {
                        stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                        stb.Append("<tr><td colspan='2' style='background-color: #cdcdcd; text-align: left'>Thermostat - " + thermo_dict["name"] + "</td></tr>");
                        stb.Append("<tr><td>Temperature:</td><td>" + thermo_dict["temp"] + "</td></tr>");
                        stb.Append("<tr><td>Humidity:</td><td>" + thermo_dict["humidity"] + "</td></tr>");
                        stb.Append("<tr><td>Cool Setpoint:</td><td>" + thermo_dict["coolsetpoint"] + "</td></tr>");
                        stb.Append("<tr><td>Heat Setpoint:</td><td>" + thermo_dict["heatsetpoint"] + "</td></tr>");
                        stb.Append("<tr><td>Operating Mode:</td><td>" + thermo_dict["mode"] + "</td></tr>");
                        stb.Append("<tr><td>State:</td><td>" + thermo_dict["state"] + "</td></tr>");

                        stb.Append("</table>");
                    }
                }

                // Weather, energy and settings are shown as plain key/value rows in dictionary
                // order, with values inserted into the HTML as they are.
                Dictionary<string, string> wea_dict = HSPI.WeatherStatus();

                stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr><td colspan='2' style='background-color: #cdcdcd; text-align: left'>Weather data</td></tr>");
                foreach (string key in wea_dict.Keys)
                {
                    stb.Append("<tr><td>" + key + ":</td><td>" + wea_dict[key] + "</td></tr>");
                }
                stb.Append("</table>");

                Dictionary<string, string> energy_dict = HSPI.EnergyStatus();

                stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr><td colspan='2' style='background-color: #cdcdcd; text-align: left'>Energy Monitor</td></tr>");
                foreach (string key in energy_dict.Keys)
                {
                    stb.Append("<tr><td>" + key + ":</td><td>" + energy_dict[key] + "</td></tr>");
                }
                stb.Append("</table>");

                Dictionary<string, string> cinfo_dict = HSPI.ConfigurationInfo();

                stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr><td colspan='2' style='background-color: #cdcdcd; text-align: left'>Settings</td></tr>");
                foreach (string key in cinfo_dict.Keys)
                {
                    stb.Append("<tr><td>" + key + ":</td><td>" + cinfo_dict[key] + "</td></tr>");
                }
                stb.Append("</table>");

                stb.Append(DivEnd());
            }
            catch (Exception ex)
            {
                isy_logger.Error("Error generating status page: " + ex.Message);
                return "";
            }
            return stb.ToString();
        }

        /// <summary>
        /// Builds the profiling table from ProfileList: one row per traced function with total
        /// milliseconds and call count. The inner try lets a sort or format failure still close the
        /// table.
        /// </summary>
        private string GenerateProfilePage(NameValueCollection data)
        {
            StringBuilder stb = new StringBuilder();

            try
            {
                stb.Append(DivStart("pluginpage", ""));
                stb.Append(DivStart("errormessage", "class='errormessage'"));
                stb.Append(DivEnd());
                stb.Append("<table width='500' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr>");
                stb.Append("<td style='background-color: #cdcdcd; text-align: left'>Function</td>");
                stb.Append("<td style='background-color: #cdcdcd; text-align: left'>Time</td>");
                stb.Append("<td style='background-color: #cdcdcd; text-align: left'>Count</td>");
                stb.Append("</tr>");
                try
                {
                    ArrayList ft = ProfileList();

                    // The comparer is given column 1, the total-time string; Reverse then flips
                    // the order it produced.
                    ft.Sort(new number_compare(1));
                    ft.Reverse();

                    // Each entry is the four-string array from ProfileList; only the first three
                    // are shown.
                    foreach (string[] s in ft)
                    {
                        stb.Append("<tr>");
                        stb.Append("<td>" + s[0] + "</td>");
                        stb.Append("<td style='text-align: right'>" + s[1] + "</td>");
                        stb.Append("<td style='text-align: right'>" + s[2] + "</td>");
                        stb.Append("</tr>");

                    }

                }
                catch (Exception ex)
                {
                    isy_logger.Error("generating profiles: " + ex.Message);
                }

                stb.Append("</table>");

                stb.Append(DivEnd());
            }
            catch (Exception ex)
            {
                isy_logger.Error("Error generating status page: " + ex.Message);
                return "";
            }
            return stb.ToString();
        }

        /// <summary>
        /// One labeled text field; the id is used as both element id and form name, so the posted
        /// key equals the option key that UpdateOptions reads.
        /// </summary>
        private string InputTableRow(string label, string id, string value, int len, bool passwd)
        {
            string html = "<tr>";
            html += "<td class='tablecellodd' align='left'  colspan='1' >";
            html += label + "</td>\n";
            html += "<td class='tablecellodd' colspan='1'>";

            // passwd only switches the input type to "password" so the browser masks it.
            if (passwd)
                html += clsPageBuilder.TextBox(id, id, "password", value, len) ;
            else
                html += clsPageBuilder.TextBox(id, id, "text", value, len);

            html += "</td>\n</tr>\n";

            return html;
        }

        /// <summary>
        /// Builds the thermostat form, which posts to the _thermostats page. For each primary
        /// thermostat x, the row holds selects named "mode:x", "fanmode:x", "coolsp:x" and
        /// "heatsp:x" plus a "savethermo_x" button, which UpdateThermostats reads back.
        /// </summary>
        private string GenerateThermostatPage(NameValueCollection data)
        {
            StringBuilder stb = new StringBuilder();
            isy_logger.TraceEnter();
            try
            {
                stb.Append(DivStart("ThermostatCTL", ""));
                stb.Append(FormStart("ThermostatForm", ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_thermostats", "post", ""));
                // Nine columns, matching the nine header labels and the nine cells filled per row.
                stb.Append("<table width='1000' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr><td colspan='9' style='background-color: #cdcdcd; text-align: left'>ISYInsteon Thermostat Status/Control</td></tr>");
                stb.Append(ThermostatRow(true, new string[] { "Thermostat", "Operating Mode", "Fan Mode", "Temperature", "Humidity", "Cool Setpoint", "Heat Setpoint", "System Status", "" }));
                for (int x = 0; x < HSPI.ThermostatCount(); x++)
                {
                    Dictionary<string, string> thermo_dict = HSPI.ThermostatStatus(x);
                    if (thermo_dict["primary"] == "true")
                    {
                        string[] tbl_row = new string[9];
                        tbl_row[0] = thermo_dict["name"];
                        // Keys are the values posted back as the mode; for example, choosing
                        // "Cool" posts "2".
                        Dictionary<string, string> opmodes = new Dictionary<string, string>();
                        opmodes.Add("0", "Off");
                        opmodes.Add("1", "Heat");
                        opmodes.Add("2", "Cool");
                        opmodes.Add("3", "Auto");
                        opmodes.Add("4", "Fan On");
                        opmodes.Add("5", "Prgm Auto");
                        opmodes.Add("6", "Prgm Heat");
                        opmodes.Add("7", "Prgm Cool");
                        tbl_row[1] = MakeSelectionList("mode:" + x.ToString(), opmodes, thermo_dict["mode"]);
                        // The dictionary is cleared and reused for the fan list and then the
                        // setpoint list.
                        opmodes.Clear();

                        // These two keys are what the fanmode select posts.
                        opmodes.Add("8", "Auto");
                        opmodes.Add("7", "On");

                        tbl_row[2] = MakeSelectionList("fanmode:" + x.ToString(), opmodes, thermo_dict["fan"]);
                        tbl_row[3] = thermo_dict["temp"];
                        tbl_row[4] = thermo_dict["humidity"];
                        opmodes.Clear();
                        // A units string containing "F" gives 50 to 95 degrees (46 options);
                        // otherwise 9 to 45 (37 options).
                        if (thermo_dict["units"].Contains("F"))
                        {
                            for (int temp = 50; temp <= 95; temp++)
                            {
                                opmodes.Add(temp.ToString(), temp.ToString() + "&deg;");
                            }
                        }
                        else
                        {
                            for (int temp = 9; temp <= 45; temp++)
                            {
                                opmodes.Add(temp.ToString(), temp.ToString() + "&deg;");
                            }
                        }
                        // One list serves both setpoints, so cool and heat offer the same range.
                        tbl_row[5] = MakeSelectionList("coolsp:" + x.ToString(), opmodes, thermo_dict["coolsetpoint"]);
                        tbl_row[6] = MakeSelectionList("heatsp:" + x.ToString(), opmodes, thermo_dict["heatsetpoint"]);
                        tbl_row[7] = thermo_dict["state"];

                        // The button id carries the row index, which UpdateThermostats finds by
                        // its "savethermo_" prefix.
                        jqButton buttSave = new jqButton("savethermo_" + x.ToString(), "Save", ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_thermostats", true);
                        tbl_row[8] = buttSave.Build();

                        stb.Append(ThermostatRow(false, tbl_row));
                    }
                }
                stb.Append("</table>");
                stb.Append(FormEnd());
                stb.Append(DivStart("errormessage", "class='errormessage'"));
                stb.Append(DivEnd());
                stb.Append(DivEnd());
                isy_logger.TraceLeave();
                return stb.ToString();
            }
            catch (Exception ex)
            {
                isy_logger.Error("Error generating thermostat page: " + ex.Message);
                isy_logger.TraceLeave();
                return "";
            } 
        }

        /// <summary>
        /// Builds the built-in log table, walking logger entries from EventLogCount down to 0. Each
        /// entry's three strings fill the Date/Time, Message and Source columns.
        /// </summary>
        private string GenerateLogPage(NameValueCollection data)
        {
            StringBuilder stb = new StringBuilder();
            string[] row;
            bool even = true;

            isy_logger.TraceEnter();

            try
            {
                stb.Append(DivStart("pluginpage", ""));
                stb.Append(DivStart("errormessage", "class='errormessage'"));
                stb.Append(DivEnd());
                stb.Append("<table width='1000' cellpadding='0' cellspacing='0' style='border-right: black thin solid; border-top: black thin solid; border-left: black thin solid; border-bottom: black thin solid;'>");
                stb.Append("<tr>");
                stb.Append("<td style='background-color: #cdcdcd; text-align: center; font-weight: bold'>Date/Time</td>");
                stb.Append("<td style='background-color: #cdcdcd; text-align: center; font-weight: bold'>Message</td>");
                stb.Append("<td style='background-color: #cdcdcd; text-align: center; font-weight: bold'>Source</td>");
                stb.Append("</tr>");
                stb.Append("<tbody style='outline: thin sold blue'>");
                for (int x = isy_logger.EventLogCount ; x >= 0; x--)
                {
                    row = isy_logger.GetEvent(x);
                    // The flag flips every row, so rows alternate between two grey shades.
                    string style = ((even) ? (" style='background-color: #f4f4f4'") : (" style='background-color: #e0e0e0'"));
                    even = !even; // alternate style
                    stb.Append("<tr>");
                    stb.Append("<td" + style + ">" + row[0] + "</td>");
                    stb.Append("<td" + style + ">" + row[1] + "</td>");
                    stb.Append("<td" + style + ">" + row[2] + "</td>");
                    stb.Append("</tr>");

                }
                stb.Append("</tbody>");

                stb.Append("</table>");
                stb.Append(DivEnd());

                isy_logger.TraceLeave();
                return stb.ToString();
            }
            catch (Exception ex)
            {
                isy_logger.Error("Error generating thermostat page: " + ex.Message);
                isy_logger.TraceLeave();
                return "";
            }
        }

        /// <summary>
        /// Builds a select whose option values are the dictionary keys; an option is marked when
        /// its display text occurs anywhere in sel, for example sel "Cool" marks the "Cool" option.
        /// </summary>
        private string MakeSelectionList(string name, Dictionary<string, string> list, string sel)
        {
            string selector = "";

            selector = "<select name='" + name + "'>";

            foreach (var item in list)
            {
                selector += "<option value='" + item.Key + "' ";
                if (sel.Contains(item.Value))
                {
                    selector += "' selected='selected'>";
                }
                else
                {
                    selector += ">";
                }
                // The text shown is the dictionary value, while the key is what gets posted.
                selector += item.Value + "</option>";
            }

            selector += "</select>";
            return selector;
        }

        /// <summary>
        /// Builds one thermostat table row with one cell per entry in col_data; header cells are
        /// underlined.
        /// </summary>
        private string ThermostatRow(bool header, string[] col_data)
        {
            string html = header ? "</th>" : "</tr>";

            for (int col = 0; col < col_data.Length; col++)
            {
                if (header)
                    html += "<td><u>" + col_data[col] + "</u></td>";
                else
                    html += "<td>" + col_data[col] + "</td>";
            }

            html += header ? "</th>" : "</tr>";

            return html;
        }

        /// <summary>
        /// Checkbox row; the box is checked only when value is exactly "true", and it posts "true"
        /// when checked and nothing when not, which is why the handlers reset flags before applying
        /// posts.
        /// </summary>
        private string CheckTableRow(string label, string id, string value, bool odd)
        {
            string html = "<tr>";
            html += "<td class='tablecellodd' align='left'  colspan='1' >";
            html += label + "</td>\n";
            html += "<td class='tablecellodd' colspan='1'>";
            if (value == "true")
                html += "<input type=checkbox name='" + id + "' value='true' checked></input>\n";
            else
                html += "<input type=checkbox name='" + id + "' value='true'></input>\n";

            html += "</td>\n</tr>\n";

            return html;
        }

        /// <summary>
        /// Same row with an onClick that calls the named script function with the checkbox; the
        /// Tracing row uses it to show or hide the trace list.
        /// </summary>
        private string CheckTableRow(string label, string id, string value, bool odd, string onclick)
        {
            string html = "<tr>";
            html += "<td class='tablecellodd' align='left'  colspan='1' >";
            html += label + "</td>\n";
            html += "<td class='tablecellodd' colspan='1'>";
            if (value == "true")
                html += "<input type=checkbox name='" + id + "' onClick='" + onclick + "(this)' value='true' checked></input>\n";
            else
                html += "<input type=checkbox name='" + id + "' onClick='" + onclick + "(this)' value='true'></input>\n";

            html += "</td>\n</tr>\n";

            return html;
        }

        /// <summary>
        /// Select row whose option values are array indexes as text; the option whose index equals
        /// value is preselected, so a stored "1" shows options[1].
        /// </summary>
        private string SelectTableRow(string label, string id, string value, string[] options, string id2, string value2)
        {
            string html = "<tr>";
            html += "<td class='tablecellodd' align='left'  colspan='1' >";
            html += label + "</td>\n";
            html += "<td class='tablecellodd' colspan='1'>";
            html += "<select name='" + id + "'>";

            for (int x = 0; x < options.Length; x++)
            {
                html += "<option value='" + x.ToString() + "' ";
                if (x.ToString() == value)
                    html += "selected='selected'";

                html += ">" + options[x] + "</option>";
            }
            html += "</select>";
            // A text box is added only when id2 is non-empty; the location rows use it for the
            // user-defined room and floor.
            if (id2 != "")
                html += "<input id='" + id2 + "' type='text' size='15' name='" + id2 + "' value='" + value2 + "' />";

            html += "</td>\n</tr>\n";
            return html;
        }

        /// <summary>
        /// Returns client-side script that sorts the rows of table "newdevlist" by column n.
        /// Clicking the same column again flips the direction, and the arrow is written into the
        /// span "col"+n. Text cells are compared case-insensitively, and checkbox cells by checked
        /// state.
        /// </summary>
        private string sorttable_js()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<script language='JavaScript'>\n");

            // lastSorted and dir are page globals, so they persist between clicks.
            builder.Append("var lastSorted = -1;\n");
            builder.Append("var dir = '';\n");

            builder.Append("function sorttable(n) {\n");
            builder.Append("var table, rows, switching, i, x, y, shouldSwitch, switchcount = 0;\n");
            builder.Append("var head = 'col' + n;\n");
            builder.Append("var th = document.getElementById(head);\n");
            // A repeat click toggles the direction; a new column starts ascending and clears the
            // old column's arrow.
            builder.Append("if (n == lastSorted) {\n");
            builder.Append("  dir = (dir == 'desc') ? 'asc' : 'desc';\n");
            builder.Append("  th.innerHTML = ' &#9660;';\n");
            builder.Append("} else {\n");
            builder.Append("  dir = 'asc';\n");
            builder.Append("  th.innerHTML = ' &#9650;';\n");
            builder.Append("  if (lastSorted != -1) {\n");
            builder.Append("    head = 'col' + lastSorted;\n");
            builder.Append("    var th = document.getElementById(head);\n");
            builder.Append("    th.innerHTML = ' ';\n");
            builder.Append("  }\n");
            builder.Append("  lastSorted = n;\n");
            builder.Append("}\n");
            builder.Append("table = document.getElementById(\"newdevlist\");\n");
            builder.Append("switching = true;\n");
            builder.Append("rows = table.rows;\n");
            // The last index is left out because each step compares row i with row i + 1.
            builder.Append("var rowln = rows.length - 1;\n");
            builder.Append("while (switching) {\n");
            builder.Append("  switching = false;\n");
            builder.Append("  rows = table.rows;\n");
            // Row 0 is the header row, so comparison starts at row 1.
            builder.Append("  for(i = 1; i < rowln; i++) {\n");
            builder.Append("    shouldSwtch = false;\n");
            builder.Append("    x = rows[i].getElementsByTagName(\"TD\")[n].firstChild;\n");
            builder.Append("    y = rows[i + 1].getElementsByTagName(\"TD\")[n].firstChild;\n");
            builder.Append("    if (dir == \"asc\") {\n");
            // nodeType 1 means the cell's first child is an element, the checkbox; anything else
            // is treated as text.
            builder.Append("      if (x.nodeType != 1) {\n");
            builder.Append("        if (x.nodeValue.toLowerCase() > y.nodeValue.toLowerCase()) {\n");
            // One swap ends the pass, and the while loop starts a new pass from the top, repeating
            // until a full pass makes no swap.
            builder.Append("          rows[i].parentNode.insertBefore(rows[i + 1], rows[i]);\n");
            builder.Append("          switchcount++;\n");
            builder.Append("          switching = true;\n");
            builder.Append("          break;\n");
            builder.Append("        }\n");
            builder.Append("      } else {\n");
            builder.Append("        if (x.checked && (x.checked != y.checked)) {\n");
            builder.Append("          rows[i].parentNode.insertBefore(rows[i + 1], rows[i]);\n");
            builder.Append("          switchcount++;\n");
            builder.Append("          switching = true;\n");
            builder.Append("          break;\n");
            builder.Append("        }\n");
            builder.Append("      }\n");
            builder.Append("    } else if (dir == \"desc\") {\n");
            builder.Append("      if (x.nodeType != 1) {\n");
            builder.Append("        if (x.nodeValue.toLowerCase() < y.nodeValue.toLowerCase()) {\n");
            builder.Append("          rows[i].parentNode.insertBefore(rows[i + 1], rows[i]);\n");
            builder.Append("          switchcount++;\n");
            builder.Append("          switching = true;\n");
            builder.Append("          break;\n");
            builder.Append("        }\n");
            builder.Append("      } else {\n");
            builder.Append("        if (!x.checked && (x.checked != y.checked)) {\n");
            builder.Append("          rows[i].parentNode.insertBefore(rows[i + 1], rows[i]);\n");
            builder.Append("          switchcount++;\n");
            builder.Append("          switching = true;\n");
            builder.Append("          break;\n");
            builder.Append("        }\n");
            builder.Append("      }\n");
            builder.Append("    }\n");
            builder.Append("  }\n");
            builder.Append("\n");
            // If an ascending run made no swaps at all, the rows were already ascending, so the
            // direction flips to descending and the loop runs again.
            builder.Append("  if (switchcount == 0 && dir == \"asc\") {\n");
            builder.Append("    dir = \"desc\";\n");
            builder.Append("    switching = true;\n");
            builder.Append("  }\n");
            builder.Append("}\n");
            builder.Append("}\n");

            builder.Append("</script>\n");

            return builder.ToString();
        }

        /// <summary>
        /// Builds the Device Filters content: an intro table with a hide-all box and a
        /// "save_hidden" button, then one row per node from ISYInsteon.NodeList. Rows are sorted on
        /// the server by the saved SortBy field and can be re-sorted in the browser by clicking a
        /// header. The output is used both when the config page is built and when a sort post
        /// refreshes the "device_list" div.
        /// </summary>
        private string DeviceFilterDiv(string page_name)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;

            Dictionary<string, string> options;

            StringBuilder html = new StringBuilder();

            options = cfg.GetOptions();

            html.Append("<table id='devlist' cellspacing='0' width='1000px' >\n");
            html.Append("<tr><td class='tableheader'  colspan='8' >ISY Insteon Plug-in Hide Selected Devices</td></tr>\n");
            html.Append("<tr><td colspan='8'>Devices marked hidden will prevent the plug-in from creating a corestponding HomeSeer device.</td></tr>\n");
            html.Append("<tr><td colspan='8'>Devices marked locked will prevent the plug-in from reseting the device name to match the name set in the ISY.</td></tr>\n");
            html.Append("<tr><td colspan='2' >");
            // Calls hide_all, defined by GenerateConfigPage, which affects only the deviceID
            // boxes.
            html.Append("<input type=checkbox onClick='hide_all(this)' />Hide all devices<br />");
            html.Append("</td><td colspan='6' align='right' >");
            // This button's id is what routes the post to UpdateDeviceList.
            jqButton saveButton = new jqButton("save_hidden", "Save Selections", page_name, true);
            html.Append(saveButton.Build());
            html.Append("</td></tr>\n");
            html.Append("</table>\n");

            ArrayList nodeList = ISYInsteon.NodeList(); // [0] = name, [1] = parent, [2] = folder, [3] = location, [4] = ID, [5] = type, [6] hidden, [7] = locked

            // curSort is set from SortBy below and stays 0 if that text is not a number; the
            // displayOrder array after it maps each display column to a node field, so column 0
            // shows node[6] as a checkbox and column 5 shows node[4].
            int curSort = 0;
            /* sort order we want displayed in wen page */
            int[] displayOrder = { 6, 0, 1, 2, 3, 4, 5, 7 }; // hidden, name, parent, folder, location, id, type, locked

            string[] headers; // to display to user
            string[] callbacks; // to callback to sort.

            headers = new string[8];
            callbacks = new string[8];

            headers[6] = "Hide"; // [6] = hidden
            callbacks[6] = "sort_by_6";

            headers[0] = "Name"; // [0] = name
            callbacks[0] = "sort_by_0";

            headers[1] = "Parent"; // [1] = parent
            callbacks[1] = "sort_by_1";

            headers[2] = "Folder"; // [2] = folder
            callbacks[2] = "sort_by_2";

            headers[3] = "Location"; // [3] = location
            callbacks[3] = "sort_by_3";

            headers[4] = "ID"; // [4] = ID
            callbacks[4] = "sort_by_4";

            headers[5] = "Type"; // [5] = type
            callbacks[5] = "sort_by_5";

            headers[7] = "Lock"; // [7] = lock
            callbacks[7] = "sort_by_7";

            // SortBy is the node field index handed to name_compare.
            int.TryParse(options["SortBy"], out curSort); // field to sort on.

            html.Append("<table id='newdevlist' border-collapse='collapse' cellspacing='0' width='1000px' border='1px solid black' >\n");

            // The script is written into the table markup itself, and it finds the table by its
            // id.
            html.Append(sorttable_js());
            
            html.Append("<tr style='background-color:#f2f2f2;'>\n");
            
            // sorttable takes the display column, so sorttable(0) sorts the Hide column and
            // sorttable(5) the ID column.
            html.Append("<th onclick=\"sorttable(0)\" style=\"cursor:pointer; text-align:left;\">Hide<span id=col0></span></th>\n");
            html.Append("<th onclick=\"sorttable(1)\" style=\"cursor:pointer; text-align:left;\">Name<span id=col1></span></th>\n");
            html.Append("<th onclick=\"sorttable(2)\" style=\"cursor:pointer; text-align:left;\">Parent<span id=col2></span></th>\n");
            html.Append("<th onclick=\"sorttable(3)\" style=\"cursor:pointer; text-align:left;\">Folder<span id=col3></span></th>\n");
            html.Append("<th onclick=\"sorttable(4)\" style=\"cursor:pointer; text-align:left;\">Location<span id=col4></span></th>\n");
            html.Append("<th onclick=\"sorttable(5)\" style=\"cursor:pointer; text-align:left;\">ID/Address<span id=col5></span></th>\n");
            html.Append("<th onclick=\"sorttable(6)\" style=\"cursor:pointer; text-align:left;\">Type<span id=col6></span></th>\n");
            html.Append("<th onclick=\"sorttable(7)\" style=\"cursor:pointer; text-align:left;\">Lock<span id=col7></span></th>\n");
            
            html.Append("</tr>\n");

            // Sorting happens once here, before any row is written.
            nodeList.Sort(new name_compare(curSort)); // sort the list based on user selection.
            
            foreach (string[] node in nodeList)
            {
                html.Append("<tr>");

                for (int field = 0; field < 8; field++)
                {    
                    html.Append("<td align='left' colspan='1'>");
                    // The hide box posts node[4] as deviceID; it is drawn checked when node[6] is
                    // not "True" (any case), and UpdateDeviceList maps each posted ID to true.
                    if (displayOrder[field] == 6)
                    { // 6, 0, 1, 2, 3, 4, 5, 7 hidden, name, parent, folder, location, id, type, locked
                        if(node[6].Equals("True", StringComparison.CurrentCultureIgnoreCase)) {
                            html.Append("<input type=checkbox name='deviceID' value='" + node[4] + "'/>");
                        } else {
                            html.Append("<input type=checkbox name='deviceID' value='" + node[4] + "' checked='yes'/>");
                        }
                    } else if(displayOrder[field] == 7) {
                        // The lock box posts node[4] as deviceLOCKED and is checked when node[7]
                        // is "True" in any case.
                        if(node[7].Equals("True", StringComparison.CurrentCultureIgnoreCase)) {
                            html.Append("<input type=checkbox name='deviceLOCKED' value='"+node[4]+"' checked='yes'/>");
                        } else {
                            html.Append("<input type=checkbox name='deviceLOCKED' value='"+node[4]+"'/>");
                        }
                    } else {
                        // A non-breaking space follows every text field, so each cell has a text
                        // node as first child, which sorttable reads.
                        html.Append(node[displayOrder[field]] + "&nbsp;");
                    }
                    html.Append("</td>");
                }
                html.Append("</tr>\n");
            }
            html.Append("</table>\n");

            return html.ToString();
        }

        /// <summary>
        /// Builds the config page as four jqTabs tabs: Options, Status Message Filters, Device
        /// Filters and Logging/Debugging/Tracing. Each tab holds its own form that posts to the
        /// _config page, and its save button id selects the handler in ISYInsteonPostBackProc. A
        /// new StringBuilder is started for each tab's content.
        /// </summary>
        private string GenerateConfigPage(NameValueCollection data)
        {
            ISYInsteonConfig cfg = ISYInsteonConfig.Instance;
            Dictionary<string, string> options;
            Dictionary<isy.EventTypes, bool> filters;
            StringBuilder stb = new StringBuilder();

            // The stored Location and Location2 values are indexes into this array.
            string [] LocationOptions = {
                                     "Do Not Set", 
                                     "Folder",
                                     "Parent Folder",
                                     "Parse from Name",
                                     "User Defined"
                                 };

            // Order matters: the stored LogLevel is an index that UpdateLogging casts to
            // LOG_LEVELS.
            string[] LogLevels = {
                                    "None",
                                    "Errors",
                                    "Warnings",
                                    "Status",
                                    "Notices",
                                    "Debug"
                                };
            // Indexes 0, 1 and 2 match the LogOutput branches in UpdateLogging.
            string[] LogOutputs = {
                                    "HomeSeer Log",
                                    "Debug Console",
                                    "Built-in"
                                };

            string page_name = ISYInsteon.IFACE_NAME + ISYInsteon.INSTANCE_NAME + "_config";

            jqButton buttSave;

            jqTabs tabs = new jqTabs("ISYInsteonConfiguration", page_name);
            options = cfg.GetOptions();

            try
            {
                Tab tab1 = new Tab();

                tab1.tabTitle = "Options";

                stb.Append(FormStart("OptionForm", page_name, "post", ""));
                stb.Append("<table cellspacing='0' width='1000px' >\n");
                stb.Append("<tr ><td class='tableheader'  colspan='2' >ISY Insteon Plug-in Configuration Options</td></tr>\n");

                // Field ids equal option keys, which is how UpdateOptions writes each value back
                // under the same name.
                stb.Append(InputTableRow("ISY IP Address", "IPAddress", options["IPAddress"], 25, false));
                stb.Append(InputTableRow("ISY Username", "Username", options["Username"], 25, false));
                stb.Append(InputTableRow("ISY Password", "Password", options["Password"], 25, true));
                // These two checkboxes are the ones UpdateOptions pre-sets to false.
                stb.Append(CheckTableRow("Automatically add new devices to HomeSeer", "AutoAdd", options["AutoAdd"], false));
                stb.Append(CheckTableRow("Display Insteon Type Descriptions", "LongNames", options["LongNames"], true));
                // Field length 1, so the delimiter is a single character.
                stb.Append(InputTableRow("Split Room/Name from ISY name using character", "LocationDelimiter", options["LocationDelimiter"], 1, false));
                stb.Append(SelectTableRow("Set HomeSeer Room to", "Location", options["Location"], LocationOptions, "UserLocation", options["UserLocation"]));
                stb.Append(SelectTableRow("Set HomeSeer Floor to", "Location2", options["Location2"], LocationOptions, "UserLocation2", options["UserLocation2"]));
                stb.Append("<tr><td class='tablecellodd' align='right'  colspan='2' >");
                buttSave = new jqButton("save_options", "Save Options", page_name, true);
                stb.Append(buttSave.Build());
                stb.Append("</td></tr>");
                stb.Append("</table>\n");
                stb.Append(FormEnd());

                tab1.tabContent = stb.ToString();
                tabs.tabs.Add(tab1);

                filters = cfg.GetMessageFilters();

                stb = new StringBuilder();

                Tab tab2 = new Tab();

                tab2.tabTitle = "Status Message Filters";

                stb.Append(FormStart("FilterForm", page_name, "post", ""));
                stb.Append("<table cellspacing='0' width='1000px' >\n");
                stb.Append("<tr ><td class='tableheader'  colspan='2' >ISY Insteon Plug-in Status Message Filters</td></tr>\n");

                stb.Append("<tr><td class='tablecellodd' align='left'  colspan='2' >");

                stb.Append("<table border=0 cellspacing=0><tr>");
                // One checkbox per event type, named "ID-" plus the enum's integer and posting "1"
                // when checked; a new row starts whenever the integer is a multiple of 5.
                for (isy.EventTypes evt = isy.EventTypes.NONE; evt <= isy.EventTypes.LAST; evt++)
                {
                    int i = (int)evt;
                    if (i % 5 == 0)
                        stb.Append("</tr><tr>");
                    stb.Append("<td style=white-space:nowrap><input type=checkbox name=\"ID-" + i.ToString() + "\" value=\"1\"");
                    // ContainsKey guards against a saved map that lacks some event type.
                    if (filters.ContainsKey(evt) && filters[evt])
                        stb.Append(" checked=\"yes\"");
                    stb.Append("></input> " + isy.EventMessageName(evt) + "</td>");
                }

                stb.Append("</tr></table>\n");

                stb.Append("</td></tr>");
                stb.Append("<tr><td class='tablecellodd' align='right'  colspan='2' >");
                buttSave = new jqButton("save_filters", "Save Filters", page_name, true);
                stb.Append(buttSave.Build());
                stb.Append("</td></tr>");
                stb.Append("</table>\n");
                stb.Append(FormEnd());

                tab2.tabContent = stb.ToString();
                tabs.tabs.Add(tab2);

                tabs.postOnTabClick = true;

                stb = new StringBuilder();
                Tab tab3 = new Tab();
                tab3.tabTitle = "Device Filters";
                // hide_all copies the state of the master box to every deviceID checkbox; the lock
                // boxes are left alone.
                stb.Append("<script language='JavaScript'>\nfunction hide_all(source) {\nvar checkboxes = document.getElementsByName('deviceID');\nfor (var i = 0; i < checkboxes.length; i++)\n    checkboxes[i].checked = source.checked;\n}\n</script>\n");
                stb.Append(FormStart("DeviceForm", page_name, "post", ""));
                // This id is the target that ISYInsteonPostBackProc refreshes after a sort post.
                stb.Append("<div id=\"device_list\">\n");
                stb.Append(DeviceFilterDiv(page_name));
                stb.Append("</div>\n");
                stb.Append(FormEnd());
                tab3.tabContent = stb.ToString();
                tabs.tabs.Add(tab3);

                stb = new StringBuilder();

                Tab tab4 = new Tab();

                tab4.tabTitle = "Logging/Debugging/Tracing";

                // toggle_all sets every traceList box to the master box's state; toggle_f_list
                // shows or hides the x_trace table and is wired to the Tracing checkbox.
                stb.Append("<script language='JavaScript'>\nfunction toggle_all(source) {\ncheckboxes = document.getElementsByName('traceList');\nfor (var i = 0; i < checkboxes.length; i++)\n    checkboxes[i].checked = source.checked;\n}\nfunction toggle_f_list(id) {\nvar e = document.getElementById('x_trace');\nif (e.style.display == 'block')\ne.style.display = 'none';\nelse\ne.style.display = 'block';\n}\n</script>\n");
                stb.Append(FormStart("TraceForm", page_name, "post", ""));
                stb.Append("<table cellspacing='0' width='1000px' >\n");
                stb.Append("<tr ><td class='tableheader'  colspan='2' >ISY Insteon Plug-in Debug/Trace Options</td></tr>\n");
                stb.Append(CheckTableRow("Enable ISY Insteon Plug-in Logging", "Logging", options["Logging"], false));
                stb.Append(SelectTableRow("ISY Insteon Plug-in Logging Level", "LogLevel", options["LogLevel"], LogLevels, "", ""));
                stb.Append(SelectTableRow("ISY Insteon Plug-in Logging Style", "LogOutput", options["LogOutput"], LogOutputs, "", ""));
                stb.Append(CheckTableRow("Enable Hi Resolution Status Logging", "HiResLogging", options["HiResLogging"], false));
                // The five-argument overload attaches toggle_f_list, so checking Tracing reveals
                // the function list without a post.
                stb.Append(CheckTableRow("Enable Tracing / Function Debug", "Tracing", options["Tracing"], false, "toggle_f_list"));
                stb.Append(CheckTableRow("Enable Profiling (requires tracing)", "Profiling", options["Profiling"], false));
                stb.Append("<tr><td colspan='2' align='right'>");
                buttSave = new jqButton("save_functions", "Save Log/Debug Configuration", page_name, true);
                stb.Append(buttSave.Build());
                stb.Append("</td></tr>");
                stb.Append("<tr><td colspan='2'><hr></td></tr>\n");

                stb.Append("<tr><td class='tablecellodd' align='left'  colspan='2' >");
                // if tracing checkbox checked on page then display since the form was sent while this checkbox checked.
                if (options["Tracing"] == "true")
                    stb.Append("<table id='x_trace' style='display: block' border=0 cellspacing=0>");
                else // otherwise hide the table as it should not be displayed since the select all checkbox was not checked and on post.
                    stb.Append("<table id='x_trace' style='display: none' border=0 cellspacing=0>");

                stb.Append("<tr>");
                stb.Append("<td colspan=4><input type=checkbox onClick='toggle_all(this)' /><u>Select all</u></td>");
                stb.Append("</tr>");

                stb.Append("<tr>");
                foreach (string key in isy_logger.FunctionList.Keys)
                {
                    // Row breaks follow each function's Index in the logger, not its position in
                    // this loop.
                    int i = isy_logger.FunctionList[key].Index;

                    if (i % 5 == 0)
                        stb.Append("</tr><tr>");

                    // Every box shares the name traceList, so checked functions post as one
                    // comma-joined value that UpdateLogging splits.
                    stb.Append("<td style=white-space:nowrap><input type=checkbox name=\"traceList\" value=\"" + key + "\"");

                    if (isy_logger.FunctionList[key].Enabled)
                        stb.Append(" checked=\"yes\"");

                    stb.Append("></input> " + key + "</td>");
                }
                stb.Append("</tr>");

                stb.Append("<tr><td align='right'  colspan='5' >");

                // A second button inside the same form, handled like "save_functions".
                buttSave = new jqButton("save_functions_1", "Save Log/Debug Configuration", page_name, true);

                stb.Append(buttSave.Build());
                stb.Append("</td></tr>");
                stb.Append("</table>\n"); // end debug traceFunctions table
                stb.Append("</td></tr>"); // end debug traceFunctions tablecell
                stb.Append("</table>\n"); // end debug tracefunctions form / table
                stb.Append(FormEnd());

                tab4.tabContent = stb.ToString();

                tabs.tabs.Add(tab4);

                tabs.postOnTabClick = true;
                // The default tab is matched by title, so it must equal tab1's tabTitle.
                tabs.defaultTab = "Options";

                stb = new StringBuilder();

                // need to be able to post messages to the user after a user changes an option.
                stb.Append(DivStart("errormessage", "class='errormessage'"));
                stb.Append(DivEnd());

                // Only the tabs' built markup is returned; each tab carries its own form and save
                // button.
                return tabs.Build();
            }
            catch (Exception ex)
            {
                isy_logger.Error("Error generating config page: " + ex.Message);
                return "";
            } 
        }

        /// <summary>
        /// Makes one four-string row per traced function: name, total milliseconds with five
        /// decimals, call count, and average seconds per call. For example, 2.5 s over 10 calls
        /// gives "2500.00000", "10" and "0.25".
        /// </summary>
        private static ArrayList ProfileList()
        {
            ArrayList functions = new ArrayList();

            string[] f;

            foreach (string name in isy_logger.FunctionList.Keys)
            {
                f = new string[4];
                f[0] = name;
                // The total is turned into text here, so any later ordering of this column works
                // on strings.
                f[1] = isy_logger.FunctionList[name].TimeInFunction.TotalMilliseconds.ToString("0.00000");
                f[2] = isy_logger.FunctionList[name].Count.ToString();
                f[3] = (isy_logger.FunctionList[name].TimeInFunction.TotalSeconds  / isy_logger.FunctionList[name].Count).ToString();
                functions.Add(f);
            }
            return functions;
        }
    }
}
