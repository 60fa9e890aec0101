namespace Alritix.AOM
{
    /// <summary>
    /// A moetifact or moe spirit. Its balance is its level, and its effect grows by
    /// BaseEffectValue a level.
    /// </summary>
    public class ArtifactVG : AOMCachedBalanceVG
    {
        public ArtifactVG(string itemId, int maxLevel, int rareLevel, double baseEffectValue, double baseAllDamageValue)
            : base(itemId + "_name", itemId + "_skill_desc", itemId, null)
        {
            MaxLevel = maxLevel;
            RareLevel = rareLevel;
            BaseEffectValue = baseEffectValue;
            BaseAllDamageValue = baseAllDamageValue;
        }

        public int MaxLevel { get; private set; }
        public int RareLevel { get; private set; }
        public double BaseEffectValue { get; private set; }
        public double BaseAllDamageValue { get; private set; }

        public double EffectValue { get { return BaseEffectValue * GetBalance(); } }
    }
}
