/*
 * Holds the mod's saved locations: player homes keyed by Steam id, named server warps, and the
 * WarpBlocks index. It persists them to warplib.xml in the world's mod save directory.
 * SetPlayerHome, ClearPlayerHome, SetServerWarp and ClearServerWarp each change a dictionary and
 * then rewrite the whole file through Write, which also has WarpBlocks write its own section. Read
 * with a null node loads that file, creating it from the current state if it is absent, then
 * recurses on the document element to fill the dictionaries. Server warps are gated per name by a
 * permission that SetServerWarp registers and GetServerWarps checks.
 */
using SDTM;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace SDTMWarpLib.Data
{
    public class Warps
    {
        /// <summary>
        /// Directory part of the save path. Read and Write both join it to configName with the
        /// platform separator.
        /// </summary>
        private String dataFilePath = FileUtils.GetCurrentWorldModSaveDir();
        private String configName = "warplib.xml";

        private Dictionary<String, Vector3i> playerHomes = new Dictionary<string, Vector3i>();
        private Dictionary<String, Vector3i> serverWarps = new Dictionary<string, Vector3i>();

		/// <summary>
		/// WarpBlocks does not save itself; its entries reach disk only as a section of this
		/// class's Write.
		/// </summary>
		public WarpBlocks warpBlocks = new WarpBlocks();

        public Warps()
        {

        }

        /// <summary>
        /// Returns Vector3i.zero when the id has no stored home.
        /// </summary>
        public Vector3i GetPlayerHome(string steamId)
        {

            if (!playerHomes.ContainsKey(steamId))
            {
                return Vector3i.zero;
            }


            return playerHomes[steamId];
        }

        public bool SetPlayerHome(string steamId, Vector3i pos)
        {
            // Removing and then adding overwrites an existing home instead of throwing on a
            // duplicate key.
            if (playerHomes.ContainsKey(steamId))
            {
                playerHomes.Remove(steamId);
            }

            playerHomes.Add(steamId, pos);

            Write();

            return true;
        }

        public bool ClearPlayerHome(String steamId)
        {
            // Dictionary.Remove ignores a missing key, so clearing an unset home still rewrites
            // the file.
            playerHomes.Remove(steamId);

            return Write();
        }

        public Dictionary<String, Vector3i> GetServerWarps(EntityPlayer player = null)
        {

            // Without a player, the stored dictionary itself is returned, so any change a caller
            // makes to it alters the saved warps.
            if (player == null)
            {
                return serverWarps;
            }

            Dictionary<String, Vector3i> output = new Dictionary<string, Vector3i>();

            // The client is looked up from the entity id as a string, and its ClientInfo is used
            // for every permission check below.
            ClientInfo cInfo = PlayerUtils.GetClientInfo(player.entityId.ToString());

            foreach (KeyValuePair<String, Vector3i> serverWarp in serverWarps)
            {
                // The permission name is warplib.serverwarps plus the warp name; for example, a
                // warp named shop needs warplib.serverwarps.shop.
                if (SDTM.API.Permissions.isAllowed(cInfo, "warplib.serverwarps." + serverWarp.Key))
                {
                    output.Add(serverWarp.Key, serverWarp.Value);
                }
            }

            return output;
            
        }

        public Vector3i GetServerWarp(string WarpName)
        {

            if (!serverWarps.ContainsKey(WarpName))
            {
                return Vector3i.zero;
            }


            return serverWarps[WarpName];
        }

        public bool SetServerWarp(string Warpname, Vector3i pos, int cost = -1)
        {
            if (serverWarps.ContainsKey(Warpname))
            {
                serverWarps.Remove(Warpname);
            }

            serverWarps.Add(Warpname, pos);

            // Registers the same per-warp permission name that GetServerWarps checks for this
            // warp.
            SDTM.API.Permissions.RegisterPermission("warplib.serverwarps." + Warpname);

            Write();

            return true;
        }

        public bool ClearServerWarp(String Warpname)
        {
            serverWarps.Remove(Warpname);

            Write();

            return true;
        }

        public bool Read(XmlNode WarpsElement)
        {
            // A null node means the data must be loaded from disk first.
            if (WarpsElement == null)
            {
                if (FileUtils.ensureDirectoryExists(dataFilePath))
                {

                    if (!File.Exists(dataFilePath + Path.DirectorySeparatorChar + configName))
                    {
                        // A missing file is first written from the current in-memory state, so
                        // Load below has a file to read.
                        if (!Write())
                        {
                            Log.Error("[WarpLib] Could not Create Initial Data: " + dataFilePath + Path.DirectorySeparatorChar + configName);
                            return false;
                        }
                    }

                    XmlDocument dataXML = new XmlDocument();
                    // A null resolver stops Load from fetching external DTDs or entities named in
                    // the file.
                    dataXML.XmlResolver = null;

                    try
                    {
                        // Only malformed XML is caught and reported; other exceptions thrown by
                        // Load pass to the caller.
                        dataXML.Load(dataFilePath + Path.DirectorySeparatorChar + configName);
                    }
                    catch (XmlException err)
                    {
                        Log.Error("[WarpLib] Could not Load Config: " + err.Message);
                        return false;
                    }

                    XmlNode WarpsFile = dataXML.DocumentElement;

                    // Recurses with a non-null node, so the file-loading branch runs once per
                    // call.
                    return Read(WarpsFile);

                }
                else
                {
                    Log.Error("[WarpLib] Could not save initial Mod Data");
                    return false;
                }
            }
            else
            {
                // Top-level children are dispatched by tag name, so section order in the file
                // doesn't matter. Entries are added to what is already loaded, and the
                // dictionaries are never cleared here.
                foreach (XmlNode pNode in WarpsElement.ChildNodes)
                {

                    if (pNode.Name == "PlayerWarps")
                    {
                        foreach (XmlNode child in pNode.ChildNodes)
                        {
                            String steamId = child.Attributes.GetNamedItem("steamid").Value;
                            String x = child.Attributes.GetNamedItem("x").Value;
                            String y = child.Attributes.GetNamedItem("y").Value;
                            String z = child.Attributes.GetNamedItem("z").Value;

                            int intX;
                            int intY;
                            int intZ;

                            if (Int32.TryParse(x, out intX))
                            {
                                if (Int32.TryParse(y, out intY))
                                {
                                    if (Int32.TryParse(z, out intZ))
                                    {

                                        Vector3i pos = new Vector3i(intX, intY, intZ);

                                        // Existing entries win: a second element for the same id,
                                        // or an id set before Read ran, is logged and ignored.
                                        if (playerHomes.ContainsKey(steamId))
                                        {
                                            Log.Out("[WarpLib] Player Home Already Loaded: " + steamId);
                                        }
                                        else
                                        {
                                            playerHomes.Add(steamId, pos);
                                        }
                                    }
                                    else
                                    {
                                        Log.Out("[WarpLib] Player Home Invalid Z Value: " + z);
                                    }
                                }
                                else
                                {
                                    Log.Out("[WarpLib] Player Home Invalid Y Value: " + y);
                                }
                            }
                            else
                            {
                                Log.Out("[WarpLib] Player Home Invalid X Value: " + x);
                            }
                        }
                    }
                    else if (pNode.Name == "ServerWarps")
                    {
                        // Same parsing and duplicate rules as player homes, keyed by the name
                        // attribute instead of steamid.
                        foreach (XmlNode child in pNode.ChildNodes)
                        {

                            

                            String warpname = child.Attributes.GetNamedItem("name").Value;
                            String x = child.Attributes.GetNamedItem("x").Value;
                            String y = child.Attributes.GetNamedItem("y").Value;
                            String z = child.Attributes.GetNamedItem("z").Value;

                            int intX;
                            int intY;
                            int intZ;

                            if (Int32.TryParse(x, out intX))
                            {
                                if (Int32.TryParse(y, out intY))
                                {
                                    if (Int32.TryParse(z, out intZ))
                                    {

                                        Vector3i pos = new Vector3i(intX, intY, intZ);

                                        // The first warp loaded under a name is kept; later ones
                                        // are logged and skipped.
                                        if (serverWarps.ContainsKey(warpname))
                                        {
                                            Log.Out("[WarpLib] Server Warp Already Loaded: " + warpname);
                                        }
                                        else
                                        {
                                            serverWarps.Add(warpname, pos);
                                        }
                                    }
                                    else
                                    {
                                        Log.Out("[WarpLib] Server Warp Invalid Z Value: " + z);
                                    }
                                }
                                else
                                {
                                    Log.Out("[WarpLib] Server Warp Invalid Y Value: " + y);
                                }
                            }
                            else
                            {
                                Log.Out("[WarpLib] Server Warp Invalid X Value: " + x);
                            }
                        }
                    }else if (pNode.Name == "WarpBlocks"){
                        Log.Out("LOADING Warp Block Settings");
                        // The return value is ignored; bad warp block elements are logged inside
                        // WarpBlocks.Read itself.
                        warpBlocks.Read(pNode);
                    } else
                    {
                        // Unknown sections are logged and skipped rather than failing the load.
                        Log.Out("[WarpLib] Invalid Warp Data Tag:" + pNode.Name);
                    }
                }

                return true;

            }

        }


        /// <summary>
        /// Writes the whole state again every time and closes the writer when done, so a writer
        /// passed in can't be used afterwards. Server warp names are escaped for XML.
        /// </summary>
        public bool Write(StreamWriter sw = null)
        {

            // With no writer supplied, warplib.xml is opened through StreamWriter(path), which
            // replaces the file's previous contents.
            if (sw == null)
            {
                if (FileUtils.ensureDirectoryExists(dataFilePath))
                {
                    sw = new StreamWriter(dataFilePath + Path.DirectorySeparatorChar + configName);
                }
            }

            // Writes PlayerWarps, ServerWarps and then WarpBlocks under a single Warps root,
            // matching the tag names Read dispatches on.
            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sw.WriteLine("<Warps>");
            sw.WriteLine("\t<PlayerWarps>");

            foreach (KeyValuePair<String, Vector3i> playerHome in playerHomes)
            {

                Vector3i pos = playerHome.Value;

                sw.WriteLine("\t\t<warp steamid=\"" + playerHome.Key + "\" x=\"" + pos.x + "\" y=\"" + pos.y + "\" z=\"" + pos.z + "\"/>");
            }

            sw.WriteLine("\t</PlayerWarps>");

            sw.WriteLine("\t<ServerWarps>");

            foreach (KeyValuePair<String, Vector3i> serverWarp in serverWarps)
            {

                Vector3i pos = serverWarp.Value;

                sw.WriteLine("\t\t<warp name=\"" + System.Security.SecurityElement.Escape(serverWarp.Key) + "\" x=\"" + pos.x + "\" y=\"" + pos.y + "\" z=\"" + pos.z + "\"/>");
            }

            sw.WriteLine("\t</ServerWarps>");

			// WarpBlocks writes its section into the same writer before the root element is
			// closed.
			warpBlocks.Write (sw);

            sw.WriteLine("</Warps>");

            sw.Flush();
            sw.Close();

            return true;
        }
    }
}
