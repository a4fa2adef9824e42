// Stand-in for the SDTM server library that the mod is built on: chat commands, game events,
// permissions, item, block and player helpers, config files and chat colours. A small working
// replacement written from the mod's calls; the host program in example/ drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace SDTM
{
    public class API
    {
        public static API Instance = new API();
        private Events events = new Events();
        private Permissions permissions = new Permissions();
        private Dictionary<string, Action<List<string>, ClientInfo>> chatHandlers = new Dictionary<string, Action<List<string>, ClientInfo>>();
        private Dictionary<string, string> chatPermissions = new Dictionary<string, string>();

        public static Events Events
        {
            get
            {
                return Instance.events;
            }
        }

        public static Permissions Permissions
        {
            get
            {
                return Instance.permissions;
            }
        }

        public void RegisterChatCommand(string name, string description, string usage, Action<List<string>, ClientInfo> handler, string permission)
        {
            chatHandlers[name] = handler;
            chatPermissions[name] = permission;
        }

        /// <summary>
        /// Runs the chat command that a "!name arg..." line names, when the client holds its
        /// permission. Answers false when no chat command takes the line.
        /// </summary>
        public bool HandleChat(ClientInfo cInfo, string line)
        {
            List<string> words = new List<string>(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (words.Count == 0 || !words[0].StartsWith("!") || !chatHandlers.ContainsKey(words[0].Substring(1)))
            {
                return false;
            }
            string name = words[0].Substring(1);
            words.RemoveAt(0);
            if (Permissions.isAllowed(cInfo, chatPermissions[name]))
            {
                chatHandlers[name](words, cInfo);
            }
            else
            {
                PlayerUtils.SendChatMessageAs(cInfo, COLORS.ColorError(CommandUtils.MSG.DENIED), COLORS.ColorModName(name));
            }
            return true;
        }
    }

    /// <summary>
    /// Handlers that the mod adds and the host raises.
    /// </summary>
    public class Events
    {
        public Action OnGameStartDone;
        public Action<EntityPlayer, EntityItem> OnPlayerDroppedItem;
        public Action<EntityPlayer, Buff> OnPlayerBuffAdded;
        public Action<TileEntityLootContainer, int, ItemStack, ItemStack> OnLootContainerItemChanged;
    }

    /// <summary>
    /// Every player is in the regular group. A player's own setting wins over the group's; with
    /// neither, the permission is not held.
    /// </summary>
    public class Permissions
    {
        private HashSet<string> registered = new HashSet<string>();
        private Dictionary<string, bool> userPermissions = new Dictionary<string, bool>();
        private Dictionary<string, bool> groupPermissions = new Dictionary<string, bool>();

        public string DefaultRegularGroupName
        {
            get
            {
                return "regular";
            }
        }

        public void RegisterPermission(string key)
        {
            registered.Add(key);
        }

        public bool isAllowed(ClientInfo cInfo, string key)
        {
            bool allowed;
            if (userPermissions.TryGetValue(cInfo.playerId + " " + key, out allowed))
            {
                return allowed;
            }
            return groupPermissions.TryGetValue(DefaultRegularGroupName + " " + key, out allowed) && allowed;
        }

        public void SetUserPermission(string playerId, string key, bool allowed)
        {
            userPermissions[playerId + " " + key] = allowed;
        }

        public void ClearUserPermission(string playerId, string key)
        {
            userPermissions.Remove(playerId + " " + key);
        }

        public void SetGroupPermission(string group, string key, bool allowed)
        {
            groupPermissions[group + " " + key] = allowed;
        }
    }

    public class ItemUtils
    {
        public static readonly ItemUtils Instance = new ItemUtils();

        /// <summary>
        /// Null when the game has no such item.
        /// </summary>
        public ItemValue GetItemValue(string name)
        {
            int type = Array.IndexOf(ItemValue.Names, name);
            return type > 0 ? new ItemValue(type) : null;
        }

        public static string GetItemName(int type)
        {
            return type >= 0 && type < ItemValue.Names.Length ? ItemValue.Names[type] : null;
        }
    }

    public static class BlockUtils
    {
        public static BlockValue GetBlock(Vector3i pos)
        {
            return GameManager.Instance.World.GetBlock(pos);
        }
    }

    public static class PlayerUtils
    {
        public static ClientInfo GetClientInfo(string entityId)
        {
            return GameManager.Instance.World.Clients.Find(c => c.entityId.ToString() == entityId);
        }

        public static ClientInfo GetClientInfo(EntityPlayer player)
        {
            return GetClientInfo(player.entityId.ToString());
        }

        public static string GetSteamID(string entityId)
        {
            return GetClientInfo(entityId).playerId;
        }

        public static EntityPlayer GetEntityPlayer(ClientInfo cInfo)
        {
            return GameManager.Instance.World.Players[cInfo.entityId];
        }

        public static Vector3i GetBlockPosition(EntityPlayer player)
        {
            return player.GetBlockPosition();
        }

        public static void SetPosition(ClientInfo cInfo, Vector3i pos)
        {
            SetPosition(GetEntityPlayer(cInfo), pos);
        }

        public static void SetPosition(EntityPlayer player, Vector3i pos)
        {
            player.position = new Vector3(pos.x, pos.y, pos.z);
            Console.WriteLine(GetClientInfo(player).playerName + " moved to " + pos.x + ", " + pos.y + ", " + pos.z);
        }

        public static void SendChatMessageAs(ClientInfo cInfo, string message, string senderName)
        {
            Console.WriteLine("[chat to " + cInfo.playerName + "] " + senderName + ": " + message);
        }
    }

    /// <summary>
    /// One small XML file a name in the server's config folder.
    /// </summary>
    public class XMLConfig
    {
        private string path;
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public XMLConfig(string name)
        {
            path = Path.Combine(FileUtils.SaveDir, "Config", name + ".xml");
        }

        public bool Load()
        {
            if (!File.Exists(path))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement setting in doc.DocumentElement.ChildNodes)
            {
                values[setting.GetAttribute("name")] = setting.GetAttribute("value");
            }
            return true;
        }

        public string Get(string key)
        {
            string value;
            values.TryGetValue(key, out value);
            return value;
        }

        public void Set(string key, string value)
        {
            values[key] = value;
        }

        public bool Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("config");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> kv in values)
            {
                XmlElement setting = doc.CreateElement("setting");
                setting.SetAttribute("name", kv.Key);
                setting.SetAttribute("value", kv.Value);
                root.AppendChild(setting);
            }
            FileUtils.ensureDirectoryExists(Path.GetDirectoryName(path));
            doc.Save(path);
            return true;
        }
    }

    public static class FileUtils
    {
        /// <summary>
        /// The save folder the host was started with.
        /// </summary>
        public static string SaveDir = ".";

        public static string GetCurrentWorldModSaveDir()
        {
            return Path.Combine(SaveDir, "World", "ModData");
        }

        public static bool ensureDirectoryExists(string path)
        {
            return Directory.CreateDirectory(path).Exists;
        }
    }

    public static class COLORS
    {
        public const string DEFAULT = "[-]";

        public static string ColorError(string text)
        {
            return "[FF0000]" + text + DEFAULT;
        }

        public static string ColorModName(string text)
        {
            return "[00FF00]" + text + DEFAULT;
        }
    }

    public static class CommandUtils
    {
        public static class MSG
        {
            public const string DENIED = "You do not have permission to do that.";
        }
    }
}
