/*
 * Defines the shared vocabulary of the game namespace: delegate signatures for events about
 * currencies, enemies, heroes, sign-in, the gallery, promotions and PvP; enums for sounds,
 * effects, enemy kinds and menu and gacha categories; a serializable sound entry; and the service
 * contracts for accounts, friends and friend challenges. The services are asynchronous. They hand
 * results back through Action callbacks rather than return values, and the user and friend
 * services build on Parse users. Implementations subscribe to or raise events of these delegate
 * types, so changing a signature breaks every handler of that event.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

#pragma warning disable 0067

namespace Alritix.AOM
{
  /// <summary>
  /// Each of these four value handlers carries one int, the reported amount for its currency or
  /// score, while the matching BalanceUpdated handlers further down carry nothing.
  /// </summary>
  public delegate void DiamondValueHandler(int value);
  public delegate void RelicValueHandler(int value);
  public delegate void RubyValueHandler(int value);
  public delegate void ChallengeScoreValueHandler(int value);
  public delegate void BGSwitchHandler();
  public delegate void AchievementVGBalanceChangeHandler();
  /// <summary>
  /// Passes both the item and its new balance, so one subscriber can serve every artifact and tell
  /// which one changed.
  /// </summary>
  public delegate void ArtifactVGBalanceChangeHandler(ArtifactVG vg, int balance);
  /// <summary>
  /// The new total is a double, not an int like the currency values, so fractional buff totals pass
  /// through unrounded.
  /// </summary>
  public delegate void ArtifactAllDamageBuffTotalChangeHandler(double newVal);
  public delegate void LevelUpVGBalanceChangeHandler(LevelUpVG vg, int balance);
  public delegate void EnemyDieEventHandler();
  public delegate void EnemyShouldDropRelicHandler();
  public delegate void EnemyTypeChangeHandler(EnemyType t);
  public delegate void GoldBalanceUpdatedHandler();
  public delegate void GoldPriceUpdatedHandler();
  public delegate void DiamondBalanceUpdatedHandler();
  public delegate void DiamondPriceUpdatedHandler();
  public delegate void RelicBalanceUpdatedHandler();
  public delegate void RelicPriceUpdatedHandler();
  public delegate void RubyBalanceUpdatedHandler();
  public delegate void FairtADIgnoredHandler();
  public delegate void PowerOfHoldingItemActivedHandler();
  public delegate void RefreshSkillItemActivedHandler();
  public delegate void ParseSignInHandler(bool success);
  public delegate void GoogleSignInHandler(bool success);
  public delegate void ParseDataLoaded();
  public delegate void ChallengeScoreBalanceUpdatedHandler();
  public delegate void ParseFriendRelationError(string errorCode);
  public delegate void FriendInvitedHandler();
  public delegate void HeroLevelUpHandler(string heroId, int level);
  /// <summary>
  /// Heroes are keyed by an int index here and in HeroReviveHandler, but by a string id in the
  /// level-up and skill-unlock handlers. Subscribers that need both must map one to the other.
  /// </summary>
  public delegate void HeroDeadHandler(int heroIdx, DateTime reviveTime);
  public delegate void HeroReviveHandler(int heroIdx);
  public delegate void HeroSkillBuffTotalChangeHandler(EffectType t, double newVal);
  public delegate void HeroUnlockSkillHandler(string heroId, string skillId);
  /// <summary>
  /// Carries the reward kind and a flag for whether the reward is doubled, so one handler covers
  /// every ad reward path.
  /// </summary>
  public delegate void FairyADCollectRewardHandler(VideoAdRewardType type, bool doubleReward);
  public delegate void FairyLeaveHandler(bool val);
  public delegate void HiddenMenuShowHandler(bool show);
  public delegate void NewGalleryReachHandler();
  public delegate void DoomItemActivedHandler();
  public delegate void ParseUserInvalidToken();
  public delegate void AppVersionVerifyHandler(bool pass);
  public delegate void PowerOfHoldingCounterHandler(string displayTime);
  public delegate void ReloadTebleRow();
  public delegate void AssetBundleDownloadHandler(bool success);
  public delegate void PrestigeHandler();
  public delegate void PrestigeCompleteHandler();
  public delegate void NewAchievementRecordHandler(StatType type);
  public delegate void LanguageChangeHandler();
  public delegate void GalleryUpdate(string id);
  public delegate void GalleryCharacterButtonUpdate(int id);
  public delegate void GalleryCloseOverlay();
  public delegate void GalleryMoeSpiritUpdate();
  public delegate void GameItemVGBalanceChangeHandler();
  public delegate void FriendTableRefresh();
  public delegate void SalvageHandler();
  /// <summary>
  /// Pairs a show or hide flag with the current stage, so listeners learn whether to display the
  /// offer and at which stage it applies.
  /// </summary>
  public delegate void PromotionalPackOfferTime(bool isShow, int currentStage);
  public delegate void PromotionalPackPurchased(string itemPackId);

  /// <summary>
  /// Being serializable with public fields lets Unity edit arrays of these entries in the
  /// inspector. As a struct it is copied on assignment, so changing a copy leaves the stored entry
  /// unchanged.
  /// </summary>
  [System.Serializable]
  public struct SoundDictionary
  {
    public SoundType type;
    public AudioClip audio;
    public float volume;
  }

  /// <summary>
  /// Three deployment targets. The enum values are implicit ints starting at zero.
  /// </summary>
  public enum DevelopMode
  {
    Local, Dev, Prod
  }

  /// <summary>
  /// Values are implicit ints in declaration order, and Unity stores enum fields such as
  /// SoundDictionary.type as those ints. Inserting a name anywhere but the end therefore shifts
  /// every later value and remaps sounds already set up in scenes and assets.
  /// </summary>
  public enum SoundType
  {
    AvatarAttack_1, HeroSpawn_1, HeroLvUp_1, 
    EnemyDead_1, EnemySpawn_1, EnemyTakeDamage_1, EnemyTakeDamage_2, EnemyExplosion, 
    BossSpawn_1, BossTakeDamage_1, BossTakeDamage_2, BossTakeDamage_3, BossTakeDamage_4,
    BossTakeDamage_5,BossTakeDamage_6,BossTakeDamage_7,BossTakeDamage_8, BossDead_1,
    BossDead_2, boss_Clothes_Ripped_Snap, boss_Clothes_Ripped_Snap_Last, ButtonTouch_1,PopupShow_1,
    CoinCollect_1, TreasureCollect_1, SelectGirl_1, HandCaress_1, HeartBubble_1, LoveLevelUp_1, DiamondCollected, GachaResult, powerOfHolding,
    doom,
    BossTakeDamage_bee_1,BossTakeDamage_bird_1,BossTakeDamage_cat_1,BossTakeDamage_chimera_1, BossTakeDamage_cow_1,BossTakeDamage_dog_1,
    BossTakeDamage_flower_1,BossTakeDamage_goblin_1,BossTakeDamage_golem_1,BossTakeDamage_unicorn_1,
    MiniBossTakeDamage_bee_1,MiniBossTakeDamage_bird_1, MiniBossTakeDamage_cat_1, MiniBossTakeDamage_chimera_1, MiniBossTakeDamage_cow_1, MiniBossTakeDamage_dog_1,
    MiniBossTakeDamage_flower_1,MiniBossTakeDamage_goblin_1,MiniBossTakeDamage_golem_1,MiniBossTakeDamage_unicorn_1,
    trigger,
    hero_killed,
    bgm,
    bgm_storyIntro_1, bgm_storyIntro_2n3,
    BossTakeDamage_devil_1_1, MiniBossTakeDamage_devil_1_1, BossTakeDamage_devil_2_1, MiniBossTakeDamage_devil_2_1, BossTakeDamage_devil_3_1, MiniBossTakeDamage_devil_3_1,
    BossTakeDamage_mink, BossTakeDamage_rabbit_1,BossTakeDamage_rabbit_2, BossTakeDamage_jellyfish,BossTakeDamage_mermaid,BossTakeDamage_kraken,BossTakeDamage_twins,BossTakeDamage_skydog,BossTakeDamage_fox,
    DiamondUsed,
    Purchase_CashierBell,
    BossTakeDamage_greenlight,
    BossTakeDamage_pumpkin,
	bgm_pvp,
    BossTakeDamage_PVP_1,
    BossTakeDamage_Ittan,
    GainFP,
	BossTakeDamage_Tofu,
	BossTakeDamage_Marionette
  }

  public enum DropBoxItemType
  {
    AdFree, MoetanPackages, Moetifacts, Gold, Gems, MoeCrystal
  }

  public enum PvPStatus
  {
    AvailableChallenge, ChallengeExpireCD, NextChallengeCD, ReceiveChallenge, Result_Win, Result_Lose
  }

  /// <summary>
  /// Serves as the key reported by HeroSkillBuffTotalChangeHandler, which sends one EffectType with
  /// its new total.
  /// </summary>
  public enum EffectType
  {
    HeroDamage, AllDamage, CriticalDamage, GoldDropAmount, TapDamage, TotalDPSTapDamage, TreasureChestGoldAmount,
    CriticalChance, BossDamage, AvatarActiveSkill, HeroEvolve
  }

  /// <summary>
  /// Sent by EnemyTypeChangeHandler when the current enemy's kind changes.
  /// </summary>
  public enum EnemyType
  {
    Normal, MiniBoss, BigBoss, TreasureChest
  }

  public enum MonsterGirlStatus
  {
    NeverShow, Showed, Killed
  }

  public enum MenuCategoryType
  {
    Avatar, Hero, Artifact, Diamond
  }

  public enum GachaType
  {
    Moetifact, MoeSpirit, Purchase
  }

  // Model Services, contracts
  public interface IUser
  {
    /// <summary>
    /// Read-only identity. Callers can inspect the signed-in account but not change it through this
    /// interface.
    /// </summary>
    string Username { get; }
    string UserId { get; }
    string UserEmail { get; }
  }

  public interface IUserService
  {
    /// <summary>
    /// The user is read-only, while CurrentUserSummary and ParseSessionTokenInvalid are settable,
    /// so other code can replace the cached summary or flag the session directly.
    /// </summary>
    IUser CurrentUser { get; }

    UserSummary CurrentUserSummary { get; set; }

    bool ParseSessionTokenInvalid { get; set; }

    string LastSaveDateTime { get; }

    void HandleParseError(ServiceException e);

    /// <summary>
    /// Callbacks here put the ServiceException first and any result after it, so a handler checks
    /// the error before using the user or data.
    /// </summary>
    void SignUp(string googleId, string googleEmail, System.Action<ServiceException, IUser> callback);

    void Logout(System.Action<ServiceException> callback);

    void LoginWithUserEmail(string userEmail, string password, System.Action<ServiceException> callback);

    void LinkUserEmail(string userEmail, string password, System.Action<ServiceException> callback);

    bool IsLinkedEmail();

    void LoginWithGoogleAuthCode(string authCode, System.Action<ServiceException> callback);

    void LinkGoogleAccount(string authCode, System.Action<ServiceException> callback);
    
    void UnlinkGoogleAccount();

    bool IsLinkedGoogle();

    void FindUserSummary(System.Action<UserSummary> callback);

    void UpdateUserDisplayName(string displayName, System.Action<UserSummary> callback);

    /// <summary>
    /// This and the next four updates take an amount named as an addition, not a new total, and
    /// return the resulting summary through the callback.
    /// </summary>
    void UpdateFriendPoint(int additionalFp, System.Action<UserSummary> callback);

    void UpdateFriendLimit(int additionalFriendLimit, System.Action<UserSummary> callback);

    void UpdateRubyBalance(int additionalRuby, System.Action<UserSummary> callback);

    void UpdateGemBalance(int additionalGems, System.Action<UserSummary> callback);

    void UpdateMoecrystalBalance(int additionalMoeCrystals, System.Action<UserSummary> callback);

    /// <summary>
    /// Unlike the delta updates, this one sends a whole summary and reports back only an exception,
    /// with no refreshed summary.
    /// </summary>
    void UpdateUserSummary(UserSummary userSummary, System.Action<ServiceException> callback);

    void SaveGameData(SaveData data, System.Action<ServiceException> callback);

    /// <summary>
    /// Delivers both the exception and the loaded SaveData to one callback, so handlers must decide
    /// which to trust.
    /// </summary>
    void LoadGameData(System.Action<ServiceException, SaveData> callback);

    /// <summary>
    /// Takes no callback and returns nothing, unlike the other remote calls here.
    /// </summary>
    void FetchGameDataUpdatedAt();
    
  }

  /// <summary>
  /// Constrains E to Entity and offers only Remove. Errors arrive as strings, not the
  /// ServiceException used by IUserService.
  /// </summary>
  public interface ICrudService<E> where E : Entity
  {
    void Remove(E entity, System.Action success, System.Action<string> error);
  }

  /// <summary>
  /// Fixes E to FriendRelation, so the inherited Remove deletes a friend relation.
  /// </summary>
  public interface IFriendService : ICrudService<FriendRelation>
  {
    List<FriendRelation> FriendRelationList { get; set; }

    void FindAllFriendRelation(System.Action<IList<FriendRelation>> success, System.Action<string> error);

    List<UserSummary> FriendUserSummaryList { get; set; }

    /// <summary>
    /// Takes Parse users directly, so callers resolve friends to ParseUser objects first, for
    /// example from FriendRelationList.
    /// </summary>
    void FindAllFriendUserSummary(IList<Parse.ParseUser> friendUsers, System.Action<IList<UserSummary>> success, System.Action<string> error);

    void FindFriendUserSummary(Parse.ParseUser friendUsers, System.Action<UserSummary> success, System.Action<string> error);

    void AddFriend(string targetUserID, System.Action<FriendRelation> success, System.Action<string> error);
  }

  /// <summary>
  /// Fixes E to BattleLog, so the inherited Remove deletes a challenge record.
  /// </summary>
  public interface IPvPChallengeService : ICrudService<BattleLog>
  {
    //selected friend
    Parse.ParseUser SelectedFriendUser { get; set; }

    string SelectedFriendDisplayName { get; set; }

    List<Parse.ParseUser> SelectedFriendUsers { get; set; }

    BattleLog SelectedChallenge { get; set; }
   
    bool IsSenderInCurrentChallenge { get; set; }

    bool ChallengeCompleted { get; set; }

    /// <summary>
    /// Takes the friend, display name and an existing record together. The init callback has no
    /// arguments and reports neither success nor error.
    /// </summary>
    void InitChallenge(Parse.ParseUser friendUser, string displayName, BattleLog challengeRecord, System.Action initCallback);

    void InitMultipleChallenge(IList<Parse.ParseUser> friendUsers, System.Action initCallback);
    //SentChallenge
    List<BattleLog> LatestSentChallengeList { get; set; }

    void FindLatestBattleLogPerFriend(System.Action<IList<BattleLog>> success, System.Action<string> error);

    void FindLatestSentByFriendUser(Parse.ParseUser friendUser, System.Action<BattleLog> success, System.Action<string> error);

    int ReceivedChallengeCount { get; set; }

    List<BattleLog> ReceivedChallengeList { get; set; }

    void FindAllReceivedChallenge(System.Action<IList<BattleLog>> success, System.Action<string> error);

    /// <summary>
    /// Receives its targets explicitly, while ChallengeFriend below takes only a score. For the
    /// single case the interface's target is the Selected properties that InitChallenge receives.
    /// </summary>
    void ChallengeMultipleFriends(IList<Parse.ParseUser> selectedFriends, int score, System.Action success, System.Action<string> error);

    void ChallengeFriend(int score, System.Action success, System.Action<string> error);

    void AcceptChallenge(int score, System.Action success, System.Action<string> error);

    void ResetSelectedData();

    /// <summary>
    /// Identifies the record by id and takes an isSender flag, since the same record is settled
    /// from either side of a challenge.
    /// </summary>
    void AcceptChallengeResult(string recordId,bool isSender, System.Action success, System.Action<string> error);

    /// <summary>
    /// Works on a record id rather than a BattleLog, so callers need only the id to expire a
    /// challenge.
    /// </summary>
    void SetChallengeExpired(string recordId, System.Action success, System.Action<string> error);
  }
}
