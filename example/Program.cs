// The host's part of the start-up scene, as Unity and Zenject's scene context would do it: a
// container, the game's installer, Initialize() on each IInitializable, then frames until the main
// menu page has loaded.
using System;
using Alritix.AOM;
using SmartLocalization;
using Soomla.Store;
using UnityEngine;
using Zenject;

DiContainer container = new DiContainer();
container.Install<GameInstaller>();

StoreEvents.OnSoomlaStoreInitialized += () => Console.WriteLine("Store initialized.");
foreach (IInitializable initializable in container.ResolveAll<IInitializable>())
{
    initializable.Initialize();
}
Console.WriteLine("Language loaded: " + LanguageManager.Instance.LoadedLanguage);

bool loaded = PlayerLoop.RunUntil(() => GameObject.Find("MainMenuView") != null, 1000);
Console.WriteLine(loaded
    ? string.Format("Main menu page loaded after {0:0.0} s of game time.", Time.time)
    : "Main menu page did not load.");
return loaded ? 0 : 1;
