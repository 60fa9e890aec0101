using System;
using Alritix.AOM;
using GooglePlayGames;
using Parse;
using SmartLocalization;
using Soomla;
using UnityEngine;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alritix.AOM.Tests
{
    /// <summary>
    /// Each test starts a fresh game on a fresh server: the engine's scene, PlayerPrefs, the store's
    /// balances and the Parse server are cleared, and the game's installer runs again.
    /// </summary>
    public abstract class TestGame : IDisposable
    {
        protected readonly DiContainer Container = new DiContainer();

        protected TestGame()
        {
            PlayerLoop.Reset();
            PlayerPrefs.DeleteAll();
            KeyValueStorage.Purge();
            ParseServer.Reset();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.systemLanguage = SystemLanguage.English;
            PlayGamesPlatform.DeviceAccount = null;
            foreach (Gallery gallery in GalleryCore.Girls)
            {
                gallery.RestoreGirlsStatus(0, 0, 1);
            }
            LanguageManager.Instance.ChangeLanguage("en");
            Container.Install<GameInstaller>();
        }

        protected T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        protected void StartGame()
        {
            foreach (IInitializable initializable in Container.ResolveAll<IInitializable>())
            {
                initializable.Initialize();
            }
        }

        /// <summary>Signs a new user up as the game does on a first start, and returns it.</summary>
        protected ParseUser SignUp()
        {
            Resolve<InitManager>().ParseSignUp();
            Assert.NotNull(ParseUser.CurrentUser);
            return ParseUser.CurrentUser;
        }

        protected static T View<T>(GameObject view)
        {
            return view.GetComponent<T>();
        }

        public void Dispose()
        {
            Resolve<InitManager>().Dispose();
            Resolve<InAppPurchaseManager>().Dispose();
        }
    }
}
