/*
 * Queries a home-automation controller over REST and over SendRequest calls, and turns its XML
 * replies into variables, program lists, configuration and debug settings. Variables and programs
 * become node objects appended to the shared isy_node list, always while holding the
 * nodelist_in_use mutex, and additions are announced through node_subscribers or
 * update_subscribers. Program queries and program commands are serialized by prgm_cmd_mutex, and
 * D2DKeyUpdate reconciles the program nodes already in isy_node against a fresh program list,
 * raising rename, delete and add events. REST replies are read either as XML, after a leading
 * prefix is cut off, or by plain substring search. Event filter flags and pass/fail counters are
 * exposed at the end.
 */
using Scheduler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace ISYCommon
{
    internal sealed partial class isy
    {
        #region REST

        /// <summary>
        /// Loads variables for type codes "1" through "5" in turn. For each type the names are
        /// fetched first so that RESTQueryVariables can label the values. A type that returns no
        /// definitions is skipped entirely, so its values are never requested. Only the log text
        /// treats type 1 as integer and type 2 as state.
        /// </summary>
        internal void RESTQueryAllVariables()
        {
            Dictionary<string,string> var_names;

            isy_logger.WriteEntry( "Start Query for variables." );

            var_names = RESTQueryVariableNames("1");
            if( var_names.Count > 0 )
            {
                isy_logger.WriteEntry( "Found " + var_names.Count.ToString() + " integer variables" );
                RESTAddVariables( RESTQueryVariables("1", var_names) );        
            }

            var_names = RESTQueryVariableNames("2");
            if( var_names.Count > 0 )
            {
                isy_logger.WriteEntry( "Found " + var_names.Count.ToString() + " state variables" );
                RESTAddVariables( RESTQueryVariables("2", var_names) );        
            }

            var_names = RESTQueryVariableNames("3");
            if( var_names.Count > 0 )
            {
                isy_logger.WriteEntry( "Found " + var_names.Count.ToString() + " type 3 variables" );
                RESTAddVariables( RESTQueryVariables("3", var_names) );        
            }

            var_names = RESTQueryVariableNames("4");
            if( var_names.Count > 0 )
            {
                isy_logger.WriteEntry( "Found " + var_names.Count.ToString() + " type 4 variables" );
                RESTAddVariables( RESTQueryVariables("4", var_names) );        
            }

            var_names = RESTQueryVariableNames("5");
            if( var_names.Count > 0 )
            {
                isy_logger.WriteEntry( "Found " + var_names.Count.ToString() + " type 5 variables" );
                RESTAddVariables( RESTQueryVariables("5", var_names) );        
            }
        }

        /// <summary>
        /// Maps variable id to display name from the definitions list of one type. Returns an empty
        /// dictionary, never null, when the reply is empty or fails to parse. Each child of the
        /// first XML node needs id and name attributes; GetNamedItem returns null for a missing
        /// one, so InnerText then throws, and a repeated id makes Dictionary.Add throw. Neither
        /// exception is caught here.
        /// </summary>
        internal Dictionary<string,string> RESTQueryVariableNames( string var_type )
        {
            Dictionary<string,string> names = new Dictionary<string,string>();
            string request;
            string response;
            string id;
            string name;

            request  = "/rest/vars/definitions/" + var_type + "/";    
            response = REST( request );

            if( response == "" )
                return names;

            //
            // Fix this up to erase the prepended <?xml version... up until the first '>'
            //
            if( response.StartsWith( "<?xml" ) )
            {
                // Drops a fixed 38 characters whenever the reply begins with "<?xml"; a reply
                // without that prefix is parsed as it is.
                response = response.Substring(38);
            }

            // parse the XML.
            XmlDocument xml = new XmlDocument();
            // A null resolver stops LoadXml from fetching any external resource, such as a DTD,
            // that the reply refers to.
            xml.XmlResolver = null;

            try
            {
                xml.LoadXml( response );
            }
            catch( Exception ex )
            {
                isy_logger.WriteEntry( ERROR, "REST variable query failed. Corrupteded XML?" );
                isy_logger.WriteEntry( ERROR, "  --> " + ex.Message );
                return names;
            }

            // FirstChild is taken as the container of the definitions. If an XML declaration were
            // still present, FirstChild would be that declaration, which has no children, and the
            // loop would add nothing.
            XmlNode existing_nodes = xml.FirstChild;
            XmlNodeList list = existing_nodes.ChildNodes;

            foreach( XmlNode n in list )
            {
                id = n.Attributes.GetNamedItem("id").InnerText;
                name = n.Attributes.GetNamedItem("name").InnerText;
                isy_logger.WriteEntry( DEBUG1, "Definition: " + n.Name + " = " + id + " - " + name );
                names.Add( id, name );
            }
            return( names );
        }



        /// <summary>
        /// Fetches the current values of one variable type and builds a variable_info for each
        /// child of the first XML node. type and id come from attributes, and value comes from the
        /// child element named val. The name is looked up in the map from RESTQueryVariableNames;
        /// for example, id "3" with names {"3":"Porch"} gives "Porch". Returns an empty list on an
        /// empty reply or a parse failure.
        /// </summary>
        internal ArrayList RESTQueryVariables( string var_type, Dictionary<string,string> names )
        {
            string request;
            string response;
            variable_info new_var;
            ArrayList vars = new ArrayList();

            request  = "/rest/vars/get/" + var_type + "/";          
            response = REST( request );

            if( response == "" )
            {
                isy_logger.WriteEntry( NOTICE, "No variables of type " + var_type + " available." );
                return( vars );
            }

            //
            // Fix this up to erase the prepended <?xml version... up until the first '>'
            //
            if( response.StartsWith( "<?xml" ) )
            {
                response = response.Substring(38);
            }

            // parse the XML.
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;

            try
            {
                xml.LoadXml( response );
            }
            catch( Exception ex )
            {
                isy_logger.WriteEntry( ERROR, "REST variable query failed. Corrupteded XML?" );
                isy_logger.WriteEntry( ERROR, "  --> " + ex.Message );
                return( vars );
            }

            XmlNode existing_nodes = xml.FirstChild;
            XmlNodeList list = existing_nodes.ChildNodes;

            foreach( XmlNode n in list )
            {
                new_var = new variable_info();
                new_var.Checked = false;
                isy_logger.WriteEntry( DEBUG1, "variable: " + n.Name + " = " + n.InnerText );
                new_var.type = n.Attributes.GetNamedItem("type").InnerText;
                new_var.id   = n.Attributes.GetNamedItem("id").InnerText;

                // Fallback when the definitions had no entry for this id: the XML element's own
                // tag name is used, so info.name is not left empty in that case.
                new_var.name = n.Name;
                if( names.ContainsKey( new_var.id ) )
                {
                    new_var.name = names[new_var.id];
                }

                // Only val is kept. init and ts are ignored on purpose, and any other child
                // element only produces a warning, so new elements in the reply do not break the
                // parse.
                foreach( XmlNode child in n )
                {
                    switch( child.Name )
                    {
                    case "init":
                        // ignored for now
                        break;

                    case "val":
                        new_var.value = child.InnerText;
                        break;

                    case "ts":
                        break;

                    default:
                        isy_logger.WriteEntry( WARNING, "ISY variable configuration query found unknown element " + child.Name );
                        break;
                    }
                }

                vars.Add( new_var );
            }

            return( vars );
        }

        private void RESTAddVariables( ArrayList	new_vars )
        {
            node new_node;

            foreach( variable_info info in new_vars )
            {
                new_node = new node( m_name_parse_delim );
                // An empty name gets a generated label from the type code, for example "Integer
                // Variable 5" for type "1" and id "5".
                if( info.name == "" )
                {
                    switch( info.type )
                    {
                    case "1":
                        new_node.Name = "Integer Variable " + info.id;
                        break;
                    case "2":
                        new_node.Name = "State Variable " + info.id;
                        break;
                    default:
                        new_node.Name = "Variable " + info.id;
                        break;
                    }
                }
                else
                    new_node.Name = info.name;

                new_node.ParentFolder = "ISY";
                new_node.Folder = "Variable";
                // Only an empty Location is given the Variable/ISY defaults, so a Location already
                // set on the new node is kept.
                if( new_node.Location == "" )
                {
                    new_node.Location = "Variable";
                    new_node.Location2 = "ISY";
                }
                new_node.Address = "VAR_" + info.type + "_" + info.id;
                new_node.SetStatus( 0, info.value );
                new_node.Type = "700." + info.type + ".0.0";

                isy_logger.WriteEntry( NOTICE, "Adding " + new_node.Name + " / " + new_node.Address + " with value " + info.value );

                new_node.Empty = false;
                // The mutex is held only around the Add. The subscriber call comes after the
                // release, so handlers run without the node list locked.
                nodelist_in_use.WaitOne();
                isy_node.Add( new_node );
                nodelist_in_use.ReleaseMutex();

                if( node_subscribers != null )
                    node_subscribers(this, new updateEventArgs(new_node));
            }
        }

        /// <summary>
        /// Sets a variable on the controller. The id is a node address such as "VAR_1_5", and
        /// FindNode must return a non-Empty node for it. Splitting "VAR_1_5" gives ["VAR","1","5"],
        /// so the request is "/rest/vars/set/1/5/&lt;value&gt;". The id must have at least three
        /// '_'-separated parts.
        /// </summary>
        internal void RESTSetIntegerVariable( string id, int value)
        {
            string request;
            string response;

            node n = FindNode( id );
            if( n.Empty )
            {
                isy_logger.WriteEntry( ERROR, "Attempt to set an unknown variable, " + id + "." );
                return;
            }

            string[] tokens = id.Split( new char[] {'_'} );

            request  = "/rest/vars/set/" + tokens[1] + "/" + tokens[2] + "/" + value.ToString();          

            response = REST( request );

            if( response == "" )
            {
                isy_logger.WriteEntry( WARNING, "No response from ISY." );
                return;
            }

            // The cached status changes only after a non-empty reply, so a failed set leaves the
            // node's old value in place.
            n.SetStatus( 0, value.ToString() );
        }

        /// <summary>
        /// Uses the same '_' split of the address as RESTSetIntegerVariable, for example "VAR_2_7"
        /// becomes "/rest/vars/get/2/7/". An empty reply is reported as -1.
        /// </summary>
        internal int RESTGetIntegerVariable( string id )
        {
            string request;
            string response;

            string[] tokens = id.Split( new char[] {'_'} );

            request  = "/rest/vars/get/" + tokens[1] + "/" + tokens[2] + "/";          

            response = REST( request );

            if( response == "" )
            {
                isy_logger.WriteEntry( WARNING, "No variable " + id + " available." );
                return( -1 );
            }

            return( 0 );
        }

        /// <summary>
        /// Fills a program node's Status and Enabled from its REST entry. The address is "P"
        /// followed by a decimal id, which is reformatted as four uppercase hex digits; for example
        /// "P26" gives 26, then "001A", then "/rest/programs/001A?folderContents=false". The reply
        /// is checked by substring search, not parsed as XML. Any exception, such as a non-numeric
        /// address, is swallowed and leaves the node unchanged.
        /// </summary>
        internal void RESTGetProgramStatus( ref node n )
        {
            try
            {
                int id = Int32.Parse( n.Address.Substring( 1 ) );

                string request = "/rest/programs/" + id.ToString("X4") + "?folderContents=false";

                string response = REST ( request );
                if ( response == "" )
                {
                    isy_logger.WriteEntry( WARNING, "No program " + n.Address + " available." );
                    return;
                }

                // The codes set here are the ones that D2DStatusString turns into text: 21 True,
                // 22 Running True, 31 False, 33 Running False.
                if ( response.Contains( "status=\"true\"" ) )
                {
                    if ( response.Contains( "running=\"then\"" ) )
                        n.Status = "22";     // Flipped.. it's actually running the THEN clause
                    else
                        n.Status = "21";     // True
                }
                else
                {
                    if ( response.Contains( "running=\"else\"" ) )
                        n.Status = "33";     // Flipped back.. it's actually running the ELSE clause
                    else
                        n.Status = "31";     // False
                }

                // Enabled is derived only from the literal text enabled="true" anywhere in the
                // reply.
                if ( response.Contains( "enabled=\"true\"" ) )
                     n.Enabled = true; 
                else
                    n.Enabled = false;
            }
            catch
            {}
        }

        /// <summary>
        /// Returns an attribute's value, or "" when it is missing. Non-element nodes have a null
        /// Attributes collection; the resulting exception is caught, so those also give "".
        /// </summary>
        private string GetAttribute( XmlNode n, string attr )
        {
            try
            {
                if ( n.Attributes[attr] != null )
                    return n.Attributes[attr].Value;
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Builds a program_info for every child of the reply's first XML node, folders included.
        /// It uses two passes because a program can appear before its folder: the first pass
        /// records folder id to name, and folder id to parent folder id. Ids are hex, so "001A"
        /// becomes the address "P26". An empty reply returns an empty list, but a parse failure
        /// throws, which lets D2DKeyUpdate count the failure and retry.
        /// </summary>
        internal ArrayList RESTGetPrograms()
        {
            string request;
            string response;
            Hashtable folders = new Hashtable();
            Hashtable reference = new Hashtable();
            ArrayList prog_list = new ArrayList();

            request = "/rest/programs?subfolders=true";
            DateTime start_time = System.DateTime.Now;
            response = REST( request );
            TimeSpan duration = System.DateTime.Now - start_time;
            if ( response == "" )
            {
                isy_logger.WriteEntry( WARNING, "REST program query failed." );
                return( prog_list );
            }

            //
            // Fix this up to erase the prepended <?xml version... up until the first '>'
            //
            if( response.StartsWith( "<?xml" ) )
            {
                response = response.Substring(38);
            }

            // parse the XML.
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;

            try
            {
                xml.LoadXml( response );
            }
            catch( Exception ex )
            {
                isy_logger.WriteEntry( ERROR, "REST program query failed. Corrupteded XML?" );
                isy_logger.WriteEntry( ERROR, "  --> " + ex.Message );
                // The exception carries no message; the details are only in the two log lines
                // above.
                throw new System.Exception();
            }
            
            XmlNode    xml_node = xml.FirstChild;
            XmlNodeList nodes = xml_node.ChildNodes;

            foreach( XmlNode node in nodes )
            {
                if( GetAttribute( node, "folder" ) == "true" )
                {
                    // Hashtable.Add throws on a repeated folder id. A folder without a name child
                    // makes SelectSingleNode return null, and InnerText then throws.
                    folders.Add( node.Attributes["id"].Value, node.SelectSingleNode( "name" ).InnerText );
                    if( GetAttribute( node, "parentId" ) != "" )
                    {
                        reference.Add( node.Attributes["id"].Value, node.Attributes["parentId"].Value );
                    }
                }
            }

            string prnt;

            foreach( XmlNode node in nodes )
            {
                program_info pi = new program_info();
                pi.Name = node.SelectSingleNode( "name" ).InnerText;
                // The hex id is converted to decimal so that addresses match the "P"+decimal form
                // that RESTGetProgramStatus parses back.
                pi.Address = "P" + Convert.ToInt32(node.Attributes["id"].Value, 16).ToString();

                if( GetAttribute( node, "parentId" ) != "" )
                {
                    prnt = node.Attributes["parentId"].Value; 
                    // The Hashtable indexer returns null for a parentId that is not a known
                    // folder, so Folder becomes null and not "".
                    pi.Folder = (string)folders[prnt];

                    if( reference.ContainsKey( prnt ) )
                    {
                        // Two levels are resolved: Folder is the direct folder, and ParentFolder
                        // is that folder's parent, looked up by chaining reference and folders.
                        // For example, a program in folder 0005, where 0005's parent is 0002 named
                        // "Lights", gets ParentFolder "Lights".
                        pi.ParentFolder = (string)folders[reference[prnt]];
                    }
                }

                prog_list.Add( pi );
            }

            return( prog_list );
        }
        #endregion

        #region SOAP

        /// <summary>
        /// Packs the four fields into named parameters for SendRequest. Any exception gives false;
        /// the reply itself is discarded.
        /// </summary>
        internal bool UDIService( UDIServiceParam p )
        {
            Dictionary<string,string> param = new Dictionary<string,string>();
            param.Add( "control", p.control.ToString() );
            param.Add( "action", p.action );
            param.Add( "node", p.node );
            param.Add( "flag", p.flag.ToString() );

            try 
            {
                SendRequest( "UDIService", param );
            }
            catch 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A failed rename is only logged at DEBUG1, so the caller cannot tell that the rename did
        /// not happen.
        /// </summary>
        internal void RenameNode( IDNameParam p )
        {
            Dictionary<string,string> param = new Dictionary<string,string>();
            param.Add( "id", p.id );
            param.Add( "name", p.name );

            try 
            {
                SendRequest( "RenameNode", param );
 
            }
            catch 
            {
                isy_logger.WriteEntry(DEBUG1, "RenameNode request to rename node with id " + p.id + " to " + p.name + " failed.");
            }
        }

        /// <summary>
        /// Same pattern as RenameNode: a failure is logged at DEBUG1 and not reported to the
        /// caller.
        /// </summary>
        internal void RenameGroup( IDNameParam p )
        {
            Dictionary<string,string> param = new Dictionary<string,string>();
            param.Add( "id", p.id );
            param.Add( "name", p.name );

            try 
            {
                SendRequest( "RenameGroup", param );
 
            }
            catch 
            {
                isy_logger.WriteEntry(DEBUG1, "RenameGroup request to rename group with id " + p.id + " to " + p.name + " failed.");
            }        
        }

        /// <summary>
        /// Builds a configuration from the GetISYConfig reply. A failed request or an empty reply
        /// throws InvalidOperationException. Errors while reading elements are only logged, and the
        /// partly filled config is still returned. The XPath expressions start with "//", which
        /// searches the whole document, so the choice of ChildNodes[1] does not limit what they
        /// find.
        /// </summary>
        internal configuration GetISYConfig()
        {
            XmlDocument xml;
            XmlNodeList list;
            configuration config = new configuration();

            try 
            {
                xml = SendRequest("GetISYConfig");                
            }
            catch 
            {
                isy_logger.WriteEntry(DEBUG1, "GetISYConfig request for configuration info failed.");
                throw new InvalidOperationException( "ISY Configuration cannot fail." );
            }

            if( xml.InnerText == "" )
            {
                isy_logger.WriteEntry( "Error: empty XML response for GetISYConfig." );
                throw new InvalidOperationException( "ISY Configuration cannot be empty." );
            }

            try 
            {
                XmlNode xml_node = xml.ChildNodes[1];

                //
                // deviceSpecs
                //
                list = xml_node.SelectNodes( "//deviceSpecs/*" );
                config.deviceSpecs = new DeviceSpecifications();
                foreach( XmlNode node in list ) 
                {
                    switch( node.Name )
                    {
                    case "make":             config.deviceSpecs.make             = node.InnerText;   break;
                    case "manufacturerURL":  config.deviceSpecs.manufacturerURL  = node.InnerText;   break;
                    case "model":            config.deviceSpecs.model            = node.InnerText;   break;
                    case "icon":             config.deviceSpecs.icon             = node.InnerText;   break;
                    case "archive":          config.deviceSpecs.archive          = node.InnerText;   break;
                    case "chart":            config.deviceSpecs.chart            = node.InnerText;   break;
                    // queryOnInit and oneNodeAtATime compare lowercase text, so "True" also counts
                    // as true; any other text means false.
                    case "queryOnInit":      if( node.InnerText.ToLower() == "true" )  config.deviceSpecs.queryOnInit     = true;   else    config.deviceSpecs.queryOnInit     = false;    break;
                    case "oneNodeAtATime":   if( node.InnerText.ToLower() == "true" )  config.deviceSpecs.oneNodeAtATime  = true;   else    config.deviceSpecs.oneNodeAtATime  = false;    break;
                    }
                }

                //
                // upnpSpecs
                //
                list = xml_node.SelectNodes( "//upnpSpecs/*" );
                config.upnpSpecs = new UPnPSpecifications();
                foreach( XmlNode node in list ) 
                {
                    switch( node.Name )
                    {
                    case "upnpDevice":
                        config.upnpSpecs.upnpDevice = new UPnPInfo();
                        // A upnpDevice or upnpService without a utype or version child makes
                        // SelectSingleNode return null. The exception lands in the outer catch,
                        // and the remaining fields are left unset.
                        config.upnpSpecs.upnpDevice.utype =   node.SelectSingleNode("utype").InnerText;
                        config.upnpSpecs.upnpDevice.version = node.SelectSingleNode("version").InnerText;
                        break;

                    case "upnpService":
                        config.upnpSpecs.upnpService = new UPnPInfo();
                        config.upnpSpecs.upnpService.utype =   node.SelectSingleNode("utype").InnerText;
                        config.upnpSpecs.upnpService.version = node.SelectSingleNode("version").InnerText;
                        break;
                    }
                }

                // XmlNodeList returns null for index 0 of an empty list, so a missing app,
                // app_version, platform or build_timestamp element throws here and stops the rest
                // of the parse.
                list = xml_node.SelectNodes( "//app" );
                config.app = list[0].InnerText;
                list = xml_node.SelectNodes( "//app_version" );
                config.app_version = list[0].InnerText;
                list = xml_node.SelectNodes( "//platform" );
                config.platform = list[0].InnerText;
                list = xml_node.SelectNodes( "//build_timestamp" );
                config.build_timestamp = list[0].InnerText;

                list = xml_node.SelectNodes( "//product/*" );
                config.product = new Product();
                foreach( XmlNode node in list ) 
                {
                    switch( node.Name )
                    {
                    case "id":    config.product.id      = node.InnerText;   break;
                    case "desc":  config.product.desc    = node.InnerText;   break;
                    }
                }

                list = xml_node.SelectNodes( "//features/*" );
                // The features are counted first so that the array can be sized before it is
                // filled.
                int num_features=0;
                foreach( XmlNode node in list )
                    num_features++;

                config.features = new Feature[num_features];
                int feature_num = 0;
                foreach( XmlNode node in list ) 
                {
                    config.features[feature_num] = new Feature();
                    try {
                        // A feature whose children are missing or malformed gets id 0, and the
                        // loop continues with the next feature. Unlike deviceSpecs, isInstalled
                        // and isAvailable need exactly "true".
                        config.features[feature_num].id = Int32.Parse(node.SelectSingleNode("id").InnerText);
                        config.features[feature_num].desc = node.SelectSingleNode("desc").InnerText;
                        config.features[feature_num].isInstalledSpecified = true;
                        if( node.SelectSingleNode("isInstalled").InnerText == "true" )
                            config.features[feature_num].isInstalled = true;
                        else
                            config.features[feature_num].isInstalled = false;
                        config.features[feature_num].isAvailableSpecified = true;
                        if( node.SelectSingleNode("isAvailable").InnerText == "true" )
                            config.features[feature_num].isAvailable = true;
                        else
                            config.features[feature_num].isAvailable = false;
                    } catch {
                        isy_logger.WriteEntry("Failed to find valid feature XML");
                        config.features[feature_num].id = 0;
                    }
                    feature_num++;
                }

            } 
            catch ( Exception ex ) 
            { 
                isy_logger.WriteEntry("Error: XML Processing error ");
                isy_logger.WriteEntry("   " + ex.Message);
            }

            return( config );
        }

        /// <summary>
        /// Reads the current debug level and the list of options. A failed request or an empty
        /// reply returns a default DBG. Each //DBG/options element contributes the text of its
        /// first option child; for example, two options elements give an array of length 2. Any
        /// parse exception returns whatever was filled so far.
        /// </summary>
        internal DBG GetDebugLevel()
        {
            XmlDocument xml;
            XmlNodeList list;
            DBG         dbg = new DBG();

            try 
            {
                xml = SendRequest("GetDebugLevel");     
            }
            catch 
            {
                isy_logger.WriteEntry(DEBUG1, "GetDebuglevel request to get the debug level failed.");
                return( dbg );
            }

            if( xml.InnerText == "" )
            {
                return( dbg );
            }

            try 
            {
                XmlNode xml_node = xml.ChildNodes[1];

                dbg.current = xml_node.SelectSingleNode("//DBG/current").InnerText;

                list = xml_node.SelectNodes("//DBG/options");

                if( list.Count > 0 )
                {
                    dbg.options = new string[list.Count];
                    int index = 0;

                    foreach( XmlNode node in list ) 
                    {
                        dbg.options[index] = node.SelectSingleNode("option").InnerText;
                        ++index;
                    }
                }
            }
            catch {}

            return( dbg );
        }

        /// <summary>
        /// Sends the chosen option. A failure is only logged at DEBUG1.
        /// </summary>
        internal void SetDebugLevel( string level )
        {
            Dictionary<string,string> param = new Dictionary<string,string>();

            param.Add( "option", level );

            try 
            {
                SendRequest("SetDebugLevel", param);     

            }
            catch 
            {
                isy_logger.WriteEntry(DEBUG1, "SetDebugLevel request to sent debug level to " + level + " failed.");
            }
        }

        #region program

        /// <summary>
        /// Creates a node for every entry that QueryD2D returns, including folders, since QueryD2D
        /// does not filter them. The initial Status is "31", which D2DStatusString shows as False,
        /// until a status update arrives. No subscriber event is raised here, unlike in
        /// RESTAddVariables.
        /// </summary>
        internal void GetAllD2D()
        {
            node        new_node;

            ArrayList prgm_list = QueryD2D();

            foreach( program_info info in prgm_list )
            {
                new_node = new node( m_name_parse_delim );
                new_node.Address = info.Address;
                new_node.Name = info.Name;
                new_node.Folder = info.Folder;
                new_node.ParentFolder = info.ParentFolder;
                new_node.Key = info.Key;
                new_node.Type = "100.0.0.0";
                new_node.Status = "31";
                new_node.Empty = false;
                new_node.Enabled = EnableDefault;

                isy_logger.WriteEntry( NOTICE, "Adding " + new_node.Name + " / " + new_node.Address );

                nodelist_in_use.WaitOne();
                isy_node.Add( new_node );
                nodelist_in_use.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reads all programs through the GetAllD2D request while holding prgm_cmd_mutex, and
        /// releases it on both return paths. In the reply, the document's first child holds the key
        /// at child 0 and the program list at child 1. Each program's first child carries id, name,
        /// folder and parent elements. Ids are used as given, with a "P" prefix and no hex
        /// conversion.
        /// </summary>
        private ArrayList QueryD2D()
        {
            ArrayList list = new ArrayList();

            isy_logger.WriteEntry(NOTICE, "Starting query for Programs.");
            prgm_cmd_mutex.WaitOne();

            XmlDocument xml;
     
            try
            {
                xml = SendRequest( "GetAllD2D" );
            }
            catch
            {
                prgm_cmd_mutex.ReleaseMutex();
                isy_logger.WriteEntry(DEBUG1, "QueryD2D request for all Program info failed.");
                return list;
            }

            isy_logger.WriteEntry(DUMP, xml.InnerXml);
            if( xml.InnerXml != "" )
            {
                program_info pi;
                XmlNode     xml_node = xml.FirstChild;
                // The same key is copied into every program_info and into m_program_key.
                XmlNode     key      = xml_node.ChildNodes[0];
                XmlNode     prgm_list= xml_node.ChildNodes[1];
                XmlNodeList nodes    = prgm_list.ChildNodes;
                Hashtable   folder_list = new Hashtable();
                Hashtable   parent_list = new Hashtable();

                isy_logger.WriteEntry(DEBUG2, "Key = " + key.InnerText);

                string addr, name;
                bool is_folder;
                foreach( XmlNode n in nodes)
                {
                    addr = "";
                    name = "";
                    is_folder = false;
                    xml_node = n.ChildNodes[0];

                    // First pass: records only folders, as address to name, so that the later
                    // passes can resolve parent ids whatever the order of the reply.
                    foreach( XmlNode xn in xml_node.ChildNodes)
                    {
                        if( xn.Name == "id" )
                        {
                            addr ="P" + xn.InnerText;
                        }
                        else if( xn.Name == "name" )
                        {
                            name = xn.InnerText;
                        }
                        else if( xn.Name == "folder" )
                        {
                            is_folder =true;
                        }
                    }
                    if( is_folder )
                    {
                        folder_list.Add( addr, name );
                    }
                }

                foreach( XmlNode n in nodes)
                {
                    addr = "";
                    name = "";
                    string parent_ref = "";
                    is_folder = false;
                    xml_node = n.ChildNodes[0];
                    foreach( XmlNode xn in xml_node.ChildNodes)
                    {
                        if( xn.Name == "id" )
                        {
                            addr = "P" + xn.InnerText;
                        }
                        else if( xn.Name == "name" )
                        {
                            name = xn.InnerText;
                        }
                        else if( xn.Name == "folder" )
                        {
                            is_folder = true;
                        }
                        else if( xn.Name == "parent" )
                        {
                            parent_ref = xn.InnerText;
                        }
                    }

                    // Second pass: maps each folder to its parent folder's name. A parent of "" or
                    // "0" counts as top level and adds no entry. For example, folder P5 with
                    // parent 2, where P2 is named "Lights", gives parent_list["P5"] = "Lights".
                    if( is_folder && parent_ref != "" && parent_ref != "0" )
                    {
                        parent_list.Add( addr, folder_list["P" + parent_ref] );
                    }
                }

                string parent;
                foreach( XmlNode n in nodes)
                {
                    parent = "";
                    xml_node = n.ChildNodes[0];
                    pi = new program_info();
                    foreach( XmlNode xn in xml_node.ChildNodes)
                    {
                        if( xn.Name == "id" )
                        {
                            pi.Address = "P" + xn.InnerText;
                        }
                        else if( xn.Name == "name" )
                        {
                            pi.Name = xn.InnerText;
                        }
                        else if( xn.Name == "folder" )
                        {
                            // This continue is inside the inner loop, so it only moves on to the
                            // next element of the same program.
                            continue;
                        }
                        else if( xn.Name == "parent" )
                        {
                            parent = "P" + xn.InnerText;
                            // A parent that is not a known folder leaves Folder and ParentFolder
                            // unset for this program.
                            if( folder_list[parent] != null )
                            {
                                pi.Folder = (string)folder_list[parent];

                                if( parent_list[parent] != null )
                                {
                                    pi.ParentFolder = (string)parent_list[parent];
                                }
                            }
                        }
                        else
                        {
                            isy_logger.WriteEntry(DEBUG2, "Program element (" + xn.Name + ") skipped.");
                        }
                    }
                    pi.Key = key.InnerText;
                    m_program_key = pi.Key;
                    pi.Checked = false;
                    list.Add( pi );
                }
            }
            else
            {
                isy_logger.WriteEntry(ERROR, "ISY program configuration query failed.");
            }

            prgm_cmd_mutex.ReleaseMutex();
            return( list );
        }

        /// <summary>
        /// Queues a program command rather than sending it at once. The address "P26" becomes the
        /// id "26", and TrimStart removes every leading 'P'. The program's Key is passed along with
        /// the command.
        /// </summary>
        internal void D2DCommand( node prgm, string command )
        {
            D2DParam    param;

            if( prgm.Address.StartsWith( "P" ) )
                param.id = prgm.Address.TrimStart('P');
            else
                param.id = prgm.Address;
            param.command = command;
            param.key = prgm.Key;

            c_queue.Add( this, new isyCmdArgs( prgm.Address, prgm.FullName, param ) );
        }
        

        /// <summary>
        /// Sends a program command while holding prgm_cmd_mutex. The command name is wrapped as
        /// XML; for example "run" becomes "&lt;cmd&gt;&lt;run /&gt;&lt;/cmd&gt;" and is passed in
        /// the CDATA parameter. The catch swallows send failures, so the mutex is always released.
        /// </summary>
        internal void D2DCommand( D2DParam p )
        {
            prgm_cmd_mutex.WaitOne();
            Dictionary<string,string> param = new Dictionary<string,string>();
            string command = "<cmd><" + p.command + " /></cmd>";
            param.Add( "id", p.id );
            param.Add( "key", p.key);
            param.Add( "CDATA", command );

            try
            {
                SendRequest( "D2DCommand", param );
            }
            catch
            {
                isy_logger.WriteEntry(DEBUG1, "D2DCommand failed to send " + p.command + " for program " + p.id );
            }
            prgm_cmd_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Applies run status from the GetAllD2DStatus request to program nodes while holding
        /// prgm_cmd_mutex. Each status element's hex id is turned into a decimal address; for
        /// example "001A" becomes "P26". FindNode returning a node with an empty Name counts as not
        /// found.
        /// </summary>
        internal void GetAllD2DStatus()
        {
            prgm_cmd_mutex.WaitOne();
            XmlDocument xml;

            try
            {
                xml = SendRequest( "GetAllD2DStatus" );
            }
            catch
            {
                prgm_cmd_mutex.ReleaseMutex();
                isy_logger.WriteEntry(DEBUG1, "GetAllD2DStatus request for program status failed.");
                return;
            }

            if( xml.InnerXml != "" )
            {
                XmlNodeList status_fields;
                XmlNodeList nodes = xml.SelectNodes("//status");
                string ad = "";
                string st = "";
                bool apply_status = false;

                isy_logger.WriteEntry( "prog_list has " + nodes.Count.ToString() + " nodes" );

                foreach( XmlNode n in nodes)
                {
                    if( n.Name == "status" )
                    {
                        ad = "";
                        st = "";
                        apply_status = false;
                        status_fields = n.ChildNodes;
                        foreach( XmlNode node in status_fields )
                        {
                            if( node.Name == "id" )
                            {
                                // AllowHexSpecifier reads bare hex digits; a "0x" prefix would not
                                // parse.
                                int num = Int32.Parse(node.InnerText, System.Globalization.NumberStyles.AllowHexSpecifier);
                                ad = num.ToString();
                            }
                            else if( node.Name == "s" )
                            {
                                st = node.InnerText;
                            }
                            else if( node.Name == "r" )
                            {
                                apply_status = true;
                            }
                            else if( node.Name == "f" )
                            {
                                apply_status = true;
                            }
                            else if( node.Name == "nsr" )
                            {
                                if( node.InnerXml != "" )
                                    apply_status = true;
                            }
                        }

                        // Status is applied only when an r or f element, or a non-empty nsr element,
                        // was present. Entries without them only log "should be filtered".
                        if( apply_status )
                        {
                            node n_node = FindNode( "P" + ad );
                            if( n_node.Name != "" )
                            {
                                isy_logger.WriteEntry(NOTICE, "  Setting " + n_node.Name + " to " + st );
                                n_node.Status = st;
                            }
                            else
                            {
                                isy_logger.WriteEntry(WARNING, "Program Status: Unable to find node for " + ad );
                            }
                        }
                        else
                        {
                            isy_logger.WriteEntry(DEBUG2, "Program " + ad + " should be filtered.");
                        }
                    }
                }
            }
            else
            {
                isy_logger.WriteEntry(ERROR, "Program Status: Empty XML response.");
            }

            prgm_cmd_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Turns the program status codes and the enabled/disabled words into text. Any other value
        /// is returned unchanged.
        /// </summary>
        internal string D2DStatusString( string status_num )
        {
            switch (status_num)
            {
            case "21":  return( "True" );
            case "31":  return( "False" );
            case "22":  return( "Running True" );
            case "33":  return( "Running False" );
            case "enabled":  return( "Enabled" );
            case "disabled": return( "Disabled" );
            }
            return( status_num );
        }

        /// <summary>
        /// Refreshes the program nodes. The slow path uses QueryD2D and takes each program's key
        /// from the reply; the fast path uses RESTGetPrograms and applies new_key. If the first
        /// attempt throws, RESTGetPrograms is tried once more, and the prgm_querys and
        /// prgm_query_fails counters record the attempts. prgm_cmd_mutex is a Mutex, and ownership
        /// is recursive, so QueryD2D's own WaitOne on the same thread does not block.
        /// </summary>
        internal void D2DKeyUpdate( string new_key, bool slow )
        {
            Dictionary<string,program_info> new_keys = new Dictionary<string,program_info>();
            ArrayList program_list;

            try
            {
                prgm_cmd_mutex.WaitOne();
                if( slow )
                    program_list = QueryD2D();
                else
                {
                    prgm_querys++;
                    program_list = RESTGetPrograms();
                }
            }
            catch
            {
                prgm_query_fails++;

                try
                {
                    prgm_querys++;
                    program_list = RESTGetPrograms();
                }
                catch
                {
                    prgm_query_fails++;
                    prgm_cmd_mutex.ReleaseMutex();
                    isy_logger.WriteEntry( "STATS: " + prgm_query_fails.ToString() + " of " + prgm_querys.ToString() + " program queries have failed." );
                    return;
                }
            }

            prgm_cmd_mutex.ReleaseMutex();

            // Dictionary.Add throws if two programs share an address.
            foreach( program_info pi in program_list )
                new_keys.Add( pi.Address, pi );

            node n;

            // The node list mutex is held for the whole reconcile, including the events raised and
            // the per-program status REST calls for new programs. Handlers of update_subscribers
            // must not wait on this mutex from another thread.
            nodelist_in_use.WaitOne();

            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for(int i = isy_node.Count-1; i >= 0; --i )
            {
                n = ((node)isy_node[i]);

                if( n.Category == node.insteon_type_t.TYPE_PROGRAM )
                {
                    //This node exists in the new list.. it's here
                    if( new_keys.ContainsKey( n.Address ) )
                    {
                        // the slow refresh gets the actual current key
                        // the fast refresh already has the key.
                        if( slow )
                            n.Key = new_keys[n.Address].Key;
                        else
                            n.Key = new_key;

                        n.Folder = new_keys[n.Address].Folder;
                        n.ParentFolder = new_keys[n.Address].ParentFolder;
                        n.Name = new_keys[n.Address].Name;

                        // Marking the entry as Checked tells the loop below that this program
                        // already has a node.
                        new_keys[n.Address].Checked = true;

                        if( n.Enabled ) //the enabled flag needs to be considered in all update events.
                            update_subscribers(this, new updateEventArgs( n, "rename_program" ));

                    }
                    //This node got deleted / removed.
                    else
                    {
                        isy_logger.WriteEntry( NOTICE, "Program " + n.Address + " has been deleted from ISY." );
                        if( n.Enabled ) //the enabled flag needs to be considered in all update events.
                            update_subscribers(this, new updateEventArgs( n, "delete_program" ));

                        isy_node.RemoveAt( i );
                    }

                }
            }

            // The entries still unchecked are programs with no node yet. Each one is created,
            // given its live status over REST, and announced with add_program whatever its Enabled
            // value.
            foreach (program_info program in new_keys.Values)
            {
                if( !program.Checked )
                {
                    //new program
                    n = new node( m_name_parse_delim );
                    n.Address = program.Address;
                    n.Name = program.Name;
                    n.Folder = program.Folder;
                    n.ParentFolder = program.ParentFolder;
                    n.Key = new_key;
                    n.Type = "100.0.0.0";
                    n.Status = "31";
                    n.Empty = false;
                    n.Enabled = EnableDefault;

                    isy_logger.WriteEntry( NOTICE, "Adding " + n.Name + " / " + n.Address );
                    RESTGetProgramStatus( ref n ); // Get the current program status
                    
                    isy_node.Add( n );

                    update_subscribers(this, new updateEventArgs( n, "add_program" ));

                }
            }


            nodelist_in_use.ReleaseMutex();
        }

        /// <summary>
        /// Reads the program nodes only through GetNodes and does not take nodelist_in_use itself.
        /// </summary>
        private void D2DNotify()
        {
            // Raises an update for each program node returned by GetNodes with the flag set.
            // Nothing is raised when no node_subscribers handler is attached.
            node[] nodes = GetNodes( node.insteon_type_t.TYPE_PROGRAM, true );
            node n;
            for( int i = 0; i < nodes.Length; ++i )
            {
                n = nodes[i];
                isy_logger.WriteEntry( NOTICE, "Updating " + n.Name + " to " + n.ToString() );
                if( node_subscribers != null )
                    node_subscribers(this,new updateEventArgs(n));
            }

        }

        #endregion
        #endregion

        #region IOEvents

        /// <summary>
        /// Returns the m_passed array itself, so callers share the same array and see later
        /// changes.
        /// </summary>
        internal int[] GoodEvents
        {
            get{ return( m_passed ); }
        }

        internal int[] FailEvents
        {
            get{ return( m_failed ); }
        }

        /// <summary>
        /// Indexes m_filtered directly by the enum value.
        /// </summary>
        internal bool IsFiltered( EventTypes index )
        {
            return m_filtered[(int)index];
        }

        /// <summary>
        /// Values of 40 and above are ignored, so their filter flags cannot be changed.
        /// </summary>
        internal void FilterEventMessages( EventTypes index, bool val)
        {
            if( (int)index < 40 )
                m_filtered[(int)index] = val;
        }

        #endregion
    }
}
