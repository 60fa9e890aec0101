using Soomla.Store;

namespace Alritix.AOM
{
    /// <summary>
    /// Base of the game's goods; the store keeps each one's balance under its ItemId.
    /// </summary>
    public class AOMCachedBalanceVG : VirtualGood
    {
        public AOMCachedBalanceVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }
}
