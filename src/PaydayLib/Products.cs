namespace SDTMWarpLib.PaydayLib
{
    using SDTM;

    public class Products
    {
        private Products()
        {
        }

        /// <summary>
        /// Register all products from this lib that should be added to the SDTMPayDayLib SDTMPayDayAPI
        /// and allow the regular group to buy them.
        /// </summary>
        public static  void Init()
        {
            // Registers "homewarp" with the payday shop; the numbers are passed as they stand to
            // RegisterProduct.
            SDTMPaydayLib.API.Instance.RegisterProduct("homewarp", "Gives you access to the !warps, !sethome and !gohome Chat Commands", 1, 1000, OnWarpHomePurchased);
            API.Permissions.SetGroupPermission(API.Permissions.DefaultRegularGroupName, "paydaylib.buy.homewarp", true);
        }

        /// <summary>
        /// Grants the three chat-command permissions to the buyer. The quantity and cost are
        /// ignored, so buying again changes nothing.
        /// </summary>
        public static bool OnWarpHomePurchased(ClientInfo _cInfo, string productName, int qty, int cost)
        {
            API.Permissions.SetUserPermission(_cInfo.playerId, "warplib.chatcommands.sethome", true);
            API.Permissions.SetUserPermission(_cInfo.playerId, "warplib.chatcommands.warps", true);
            API.Permissions.SetUserPermission(_cInfo.playerId, "warplib.chatcommands.gohome", true);
            return true;
        }




    }
}
