// Stand-in for the Soomla store (billing service, not rebuilt). It keeps the store's items and the
// balances of goods and currencies (in KeyValueStorage); a market purchase started by the game is
// never paid. OnMarketPurchase is raised only by a caller that acts as the billing service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Soomla
{
    /// <summary>
    /// Values live only in this process's memory and are gone when it ends, where Soomla's
    /// KeyValueStorage keeps them in the device's storage across runs of the game.
    /// </summary>
    public static class KeyValueStorage
    {
        private static readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public static string GetValue(string key)
        {
            string v;
            return _values.TryGetValue(key, out v) ? v : null;
        }

        public static void SetValue(string key, string value)
        {
            _values[key] = value;
        }

        public static void Purge()
        {
            _values.Clear();
        }
    }
}

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        VirtualCurrencyPack[] GetCurrencyPacks();
    }

    public abstract class VirtualItem
    {
        protected VirtualItem(string name, string description, string itemId)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ItemId { get; private set; }

        public int GetBalance()
        {
            return int.Parse(KeyValueStorage.GetValue("balance." + ItemId) ?? "0", CultureInfo.InvariantCulture);
        }

        public int Give(int amount)
        {
            // The balance is written straight to storage and no balance-changed event is raised,
            // unlike Soomla's store, which reports each change to its listeners.
            return ResetBalance(GetBalance() + amount);
        }

        public int ResetBalance(int balance)
        {
            KeyValueStorage.SetValue("balance." + ItemId, balance.ToString(CultureInfo.InvariantCulture));
            return balance;
        }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId)
        {
        }
    }

    public abstract class PurchaseType
    {
    }

    public class MarketItem
    {
        public MarketItem(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }

        public string ProductId { get; private set; }
        public double Price { get; private set; }
        public string MarketCurrencyCode { get; set; } = "USD";
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public PurchaseWithMarket(string productId, double price)
        {
            MarketItem = new MarketItem(productId, price);
        }

        public MarketItem MarketItem { get; private set; }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
        }

        public PurchaseType PurchaseType { get; private set; }
    }

    public class VirtualGood : PurchasableVirtualItem
    {
        public VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }

        public int CurrencyAmount { get; private set; }
        public string CurrencyItemId { get; private set; }
    }

    public static class StoreInfo
    {
        public static List<VirtualCurrencyPack> CurrencyPacks = new List<VirtualCurrencyPack>();
    }

    public static class StoreEvents
    {
        public static Action OnSoomlaStoreInitialized = delegate { };
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
    }

    public static class SoomlaStore
    {
        public static void Initialize(IStoreAssets storeAssets)
        {
            StoreInfo.CurrencyPacks = storeAssets.GetCurrencyPacks().ToList();
            StoreEvents.OnSoomlaStoreInitialized();
        }

        /// <summary>No billing service here: the purchase is never paid, so nothing is given.</summary>
        public static void BuyMarketItem(string productId, string payload)
        {
            Debug.Log("Market purchase of " + productId + " not paid: no billing service.");
        }
    }
}
