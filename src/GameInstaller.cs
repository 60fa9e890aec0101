/*
 * Registers the Parse subclasses and binds each service as a single shared instance. It then
 * creates one named GameObject per persistent component, injecting each one after it is added.
 */
using Parse;
using UnityEngine;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// The composition root: binds the services and makes the scene's lasting objects.
    /// </summary>
    public class GameInstaller : Installer
    {
        public override void InstallBindings()
        {
            // Registration must come before any query so that results arrive as these typed
            // classes.
            ParseObject.RegisterSubclass<UserSummary>();
            ParseObject.RegisterSubclass<BattleLog>();
            ParseObject.RegisterSubclass<FriendRelation>();
            ParseObject.RegisterSubclass<DropBoxItem>();
            ParseObject.RegisterSubclass<Notice>();

            Container.Bind<IUserService>().To<UserService>().AsSingle();
            Container.Bind<UIViewLoader>().AsSingle();
            Container.Bind<ArtifactCore>().AsSingle();
            Container.Bind<VersionCheckerManager>().AsSingle();
            Container.Bind<SocialManager>().AsSingle();
            Container.Bind<CloudDataManager>().AsSingle();
            Container.Bind<SoomlaInitializer>().AsSingle();
            Container.Bind<IFriendService>().To<FriendService>().AsSingle();
            Container.Bind<IPvPChallengeService>().To<PvPChallengeService>().AsSingle();
            // Bound before InitManager, so it listens when InitManager starts the store.
            Container.BindInterfacesAndSelfTo<InAppPurchaseManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<InitManager>().AsSingle();

            // Only AsyncProcessor is bound for injection. The other components are created for
            // their own effects, such as the static Instance their Awake sets.
            Container.BindInstance(NewObject<AsyncProcessor>());
            NewObject<SoundManager>();
            NewObject<UserManager>();
            NewObject<AdMobManager>();
            NewObject<PushBehaviour>();
            NewObject<AssetBundleLoader>();
            NewObject<NoticeDynamicDataManager>();
            NewObject<GamePlayStatManager>();
        }

        private T NewObject<T>() where T : Component
        {
            // AddComponent runs the component's Awake at once, so Awake happens before
            // InjectGameObject and cannot use injected members.
            T component = new GameObject(typeof(T).Name).AddComponent<T>();
            Container.InjectGameObject(component.gameObject);
            return component;
        }
    }
}
