// Stand-in for the SDTMPaydayLib currency mod: product prices, player balances and its shop.
// A small working replacement written from the mod's calls. Every balance starts at 0 and only
// a test's own call to Credit adds to one.
using System;
using System.Collections.Generic;

namespace SDTMPaydayLib
{
    public class API
    {
        public static API Instance = new API();
        private Dictionary<string, int> prices = new Dictionary<string, int>();
        private Dictionary<string, int> balances = new Dictionary<string, int>();
        private Dictionary<string, Product> products = new Dictionary<string, Product>();

        private class Product
        {
            public int Quantity;
            public int Cost;
            public Func<ClientInfo, string, int, int, bool> OnPurchased;
        }

        public string CurrencyName
        {
            get
            {
                return "Coins";
            }
        }

        public bool HasProductPrice(string name)
        {
            return prices.ContainsKey(name);
        }

        public void SetProductPrice(string name, int price)
        {
            prices[name] = price;
        }

        /// <summary>
        /// -1 where no price is stored.
        /// </summary>
        public int GetProductPrice(string name)
        {
            int price;
            return prices.TryGetValue(name, out price) ? price : -1;
        }

        public void Credit(string playerId, int amount)
        {
            balances[playerId] = Balance(playerId) + amount;
        }

        private int Balance(string playerId)
        {
            int balance;
            balances.TryGetValue(playerId, out balance);
            return balance;
        }

        /// <summary>
        /// Takes the amount and answers true, or leaves a short balance as it is and answers false.
        /// </summary>
        public bool Subtract(ClientInfo cInfo, int amount, bool notify)
        {
            int balance = Balance(cInfo.playerId);
            if (balance < amount)
            {
                return false;
            }
            balances[cInfo.playerId] = balance - amount;
            if (notify)
            {
                SDTM.PlayerUtils.SendChatMessageAs(cInfo, amount + " " + CurrencyName + " taken, " + (balance - amount) + " left", "Payday");
            }
            return true;
        }

        public void RegisterProduct(string name, string description, int quantity, int cost, Func<ClientInfo, string, int, int, bool> onPurchased)
        {
            products[name] = new Product { Quantity = quantity, Cost = cost, OnPurchased = onPurchased };
        }

        public bool Buy(ClientInfo cInfo, string name)
        {
            Product product;
            if (!products.TryGetValue(name, out product) || !SDTM.API.Permissions.isAllowed(cInfo, "paydaylib.buy." + name) || !Subtract(cInfo, product.Cost, true))
            {
                return false;
            }
            return product.OnPurchased(cInfo, name, product.Quantity, product.Cost);
        }
    }
}
