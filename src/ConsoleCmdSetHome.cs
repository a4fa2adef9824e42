/*
 * Console command "sethome" stores the sending player's current block position as their home. It
 * takes no arguments and checks no permission. Unlike the chat command, it does not clear the
 * player's sethome permission entry. The failure message prints only if SetPlayerHome returns
 * false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SDTMWarpLib
{
    public class ConsoleCmdSetHome : ConsoleCmdAbstract
    {

        public override string GetDescription()
        {
            return "Sets the Players home location for use with the gohome Command";
        }

        public override string[] GetCommands()
        {
            return new string[] { "sethome" };
        }

        public override string GetHelp()
        {
            return "sethome - Sets the Players Home Warp location to their current location";
        }

        public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
        {
            if (_params.Count != 0)
            {
                SdtdConsole.Instance.Output("[SetHome] Invalid argument length. Expecting 0, recieved " + _params.Count);
                return;
            }

            EntityPlayer player = SDTM.PlayerUtils.GetEntityPlayer(_senderInfo.RemoteClientInfo);
            if (API.SetPlayerHome(player))
            {
                SdtdConsole.Instance.Output("[SetHome] Player Home Warp Set.");
                return;
            }

            SdtdConsole.Instance.Output("[SetHome] Could not Set Player Home Warp.");

        }

    }
 }
