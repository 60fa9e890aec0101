/*
 * Defines the store catalogue as static data: two virtual currencies, seven market-priced packs
 * that all credit diamonds, and six gallery key items. It also offers price lookups by item id.
 * The arrays are built once when the type loads and are shared, so every caller sees the same
 * objects. Lookups scan linearly and answer 0 when an id is unknown or its item is not bought
 * through the market.
 */
using System.Linq;
using Soomla.Store;

namespace Alritix.AOM
{
    /// <summary>
    /// What the store sells: diamond packs, the promotional packs and the gallery keys.
    /// </summary>
    public class AOMAssets : IStoreAssets
    {
        public const string DIAMOND_CURRENCY_ITEM_ID = "CURRENCY_DIAMOND";
        public const string RELIC_CURRENCY_ITEM_ID = "CURRENCY_RELIC";

        public static readonly VirtualCurrency DIAMOND_CURRENCY = new VirtualCurrency("Diamonds", "", DIAMOND_CURRENCY_ITEM_ID);
        public static readonly VirtualCurrency RELIC_CURRENCY = new VirtualCurrency("Relics", "", RELIC_CURRENCY_ITEM_ID);

        /// <summary>
        /// Name and description keys are the id plus _name and _desc. For example, diamonds_3100
        /// gives 3100 diamonds for 9.99, and its text keys are diamonds_3100_name and
        /// diamonds_3100_desc.
        /// </summary>
        public static readonly VirtualCurrencyPack[] CURRENCY_PACKS =
        {
            Pack("diamonds_1200", 1200, 4.99),
            Pack("diamonds_3100", 3100, 9.99),
            Pack("diamonds_6500", 6500, 19.99),
            Pack("diamonds_14000", 14000, 39.99),
            Pack("promotional_goldpack", 5000, 19.99),
            Pack("promotional_silverpack", 2500, 9.99),
            Pack("promotional_bronzepack", 1000, 4.99)
        };

        /// <summary>
        /// Range(1, 6) yields the ids key_001 through key_006, each sold at 2.99 with its own id as
        /// the market product id; a tenth key built the same way would read key_0010.
        /// </summary>
        public static readonly GameItemVG[] GAME_ITEMS = Enumerable.Range(1, 6).Select(i => "key_00" + i)
            .Select(id => new GameItemVG(id + "_name", id + "_desc", id, new PurchaseWithMarket(id, 2.99))).ToArray();

        public VirtualCurrencyPack[] GetCurrencyPacks()
        {
            return CURRENCY_PACKS;
        }

        public static GameItemVG GetGameItemVGFromItemId(string itemId)
        {
            return GAME_ITEMS.FirstOrDefault(item => item.ItemId == itemId);
        }

        public static double CurrencyPackMarketPrice(string itemId)
        {
            return MarketPrice(CURRENCY_PACKS.FirstOrDefault(pack => pack.ItemId == itemId));
        }

        public static double ProductMarketPrice(string itemId)
        {
            return MarketPrice(GetGameItemVGFromItemId(itemId));
        }

        private static double MarketPrice(PurchasableVirtualItem item)
        {
            PurchaseWithMarket purchase = item == null ? null : item.PurchaseType as PurchaseWithMarket;
            return purchase == null ? 0 : purchase.MarketItem.Price;
        }

        private static VirtualCurrencyPack Pack(string itemId, int diamonds, double price)
        {
            return new VirtualCurrencyPack(itemId + "_name", itemId + "_desc", itemId, diamonds, DIAMOND_CURRENCY_ITEM_ID, new PurchaseWithMarket(itemId, price));
        }
    }
}
