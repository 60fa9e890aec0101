using Soomla.Store;

namespace Alritix.AOM
{
    /// <summary>
    /// A good whose balance is a level.
    /// </summary>
    public class LevelUpVG : AOMCachedBalanceVG
    {
        public LevelUpVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }
}
