/*
 * Defines two server-console commands. "warps" adds a server warp at the sender's position,
 * removes one by name, or lists the sender's home and all server warps. "warpset" shows or changes
 * the enabled setting and saves it to the config. Neither command checks permissions or charges a
 * player. The add and list subcommands look up the sender's player through the remote client info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SDTMWarpLib
{
    public class ConsoleCmdWarps : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "Adds/Removes Server Warp Locations";
        }

        public override string[] GetCommands()
        {
            return new string[] { "warps" };
        }

        public override string GetHelp()
        {
            return 
                "Usage: \n"
                +"\twarps list\n"
                +"\t\t-Lists all available Server Warps\n"
                +"\twarps add <WarpName>\n"
                +"\t\t- Adds a New Server Warp called <WarpName> at the players current location\n"
                +"\twarps remove <WarpName>\n"
                +"\t\t- Removes the Server Warp called <WarpName>\n";
        }

        /// <summary>
        /// Accepts one to three arguments: a subcommand, a warp name and an optional cost. An
        /// unknown subcommand matches no case and prints nothing.
        /// </summary>
        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count < 1 || _params.Count > 3)
            {
                SdtdConsole.Instance.Output("[warps] Invalid paramater count.  Expecting 1, 2 or 3, recieved " + _params.Count);
                return;
            }
            switch (_params[0].ToLower())
            {
                case "add":
                    if (_params.Count < 2)
                    {
                        SdtdConsole.Instance.Output("[warps] Usage: warps add <WarpName>");
                        return;
                    }
                    // The name is lowercased before the existence check and before storing, so
                    // "Mall" and "mall" are the same warp here.
                    if (API.ServerWarpExists(_params[1].ToLower()))
                    {
                        SdtdConsole.Instance.Output("[warps] Server Warp '" + _params[1].ToLower() + "' already exists.");
                        return;
                    }
                    EntityPlayer p1 = SDTM.PlayerUtils.GetEntityPlayer(_senderInfo.RemoteClientInfo);
                    // The float position is passed on as is; the Vector3 overload of SetServerWarp
                    // turns it into block coordinates.
                    Vector3 pos = p1.GetPosition();
                    int cost = -1;
                    // A cost that is not a number leaves the warp unpriced (-1).
                    if (_params.Count > 2 && !int.TryParse(_params[2], out cost))
                        cost = -1;
                    Log.Out(cost.ToString());
                    // Example: "warps add Mall 50" stores "mall" and, with payday enabled, prices
                    // "serverwarp.mall" at 50. "warps add Mall abc" stores the warp without a
                    // price.
                    API.SetServerWarp(_params[1].ToLower(), pos, cost);
                    SdtdConsole.Instance.Output("[warps] Server Warp '" + _params[1] + "' added");
                    break;
                case "remove":
                    if (_params.Count < 2)
                    {
                        SdtdConsole.Instance.Output("[warps] Usage: warps remove <WarpName>");
                        return;
                    }
                    if (!API.ServerWarpExists(_params[1]))
                    {
                        SdtdConsole.Instance.Output("[warps] Server Warp '" + _params[1] + "' Not Found.");
                        break;
                    }
                    if (API.RemoveServerWarp(_params[1]))
                    {
                        SdtdConsole.Instance.Output("[warps] Server Warp '" + _params[1] + "' Removed.");
                    }
                    else
                    {
                        SdtdConsole.Instance.Output("[warps] Could not remove Server Warp '" + _params[1] + "'");
                    }
                    break;
                // Lists every server warp without the per-warp permission filter used by the chat
                // command, because GetServerWarps is called with no player.
                case "list":

                    EntityPlayer player = SDTM.PlayerUtils.GetEntityPlayer(_senderInfo.RemoteClientInfo);
                    if(API.PlayerHasHome(player))
                    {
                        Vector3i home = API.GetPlayerHome(player);
                        SdtdConsole.Instance.Output("[Warps] Player Home: " + home.x.ToString() + ", " + home.y.ToString() + ", " + home.z.ToString());
                    }
                    SdtdConsole.Instance.Output("[Warps] Server Warps");
                    Dictionary<string, Vector3i> warps = API.GetServerWarps();
                    foreach (KeyValuePair<string, Vector3i> kp in warps)
                    {
                        SdtdConsole.Instance.Output("[Warps] " + kp.Key + " (" + kp.Value.x.ToString() + ", " + kp.Value.y.ToString() + ", " + kp.Value.z.ToString() + ")");
                    }
                    break;


            }
        }

    }

    /// <summary>
    /// Only the "enabled" setting is recognised. Any other input prints the usage.
    /// </summary>
    public class ConsoleCmdWarpSettings : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "View/Edit Server Warp Settings";
        }

        public override string[] GetCommands()
        {
            return new string[] { "warpset" };
        }

        public override string GetHelp()
        {
            return 
                "Usage:\n"
                +"warpset <SettingName> <SettingValue>";
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            bool value;
            // With no arguments, the current value is shown.
            if (_params.Count == 0)
            {
                SdtdConsole.Instance.Output("[warpset] enabled: " + (API.Instance.Enabled ? "true" : "false"));
            }
            else if (_params.Count == 2 && _params[0].ToLower() == "enabled" && bool.TryParse(_params[1], out value))
            {
                // bool.TryParse accepts "true" or "false" in any case. The new value is saved to
                // the config at once, and LoadConfig reads it back the next time the API is
                // created.
                API.Instance.Enabled = value;
                API.Instance.SaveConfig();
                SdtdConsole.Instance.Output("[warpset] enabled set to " + (value ? "true" : "false"));
            }
            else
            {
                SdtdConsole.Instance.Output("[warpset] Usage: warpset <SettingName> <SettingValue>");
            }
        }
    }


	
}
