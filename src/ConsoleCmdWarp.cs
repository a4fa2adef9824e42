/*
 * Console command "warp" teleports the sending player to a named server warp. It needs exactly one
 * argument and checks that the warp exists first, so an unknown name does not move the player.
 * Unlike the chat command, it checks no per-warp permission and charges no price.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SDTMWarpLib
{
    public class ConsoleCmdWarp : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "Warps the player to the supplied Warp Name";
        }

        public override string[] GetCommands()
        {
            return new string[] { "warp" };
        }

        public override string GetHelp()
        {
            return "warp <WarpName> - Warps the player to the Warp Location named in <WarpName>";
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count != 1)
            {
                SdtdConsole.Instance.Output("[Warp] Invalid argument length. Expecting 1, recieved " + _params.Count);
                return;
            }

            if (!API.ServerWarpExists(_params[0]))
            {
                SdtdConsole.Instance.Output("[Warp] Warp " + _params[0] + " not found.");
                return;
            }

            EntityPlayer player = SDTM.PlayerUtils.GetEntityPlayer(_senderInfo.RemoteClientInfo);
            API.WarpPlayer(player, _params[0]);
        }

    }
 }
