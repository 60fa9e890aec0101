namespace Alritix.AOM
{
    /// <summary>
    /// The play statistics. Each is kept in PlayerPrefs as PP_STAT_&lt;name&gt; and in SaveData
    /// under the same name starting in lower case.
    /// </summary>
    public enum StatType
    {
        InviteFriends, ReachHighestStage, CollectRelic, Tap, CollectGold, KillMonster, OwnArtifact,
        ReachHeroDPS, KillBoss, Prestige, LostGoldFromPrestige, LevelUpHeroTimes, OpenChest,
        GetFairyPresent, UseJumpAttack, GetCriticalHit, FirstPlayTime, PlayingDuration
    }
}
