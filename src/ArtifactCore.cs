using System;
using System.Linq;

namespace Alritix.AOM
{
    public class ArtifactCore
    {
        /// <summary>
        /// Buys one level of the artifact for price relics; false at its max level or without the
        /// relics.
        /// </summary>
        public bool BuySpecifyOne(string itemId, int price)
        {
            ArtifactVG artifact = Find(itemId);
            if (artifact.GetBalance() >= artifact.MaxLevel || AOMStoreInventory.GetRelicBalance() < price)
            {
                return false;
            }
            AOMStoreInventory.ResetRelic(AOMStoreInventory.GetRelicBalance() - price);
            artifact.Give(1);
            return true;
        }

        /// <summary>
        /// Gives up to amount levels, stopping at the max level, and returns the artifact.
        /// </summary>
        public ArtifactVG GiveById(string itemId, int amount)
        {
            ArtifactVG artifact = Find(itemId);
            artifact.Give(Math.Min(amount, artifact.MaxLevel - artifact.GetBalance()));
            return artifact;
        }

        private static ArtifactVG Find(string itemId)
        {
            return ArtifactAssets.Artifacts
                .Concat(new[] { ArtifactAssets.MoeSpirit020, ArtifactAssets.MoeSpirit021, ArtifactAssets.MoeSpirit022 })
                .First(a => a.ItemId == itemId);
        }
    }
}
