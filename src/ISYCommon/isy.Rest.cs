/*
 * Talks to the ISY over HTTP and turns its replies into the plug-in's node data. SendRequest wraps
 * a call in a SOAP envelope, posts it to the control URL and throws on failure, while REST does a
 * GET that returns "" on failure, and RESTXml loads that text as XML or gives null. GetNodesConfig
 * reads the SOAP node configuration into folder, node and group arrays. RESTNodes and
 * RESTQueryNetworkResources read REST lists and return empty lists when the controller gives
 * nothing usable. RESTAddNetworkResources adds resources to the shared node list under its mutex,
 * then notifies subscribers.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Text;
using System.Security;
using System.Collections;
using System.Collections.Generic;

namespace ISYCommon
{
    // Transport to the ISY: SOAP requests to the control URL, REST GETs, and the readers of the
    // node configuration and network resource lists.
    internal sealed partial class isy
    {
        /// <summary>
        /// Namespace of the request element in every envelope; SOAP_ACTION plus the request name
        /// forms the SOAPAction header.
        /// </summary>
        private const string SOAP_SERVICE = "urn:udi-com:service:X_Insteon_Lighting_Service:1";
        private const string SOAP_ACTION = "urn:udi-com:device:X_Insteon_Lighting_Service:1#";
        /// <summary>
        /// Milliseconds, so SOAP and REST calls both give up after 30 seconds.
        /// </summary>
        private const int HTTP_TIMEOUT = 30000;

        internal XmlDocument SendRequest(string request)
        {
            // With no arguments the envelope holds an empty request element, e.g. <u:GetSystemTime
            // ...></u:GetSystemTime>.
            return SendRequest(request, null);
        }

        /// <summary>
        /// Posts a SOAP call with one element per parameter (the "CDATA" parameter is raw XML, put
        /// in as it is) and returns the reply body as loaded. Throws on any failure.
        /// </summary>
        internal XmlDocument SendRequest(string request, Dictionary<string, string> args)
        {
            StringBuilder body = new StringBuilder();
            body.Append("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>");
            body.Append("<u:" + request + " xmlns:u=\"" + SOAP_SERVICE + "\">");
            if (args != null)
            {
                foreach (KeyValuePair<string, string> a in args)
                {
                    // The CDATA value goes in unescaped, so it must already be well-formed XML;
                    // other values are escaped by SecurityElement.Escape, and a null value becomes
                    // an empty element.
                    if (a.Key == "CDATA")
                        body.Append(a.Value);
                    else
                        body.Append("<" + a.Key + ">" + SecurityElement.Escape(a.Value ?? "") + "</" + a.Key + ">");
                }
            }
            body.Append("</u:" + request + "></s:Body></s:Envelope>");

            string url = m_control_url;
            if (url == null || !url.StartsWith("http"))
                url = "http://" + m_ip_address + "/services";

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", SOAP_ACTION + request);
                req.Headers.Add("Authorization", Authorize());
                // Closing the connection after each call and not waiting for a 100 Continue sends
                // the body at once.
                req.KeepAlive = false;
                req.ServicePoint.Expect100Continue = false;
                req.Timeout = HTTP_TIMEOUT;
                // ContentLength must be the UTF-8 byte count, not the character count, and must be
                // set before the request stream is opened.
                byte[] data = Encoding.UTF8.GetBytes(body.ToString());
                req.ContentLength = data.Length;
                using (Stream s = req.GetRequestStream())
                    s.Write(data, 0, data.Length);

                string reply;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    reply = r.ReadToEnd();

                XmlDocument doc = new XmlDocument();
                // Without a resolver, the loader fetches no external DTDs or entities named in the
                // reply.
                doc.XmlResolver = null;
                doc.LoadXml(reply);
                return doc;
            }
            catch (Exception e)
            {
                // The error is logged, then rethrown, so Authenticate and GetNodesConfig see the
                // exception.
                isy_logger.WriteEntry(DEBUG1, "SOAP " + request + " failed: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// GET of a REST path (e.g. "/rest/nodes"); returns the body, or "" on any failure.
        /// </summary>
        internal string REST(string request)
        {
            try
            {
                // REST uses the IP address, never the control URL, and the path must start with
                // "/".
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + m_ip_address + request);
                req.Method = "GET";
                req.Headers.Add("Authorization", Authorize());
                req.KeepAlive = false;
                req.Timeout = HTTP_TIMEOUT;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader r = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return r.ReadToEnd();
            }
            catch (Exception e)
            {
                isy_logger.WriteEntry(DEBUG1, "REST " + request + " failed: " + e.Message);
                // Callers treat "" as failure, so an empty successful body counts as a failure
                // too.
                return "";
            }
        }

        /// <summary>
        /// A REST reply loaded as XML; null on failure.
        /// </summary>
        private XmlDocument RESTXml(string request)
        {
            string response = REST(request);
            // A failed or empty reply returns null without an attempt to parse it.
            if (response == "")
                return null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(response);
                return doc;
            }
            catch (Exception e)
            {
                // A parse error is logged at ERROR, while a transport error is logged only at
                // DEBUG1 inside REST.
                isy_logger.WriteEntry(ERROR, "REST " + request + " failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Checks the credentials with a request that needs them.
        /// </summary>
        internal bool Authenticate()
        {
            try
            {
                // The reply is discarded; any exception, from bad credentials or an unreachable
                // host alike, gives false.
                SendRequest("GetSystemTime");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the folders, nodes and groups of the GetNodesConfig reply. Throws on failure.
        /// </summary>
        internal nodes GetNodesConfig()
        {
            // A failed SOAP call throws out of this method, and no partial result is returned.
            XmlDocument doc = SendRequest("GetNodesConfig");
            nodes result = new nodes();
            List<iFolder> folders = new List<iFolder>();
            List<iNode> devices = new List<iNode>();
            List<iGroup> groups = new List<iGroup>();

            // Only direct children of the root named folder, node or group are read, and each kind
            // keeps the order of the reply.
            foreach (XmlNode x in doc.DocumentElement.ChildNodes)
            {
                switch (x.Name)
                {
                    case "folder":
                        iFolder f = new iFolder();
                        ReadUDNode(f, x);
                        folders.Add(f);
                        break;
                    case "node":
                        iNode n = new iNode();
                        ReadUDNode(n, x);
                        n.type = ChildText(x, "type");
                        n.deviceClass = ChildText(x, "deviceClass");
                        // The Specified flags record whether the element was present, apart from
                        // the parsed number.
                        n.wattageSpecified = x["wattage"] != null;
                        n.wattage = XmlParseFunc.GetInt(x["wattage"]);
                        n.dcPeriodSpecified = x["dcPeriod"] != null;
                        n.dcPeriod = XmlParseFunc.GetInt(x["dcPeriod"]);
                        n.deviceType = new DeviceType();
                        n.deviceType.cat = XmlParseFunc.GetInt(x.SelectSingleNode("devtype/cat"));
                        devices.Add(n);
                        break;
                    case "group":
                        iGroup g = new iGroup();
                        ReadUDNode(g, x);
                        g.deviceGroup = ChildText(x, "deviceGroup");
                        groups.Add(g);
                        break;
                }
            }
            result.folder = folders.ToArray();
            result.node = devices.ToArray();
            result.group = groups.ToArray();
            return result;
        }

        private static string ChildText(XmlNode x, string name)
        {
            // The first child element with that name; a missing one gives "", so the text fields
            // are never null.
            XmlNode c = x[name];
            return c == null ? "" : c.InnerText;
        }

        // address, name, flag (attribute), family, ELK_ID and <parent type="..">address</parent>.
        private static void ReadUDNode(UDNode u, XmlNode x)
        {
            u.address = ChildText(x, "address");
            u.name = ChildText(x, "name");
            u.ELK_ID = ChildText(x, "ELK_ID");
            u.family = XmlParseFunc.GetShort(x["family"]);
            // A non-numeric flag or parent type makes short.Parse throw, and the exception leaves
            // GetNodesConfig.
            if (x.Attributes["flag"] != null)
                u.flag = short.Parse(x.Attributes["flag"].Value);
            // parent is always set: without a <parent> element its Value is "" and its type 0.
            u.parent = new NodeParent();
            XmlNode p = x["parent"];
            if (p != null)
            {
                u.parent.Value = p.InnerText;
                if (p.Attributes["type"] != null)
                    u.parent.type = short.Parse(p.Attributes["type"].Value);
            }
        }

        /// <summary>
        /// The controller's current node list (/rest/nodes, same shape as GetNodesConfig) as
        /// node_info items, with each node's folder name and parent folder name, for ReSync.
        /// </summary>
        internal ArrayList RESTNodes()
        {
            ArrayList list = new ArrayList();
            XmlDocument doc = RESTXml("/rest/nodes");
            // A failed read looks the same as a controller with no nodes.
            if (doc == null)
                return list;

            Dictionary<string, string> folderName = new Dictionary<string, string>();
            Dictionary<string, string> folderParent = new Dictionary<string, string>();
            Dictionary<string, string> nodeFolder = new Dictionary<string, string>();
            // The first pass maps each folder address to its name and its parent address, so later
            // look-ups do not depend on where folders appear in the reply.
            foreach (XmlNode f in doc.DocumentElement.SelectNodes("folder"))
            {
                folderName[ChildText(f, "address")] = ChildText(f, "name");
                folderParent[ChildText(f, "address")] = ChildText(f, "parent");
            }

            foreach (XmlNode x in doc.DocumentElement.ChildNodes)
            {
                // Folders and any other elements are skipped in this second pass.
                if (x.Name != "node" && x.Name != "group")
                    continue;
                node_info ni = new node_info();
                ni.address = ChildText(x, "address");
                ni.name = ChildText(x, "name");
                ni.flag = x.Attributes["flag"] != null ? int.Parse(x.Attributes["flag"].Value) : 0;
                ni.IsScene = x.Name == "group";
                // A group is kept only with bit 0x04 set and 0x08 clear: flag 4 is kept, while 12
                // (0x0C) and 0 are skipped.
                if (ni.IsScene && ((ni.flag & 0x0004) == 0 || (ni.flag & 0x0008) != 0))
                    continue;           // not a scene (same test as InitialGetNodes)
                ni.type = ni.IsScene ? "" : ChildText(x, "type");
                // Scenes are always enabled; a node is enabled only when its enabled text is
                // exactly "true".
                ni.enabled = ni.IsScene || ChildText(x, "enabled") == "true";
                ni.deviceGroup = ChildText(x, "deviceGroup");
                XmlNode st = x.SelectSingleNode("property[@id='ST']");
                ni.status = st == null ? "" : st.Attributes["value"].Value;

                // A sub-node (parent type 1) is in the folder of its main node, listed before it.
                string parent = ChildText(x, "parent");
                string folder;
                // Example: main node "1A 2B 3C 1" in folder "123" records "123"; its sub-node,
                // whose parent is "1A 2B 3C 1", then resolves to "123". Had the sub-node come
                // first, its parent address would be taken as the folder, and it would get no
                // folder name.
                if (nodeFolder.ContainsKey(parent))
                    folder = nodeFolder[parent];
                else
                    folder = parent;
                // Recorded so that sub-nodes read later can look up this node's folder.
                nodeFolder[ni.address] = folder;
                // parent holds the folder's name, not its address; it is "" when the node is in no
                // known folder.
                ni.parent = folderName.ContainsKey(folder) ? folderName[folder] : "";
                ni.parentfolder = "";
                // Resolves only one level above the node's folder; deeper ancestors are not looked
                // up.
                if (folderParent.ContainsKey(folder) && folderName.ContainsKey(folderParent[folder]))
                    ni.parentfolder = folderName[folderParent[folder]];
                ni.Checked = false;
                list.Add(ni);
            }
            return list;
        }

        /// <summary>
        /// The network resources (/rest/networking/resources). The id of each item is the address
        /// of its node: "NET" + the controller's resource id (callers strip the first 3 characters
        /// to activate it, and ReSync matches ids against node addresses).
        /// </summary>
        internal ArrayList RESTQueryNetworkResources()
        {
            ArrayList list = new ArrayList();
            XmlDocument doc = RESTXml("/rest/networking/resources");
            if (doc == null)
                return list;

            // Only NetRule children of the root are read.
            foreach (XmlNode x in doc.DocumentElement.SelectNodes("NetRule"))
            {
                resource_info ri = new resource_info();
                // Example: id "5" becomes "NET5", and activation strips it back to "5".
                ri.id = "NET" + ChildText(x, "id");
                ri.name = ChildText(x, "name");
                list.Add(ri);
            }
            return list;
        }

        internal void RESTAddNetworkResources(ArrayList resources)
        {
            foreach (resource_info r in resources)
            {
                node n = new node(m_name_parse_delim);
                n.Name = r.name;
                n.ParentFolder = "ISY";
                n.Folder = "Network";
                // The location is filled only when ParseName found no delimiter part for it.
                if (n.Location == "")
                {
                    n.Location = "Network";
                    n.Location2 = "ISY";
                }
                n.Address = r.id;
                // Type 600 gives the node the network resource category when the Type setter
                // recomputes it.
                n.Type = "600.0.0.0";
                n.Enabled = EnableDefault;
                n.Empty = false;

                isy_logger.WriteEntry(NOTICE, "Adding network resource " + n.Name + " / " + n.Address);
                // The shared node list is changed only while holding nodelist_in_use, and the
                // mutex is released right after the Add.
                nodelist_in_use.WaitOne();
                isy_node.Add(n);
                nodelist_in_use.ReleaseMutex();

                // Subscribers get one event per resource, raised after the mutex is released.
                if (node_subscribers != null)
                    node_subscribers(this, new updateEventArgs(n));
            }
        }

        /// <summary>
        /// Runs the network resource with the controller's id; returns the reply, "" on failure.
        /// </summary>
        internal string RESTActivateNetworkResource(string id)
        {
            // The id has no "NET" prefix; the result is "" on failure, as REST returns.
            return REST("/rest/networking/resources/" + id);
        }
    }

    /// <summary>
    /// Filled by ReadUDNode: Value is the parent's address, "" when there is none.
    /// </summary>
    internal class NodeParent
    {
        private short _type;
        private string _value = "";

        public NodeParent()
        {
        }

        /// <summary>
        /// 1 = another node (the main node of a sub-node), 3 = a folder.
        /// </summary>
        internal short type
        {
            get { return _type; }
            set { _type = value; }
        }

        internal string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    /// <summary>
    /// Holds only the category read from devtype/cat of a GetNodesConfig node.
    /// </summary>
    internal class DeviceType
    {
        private int _cat;

        public DeviceType()
        {
        }

        internal int cat
        {
            get { return _cat; }
            set { _cat = value; }
        }
    }
}
