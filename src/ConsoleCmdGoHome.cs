/*
 * Console command "gohome" teleports the sending player to their home warp. Unlike the chat
 * command, it checks no permission and charges nothing. It rejects any argument and stops with a
 * message when no home is set, because an unset home reads as 0,0,0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SDTMWarpLib
{
    public class ConsoleCmdGoHome : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "Warps the player to their Home Warp Location";
        }

        public override string[] GetCommands()
        {
            return new string[] { "gohome" };
        }

        public override string GetHelp()
        {
            return "gohome - Warps the player to their Home Warp Location";
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count != 0)
            {
                SdtdConsole.Instance.Output("[Warp] Invalid argument length. Expecting 0, recieved " + _params.Count);
                return;
            }

            EntityPlayer player = SDTM.PlayerUtils.GetEntityPlayer(_senderInfo.RemoteClientInfo);
            if (!API.PlayerHasHome(player))
            {
                SdtdConsole.Instance.Output("[GoHome] Home Warp  not found.");
                return;
            }

            API.WarpPlayerHome(player);
        }
    }
 }
