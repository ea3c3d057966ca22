/*
 * Loads the controller's configuration into the shared device list `isy_node`, and reads and edits
 * that list. The list is guarded by the `nodelist_in_use` mutex, and every add or removal here is
 * wrapped in it except in `CreateDummyNodes`. `InitialGetNodes` rebuilds the list from the node
 * configuration: folders first, then devices, then scenes, so that folder names can be resolved as
 * each entry is built. `GetModulesConfig` appends pseudo-nodes for installed modules. `parse_desc`
 * pulls service URLs and model details out of the description document into fields. When
 * `node_subscribers` is set, it is raised after each device or scene is added in `InitialGetNodes`
 * and after `SetID` updates a node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace ISYCommon
{
    internal sealed partial class isy
    {
        // =====================================================================
        // +++++++++++++++++++++++++++++ E N G I N E +++++++++++++++++++++++++++
        // =====================================================================


        // =====================================================================
        //     G E T
        // =====================================================================

        internal node[] GetThermostatNodes( )
        {
            // Makes two passes over the list under one mutex hold, first to count the primary
            // thermostats and then to fill an array of exactly that size. The caller gets an empty
            // array, never null, when there are none.
            int i;
            node[] nodelist = new node[0];
            node n;
            int count = 0;

            // The mutex is held through both passes so the count and the fill see the same list
            // contents; otherwise the second pass could write past the array sized by the first.
            nodelist_in_use.WaitOne( );

            // A node counts only if it is both in the climate category and flagged primary;
            // secondary climate entries are skipped in both passes.
            for( i=0; i< isy_node.Count; i++)
            {
                n = (node)isy_node[i];

                if (n.Category == node.insteon_type_t.TYPE_CLIMATE)
                {
                    if (n.Thermostat.Primary)
                    {
                        count++;
                    }
                }
            }

            if (count > 0)
            {
                nodelist = new node[count];
                // Reset so the same variable serves as the write index in the second pass.
                count = 0;

                for (i = 0; i < isy_node.Count; i++)
                {
                    n = (node)isy_node[i];

                    if (n.Category == node.insteon_type_t.TYPE_CLIMATE)
                    {
                        if (n.Thermostat.Primary)
                        {
                            nodelist[count++] = n;
                        }
                    }
                }
            }
            else
            {
                // With no matches, `nodelist` is still the zero-length array created at the top,
                // so the caller gets an empty result rather than null.
                isy_logger.WriteEntry(DEBUG1, "GetThermostatNodes: No matching nodes of type Thermostat found.");
            }

            // The sort below runs after release because it only touches the local array, not the
            // shared list.
            nodelist_in_use.ReleaseMutex( );

            // sort list before returning

            Array.Sort(nodelist);

            // `Array.Sort` orders the nodes by their own comparison, so `node` must support
            // comparison or the sort throws.
            return nodelist;
        }

        internal void SetID(node the_node, int id, int cap)
        {
            // Looks up the node by address only, so any node with a matching `Address` is updated,
            // even if it is a different instance from `the_node`. The loop stops at the first
            // match.
            nodelist_in_use.WaitOne( );

            node n;

            for(int i=0; i < isy_node.Count; i++ )
            {
                n = (node)isy_node[i];

                if (n.Address == the_node.Address)
                {
                    // Arguments are passed as `(cap, id)`, the reverse of this method's own
                    // parameter order.
                    n.SetID(cap, id);
                    // Writes the modified value back into the list slot, so the change is stored
                    // in `isy_node` itself.
                    isy_node[i] = n;
                    // The mutex is released before subscribers are notified, so handlers run
                    // without the list lock held and may take it themselves.
                    nodelist_in_use.ReleaseMutex();

                    if (node_subscribers != null)
                    {
                        node_subscribers(this, new updateEventArgs(n));
                    }
                    return;
                }
            }


            // Reached only when no node has the given address; nothing is changed and no event is
            // raised.
            nodelist_in_use.ReleaseMutex();

        }

        internal void FlushEvents()
        {
            // Hands the flush straight to the event queue; nothing in the node list is touched.
            m_queue.Flush();
        }

        private bool InitializeWS(string ip_address)
        {
            // The address is ignored and success is always reported.
            return true;
        }

        private void InitialGetNodes()
        {
            // `tries` is reused below as the loop index for folders, devices and scenes.
            // `num_nodes` is likewise reassigned at each stage and is only used for checks and
            // logging.
            nodes isy_nodes = null;
            iNode new_node;
            iGroup new_group;
            iFolder new_folder;
            int tries;
            int num_nodes = 0;
            bool retry = true;
            // Maps folder address to folder name. It is filled before any device or scene, so they
            // can resolve their parent folder by address.
            Hashtable folderMap = new Hashtable( );
            // Maps folder address to the name of that folder's own parent folder, so an entry
            // inside a nested folder can record both levels.
            Hashtable parentMap = new Hashtable( );

            // attempt to get node info from ISY

            tries = 0;

            // Retries with an `m_delay` pause between attempts. A warning is logged on every 400th
            // failure, and the method returns on the 4000th, leaving `isy_node` untouched.
            do
            {
                try
                {
                    isy_nodes = GetNodesConfig();
                    retry = false;
                }
                catch (Exception e)
                {
                    // The counter is bumped inside the test, so tries 400, 800, … 4000 log. The
                    // 4000 check sits inside this branch, which is fine because 4000 is a multiple
                    // of 400.
                    if ((tries += 1) % 400 == 0)    // log entry every 400 tries
                    {
                        // tell someone are first...
                        isy_logger.WriteEntry(WARNING, "ISY node configuration query failed: " + e.Message);

                        if (tries == 4000)
                        {
                            // admit defeat finally...
                            isy_logger.WriteEntry(ERROR, "ISY node configuration query failed.");
                            return;
                        }
                    }
                    retry = true;
                    Thread.Sleep(m_delay);
                }
            } while (retry); // retry until it works...

            // A missing device or scene array makes `.Length` throw; each catch below turns that
            // into a warning and contributes zero to the count.
            num_nodes = 0;

            try
            {
                num_nodes += isy_nodes.node.Length;
            }
            catch
            {
                isy_logger.WriteEntry(WARNING, "ISY node configuration query returned an empty device list.");
            }

            try
            {
                num_nodes += isy_nodes.group.Length;
            }
            catch
            {
                isy_logger.WriteEntry(WARNING, "ISY node configuration query returned an empty scene list.");
            }

            // With neither devices nor scenes, the existing list is left as it was rather than
            // cleared.
            if (num_nodes == 0) // chances are protocol is broken
            {
                isy_logger.WriteEntry(ERROR, "ISY node configuration query returned no devices or scenes.");
            }
            else
            {
                // build our internal node list for storage
                nodelist_in_use.WaitOne();
                // The old list is cleared under the mutex before any new entry is added, so
                // readers briefly see an empty list while the rebuild runs.
                isy_node.Clear();
                nodelist_in_use.ReleaseMutex();
                node the_new_guy;

                // Folders are read only when the reported firmware is newer than 2.7.5. With
                // `FirmwareVersion`, that means packed values above 132869, i.e. (2<<16)|(7<<8)|5.
                // Otherwise both folder maps stay empty and no entry gets a folder.
                if (FirmwareVersion( m_configuration.app_version ) > FirmwareVersion("2.7.5"))
                {
                
                try
                {
                    // If the folder array is missing, `.Length` throws and the outer catch logs
                    // that no user folders were sent.
                    num_nodes = isy_nodes.folder.Length;

                    for (tries = 0; tries < isy_nodes.folder.Length; tries++)
                    {
                        try
                        {
                            new_folder = isy_nodes.folder[tries];

                            // `Hashtable.Add` throws on a duplicate address; that folder is then
                            // logged as an enumeration error and skipped, and the first name
                            // stays.
                            folderMap.Add(new_folder.address, new_folder.name);

                            isy_logger.WriteEntry(DEBUG2, "Found " + new_folder.name + "(" + new_folder.address + ")");
                        }
                        catch
                        {
                            isy_logger.WriteEntry(ERROR, "ISY node configuration folder enumeration failed at " + tries);
                        }
                    }

                    // A second pass is needed because a folder's parent can appear later in the
                    // array than the folder itself, so every name must be in `folderMap` before
                    // parents are resolved.
                    for (tries = 0; tries < isy_nodes.folder.Length; tries++)
                    {
                        try
                        {
                            new_folder = isy_nodes.folder[tries];
                            try
                            {
                                // A missing `parent` throws and is silently ignored, so top-level
                                // folders simply get no `parentMap` entry.
                                if (new_folder.parent.Value != "")
                                {
                                    // Stores the parent's name, not its address. If the parent
                                    // address is not in `folderMap`, a null value is stored, which
                                    // later reads treat as "no parent folder".
                                    parentMap.Add(new_folder.address, folderMap[new_folder.parent.Value]);
                                }
                            }
                            catch { }
                        }
                        catch { }
                    }
                }
                catch
                {
                    isy_logger.WriteEntry(NOTICE, "ISY sent no user defined device/scene folders.");
                }
                }

                try
                {
                    num_nodes = isy_nodes.node.Length;

                    isy_logger.WriteEntry(DEBUG2, "Found " + num_nodes + " Nodes in array.");

                    // Each device is built inside its own try, so one malformed entry is logged
                    // and skipped without stopping the rest.
                    for (tries = 0; tries < isy_nodes.node.Length; tries++)
                    {
                        try
                        {

                            new_node = isy_nodes.node[tries];
                            // The factory receives family, type and address, which presumably
                            // choose the node variant. Fields are then copied over one by one,
                            // including `Address` again.
                            the_new_guy = node.NewNode(m_name_parse_delim, new_node.family, new_node.type, new_node.address);
                            the_new_guy.Address = new_node.address;
                            the_new_guy.ZCategory = new_node.deviceType.cat;

                            the_new_guy.Flag = new_node.flag;
                            the_new_guy.Name = new_node.name;
                            the_new_guy.ElkID = new_node.ELK_ID;
                            the_new_guy.Type = new_node.type;
                            the_new_guy.ISYDevice = true;

                            try {
                                // check for device class
                                isy_logger.WriteEntry(DEBUG2, "Device: " + new_node.name + " is class: " + new_node.deviceClass);
                                // A missing or non-numeric `deviceClass` makes the parse throw,
                                // and the catch falls back to `ISY_DEVICE_CLASS.UNKNOWN`.
                                the_new_guy.DeviceClass = (ISY_DEVICE_CLASS)Int32.Parse(new_node.deviceClass);
                            }
                            catch {
                                the_new_guy.DeviceClass = ISY_DEVICE_CLASS.UNKNOWN;
                            }

                            // The optional numeric fields are copied only when their "Specified"
                            // flag says the value was present in the response.
                            if (new_node.wattageSpecified)
                            {
                                the_new_guy.Wattage = new_node.wattage;
                            }
                            if (new_node.dcPeriodSpecified)
                            {
                                the_new_guy.DCPeriod = new_node.dcPeriod;
                            }

                            // Every device, scene and module entry starts with the same
                            // `EnableDefault` setting.
                            the_new_guy.Enabled = EnableDefault;

                            // primary thermostat flag is encoded in address 

                            if (the_new_guy.Category == node.insteon_type_t.TYPE_CLIMATE)
                            {
                                // Only climate nodes whose address ends in "1" are marked primary.
                                // For example, "1A 2B 3C 1" is marked, while "1A 2B 3C 2" is not.
                                if (the_new_guy.Address.EndsWith("1"))
                                {
                                    the_new_guy.Thermostat.Primary = true;
                                }
                            }

                            // Check if this node is in a folder or other parent
                            try
                            {
                                // A device without a `parent` element throws here, and the catch
                                // logs it at DUMP level as having no parent.
                                if (new_node.parent.Value != "")
                                {
                                    // Parent type 3 takes the folder name from `folderMap`. Parent
                                    // type 1 copies the folder placement of an existing node. Any
                                    // other type leaves the folder unset.
                                    if (new_node.parent.type == 3) // it is a folder
                                    {
                                        string folderName = (string)folderMap[new_node.parent.Value];
                                        // A folder address not found in `folderMap` gives null,
                                        // which happens whenever folders were not loaded because
                                        // of older firmware; the node then keeps no folder.
                                        if(folderName != null) {

                                            the_new_guy.Folder = folderName;
                                            isy_logger.WriteEntry(DEBUG2, "NODE " + the_new_guy.Name + " is in " + the_new_guy.Folder);

                                                // `parentMap` is keyed by the folder's address, so
                                                // this records the grandparent folder name when the
                                                // folder itself is nested.
                                                if (parentMap[new_node.parent.Value] != null) {
                                                    the_new_guy.ParentFolder = (string)parentMap[new_node.parent.Value];
                                                }
                                        }
                                    }
                                    else if (new_node.parent.type == 1) // is a normal node
                                    {
                                        // The parent node's folder data is inherited, so a device
                                        // under another device lands in the same folder as that
                                        // device.
                                        node parent = FindNode(new_node.parent.Value);
                                        
                                        // A parent lookup that yields a node with an empty name is
                                        // treated as not found, and the folder fields are left
                                        // unset.
                                        if (parent.Name != "")
                                        {
                                            the_new_guy.Folder = parent.Folder;
                                            the_new_guy.ParentFolder = parent.ParentFolder;
                                            isy_logger.WriteEntry(DEBUG2, "NODE " + the_new_guy.Name + " is in " + the_new_guy.Folder);
                                        }
                                    }
                                }
                            }
                            catch {
                                isy_logger.WriteEntry(DUMP, "Node " + new_node.name + " has no parent.");
                            }

                            // Marked non-empty only after all fields are set, just before the node
                            // is published to the list and subscribers.
                            the_new_guy.Empty = false;

                            // The lock is held only for the add itself, so subscribers notified
                            // below run without it.
                            nodelist_in_use.WaitOne();
                            isy_node.Add(the_new_guy);
                            nodelist_in_use.ReleaseMutex();

                            isy_logger.WriteEntry(DEBUG1, "Added Node " + the_new_guy.Name + " [" + the_new_guy.Address + "]");

                            // call the update event, if any...
                            if (node_subscribers != null)
                            {
                                // Subscribers get the node as it was just added, once per device.
                                node_subscribers(this, new updateEventArgs(the_new_guy));
                            }
                        }
                        catch (Exception e)
                        {
                            isy_logger.WriteEntry(DEBUG1, "Something wrong with node " + tries + " - " + e.Message);
                        }
                    }
                }
                catch
                {
                    isy_logger.WriteEntry(WARNING, "ISY node configuration query internal error.");
                }

                try 
                {
                    num_nodes = isy_nodes.group.Length;

                    isy_logger.WriteEntry(DEBUG2, "Found " + num_nodes + " groups in array.");

                    // Scene entries are not individually wrapped. An exception here ends the whole
                    // scene pass, and the outer catch logs it.
                    for (tries = 0; tries < isy_nodes.group.Length; tries++)
                    {
                        new_group = isy_nodes.group[tries];

                        // A scene is kept only if bit 0x0004 is set and bit 0x0008 is clear. A
                        // flag of 0x0004 is kept, 0x000C is skipped silently, and 0x0000 is
                        // skipped with a warning.
                        if(((new_group.flag & 0x0004) == 0x0004) &&
                           ((new_group.flag& 0x0008 ) == 0x0000 )  )
                        {
                            // Scenes use the plain constructor, not the factory, and get an empty
                            // `Type`, which sets them apart from device entries.
                            the_new_guy = new node(m_name_parse_delim);
                            the_new_guy.Address = new_group.address;
                            the_new_guy.Flag    = new_group.flag;
                            the_new_guy.Name = new_group.name;
                            the_new_guy.Group = new_group.deviceGroup;
                            the_new_guy.ElkID = new_group.ELK_ID;
                            the_new_guy.Type = "";

                            the_new_guy.Enabled = EnableDefault;

                            the_new_guy.ISYDevice = true;

                            // Check if this node is in a folder or other parent
                            try
                            {
                                // A scene without a `parent` element throws here, and the catch
                                // logs it at DUMP level as having no parent.
                                if (new_group.parent.Value != "")
                                {
                                    // Unlike the device path, the parent type is not checked: the
                                    // parent address is looked up only in `folderMap`, and a miss
                                    // leaves `Folder` null.
                                    the_new_guy.Folder = (string)folderMap[new_group.parent.Value];
                                    isy_logger.WriteEntry(DEBUG2, "GROUP " + the_new_guy.Name + " is in " + the_new_guy.Folder);
                                    if (parentMap[new_group.parent.Value] != null)
                                    {
                                        the_new_guy.ParentFolder = (string)parentMap[new_group.parent.Value];
                                    }
                                }
                            }
                            catch
                            {
                                isy_logger.WriteEntry(DUMP, "Group " + new_group.name + " has no parent.");
                            }

                            // Member lookup runs separately for each scene, with its own try
                            // counter, so a slow scene delays all the scenes after it.
                            SceneProfile[] p = null;
                            int profile_tries = 0;

                            // Logs a warning every 400 failed tries and gives up after 4000 tries,
                            // leaving the group with no members. The retry flag is shared with the
                            // node-config loop above, which has already reset it to false.
                            do
                            {
                                try
                                {
                                    p = GetSceneProfiles(new_group.address, "none");
                                    retry = false;
                                }
                                catch (Exception e)
                                {
                                    if ((profile_tries += 1) % 400 == 0)    // log entry every 400 tries
                                    {
                                        isy_logger.WriteEntry(WARNING, "ISY scene profile query failed for group " + new_group.name + ": " + e.Message);

                                        if (profile_tries == 4000)
                                        {
                                            isy_logger.WriteEntry(ERROR, "ISY scene profile query failed for group " + new_group.name + ".");
                                            p = new SceneProfile[0];
                                            retry = false;
                                            break;
                                        }
                                    }
                                    retry = true;
                                    Thread.Sleep(m_delay);
                                }
                            } while (retry);

                            // An empty profile list, whether fetched or the fallback after 4000
                            // failures, leaves the scene with no members, and it is still added.
                            if (p.Length > 0)
                            {
                                foreach (SceneProfile j in p)
                                {
                                    // Each profile entry becomes a member of the scene with its
                                    // two levels cast to int; the member is identified by the
                                    // profile's node address.
                                    the_new_guy.Add(j.node, (int)j.ol, (int)j.rr);
                                }
                            }
                            else
                            {
                                isy_logger.WriteEntry(DEBUG1, "Group " + new_group.name + " has no members.");
                            }

                            the_new_guy.Empty = false;

                            nodelist_in_use.WaitOne();
                            isy_node.Add(the_new_guy);
                            nodelist_in_use.ReleaseMutex();

                            isy_logger.WriteEntry(DEBUG1, "Added Group " + the_new_guy.Name + " [" + the_new_guy.Address + "] " + the_new_guy.Flag);

                            // call the update event, if any...
                            if (node_subscribers != null)
                            {
                                node_subscribers(this, new updateEventArgs(the_new_guy));
                            }
                        }
                        else
                        {
                            // Groups that fail the filter only because bit 0x0008 is set are
                            // skipped without logging; every other rejected group gets a four-line
                            // warning.
                            if ((new_group.flag & 0x0008) != 0x0008) // its not just a Z-Wave group
                            {
                                isy_logger.WriteEntry(WARNING, "Skipping group " + new_group.name + ":");
                                isy_logger.WriteEntry(WARNING, "   flag = " + new_group.flag);
                                isy_logger.WriteEntry(WARNING, "   address = " + new_group.address);
                                isy_logger.WriteEntry(WARNING, "   deviceGroup = " + new_group.deviceGroup);
                            }
                        }
                    }
                }
                catch
                {
                    isy_logger.WriteEntry(WARNING, "ISY group configuration query internal error.");
                }
            }
        }

        private bool IsBusy()
        {
            // Allows up to 5000 polls of `m_delay` each. `tries` ends at -1 only when the flag was
            // still set on the last check.
            int tries = 5000;

            // Without a running subscription the busy flag is never polled; the call just waits
            // two delays and returns.
            if (!m_subscription.Running)
            {
                isy_logger.WriteEntry(DEBUG1, "Busy Check - delay only.");
                Thread.Sleep(m_delay*2);
                return false;
            }

            // The `&&` short-circuits, so `tries` is decremented only while `BusyFlag` is set. If
            // the flag clears on the last poll, `tries` stays at 0 and no timeout is logged.
            while ((BusyFlag) && (tries-- > 0))
            {
                Thread.Sleep(m_delay);
            }

            if (tries < 0)
            {
                isy_logger.WriteEntry(WARNING, "ISY busy timeout waiting for ISY to be idle.");
            }

            // The flag is cleared even after a timeout, so the next call starts out not busy.
            // Every path returns false.
            BusyFlag = false;
            return false;
        }

        private void delete_node( string id )
        {
            // A null list is handled by returning before the mutex is taken.
            if (isy_node == null)
            {
                return;
            }

            nodelist_in_use.WaitOne( );

            for (int i = 0; i < isy_node.Count; i++)
            {
                node n = (node)isy_node[i];

                // Addresses are compared exactly as strings, and only the first matching entry is
                // removed.
                if (n.Address == id)
                {
                    isy_logger.WriteEntry(NOTICE, "Removing device " + id );
                    // The mutex is released before returning so the early exit does not leave the
                    // list locked.
                    isy_node.RemoveAt( i );
                    nodelist_in_use.ReleaseMutex( );
                    return;
                }
            }

            nodelist_in_use.ReleaseMutex( );
        }

        // =====================================================================
        // +++++++++++++++++++++++++++ P R I V A T E +++++++++++++++++++++++++++
        // =====================================================================

        private bool parse_desc(string desc_xml)
        {
            // Parses a UPnP-style description document into version, base URL, model details and
            // service URLs. It returns false only when the document cannot be loaded or has no
            // text.
            XmlDocument doc;
            XmlNodeList nodes;
            string version;
            char[] delim = { '.' };
            bool get_control = false;

            doc = new XmlDocument();

            try
            {
                // `XmlDocument.Load(string)` treats the argument as a file path or URL, not as XML
                // text; any load failure is reported as false without logging.
                doc.Load(desc_xml);
            }
            catch
            {
                return false;
            }

            if (doc.InnerText == "")
            {
                isy_logger.WriteEntry(ERROR, "ISY initialization bad description document - " + desc_xml);
                return false;
            }

            nodes = doc.ChildNodes;

            // A document with at most one top-level child is accepted as true but leaves every
            // field unset.
            if (nodes.Count <= 1)
            {
                return true;
            }

            // The second top-level child is taken as the root element, which assumes an XML
            // declaration comes first. Children are handled in document order.
            foreach (XmlNode child in nodes.Item(1).ChildNodes)
            {
                if (child.Name == "specVersion")
                {
                    // Joins the first two children of `specVersion` with a dot and splits it
                    // again. For example, major "1" and minor "0" give "1.0", so `m_major` is 1
                    // and `m_minor` is 0.
                    version = child.ChildNodes[0].InnerText + "." + child.ChildNodes[1].InnerText;
                    m_major = int.Parse(version.Split(delim)[0]);
                    m_minor = int.Parse(version.Split(delim)[1]);
                }
                else if (child.Name == "URLBase")
                {
                    m_base_url = child.InnerText;
                }
                else if (child.Name == "device")
                {
                    // The configuration and node URLs are built from `m_base_url`, so `URLBase`
                    // must come before `device` in the document or they get an empty or stale
                    // prefix.
                    foreach (XmlNode elm in child.ChildNodes)
                    {
                        if (elm.Name == "__CU")
                        {
                            m_config_url = m_base_url + elm.InnerText;
                        }
                        else if (elm.Name == "__NU")
                        {
                            m_node_cfg_url = m_base_url + elm.InnerText;
                        }
                        else if (elm.Name == "modelDescription")
                        {
                            m_model_description = elm.InnerText;
                        }
                        else if (elm.Name == "modelName")
                        {
                            m_model_name = elm.InnerText;
                        }
                        else if (elm.Name == "modelNumber")
                        {
                            m_model_number = elm.InnerText;
                        }
                        else if (elm.Name == "UDN")
                        {
                            m_udn = elm.InnerText;
                        }
                        else if (elm.Name == "manufacturer")
                        {
                            continue;
                        }
                        else if (elm.Name == "serviceList")
                        {
                            foreach (XmlNode sl in elm.ChildNodes)
                            {
                                if (sl.Name == "service")
                                {
                                    // Reset for every service, so URLs are kept only from a
                                    // service whose own `serviceType` matched.
                                    get_control = false;

                                    foreach (XmlNode service in sl.ChildNodes)
                                    {
                                        if (service.Name == "serviceType")
                                        {
                                            isy_logger.WriteEntry("Checking service type: " + service.InnerText);

                                            // Only a service type containing "Insteon_Lighting"
                                            // supplies the SCPD, control and event URLs.
                                            // `serviceType` must come before those elements inside
                                            // the service, or they are skipped.
                                            if (service.InnerText.Contains(@"Insteon_Lighting"))
                                            {
                                                get_control = true;
                                            }
                                        }
                                        else if (service.Name == "SCPDURL")
                                        {
                                            // If several services match, each later one overwrites
                                            // the URLs taken from the earlier one.
                                            if (get_control)
                                            {
                                                m_scpd_url = m_base_url + service.InnerText;
                                            }
                                            else
                                            {
                                                isy_logger.WriteEntry("Skipping [" + service.InnerText + "]");
                                            }

                                        }
                                        else if (service.Name == "controlURL")
                                        {
                                            if (get_control)
                                            {
                                                m_control_url = m_base_url + service.InnerText;
                                            }
                                            else
                                            {
                                                isy_logger.WriteEntry("Skipping [" + service.InnerText + "]");
                                            }
                                        }
                                        else if (service.Name == "eventSubURL")
                                        {
                                            if (get_control)
                                            {
                                                m_event_url = m_base_url + service.InnerText;
                                            }
                                            else
                                            {
                                                isy_logger.WriteEntry("Skipping [" + service.InnerText + "]");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        private void GetModulesConfig()
        {
            Feature[] p;
            node n;

            // Controllers whose platform string contains "ISY-C-2" get no module entries at all.
            if (m_configuration.platform.Contains("ISY-C-2"))
            {
                return;
            }

            // Reading `features` is guarded in case the configuration object fails; it is read
            // again on the next line once it has worked.
            try
            {
                p = m_configuration.features;
            }
            catch (Exception e)
            {
                isy_logger.WriteEntry("ISY module configuration feature query failed. " + e.Message);
                return;
            }

            p = m_configuration.features;

            // A null feature array makes `.Length` throw here, which is logged as a failed module
            // query before returning.
            try
            {
                isy_logger.WriteEntry(NOTICE, "Found " + p.Length + " features.");
            }
            catch (Exception e)
            {
                isy_logger.WriteEntry( ERROR, "ISY module configuration query failed." );
                isy_logger.WriteEntry( DEBUG1, "\t " + e.Message);
                return;
            }

            // With an empty feature array, nothing is added and the FLEX fallback below is also
            // skipped.
            if (p.Length > 0)
            {
                isy_logger.WriteEntry( "Modules installed on ISY:" );

                foreach (Feature f in p)
                {
                    if (f.isInstalled)
                    {
                        // Module entries use the feature id as address, so for example id 21020
                        // becomes address "21020". They are filed under folder "Module" with
                        // parent "ISY".
                        n = node.NewNode('\0', 0, "", f.id.ToString());
                        n.Name = f.desc;
                        n.Address = f.id.ToString();
                        n.ParentFolder = "ISY";
                        n.Location2 = "ISY";
                        n.Folder = "Module";
                        n.Location = "Module";
                        n.Enabled = EnableDefault;

                        isy_logger.WriteEntry( "  + " + n.Address + "  " + n.Name);

                        // Only the listed ids are added to `isy_node`; each sets its own module
                        // flag, and the last case sets none. Any other installed feature is logged
                        // as unsupported and its node is dropped.
                        switch (f.id)
                        {
                            case 21010:
                                n.Type = "500.6.0.0";
                                isy_logger.WriteEntry(NOTICE, "Adding FLEX Your Power Module");
                                n.Empty = false;
                                n.Status = "Installed";
                                nodelist_in_use.WaitOne();
                                isy_node.Add(n);
                                nodelist_in_use.ReleaseMutex();
                                m_flex_module = true;
                                break;
                            case 21020:
                                n.Type = "500.11.0.0";
                                isy_logger.WriteEntry( NOTICE, "Adding Weather Module" );
                                n.Empty = false;
                                nodelist_in_use.WaitOne();
                                isy_node.Add( n );
                                nodelist_in_use.ReleaseMutex();
                                m_weather_module = true;
                                break;
                            case 21011:
                                n.Type = "500.10.0.0";
                                isy_logger.WriteEntry(NOTICE, "Adding Electricity Meter Module");
                                n.Empty = false;
                                nodelist_in_use.WaitOne();
                                isy_node.Add(n);
                                nodelist_in_use.ReleaseMutex();
                                m_energy_module = true;
                                break;
                            case 21040:
                                n.Type = "500.40.0.0";
                                isy_logger.WriteEntry(NOTICE, "Enabling support for Network Resources.");
                                n.Empty = false;
                                n.Status = "Installed";
                                nodelist_in_use.WaitOne();
                                isy_node.Add(n);
                                nodelist_in_use.ReleaseMutex();
                                m_network_module = true;
                                break;
                            case 21060:
                                n.Type = "500.60.0.0";
                                isy_logger.WriteEntry(NOTICE, "Enabling support for A10/X10 Devices.");
                                n.Empty = false;
                                n.Status = "Installed";
                                nodelist_in_use.WaitOne();
                                isy_node.Add(n);
                                nodelist_in_use.ReleaseMutex();
                                m_x10_module = true;
                                break;
                            case 23000:
                                n.Type = "500.300.0.0";
                                isy_logger.WriteEntry(NOTICE, "Enabling support for Irrigation Data.");
                                n.Empty = false;
                                n.Status = "Installed";
                                nodelist_in_use.WaitOne();
                                isy_node.Add(n);
                                nodelist_in_use.ReleaseMutex();
                                m_irrigation_module = true;
                                break;
                            case 21090:     // ELK security interface
                                n.Type = "500.90.0.0";
                                isy_logger.WriteEntry(NOTICE, "Enabling support for ELK Security Interface.");
                                n.Empty = false;
                                n.Status = "Installed";
                                nodelist_in_use.WaitOne();
                                isy_node.Add(n);
                                nodelist_in_use.ReleaseMutex();
                                // This entry is added to the list without a module flag being set.
                                break;

                            default:
                                isy_logger.WriteEntry(WARNING, "ISY module configuration " + f.desc + " ( " + f.id + ") is not currently supported.");
                                break;
                        }
                    }

                    isy_logger.WriteEntry(DEBUG2, "Module " + f.desc + " (" + f.id + ")");
                    isy_logger.WriteEntry(DEBUG2, "   IsAvailable = " + f.isAvailable);
                    isy_logger.WriteEntry(DEBUG2, "   IsAvailableSpecified = " + f.isAvailableSpecified);
                    isy_logger.WriteEntry(DEBUG2, "   IsInstalled = " + f.isInstalled);
                    isy_logger.WriteEntry(DEBUG2, "   IsInstalledSpecified = " + f.isInstalledSpecified);
                }

                // Adds a FLEX entry with address "21010" when none was reported. It is also
                // skipped when `m_flex_module` was already set before this call.
                if (!m_flex_module)
                // no Flex module reported, so add one here
                {
                    n = new node();
                    n.Name = "FLEX Your Power";
                    n.Address = "21010";
                    n.Enabled = EnableDefault;
                    n.Type = "500.6.0.0";
                    isy_logger.WriteEntry(NOTICE, "Adding FLEX Your Power Module");
                    n.Empty = false;
                    n.Status = "Installed";
                    nodelist_in_use.WaitOne();
                    isy_node.Add(n);
                    nodelist_in_use.ReleaseMutex();
                    m_flex_module = true;
                }
            }
        }

        // =============================================================================
        // B A C K   &   F O R T H
        // =============================================================================

        internal int FirmwareVersion(string ver_str)
        {
            // Packs "major.minor.revision" into one int with 8 bits each for minor and revision.
            // For example, "3.2.6" gives (3<<16)|(2<<8)|6 = 197126.
            string[] verSplit = ver_str.Split('.');
            int ver;

            // Any string without exactly three parts is treated as 1.1.1. Non-numeric parts make
            // `Int32.Parse` throw to the caller.
            if (verSplit.Length == 3)
            {
                var maj = Int32.Parse(verSplit[0]);
                var min = Int32.Parse(verSplit[1]);
                var rev = Int32.Parse(verSplit[2]);
                ver = (maj << 16) | (min << 8) | rev;
            }
            else
            {
                ver = 0x010101;
            }

            return ver;
        }

        internal bool IsFirmwareVersion(string ver_str)
        {
            // True when the controller's own firmware is at least the given version; equal
            // versions count as a match.
            if (FirmwareVersion(m_configuration.app_version) < FirmwareVersion(ver_str))
            {
                return false;
            }

            return true;
        }

        private void ThermostatLinks()
        {
            string primaryAddr;
            node n;
            string[] tempSplit;

            // Fills in the cool, heat and off addresses for each primary climate node.
            node[] t = GetNodes(node.insteon_type_t.TYPE_CLIMATE, false);

            for (int i = 0; i < t.Length; i++)
            {
                n = t[i];

                if (n.Thermostat.Primary)
                {
                    // Only INSTEON primaries get linked addresses; other families are left as they
                    // are.
                    if (n.Family == node.isy_family_t.INSTEON)
                    {
                        tempSplit = n.Address.Split(' ');
                        // Keeps the first three space-separated parts of the address. For example,
                        // "1A 2B 3C 1" gives cool "1A 2B 3C 2", heat "1A 2B 3C 3" and off "1A 2B
                        // 3C 4". An address with fewer than three parts throws.
                        primaryAddr = tempSplit[0] + " " + tempSplit[1] + " " + tempSplit[2];
                        n.Thermostat.CoolAddress = primaryAddr + " 2";
                        n.Thermostat.HeatAddress = primaryAddr + " 3";
                        n.Thermostat.OffAddress = primaryAddr + " 4";
                    }
                }
            }
        }


        private void CreateDummyNodes(int nodemap)
        {
            // Adds at most one test node per call, because the bits are tested in an else-if
            // chain. A `nodemap` of 0x05 creates only the dummy thermostat, and 0 creates none.
            node dummy;

            if ((nodemap & 0x01) == 0x01) // dummy Thermostat
            {
                isy_logger.WriteEntry("Creating dummy thermostat node FF FF 01");
                // The dummy gets a fixed address, and its name is prefixed "DUMMY:". It is added
                // straight to `isy_node` without raising the node update event.
                dummy = node.NewNode(m_name_parse_delim, 0, "5.0.0.0", "FF FF 01 1");
                dummy.Address = "FF FF 01 1";
                dummy.Flag = (short)node.node_type_t.THERMOSTAT;
                dummy.Name = "DUMMY:Dummy Thermostat";
                dummy.ElkID = "";
                dummy.Type = "5.0.0.0";

                // The status is set through the temperature property, with fixed setpoints and
                // auto modes, so the node looks like a configured thermostat.
                dummy.SetStatus((int)node.insteon_property_t.TEMPERATURE, "142");

                dummy.ThermostatMode = (int)node.thermostat_mode_t.TM_AUTO; // Auto
                dummy.Thermostat.CoolSetPoint = 138.0;
                dummy.Thermostat.HeatSetPoint = 158.0;
                dummy.FanMode = (int)node.fan_mode_t.FM_AUTO; // Auto
                dummy.Humidity = 25;

                dummy.Configured = true;
                dummy.Enabled = EnableDefault;

                isy_node.Add(dummy);
            }

            else if ((nodemap & 0x02) == 0x02) // dummy iMeterSolo
            {
                isy_logger.WriteEntry("Creating dummy iMeterSolo node FF FF 02");
                dummy = node.NewNode(m_name_parse_delim, 0, "9.7.0.0", "FF FF 02 1");
                dummy.Address = "FF FF 02 1";
                dummy.Flag = (short)node.node_type_t.APPLIANCE;
                dummy.Name = "DUMMY:Dummy iMeter";
                dummy.ElkID = "";
                dummy.Type = "9.7.0.0";
                dummy.Status = "1000";
                dummy.Configured = true;
                dummy.Enabled = EnableDefault;

                isy_node.Add(dummy);
            }
            else if ((nodemap & 0x04) == 0x04) // zwave thermostat
            {
                isy_logger.WriteEntry("Creating dummy zwave thermostat node");
                // The Z-Wave dummy is the only one here marked primary and non-empty.
                dummy = node.NewNode(m_name_parse_delim, (short)node.isy_family_t.ZWAVE, "4.8.8.0", "ZW024_1");
                dummy.Address = "ZW024_1";
                dummy.ZCategory = (int)node.zwave_category_t.ZG_THERMOSTAT;
                dummy.Flag = (short)node.node_type_t.APPLIANCE;
                dummy.Name = "Dummy Z-Wave Thermostat";
                dummy.ElkID = "";
                dummy.Type = "4.8.8.0";

                dummy.SetStatus((int)node.zwave_property_t.ZW_CLISPT, "71");

                dummy.ThermostatMode = (int)node.thermostat_mode_t.TM_AUTO;
                dummy.Thermostat.CoolSetPoint = 72.0f;
                dummy.Thermostat.HeatSetPoint = 80.0f;
                dummy.FanMode = (int)node.fan_mode_t.FM_AUTO;
                dummy.Humidity = 25;
                dummy.Thermostat.Primary = true;

                dummy.Configured = true;
                dummy.Enabled = EnableDefault;
                dummy.Empty = false;

                isy_node.Add(dummy);
            }
        }

        internal UDIDateTime GetSystemDateTime()
        {
            // Every failure returns this default-constructed value; the caller cannot tell failure
            // apart from real zero values.
            UDIDateTime dt = new UDIDateTime();
            XmlDocument doc;

            try
            {
                // A failed request is logged only at DEBUG1 level and returns the default
                // date/time.
                doc = SendRequest("GetSystemTime");
            }
            catch
            {
                isy_logger.WriteEntry(DEBUG1, "GetsystemDateTime request failed.");
                return dt;
            }

            if (doc.InnerText == "")
            {
                isy_logger.WriteEntry(ERROR, "Failed to get ISY System Date/Time.");
                return dt;
            }

            try
            {
                // The XPath expressions start with "//", so they search the whole document,
                // whatever the context node. If a read throws, fields read before it keep their
                // values and the rest stay at their defaults.
                XmlNode node = doc.ChildNodes[1];
                dt.nTP = XmlParseFunc.GetLong(node.SelectSingleNode("//DT/NTP"));
                dt.tMZOffset = XmlParseFunc.GetInt(node.SelectSingleNode("//DT/TMZOffset"));
                dt.dST = XmlParseFunc.GetBool(node.SelectSingleNode("//DT/DST"));
                dt.lat = XmlParseFunc.GetFloat(node.SelectSingleNode("//DT/Lat"));
                dt.longitude = XmlParseFunc.GetFloat(node.SelectSingleNode("//DT/Long"));
                dt.sunrise = XmlParseFunc.GetLong(node.SelectSingleNode("//DT/Sunrise"));
                dt.sunset = XmlParseFunc.GetLong(node.SelectSingleNode("//DT/Sunset"));
            }
            catch
            {
                isy_logger.WriteEntry(ERROR, "Failed to get ISY System Date/Time info.");

            }

            return dt;
        }

        internal void Query(QueryParam p)
        {

            // Sends the node and flag as request parameters, with the flag converted to a string.
            Dictionary<string, string> Parms = new Dictionary<string, string>();
            Parms.Add("node", p.node);
            Parms.Add("flag", (p.flag).ToString());

            try
            {
                // The response is discarded, and a failure is only logged, so callers get no sign
                // that the query did not go through.
                SendRequest("QueryAll", Parms);
            }
            catch
            {
                isy_logger.WriteEntry(DEBUG1, "Query request for node status failed.");
            }
        }
    }
}
