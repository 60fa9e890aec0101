/*
 * Tests for app start-up: language choice, the opening before the main menu, the app-version and
 * asset-bundle checks run by InitManager, and notice pages loaded from server records and cached
 * images. Name setting, menu toggling and the artifact table cell are tested here as well.
 * TestLanguage writes a temporary language file into the localization folder and removes it when
 * its using block ends, so the loader finds a language the build does not ship. After StartGame,
 * frames are stepped through PlayerLoop to see when the main menu appears. Several tests change
 * global state such as the system language, reachability and Application.persistentDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alritix.AOM;
using Parse;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Alritix.AOM.Tests
{
    public class StartUpTests : TestGame
    {
        /// <summary>
        /// The localization folder under the test binaries, where TestLanguage writes its files.
        /// </summary>
        private static readonly string LanguageFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization");

        // A language the game does not ship, written for the test and removed after it.
        private static IDisposable TestLanguage(string code)
        {
            string file = Path.Combine(LanguageFolder, "Language." + code + ".json");
            // The file holds one key, btn_ok, whose value is the language code itself.
            File.WriteAllText(file, "{\"btn_ok\": \"" + code + "\"}");
            return new Cleanup(() => File.Delete(file));
        }

        /// <summary>
        /// Runs the given action on Dispose, so a using block removes the temporary file even when
        /// an assertion throws.
        /// </summary>
        private sealed class Cleanup : IDisposable
        {
            private readonly Action _action;
            public Cleanup(Action action) { _action = action; }
            public void Dispose() { _action(); }
        }

        [Fact]
        public void StartUpLoadsTheSavedLanguageAndTheMainMenuAfterTheOpening()
        {
            using (TestLanguage("ko"))
            {
                // The saved choice "ko" differs from the Japanese system language, and the
                // assertions show that the saved one wins.
                PlayerPrefs.SetString(LanguageMenuViewController.Language_PP_KEY, "ko");
                Application.systemLanguage = SystemLanguage.Japanese;
                int languageChanges = 0;
                EventManager.OnLanguageChange += () => languageChanges++;

                StartGame();

                Assert.Equal("ko", LanguageManager.Instance.LoadedLanguage);
                // Start-up raises exactly one language-change event.
                Assert.Equal(1, languageChanges);
                // The menu is still absent after 80 frames and must appear within 20 more, so the
                // opening ends between frames 80 and 100.
                PlayerLoop.RunFrames(80);
                Assert.Null(GameObject.Find("MainMenuView"));
                Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("MainMenuView") != null, 20));
                // Nothing sets a playing duration here, and NewInstall is true. In the next test a
                // saved duration of "120" makes it false.
                Assert.True(Resolve<InitManager>().NewInstall);

                // ChooseLanguage saves the code under the same preference key, loads it and raises
                // a second change event.
                new GameObject("LanguageMenu").AddComponent<LanguageMenuViewController>().ChooseLanguage("en");
                Assert.Equal("en", PlayerPrefs.GetString(LanguageMenuViewController.Language_PP_KEY));
                Assert.Equal("en", LanguageManager.Instance.LoadedLanguage);
                Assert.Equal(2, languageChanges);
            }
        }

        [Fact]
        public void StartUpFollowsTheSystemLanguageAndStopsListeningWhenDisposed()
        {
            using (TestLanguage("ja"))
            {
                // No language is saved, so the Japanese system language selects "ja".
                Application.systemLanguage = SystemLanguage.Japanese;
                PlayerPrefs.SetString("PP_STAT_PlayingDuration", "120");

                StartGame();

                Assert.Equal("ja", LanguageManager.Instance.LoadedLanguage);
                PlayerLoop.RunFrames(100);
                Assert.NotNull(GameObject.Find("MainMenuView"));
                Assert.False(Resolve<InitManager>().NewInstall);
            }

            // After Dispose, a store initialization no longer brings up the main menu within 100
            // frames, which shows InitManager has stopped listening.
            Resolve<InitManager>().Dispose();
            UnityEngine.Object.Destroy(GameObject.Find("MainMenuView"));
            Resolve<SoomlaInitializer>().InitSoomlaStore();
            PlayerLoop.RunFrames(100);
            Assert.Null(GameObject.Find("MainMenuView"));

            // With an unknown system language and no saved choice, Initialize falls back to "en".
            Application.systemLanguage = SystemLanguage.Unknown;
            Resolve<InitManager>().Initialize();
            Assert.Equal("en", LanguageManager.Instance.LoadedLanguage);
        }

        [Fact]
        public void TheAppVersionPassesAtTheServersMinimumAndOfflineButNotBelowIt()
        {
            ParseObject minimum = new ParseObject("AppVersion");
            // The server minimum is "1.2.0".
            minimum["minVersion"] = "1.2.0";
            minimum.SaveAsync().Wait();
            List<bool> results = new List<bool>();
            EventManager.OnAppVersionVerified += results.Add;

            // Three checks in order: the starting app version reports false, exactly "1.2.0"
            // reports true, and "1.0.0" reports true because the device is offline.
            Resolve<InitManager>().VerifyAppVersion();
            Application.version = "1.2.0";
            Resolve<InitManager>().VerifyAppVersion();
            Application.version = "1.0.0";
            Application.internetReachability = NetworkReachability.NotReachable;
            Resolve<InitManager>().VerifyAppVersion();

            Assert.Equal(new[] { false, true, true }, results);
        }

        [Fact]
        public void TheAssetBundleIsDownloadedFromItsUrlAndItsFailureReported()
        {
            string bundle = Path.Combine(Path.GetTempPath(), "aom_test_bundle");
            File.WriteAllBytes(bundle, new byte[] { 1, 2, 3 });
            List<bool> results = new List<bool>();
            EventManager.OnAssetBundleDownloaded += results.Add;

            // The first URL points to the three-byte file and the second to a path that does not
            // exist. The two frames let both downloads report, true then false.
            AssetBundleLoader.Instance.bundleURL = "file://" + bundle;
            Resolve<InitManager>().VerfiyAssetBundleVersion();
            AssetBundleLoader.Instance.bundleURL = "file://" + bundle + "_missing";
            Resolve<InitManager>().VerfiyAssetBundleVersion();
            PlayerLoop.RunFrames(2);

            Assert.Equal(new[] { true, false }, results);
            // A successful download is copied into persistentDataPath under the same file name.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "aom_test_bundle")));
            // LoadMainScene switches the active scene to "MainScene".
            Resolve<InitManager>().LoadMainScene();
            Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void NoticesLoadInOrderFromTheirUrlsAndFromTheCacheNextTime()
        {
            // A unique temporary folder serves as the image source and, through its "persistent"
            // subfolder, as the cache. The original persistentDataPath is restored at the end.
            string source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aom-notices-" + Guid.NewGuid().ToString("N"))).FullName;
            string persistentDataPath = Application.persistentDataPath;
            Application.persistentDataPath = Path.Combine(source, "persistent");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources/Sprites/table_ui_dropbox/table_ui_dropbox/Gold.png"), Path.Combine(source, "first.png"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources/Sprites/table_ui_dropbox/table_ui_dropbox/Gems.png"), Path.Combine(source, "second.png"));
            // The notices are saved out of order, and the pages come back sorted by Order:
            // "First", then "Second".
            new Notice() { Order = 3, ImageURL = "file://" + source + "/second.png", Text = "Second" }.SaveAsync().Wait();
            new Notice() { Order = 1, ImageURL = "file://" + source + "/first.png", Text = "First", URL = "https://example.com/news" }.SaveAsync().Wait();
            int loaded = 0;
            EventManager.OnParseDynamicDataLoaded += () => loaded++;

            NoticeDynamicDataManager.Instance.LoadDynamicContent();
            PlayerLoop.RunFrames(2);
            // A second load on the same manager does not raise the loaded event again, so the
            // count stays 1.
            NoticeDynamicDataManager.Instance.LoadDynamicContent();

            Assert.Equal(1, loaded);
            NoticeDynamicData[] pages = NoticeDynamicDataManager.Instance.DynamicData;
            Assert.Equal(new[] { "First", "Second" }, new[] { pages[0].subtitle, pages[1].subtitle });
            Assert.Equal("https://example.com/news", pages[0].url);
            Assert.NotNull(pages[1].sprite);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "first.png")));

            // Next start: the images come from the cache.
            File.Delete(Path.Combine(source, "first.png"));
            // The source image was deleted, so a new manager must take the first sprite from the
            // cache. Its load raises the event a second time.
            NoticeDynamicDataManager next = new GameObject("Notices").AddComponent<NoticeDynamicDataManager>();
            next.LoadDynamicContent();
            PlayerLoop.RunFrames(2);
            Assert.Equal(2, loaded);
            Assert.NotNull(next.DynamicData[0].sprite);
            Application.persistentDataPath = persistentDataPath;
            Directory.Delete(source, true);
        }

        [Fact]
        public void NameSettingKeepsATypedNameOrTheOldOneForAnEmptyField()
        {
            PlayerPrefs.SetString("PLAYER_NAME", "Hero");
            NameSettingManager setting = new GameObject("NameSetting").AddComponent<NameSettingManager>();
            PlayerLoop.RunFrames(1);
            // The placeholder shows the saved name followed by " (Name Here)".
            Assert.Equal("Hero (Name Here)", setting.placeHolder_Text.text);

            setting.nameField.text = "Mia";
            // A typed name is saved and the panel deactivates. Confirming again with an empty
            // field keeps "Mia".
            setting.ComfirmSetting();
            Assert.Equal("Mia", PlayerPrefs.GetString("PLAYER_NAME"));
            Assert.False(setting.gameObject.activeSelf);

            setting.nameField.text = string.Empty;
            setting.ComfirmSetting();
            Assert.Equal("Mia", PlayerPrefs.GetString("PLAYER_NAME"));

            MenuManager menu = new GameObject("Menu").AddComponent<MenuManager>();
            // HideMenu(false) followed by ShowMenu leaves the menu panel active.
            menu.HideMenu(false);
            menu.ShowMenu();
            Assert.True(menu.menuPanel.activeSelf);
        }

        [Fact]
        public void AnArtifactCellShowsItsStarsAndOpensItsDetail()
        {
            MoetifactAndMoeSpiritTableCell cell = Container.InstantiatePrefab(Resources.Load("UI/Prefab/Cell/MoetifactAndMoeSpiritTableCell")).GetComponent<MoetifactAndMoeSpiritTableCell>();
            // AR002 has no balance yet. The level group stays hidden, two stars show at x -40 and
            // 40, and the first star's red channel is 0.5.
            cell.item = ArtifactAssets.Artifacts.Find((a) => a.ItemId == "AR002");

            cell.InitItem();
            Assert.False(cell.levelGroup.activeSelf);
            Assert.Equal(new[] { true, true, false }, new[] { cell.rareLevelStar1.activeSelf, cell.rareLevelStar2.activeSelf, cell.rareLevelStar3.activeSelf });
            Assert.Equal(new[] { -40f, 40f }, new[] { cell.rareLevelStar1.transform.localPosition.x, cell.rareLevelStar2.transform.localPosition.x });
            Assert.Equal(0.5f, cell.rareLevelStar1.GetComponent<Image>().color.r);

            // MoeSpirit022 given one unit shows "LV.1", all three stars with red 1 and no star
            // border.
            cell.item = ArtifactAssets.MoeSpirit022;
            cell.item.Give(1);
            cell.InitItem();
            Assert.Equal("LV.1", cell.levelText.text);
            Assert.Equal(new[] { 1f, 1f, 1f }, new[] { cell.rareLevelStar1.GetComponent<Image>().color.r, cell.rareLevelStar2.GetComponent<Image>().color.r, cell.rareLevelStar3.GetComponent<Image>().color.r });
            Assert.False(cell.rareStarBorder.enabled);

            cell.item = ArtifactAssets.Artifacts.Find((a) => a.ItemId == "AR002");
            // AR002 given 3 with isMoetifact set shows the level group at "LV.3" and enables the
            // star border.
            cell.item.Give(3);
            cell.isMoetifact = true;
            cell.InitItem();
            Assert.True(cell.levelGroup.activeSelf);
            Assert.Equal("LV.3", cell.levelText.text);
            Assert.Equal(1f, cell.rareLevelStar2.GetComponent<Image>().color.r);
            Assert.True(cell.rareStarBorder.enabled);

            // The detail view is opened for the same item and shows its name, its effect text,
            // "LV.3" and the AR002 icon.
            cell.OpenDetailMenu();
            MoetifactAndMoeSpiritDetailViewController detail = Find<MoetifactAndMoeSpiritDetailViewController>("MoetifactAndMoeSpiritDetailView");
            Assert.Equal(new[] { "Silver mirror", "Effect +15%", "LV.3" }, new[] { detail.itemName.text, detail.itemDesc.text, detail.itemLevel.text });
            Assert.Equal("AR002", detail.itemIcon.sprite.name);
        }
    }
}
