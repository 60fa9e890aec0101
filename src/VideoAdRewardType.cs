namespace Alritix.AOM
{
    /// <summary>
    /// The rewards a video ad can give; named by FairyADCollectRewardHandler.
    /// </summary>
    public enum VideoAdRewardType
    {
    }
}
