/*
 * Implements the in-game chat commands for listing warps, warping, and setting, clearing and using
 * a home warp. Each command is gated by its own warplib.chatcommands.* permission and replies by
 * chat message. When the payday mod is present, prices appear in the listing and are charged
 * before the teleport, with -1 meaning free. A server warp also needs its own
 * warplib.serverwarps.<name> node, both to be listed by !warps and to be used with !warp.
 */
using System.Collections.Generic;

namespace SDTMWarpLib
{
    public class ChatCommands
    {
        /// <summary>
        /// Each command is registered with its name, help text, usage, handler and the permission
        /// node that the handler itself checks.
        /// </summary>
        public static void Init()
        {
            SDTM.API api = SDTM.API.Instance;
            api.RegisterChatCommand("warps", "Lists Available Warps", "!warps", Warps, "warplib.chatcommands.warps");
            api.RegisterChatCommand("warp", "Warps you to the named Server Warp", "!warp <warpname>", Warp, "warplib.chatcommands.warp");
            api.RegisterChatCommand("sethome", "Sets your Home Warp to your Current Location", "!sethome - Sets your Home Warp to your Current Location", SetHome, "warplib.chatcommands.sethome");
            api.RegisterChatCommand("clearhome", "Clears your Home Warp", "!clearhome - Clears your Home Warp", ClearHome, "warplib.chatcommands.clearhome");
            api.RegisterChatCommand("gohome", "Teleports you to your Home Location", "!gohome - Teleports you to your Home Location", GoHome, "warplib.chatcommands.gohome");
            
        }

