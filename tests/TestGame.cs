using System;
using System.Collections.Generic;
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

        /// <summary>
        /// Gives the signed-in user an email login unless it has one, then signs in with it as
        /// another device would, which ends this device's session on the server.
        /// </summary>
        protected void EndSessionFromAnotherDevice()
        {
            if (!Resolve<IUserService>().IsLinkedEmail())
            {
                Resolve<IUserService>().LinkUserEmail("mia@example.com", "secret", (e) => Assert.Null(e));
            }
            ParseCloud.CallFunctionAsync<string>("clearSessionToken", new Dictionary<string, object> { { "username", "mia@example.com" }, { "password", "secret" } }).Wait();
        }

        protected static T Find<T>(string viewName)
        {
            GameObject view = GameObject.Find(viewName);
            return view == null ? default(T) : view.GetComponent<T>();
        }

        /// <summary>What the scene does when it ends: the services stop listening.</summary>
        public void Dispose()
        {
            foreach (IDisposable disposable in Container.ResolveAll<IDisposable>())
            {
                disposable.Dispose();
            }
        }
    }
}
