/*
 * Serves as the mod's entry object. Its constructor registers permission nodes, reads the enabled
 * flag from the "warplib" XML config, registers the chat commands and, when the payday mod is
 * loaded, seeds the home-warp price. Warp data is read only when the game-start event fires; that
 * handler then hooks grenade drops and, if any block carries the trigger buff, the buff and
 * loot-container events. Player homes, server warps and teleport-pad codes all live in one Warps
 * object, which the static helpers reach through Instance. A zero vector means "not set", so a
 * home or warp at 0,0,0 reads as absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace SDTMWarpLib
{
    public class API : ModApiAbstract
    {
        /// <summary>
        /// Defaults to true. LoadConfig overwrites it only when the config loads and holds a
        /// non-empty "enabled" value.
        /// </summary>
        private bool _Enabled = true;
        /// <summary>
        /// Set once in the constructor when the payday mod is loaded. While it is false, the chat
        /// commands skip every price lookup and charge.
        /// </summary>
        public bool _PaydayEnabled = false;
        /// <summary>
        /// Default price for the "homewarp.gohome" product. It is written only if the payday mod
        /// has no price for that product yet.
        /// </summary>
        private int homeWarpCost = 120;
        private Dictionary<string, Vector3> _warpList = new Dictionary<string, Vector3>();

        /// <summary>
        /// Holds homes, server warps and warp-block codes. It starts empty and is replaced by
        /// LoadWarpData at game start, so static helpers called before that see no homes or warps.
        /// </summary>
        protected Data.Warps WarpData = new Data.Warps();
        /// <summary>
        /// Looks the mod up by name on every access and casts its API object. The as-cast yields
        /// null if that object is not of this type.
        /// </summary>
        public static API Instance
        {
            get
            {

                Mod modWarpLib = ModManager.GetMod("7DTMWarpLib");
                return modWarpLib.ApiInstance as API;
            }
        }

        protected Data.WarpBlocks WarpBlocks = new Data.WarpBlocks();

        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
            }
        }

        /// <summary>
        /// Builds a new array from the server-warp keys on each read, so changing the returned
        /// array does not change the stored warps.
        /// </summary>
        public string[] WarpNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string n in WarpData.GetServerWarps().Keys)
                {
                    names.Add(n);
                }
                return names.ToArray();
            }
        }
        /// <summary>
        /// Runs when the mod framework creates the API object. Reading warp data is left to
        /// OnLibGameStartDone, which is subscribed at the end.
        /// </summary>
        public API()
        {
            RegisterPermissions();
            LoadConfig();
            ChatCommands.Init();
            // This check runs only once, at construction, and decides payday pricing for the whole
            // session.
            if (ModManager.ModLoaded("7DTMPaydayLib"))
            {
                _PaydayEnabled = true;
                Log.Out("Integrating Paydaylib");
                IntegratePayDayLib();
            }
            else
            {
                Log.Out("NO PAYDAY");
            }
            SDTM.API.Events.OnGameStartDone += OnLibGameStartDone;
        }
        /// <summary>
        /// Reloads warp data, then subscribes to further events only when the content they need
        /// exists. The grenade handler needs a "warpgrenade" item. The buff and container handlers
        /// need at least one block whose walk-on buffs include "tprequesttrigger", compared
        /// case-insensitively.
        /// </summary>
        public void OnLibGameStartDone()
        {
            LoadWarpData();
            ItemValue iv = SDTM.ItemUtils.Instance.GetItemValue("warpgrenade");
            if (iv != null)
            {
                SDTM.API.Events.OnPlayerDroppedItem += OnLibPlayerDroppedItem;
            }
            bool registerTriggers = false;
            // The break inside leaves only the buff loop, so the check at the top of this loop
            // stops the block scan after the first matching block.
            foreach(Block block in Block.list)
            {
                if (registerTriggers) break;
                if (block != null )
                {
                    if (block.BuffsWhenWalkedOn != null)
                    {
                        if (block.BuffsWhenWalkedOn.Length > 0)
                        {
                            foreach (string buff in block.BuffsWhenWalkedOn)
                            {
                                if (buff.ToLower() == "tprequesttrigger")
                                {
                                    registerTriggers = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (registerTriggers)
            {
                SDTM.API.Events.OnPlayerBuffAdded += PlayerBuffAdded;
                SDTM.API.Events.OnLootContainerItemChanged += ContainerInventoryChanged;
            }
        }
        /// <summary>
        /// Every drop is checked by item name. Only a warp grenade creates and queues a
        /// WarpGrenade, which later moves the dropper to where the item lies.
        /// </summary>
        public void OnLibPlayerDroppedItem(EntityPlayer player, EntityItem ei)
        {
            if (SDTM.ItemUtils.GetItemName(ei.itemStack.itemValue.type).Equals("warpgrenade"))
            {
                WarpGrenade wg = new WarpGrenade(player, ei);
                wg.Queue();   
            }
        }
        /// <summary>
        /// When the container of a trigger block changes, the item in slot 0 becomes that block's
        /// code and the warp data is saved at once. Containers on other blocks are ignored. The
        /// slot and item arguments are not read, so slot 0 is taken whichever slot changed.
        /// </summary>
        public void ContainerInventoryChanged(TileEntityLootContainer container, int slot, ItemStack oldItem, ItemStack newItem)
        {
            Vector3i blockpos = container.ToWorldPos();
            BlockValue bv = SDTM.BlockUtils.GetBlock(blockpos);
            Console.WriteLine(bv.type);
            Block block = Block.list[bv.type];
            if (block != null)
            {
                if (block.BuffsWhenWalkedOn != null)
                {
                    if (block.BuffsWhenWalkedOn.Length > 0)
                    {
                        foreach (string buff in block.BuffsWhenWalkedOn)
                        {
                            if (buff.ToLower() == "tprequesttrigger")
                            {
                                Log.Out(string.Format("{0}, {1}, {2}", blockpos.x, blockpos.y, blockpos.z));
                                WarpData.warpBlocks.SetBlockCode(blockpos, container.items[0]);
                                SaveWarpData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles teleport pads. A "tpcooldown" buff triggers a lookup of the pad under the
        /// player, its code item and the destination that code leads to. The buff is kept only when
        /// the player is teleported; in every other case it is removed below.
        /// </summary>
        public void PlayerBuffAdded(EntityPlayer player, Buff buff)
        {
            if (buff.Name != "" && buff.Name != null)
            {
                Log.Out(buff.Name);
                if (buff.Name.ToLower() == "tpcooldown")
                {
                    // Example: for a player at y 64, y 63 is checked first; if that block is air,
                    // y 62 is used instead. Only one extra step down is tried.
                    Vector3i blockPos = player.GetBlockPosition();
                    blockPos.y--;
                    if (GameManager.Instance.World.GetBlock(blockPos).Equals(BlockValue.Air))
                    {
                        Log.Out("AIR");
                        blockPos.y--;
                    }
                    Log.Out(string.Format("{0}, {1}, {2}", blockPos.x, blockPos.y, blockPos.z));
                    ItemStack itemStack = WarpData.warpBlocks.GetBlockCode(blockPos);
                    if (itemStack != null)
                    {
                        
                        Log.Out("GETTING DESTINATION");
                        Log.Out(itemStack.itemValue.type.ToString());
                        Console.WriteLine(itemStack.ToString());
                        // Vector3i.zero from this lookup means no destination matches the code,
                        // and the player is not moved.
                        Vector3i dest = WarpData.warpBlocks.GetDestinationBlock(blockPos, itemStack);
                        if (dest != Vector3i.zero)
                        {
                            ClientInfo cInfo = SDTM.PlayerUtils.GetClientInfo(player);
                            Log.Out("SETTING PLAYER POSITION");
                            SDTM.PlayerUtils.SetPosition(cInfo, dest);
                            // Returning here skips the RemoveBuff call below, so a successful
                            // teleport keeps the cooldown buff.
                            return;
                        }
                        else
                        {
                            Log.Out("NO DESTINATION");
                        }
                    }
                    else
                    {
                        Log.Out("NULL ITEM STACK");
                    }
                    player.Stats.RemoveBuff(buff.NetId);
                }
            }
            else
            {
                Log.Out("THE BUFF WITH NO NAME");
            }
        }
        /// <summary>
        /// The existing price is checked first, so a price already set in the payday mod is not
        /// overwritten by the default of 120.
        /// </summary>
        public void IntegratePayDayLib()
        {
            
            PaydayLib.Products.Init();
            if (!SDTMPaydayLib.API.Instance.HasProductPrice("homewarp.gohome"))
            {
                SDTMPaydayLib.API.Instance.SetProductPrice("homewarp.gohome", homeWarpCost);
            }
        }
        /// <summary>
        /// Registers three warplib nodes. The chat commands check separate warplib.chatcommands.*
        /// nodes, plus a warplib.serverwarps.&lt;name&gt; node for each warp.
        /// </summary>
        public void RegisterPermissions()
        {
            SDTM.API.Permissions.RegisterPermission("warplib.warp");
            SDTM.API.Permissions.RegisterPermission("warplib.warps");
            SDTM.API.Permissions.RegisterPermission("warplib.serverwarps");
        }
        /// <summary>
        /// If the load fails, it returns early and keeps the defaults. A missing or empty "enabled"
        /// value keeps the current flag. Any other text except "true", in any case, disables the
        /// mod.
        /// </summary>
        public void LoadConfig()
        {
            SDTM.XMLConfig cfg = new SDTM.XMLConfig("warplib");
            if(!cfg.Load())
            {
                Log.Out("Could not Load WarpLib config");
                return;
            }

            string value =cfg.Get("enabled");
            if (value != null && value != "")
            {
                _Enabled = value.ToLower() == "true";
            }
            Log.Out("WarpLib Config Loaded:");
            return;
        }

        /// <summary>
        /// Writes only the enabled flag. The warpset console command calls it right after changing
        /// that flag.
        /// </summary>
        public void SaveConfig()
        {
            SDTM.XMLConfig cfg = new SDTM.XMLConfig("warplib");
            cfg.Set("enabled", (Enabled ? "true" : "false"));
            if (!cfg.Save())
            {
                Log.Out("Could not Save WarpLib Config");
            }
        }

        /// <summary>
        /// Replaces the in-memory data with a fresh object before reading, so entries held only in
        /// memory are discarded. Returns the result of Read.
        /// </summary>
        public bool LoadWarpData()
        {
            WarpData = new Data.Warps();
            return WarpData.Read(null);
        }

        public bool SaveWarpData()
        {
            return WarpData.Write(null);
        }


        #region static utility methods
        /// <summary>
        /// Players are keyed by the SteamID looked up from their entity id. A home at 0,0,0 counts
        /// as no home.
        /// </summary>
        public static bool PlayerHasHome(EntityPlayer player)
        {
            string SteamID = SDTM.PlayerUtils.GetSteamID(player.entityId.ToString());
            return (Instance.WarpData.GetPlayerHome(SteamID) != Vector3i.zero);
        }
        public static Vector3i GetPlayerHome(EntityPlayer player)
        {
            string SteamID = SDTM.PlayerUtils.GetSteamID(player.entityId.ToString());
            return Instance.WarpData.GetPlayerHome(SteamID);
        }
        /// <summary>
        /// Stores the player's current block position and always reports true.
        /// </summary>
        public static bool SetPlayerHome(EntityPlayer player)
        {
            string SteamID = SDTM.PlayerUtils.GetSteamID(player.entityId.ToString());
            Vector3i pos = SDTM.PlayerUtils.GetBlockPosition(player);
            Instance.WarpData.SetPlayerHome(SteamID, pos);
            return true;
        }
        public static bool ClearPlayerHome(EntityPlayer player)
        {
            string SteamID = SDTM.PlayerUtils.GetSteamID(player.entityId.ToString());
            Instance.WarpData.ClearPlayerHome(SteamID);

            return true;
        }
        /// <summary>
        /// Does not check for a home. The shown callers test PlayerHasHome first, because an unset
        /// home comes back as Vector3i.zero.
        /// </summary>
        public static void WarpPlayerHome(EntityPlayer player)
        {
            string SteamID = SDTM.PlayerUtils.GetSteamID(player.entityId.ToString());
            Vector3i pos = Instance.WarpData.GetPlayerHome(SteamID);

            SDTM.PlayerUtils.SetPosition(player, pos);
        }
        /// <summary>
        /// Existence is judged by position, so a warp stored at 0,0,0 reads as missing.
        /// </summary>
        public static bool ServerWarpExists(string WarpName)
        {
            Vector3i wp = Instance.WarpData.GetServerWarp(WarpName);
            return wp != Vector3i.zero;
        }
        public static Dictionary<string, Vector3i> GetServerWarps(EntityPlayer player=null)
        {
            return Instance.WarpData.GetServerWarps(player);
        }
        /// <summary>
        /// Turns a float world position into block coordinates and hands it to the Vector3i
        /// overload.
        /// </summary>
        public static bool SetServerWarp(string name, UnityEngine.Vector3 pos, int cost=-1)
        {
            Vector3i pos2 = new Vector3i(pos.x, pos.y, pos.z);
            return SetServerWarp(name, pos2, cost);
        }
        /// <summary>
        /// The warp is stored in the warp data with a price of -1. A cost above -1 goes only to the
        /// payday product "serverwarp.&lt;name&gt;", and only when payday is enabled. Example:
        /// SetServerWarp("mall", pos, 50) stores the position and prices "serverwarp.mall" at 50;
        /// with cost -1, no product price is written. Returns false only when the data store
        /// rejects the warp.
        /// </summary>
        public static bool SetServerWarp(string name, Vector3i pos, int cost = -1)
        {
            if (Instance.WarpData.SetServerWarp(name, pos, -1))
            {
                if (Instance._PaydayEnabled && cost > -1)
                {
                    return SetServerWarpPrice(name, cost);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Always returns true. It builds the product name the same way as GetServerWarpPrice, so
        /// both refer to the same price.
        /// </summary>
        public static bool SetServerWarpPrice(string name, int cost)
        {
            string productName = "serverwarp." + name;
            SDTMPaydayLib.API.Instance.SetProductPrice(productName, cost);

            return true;
        }
        /// <summary>
        /// The chat commands treat a result of -1 as no price and charge only when it is above -1.
        /// </summary>
        public static int GetServerWarpPrice(string name)
        {
            string productName = "serverwarp." + name;
            return SDTMPaydayLib.API.Instance.GetProductPrice(productName);
        }
        public static int GetWarpHomePrice()
        {
            string productName = "homewarp.gohome";
            return SDTMPaydayLib.API.Instance.GetProductPrice(productName);
        }
        public static string GetCurrencyName()
        {
            return SDTMPaydayLib.API.Instance.CurrencyName;
        }
        public static bool RemoveServerWarp(string name)
        {
            return Instance.WarpData.ClearServerWarp(name);
        }
        /// <summary>
        /// Does not check whether the warp exists. The shown commands call ServerWarpExists before
        /// calling this.
        /// </summary>
        public static void WarpPlayer(EntityPlayer player, string warpName)
        {
            Vector3i pos = Instance.WarpData.GetServerWarp(warpName);
            SDTM.PlayerUtils.SetPosition(player, pos);
        }
        #endregion

    }

}
