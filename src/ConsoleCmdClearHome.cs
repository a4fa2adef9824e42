/*
 * Console command "clearhome" removes the sending player's home warp. Unlike the chat version, it
 * checks no permission. Any argument is rejected with a count message. Success is reported
 * whenever ClearPlayerHome returns true, which it does even when no home was set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SDTMWarpLib
{
    public class ConsoleCmdClearHome : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "Clears the Players Home Warp location";
        }

        public override string[] GetCommands()
        {
            return new string[] { "clearhome" };
        }

        public override string GetHelp()
        {
            return "clearhome - Clears the Players Home Warp location";
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count != 0)
            {
                SdtdConsole.Instance.Output("[ClearHome] Invalid argument length. Expecting 0, recieved " + _params.Count);
                return;
            }

            EntityPlayer player = SDTM.PlayerUtils.GetEntityPlayer(_senderInfo.RemoteClientInfo);
            if (API.ClearPlayerHome(player))
            {
                SdtdConsole.Instance.Output("[ClearHome] Player Home Warp Cleared.");
                return;
            }

            SdtdConsole.Instance.Output("[ClearHome] Could not Clear Player Home Warp.");

        }

    }
 }
