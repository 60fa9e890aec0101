/*
 * Reads and resets the diamond and relic balances through the store's currency objects, and keeps
 * gold as text under a single key in the store's key-value storage.
 */
using System.Globalization;
using Soomla;

namespace Alritix.AOM
{
    /// <summary>
    /// The local balances. Gold can pass an int's range, so it is kept as a double beside the
    /// store's currencies.
    /// </summary>
    public static class AOMStoreInventory
    {
        private const string GOLD_KEY = "balance.gold";

        public static int GetDiamondBalance()
        {
            return AOMAssets.DIAMOND_CURRENCY.GetBalance();
        }

        public static void ResetDiamond(int balance)
        {
            AOMAssets.DIAMOND_CURRENCY.ResetBalance(balance);
        }

        public static int GetRelicBalance()
        {
            return AOMAssets.RELIC_CURRENCY.GetBalance();
        }

        public static void ResetRelic(int balance)
        {
            AOMAssets.RELIC_CURRENCY.ResetBalance(balance);
        }

        public static double GetGoldBalance()
        {
            // A null stored value reads as 0. Parsing with the invariant culture matches the
            // round-trip text ResetGold writes, so a device locale that uses comma decimals cannot
            // misread it.
            return double.Parse(KeyValueStorage.GetValue(GOLD_KEY) ?? "0", CultureInfo.InvariantCulture);
        }

        public static void GiveGold(double amount)
        {
            // Read, add, write: the amount is added as given, so a negative amount lowers the
            // balance.
            ResetGold(GetGoldBalance() + amount);
        }

        public static void ResetGold(double balance)
        {
            KeyValueStorage.SetValue(GOLD_KEY, balance.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
