/*
 * Tests that move game progress between the local state and the cloud. The local state is
 * PlayerPrefs, store balances, play stats, the no-ads flag and the first gallery girl; the cloud
 * is either Parse GameData records holding SaveData as JSON or Google saved games holding SaveData
 * bytes. The constructor records every OnSyncGameProgress event as "save" or "load" plus its
 * result. xUnit makes a new instance for each test, so each test has its own list, and tests clear
 * it after setup so that only the steps under test are compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Alritix.AOM;
using GooglePlayGames;
using Parse;
using UnityEngine;
using Xunit;

namespace Alritix.AOM.Tests
{
    public class CloudProgressTests : TestGame
    {
        private readonly List<string> _syncs = new List<string>();

        public CloudProgressTests()
        {
            EventManager.OnSyncGameProgress += (success, isSave) => _syncs.Add((isSave ? "save " : "load ") + success);
        }

        /// <summary>
        /// A girl status s is stored as status s, exp s*10 and break level s+1, so 2 gives 2, 20
        /// and 3; AssertLocalProgress checks the same triple.
        /// </summary>
        private static void SetLocalProgress(string name, double gold, int diamonds, int relics, double playingDuration, bool noAds, int girlStatus)
        {
            PlayerPrefs.SetString("PLAYER_NAME", name);
            AOMStoreInventory.ResetGold(gold);
            AOMStoreInventory.ResetDiamond(diamonds);
            AOMStoreInventory.ResetRelic(relics);
            GamePlayStatManager.Instance.Stat[StatType.PlayingDuration] = playingDuration;
            GamePlayStatManager.Instance.Save();
            AdMobManager.Instance.ShouldNoADs = noAds;
            GalleryCore.Girls[0].RestoreGirlsStatus(girlStatus, girlStatus * 10, girlStatus + 1);
        }

        private static void AssertLocalProgress(string name, double gold, int diamonds, int relics, double playingDuration, bool noAds, int girlStatus)
        {
            Assert.Equal(name, PlayerPrefs.GetString("PLAYER_NAME"));
            Assert.Equal(gold, AOMStoreInventory.GetGoldBalance());
            Assert.Equal(new[] { diamonds, relics }, new[] { AOMStoreInventory.GetDiamondBalance(), AOMStoreInventory.GetRelicBalance() });
            // Play time is checked in its PlayerPrefs string, written in round-trip form, so 600
            // must read back as "600".
            Assert.Equal(playingDuration.ToString("R"), PlayerPrefs.GetString("PP_STAT_PlayingDuration"));
            Assert.Equal(noAds, AdMobManager.Instance.ShouldNoADs);
            Gallery girl = GalleryCore.Girls[0];
            Assert.Equal(new[] { girlStatus, girlStatus * 10, girlStatus + 1 }, new[] { girl.Status, girl.Exp, girl.ReachedBreakLevel });
        }

        private static ParseObject StoredGameData()
        {
            // Takes the current user's newest record, ordered by updatedAt.
            return ParseObject.GetQuery("GameData").WhereEqualTo("user", ParseUser.CurrentUser).OrderByDescending("updatedAt").FirstAsync().Result;
        }

        private static SaveData StoredSaveData()
        {
            // The record's data field holds the SaveData as JSON.
            return JsonUtility.FromJson<SaveData>(StoredGameData().Get<string>("data"));
        }

        [Fact]
        public void ProgressSavedToParseLoadsBackAfterAReset()
        {
            StartGame();
            SignUp();
            // A newer record, such as another device saved: the game keeps to the newest.
            ParseObject newer = new ParseObject("GameData");
            newer["user"] = ParseUser.CurrentUser;
            newer.SaveAsync().Wait();
            _syncs.Clear();
            SetLocalProgress("Mia", 1.5e15, 300, 20, 600, true, 2);
            // Marks the pack as bought; after the load, offering the pack must open no
            // PromotionalOfferView, so the load has to restore this flag.
            PlayerPrefs.SetInt("promotional_silverpack_PURCHASED", 1);
            Resolve<InitManager>().SaveLocalProgressToParse(true);
            // Resetting between the save and the load means the asserted values can only come from
            // the cloud.
            Resolve<InitManager>().ResetProgress();

            Resolve<InitManager>().LoadProgressFromParse();

            AssertLocalProgress("Mia", 1.5e15, 300, 20, 600, true, 2);
            EventManager.PromotionalPackOfferTime(true, 100);
            Assert.Null(GameObject.Find("PromotionalOfferView"));
            Assert.Equal(new[] { "save True", "load True" }, _syncs);
            IUserService users = Resolve<IUserService>();
            // LastSaveDateTime must match the UpdatedAt of the record just saved.
            Assert.Equal(StoredGameData().UpdatedAt.ToString(), users.LastSaveDateTime);

            // The current save goes back as it was loaded, whatever the local progress.
            SetLocalProgress("Other", 1, 0, 0, 0, false, 0);
            Resolve<InitManager>().SaveCurrentSaveDataToParse(true);
            Resolve<InitManager>().LoadProgressFromParse();
            AssertLocalProgress("Mia", 1.5e15, 300, 20, 600, true, 2);
            // With the cached date cleared, FetchGameDataUpdatedAt must fill it again from the
            // server.
            PlayerPrefs.SetString("PP_PARSE_GAME_DATA_UPDATEDAT", string.Empty);
            users.FetchGameDataUpdatedAt();
            Assert.NotEqual(string.Empty, users.LastSaveDateTime);
        }

        [Fact]
        public void LoadingWithoutASaveAndSavingAfterTheSessionEndedFail()
        {
            SignUp();
            // Removes the GameData record made at sign-up, so there is nothing to load.
            ParseObject.GetQuery("GameData").FirstAsync().Result.DeleteAsync().Wait();
            _syncs.Clear();

            Resolve<InitManager>().LoadProgressFromParse();
            EndSessionFromAnotherDevice();
            Resolve<InitManager>().SaveLocalProgressToParse(true);

            Assert.Equal(new[] { "load False", "save False" }, _syncs);
        }

        [Fact]
        public void GoogleSavedGameBytesAreAppliedAndAMissingSaveFails()
        {
            SaveData data = new SaveData { playerName = "Mia", golds = 99, diamonds = 5, relics = 6, playingDuration = 70, noAdmob = true };
            data.girlStatusList.Add(1);
            data.girlExpList.Add(10);
            data.girlReachedBreakLevelList.Add(2);
            PlayGamesPlatform.DeviceAccount = new GoogleAccount { Id = "g-1" };
            PlayGamesPlatform.Instance.Authenticate((ok) => { });

            // The first load runs before any saved game exists and fails; the bytes are then
            // stored under the save name on the device account.
            Resolve<InitManager>().LoadProgressFromGoogleCloud();
            PlayGamesPlatform.DeviceAccount.SavedGames[CloudDataManager.GOOGLE_SAVE_NAME] = SaveData.ToBytes(data);
            // Local values are overwritten so the assert can only pass from the saved game.
            SetLocalProgress("Other", 1, 0, 0, 0, false, 0);
            Resolve<InitManager>().LoadProgressFromGoogleCloud();

            Assert.Equal(new[] { "load False", "load True" }, _syncs);
            AssertLocalProgress("Mia", 99, 5, 6, 70, true, 1);
        }

        [Fact]
        public void SaveDataBytesRoundTripAndRejectEmptyOrForeignStreams()
        {
            SaveData data = new SaveData { playerName = "Mia", golds = 12.5, diamonds = 3, playingDuration = 40 };
            data.heroReviveTimeList[2] = new System.DateTime(2026, 1, 2);
            data.girlStatusList.Add(2);

            SaveData back = SaveData.FromBytes(SaveData.ToBytes(data));

            // Compared through their JSON text, so every public field, including the revive time
            // and the girl list, must survive the trip through bytes.
            Assert.Equal(JsonUtility.ToJson(data), JsonUtility.ToJson(back));
            // Empty input and a binary stream of another type must both give null rather than
            // throw.
            Assert.Null(SaveData.FromBytes(new byte[0]));
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, new List<string> { "not a save" });
                Assert.Null(SaveData.FromBytes(stream.ToArray()));
            }
        }

        [Fact]
        public void ResetProgressClearsPrefsStatsGalleryAndBalances()
        {
            StartGame();
            SignUp();
            SetLocalProgress("Mia", 99, 5, 6, 70, true, 2);
            // Prestige 3 reaches the saved data; after the reset a new save carries 0, so the
            // reset also clears stats.
            GamePlayStatManager.Instance.Stat[StatType.Prestige] = 3;
            Resolve<InitManager>().SaveLocalProgressToParse(true);
            Assert.Equal(3, StoredSaveData().prestige);

            Resolve<InitManager>().ResetProgress();

            Assert.Equal(string.Empty, PlayerPrefs.GetString("PLAYER_NAME"));
            Assert.False(AdMobManager.Instance.ShouldNoADs);
            // Every girl, not just the first, returns to status 0, exp 0 and break level 1.
            Assert.All(GalleryCore.Girls, (g) => Assert.Equal(new[] { 0, 0, 1 }, new[] { g.Status, g.Exp, g.ReachedBreakLevel }));
            Assert.Equal(0, AOMStoreInventory.GetDiamondBalance() + AOMStoreInventory.GetRelicBalance());
            Assert.Equal(0, AOMStoreInventory.GetGoldBalance());
            // The offer view opens again, and at 35 it shows the Bronze pack title.
            EventManager.PromotionalPackOfferTime(true, 35);
            Assert.Equal("Bronze pack", Find<PromotionalOfferViewController>("PromotionalOfferView").packTitle.text);
            Resolve<InitManager>().SaveLocalProgressToParse(true);
            Assert.Equal(0, StoredSaveData().prestige);
        }
    }
}
