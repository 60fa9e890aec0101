using Soomla.Store;

namespace Alritix.AOM
{
    /// <summary>
    /// A good bought in the market, such as a gallery key.
    /// </summary>
    public class GameItemVG : AOMCachedBalanceVG
    {
        public GameItemVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }
}
