/*
 * A static hub of events: each raiser checks that its event has subscribers, then invokes them
 * synchronously on the caller's thread, so a raise with no subscribers does nothing. Because the
 * events are static, they keep every subscriber reachable until it unsubscribes.
 * PromotionalOfferViewController, for example, removes its handler in CloseView before destroying
 * itself.
 */
using System;

namespace Alritix.AOM
{
    /// <summary>
    /// The game's events. Each raiser calls the subscribers of its event, if any.
    /// </summary>
    public static class EventManager
    {
        public static event AppVersionVerifyHandler OnAppVersionVerified;
        public static event GoogleSignInHandler OnGoogleSignIn;
        public static event ParseSignInHandler OnParseSignIn;
        /// <summary>
        /// The first flag reports success, and the second tells whether the sync was a save rather
        /// than a load.
        /// </summary>
        public static event Action<bool, bool> OnSyncGameProgress;
        public static event LanguageChangeHandler OnLanguageChange;
        public static event ReloadTebleRow OnTableRefresh;
        public static event Alritix.AOM.PromotionalPackPurchased OnPromotionalPackPurchased;
        public static event Alritix.AOM.PromotionalPackOfferTime OnPromotionalPackOfferTime;
        public static event GalleryUpdate OnGalleryUpdate;
        public static event GameItemVGBalanceChangeHandler OnBuyKeyInGallery;
        public static event ParseDataLoaded OnParseDynamicDataLoaded;
        public static event ParseUserInvalidToken OnParseUserSessionTokenInvalid;
        public static event AssetBundleDownloadHandler OnAssetBundleDownloaded;

        /// <summary>
        /// Subscribers run in the order they were added; an exception in one skips the ones after
        /// it and propagates to the raiser.
        /// </summary>
        public static void AppVersionVerifed(bool pass)
        {
            if (OnAppVersionVerified != null) OnAppVersionVerified(pass);
        }

        public static void GoogleSignInCallback(bool success)
        {
            if (OnGoogleSignIn != null) OnGoogleSignIn(success);
        }

        public static void ParseSignInCallback(bool success)
        {
            if (OnParseSignIn != null) OnParseSignIn(success);
        }

        public static void SyncGameProgressCallback(bool success, bool isSave)
        {
            if (OnSyncGameProgress != null) OnSyncGameProgress(success, isSave);
        }

        public static void ChangeLanguage()
        {
            if (OnLanguageChange != null) OnLanguageChange();
        }

        public static void TableRefresh()
        {
            if (OnTableRefresh != null) OnTableRefresh();
        }

        /// <summary>
        /// PromotionalOfferViewController listens here and ignores any id other than the pack it
        /// shows.
        /// </summary>
        public static void PromotionalPackPurchased(string itemPackId)
        {
            if (OnPromotionalPackPurchased != null) OnPromotionalPackPurchased(itemPackId);
        }

        public static void PromotionalPackOfferTime(bool isShow, int currentStage)
        {
            if (OnPromotionalPackOfferTime != null) OnPromotionalPackOfferTime(isShow, currentStage);
        }

        public static void CallGalleryUpdate(string id)
        {
            if (OnGalleryUpdate != null) OnGalleryUpdate(id);
        }

        public static void BuyKeyInGallery()
        {
            if (OnBuyKeyInGallery != null) OnBuyKeyInGallery();
        }

        public static void ParseDynamicDataLoaded()
        {
            if (OnParseDynamicDataLoaded != null) OnParseDynamicDataLoaded();
        }

        public static void ParseUserSessionTokenInvalid()
        {
            if (OnParseUserSessionTokenInvalid != null) OnParseUserSessionTokenInvalid();
        }

        /// <summary>
        /// AssetBundleLoader raises this from its download coroutine on both success and failure.
        /// </summary>
        public static void AssetBundleDownloaded(bool success)
        {
            if (OnAssetBundleDownloaded != null) OnAssetBundleDownloaded(success);
        }
    }
}