        /// <summary>
        /// The home line appears only when a home is set. Server warps appear only with the warp
        /// permission, and each one only with its own node.
        /// </summary>
        public static void Warps(List<string> _params, ClientInfo _cInfo)
        {
            if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.chatcommands.warps"))
            {
                EntityPlayer player = SDTM.PlayerUtils.GetEntityPlayer(_cInfo);
               
                Vector3i home = API.GetPlayerHome(player);
                if (home != Vector3i.zero)
                {
                    // Example: a home at 10, 64, -20 priced at 120 gives "10, 64, -20(120 "
                    // followed by the currency name and ")".
                    string msg = home.x.ToString() + ", " + home.y.ToString() + ", " + home.z.ToString();
                    if (API.Instance._PaydayEnabled)
                        msg += "(" + API.GetWarpHomePrice().ToString() + " " + API.GetCurrencyName() + ")";
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, msg, "[00FFFF]Home Warp" + SDTM.COLORS.DEFAULT);
                    
                }
                // Listing server warps requires the warp command permission, so a player without
                // it sees only their home.
                if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.chatcommands.warp"))
                {
                    Dictionary<string, Vector3i> warps = API.GetServerWarps(player);
                    foreach (KeyValuePair<string, Vector3i> kp in warps)
                    {
                        if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.serverwarps." + kp.Key))
                        {
                            string msg = kp.Value.x.ToString() + ", " + kp.Value.y.ToString() + ", " + kp.Value.z.ToString();
                            if (API.Instance._PaydayEnabled)
                                msg += "(" + API.GetServerWarpPrice(kp.Key).ToString() + " " + API.GetCurrencyName() + ")";
                            SDTM.PlayerUtils.SendChatMessageAs(_cInfo, msg, "[00FFFF]" + kp.Key + SDTM.COLORS.DEFAULT);
                        }
                    }
                }
            }
            else
            {
                SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError(SDTM.CommandUtils.MSG.DENIED), SDTM.COLORS.ColorModName("Warps"));
            }
        }
        /// <summary>
        /// Checks run in this order: command permission, argument present, per-warp permission,
        /// warp exists, payment. If any check fails, an error is sent and the player is not moved.
        /// </summary>
        public static void Warp(List<string> _params, ClientInfo _cInfo)
        {
            if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.chatcommands.warp"))
            {
                if (_params.Count < 1)
                {
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("Usage: !warp <warpname>"), SDTM.COLORS.ColorModName("Warp"));
                    return;
                }
                string WarpName = _params[0];
                if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.serverwarps." + WarpName))
                {
                    if (API.ServerWarpExists(WarpName))
                    {
                        int cost = -1;
                        if (API.Instance._PaydayEnabled)
                        {
                            cost = API.GetServerWarpPrice(WarpName);
                            // A price of -1 means the warp is free. A price of 0 or more must be
                            // paid before the teleport.
                            if (cost > -1)
                            {
                                if(!SubtractWarpCost(_cInfo, cost))
                                {
                                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("You cannot afford that."), SDTM.COLORS.ColorModName("Warp"));
                                    return;
                                }
                            }
                        }
                        API.WarpPlayer(SDTM.PlayerUtils.GetEntityPlayer(_cInfo), WarpName);
                    }
                    else
                    {
                        SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("Warp not Found"), SDTM.COLORS.ColorModName("Warp"));
                    }
                }
                else
                {
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError(SDTM.CommandUtils.MSG.DENIED), SDTM.COLORS.ColorModName("Warp"));
                }
            }
            else
            {
                SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError(SDTM.CommandUtils.MSG.DENIED), SDTM.COLORS.ColorModName("Warp"));
            }
        }
        /// <summary>
        /// Delegates to the payday mod. A false result is reported to the player as being unable to
        /// afford the warp.
        /// </summary>
        private static bool SubtractWarpCost(ClientInfo cInfo, int amount)
        {
            return SDTMPaydayLib.API.Instance.Subtract(cInfo, amount, true);
        }
        /// <summary>
        /// The numbered Log.Out calls trace progress through the permission check and the store.
        /// </summary>
        public static void SetHome(List<string> _params, ClientInfo _cInfo)
        {
            Log.Out("1");
            if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.chatcommands.sethome"))
            {
                Log.Out("2");
                if(API.SetPlayerHome(SDTM.PlayerUtils.GetEntityPlayer(_cInfo)))
                {
                    Log.Out("3");
                    // This runs only after the home is stored. It calls ClearUserPermission for
                    // the player's sethome node.
                    SDTM.API.Permissions.ClearUserPermission(_cInfo.playerId, "warplib.chatcommands.sethome");
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorModName("Home Warp Set"),SDTM.COLORS.ColorModName("SetHome"));
                }
                else
                {
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("Could not Set Home Warp"),SDTM.COLORS.ColorModName("SetHome"));
                }
            }
            else
            {
                SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError(SDTM.CommandUtils.MSG.DENIED),SDTM.COLORS.ColorModName("SetHome"));
            }
        }
        /// <summary>
        /// ClearPlayerHome returns true without checking for a home, so clearing a player who has
        /// no home still reports success.
        /// </summary>
        public static void ClearHome(List<string> _params, ClientInfo _cInfo)
        {
            if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.chatcommands.clearhome"))
            {
                if (API.ClearPlayerHome(SDTM.PlayerUtils.GetEntityPlayer(_cInfo)))
                {
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorModName("Home Warp Cleared"),SDTM.COLORS.ColorModName("ClearHome"));
                }
                else
                {
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("Could not Clear Home Warp"),SDTM.COLORS.ColorModName("ClearHome"));
                }
            }
            else
            {
                SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError(SDTM.CommandUtils.MSG.DENIED),SDTM.COLORS.ColorModName("ClearHome"));
            }
        }
        /// <summary>
        /// The home is charged before the teleport. A player without a home is told so and pays
        /// nothing.
        /// </summary>
        public static void GoHome(List<string> _params, ClientInfo _cInfo)
        {
            if (SDTM.API.Permissions.isAllowed(_cInfo, "warplib.chatcommands.gohome"))
            {
                if (!API.PlayerHasHome(SDTM.PlayerUtils.GetEntityPlayer(_cInfo)))
                {
                    SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("Home Warp not Found"), SDTM.COLORS.ColorModName("GoHome"));
                    return;
                }
                if (API.Instance._PaydayEnabled)
                {
                    // Uses the same pricing rule as !warp: -1 is free, and any other price must be
                    // paid before the teleport.
                    int cost = API.GetWarpHomePrice();
                    if (cost > -1)
                    {
                        if (!SubtractWarpCost(_cInfo, cost))
                        {
                            SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError("You cannot afford that."), SDTM.COLORS.ColorModName("GoHome"));
                            return;
                        }
                    }
                }
                API.WarpPlayerHome(SDTM.PlayerUtils.GetEntityPlayer(_cInfo));
            }
            else
            {
                SDTM.PlayerUtils.SendChatMessageAs(_cInfo, SDTM.COLORS.ColorError(SDTM.CommandUtils.MSG.DENIED), SDTM.COLORS.ColorModName("GoHome"));
            }
        }
    }
}
