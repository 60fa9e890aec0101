/*
 * Copies the whole local progress into a SaveData and back: name, currencies, stats, ad setting,
 * promotional pack flags and gallery state. Parse or Google saved games serve as the remote end.
 * Loads go through Finish, which applies the data locally and only then records it as
 * CurrentSaveData; an error or missing data ends in onCanceled instead. Saves either push the last
 * loaded SaveData or take a fresh snapshot of local progress.
 */
using System;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Moves the local progress to and from a SaveData kept on Parse or in Google's saved games.
    /// </summary>
    public class CloudDataManager
    {
        public const string GOOGLE_SAVE_NAME = "AOMSaveData";

        private readonly IUserService _userService;

        [Inject]
        public CloudDataManager(IUserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// The SaveData loaded last.
        /// </summary>
        public SaveData CurrentSaveData { get; private set; }

        public void LoadProgressFromParse(Action onComplete, Action onCanceled)
        {
            _userService.LoadGameData((ServiceException e, SaveData data) =>
            {
                // A service error discards any data it came with, and Finish treats a null result
                // the same way as an error.
                Finish(e == null ? data : null, onComplete, onCanceled);
            });
        }

        public void LoadProgressFromGoogleCloud(bool showUI, Action onComplete, Action onCanceled)
        {
            PlayGamesPlatform.Instance.ReadSavedGame(GOOGLE_SAVE_NAME, (bool success, byte[] bytes) =>
            {
                Finish(success ? SaveData.FromBytes(bytes) : null, onComplete, onCanceled);
            });
        }

        public void SaveProgressToParseUser(bool useCurrentSaveData, Action onComplete, Action onCanceled)
        {
            // With useCurrentSaveData set and nothing loaded yet, CurrentSaveData is null, so the
            // save is canceled without contacting the service.
            SaveData data = useCurrentSaveData ? CurrentSaveData : FromLocalProgress();
            if (data == null)
            {
                onCanceled();
                return;
            }
            _userService.SaveGameData(data, (ServiceException e) =>
            {
                if (e == null)
                {
                    onComplete();
                }
                else
                {
                    onCanceled();
                }
            });
        }

        private void Finish(SaveData data, Action onComplete, Action onCanceled)
        {
            if (data == null)
            {
                onCanceled();
                return;
            }
            // Applying before assigning means CurrentSaveData only holds data that has already
            // been written into local state.
            ApplyToLocalProgress(data);
            CurrentSaveData = data;
            onComplete();
        }

        private static SaveData FromLocalProgress()
        {
            SaveData data = new SaveData();
            data.playerName = PlayerPrefs.GetString("PLAYER_NAME", "Hero");
            data.golds = AOMStoreInventory.GetGoldBalance();
            data.diamonds = AOMStoreInventory.GetDiamondBalance();
            data.relics = AOMStoreInventory.GetRelicBalance();
            // Each stat is copied by reflection into the SaveData field that StatField names, so
            // SaveData needs one such field for every StatType member.
            foreach (StatType type in Enum.GetValues(typeof(StatType)))
            {
                StatField(type).SetValue(data, GamePlayStatManager.Instance.Stat[type]);
            }
            data.noAdmob = AdMobManager.Instance.ShouldNoADs;
            // PromotionalOfferViewController stores these flags as the int 1; any non-zero value
            // counts as bought.
            data.goldPackPurchased = PlayerPrefs.GetInt("promotional_goldpack_PURCHASED", 0) != 0;
            data.silverPackPurchased = PlayerPrefs.GetInt("promotional_silverpack_PURCHASED", 0) != 0;
            data.bronzePackPurchased = PlayerPrefs.GetInt("promotional_bronzepack_PURCHASED", 0) != 0;
            foreach (Gallery gallery in GalleryCore.Girls)
            {
                data.girlStatusList.Add(gallery.Status);
                data.girlExpList.Add(gallery.Exp);
                data.girlReachedBreakLevelList.Add(gallery.ReachedBreakLevel);
            }
            return data;
        }

        private static void ApplyToLocalProgress(SaveData data)
        {
            PlayerPrefs.SetString("PLAYER_NAME", data.playerName);
            AOMStoreInventory.ResetGold(data.golds);
            AOMStoreInventory.ResetDiamond(data.diamonds);
            AOMStoreInventory.ResetRelic(data.relics);
            foreach (StatType type in Enum.GetValues(typeof(StatType)))
            {
                // The cast requires the SaveData field to be a double; Save then writes the
                // restored stats to PlayerPrefs.
                GamePlayStatManager.Instance.Stat[type] = (double)StatField(type).GetValue(data);
            }
            GamePlayStatManager.Instance.Save();
            AdMobManager.Instance.ShouldNoADs = data.noAdmob;
            PlayerPrefs.SetInt("promotional_goldpack_PURCHASED", data.goldPackPurchased ? 1 : 0);
            PlayerPrefs.SetInt("promotional_silverpack_PURCHASED", data.silverPackPurchased ? 1 : 0);
            PlayerPrefs.SetInt("promotional_bronzepack_PURCHASED", data.bronzePackPurchased ? 1 : 0);
            // The loop stops at the shorter of the gallery count and the saved list, so a save
            // with fewer entries leaves the later galleries untouched. The exp and break-level
            // lists are read at the same index, because FromLocalProgress fills all three
            // together.
            for (int i = 0; i < GalleryCore.Girls.Count && i < data.girlStatusList.Count; i++)
            {
                GalleryCore.Girls[i].RestoreGirlsStatus(data.girlStatusList[i], data.girlExpList[i], data.girlReachedBreakLevelList[i]);
            }
            // One flush at the end persists the name and pack flags set above.
            PlayerPrefs.Save();
        }

        // A stat is kept in SaveData under its name starting in lower case.
        private static FieldInfo StatField(StatType type)
        {
            string name = type.ToString();
            // A stat named AbcDef maps to the field abcDef. GetField without binding flags finds
            // only public fields and returns null when none matches.
            return typeof(SaveData).GetField(char.ToLowerInvariant(name[0]) + name.Substring(1));
        }
    }
}
