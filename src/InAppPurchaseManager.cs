/*
 * Grants in-app purchases when the store reports a completed market purchase, and offers
 * promotional packs at certain stages. After Zenject injects the view loader, artifact core and
 * user service, Initialize subscribes to the store-initialized, market-purchase and
 * promotional-offer-time events, and Dispose removes the same three handlers. Purchases are
 * handled only after the store-initialized event has set storeInitialized. Diamond and promotional
 * packs go through the user service's gem update, and key items are given directly and shown in a
 * result view. Every verified purchase is then reported to analytics with its price and receipt.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Zenject;
using Soomla.Store;
using Soomla;

namespace Alritix.AOM
{
	public class InAppPurchaseManager : IInitializable, IDisposable
    {
		private UIViewLoader _uiViewLoader;
		private ArtifactCore _artifactCore;
		private IUserService _userService;

        /// <summary>
        /// Set when an offer view opens. While it is true, further offer-time events with isShow
        /// true open nothing, until an event with isShow false clears it.
        /// </summary>
        private bool promotionalOfferShowing;

        /// <summary>
        /// Stays false until the store raises its initialized event, so purchase events that arrive
        /// earlier are dropped without granting anything.
        /// </summary>
        private bool storeInitialized;

        public InAppPurchaseManager()
        {
        }

        /// <summary>
        /// Zenject calls this injection method after construction, so the three services are set
        /// before Initialize subscribes the handlers that use them.
        /// </summary>
        [Inject]
		public void Construct(UIViewLoader uiViewLoader,
			ArtifactCore artifactCore,
			IUserService userService)
		{
			_uiViewLoader = uiViewLoader;
			_artifactCore = artifactCore;
			_userService = userService;
		}

        public void Initialize()
        {
            // Listen to the store events
            AddEventListener();
        }

        /// <summary>
        /// Unsubscribes from the static events so a disposed instance no longer receives purchases
        /// or offer prompts.
        /// </summary>
        public void Dispose()
        {
            RemoveEventListener();
        }

		private void AddEventListener()
		{
			StoreEvents.OnSoomlaStoreInitialized += onStoreInitialized;
			StoreEvents.OnMarketPurchase +=onMarketPurchase;
            EventManager.OnPromotionalPackOfferTime += ShowPromotionalOffer;
		}

		private void RemoveEventListener()
		{
			StoreEvents.OnSoomlaStoreInitialized -= onStoreInitialized;
			StoreEvents.OnMarketPurchase -=onMarketPurchase;
            EventManager.OnPromotionalPackOfferTime -= ShowPromotionalOffer;
		}

        private void onStoreInitialized()
        {
            storeInitialized = true;
        }

        /// <summary>
        /// Runs once per market purchase. A purchase is processed only when pvi is set and extra
        /// carries a non-null orderId. Item ids containing diamonds_ or promotional_ are matched to
        /// a store currency pack, and ids containing key_ to a game item. After granting, the price
        /// comes from the currency-pack or product price table and is reported with the receipt
        /// data.
        /// </summary>
        private void onMarketPurchase(PurchasableVirtualItem pvi, String payload, Dictionary<string, string> extra) {
			if (storeInitialized) {

                bool verify = false;
                if (pvi != null && extra["orderId"] != null)
                {
                    verify = true;
                }
                if (verify)
                {
                    bool isCurrencyPack = false;
                    if (pvi.ItemId.Contains("diamonds_") || pvi.ItemId.Contains("promotional_"))
                    {
                        // Pack sizes whose diamonds_ ids also trigger the AR030 artifact purchase.
                        // For example diamonds_3100 matches the second entry, while a diamonds_ id
                        // with any other number gets none.
                        int[] diamondAmounts = { 1200, 3100, 6500, 14000 };
                        // Linear search for the store currency pack with this exact item id; the
                        // first match ends the loop.
                        for (int i = 0; i < StoreInfo.CurrencyPacks.Count; i++)
                        {
                            if (StoreInfo.CurrencyPacks[i].ItemId == pvi.ItemId)
                            {
                                // Only packs paying out the diamond currency are granted here. A
                                // matching pack in another currency still sets isCurrencyPack but
                                // grants nothing.
                                if (StoreInfo.CurrencyPacks[i].CurrencyItemId == AOMAssets.DIAMOND_CURRENCY_ITEM_ID)
                                {
                                    // The gem change is sent through the user service, and the
                                    // local diamond balance is overwritten with the summary it
                                    // returns rather than incremented locally. When no summary
                                    // comes back, the balance falls back to the cached current
                                    // summary if there is one, and the failure popup is shown in
                                    // both cases.
                                    _userService.UpdateGemBalance(StoreInfo.CurrencyPacks[i].CurrencyAmount, (UserSummary userSummary) => {
                                        if (userSummary != null)
                                        {
                                            // Update the currency balance;
                                            AOMStoreInventory.ResetDiamond(userSummary.Gem);
                                        }
                                        else
                                        {
                                            // Update the currency balance;
                                            if (_userService.CurrentUserSummary != null)
                                            {
                                                AOMStoreInventory.ResetDiamond(_userService.CurrentUserSummary.Gem);
                                            }
                                            // Show popup for user, tell them diamonds don't grant successfully and ask them to contact us
                                            ShowSyncConsumableItemFailPopup();
                                        }
                                    });
                                    if (pvi.ItemId.Contains("diamonds_"))
                                    {
                                        for (int iA = 0; iA < diamondAmounts.Length;++iA)
                                        {
                                            // Exact match on the full id, so the numeric suffix
                                            // must be one of the listed amounts.
                                            if (pvi.ItemId == "diamonds_"+diamondAmounts[iA])
                                            {
                                                // Make this IAP has ad club effect
                                                _artifactCore.BuySpecifyOne("AR030", 0);
                                                break;
                                            }
                                        }

                                        // Raised for every diamonds_ pack, whether or not an
                                        // amount matched.
                                        EventManager.TableRefresh();
                                    }
                                    else if (pvi.ItemId.Contains("promotional_"))
                                    {
                                        EventManager.PromotionalPackPurchased(pvi.ItemId);
                                    }

                                    // Any diamond-paying pack, whether bought as diamonds_ or
                                    // promotional_, sets the no-ads flag.
                                    AdMobManager.Instance.ShouldNoADs = true;
                                }
                                // Set for any matching pack, so the price lookup below uses the
                                // currency-pack table. An id that matches no pack falls through to
                                // the product table.
                                isCurrencyPack = true;
                                break;
                            }
                        }
                    }
                    // Buy key
                    else if (pvi.ItemId.Contains("key_"))
                    {
                        // Key purchases resolve to a game item. An unknown id grants nothing, but
                        // the purchase is still reported below.
                        GameItemVG gameItemVG = AOMAssets.GetGameItemVGFromItemId(pvi.ItemId);

                        if (gameItemVG != null)
                        {
                            gameItemVG.Give(1);
                            // The gameplay scene takes precedence: with GameManager present the
                            // enemy pool unlocks the key, otherwise the gallery is refreshed. The
                            // result view opens in either case, with its last flag set when time
                            // scale is zero. With neither manager present, the key is only given.
                            if (GameManager.Instance != null || FieldGuideManager.Instance != null)
                            {
                                if (GameManager.Instance != null)
                                {
                                    GameManager.Instance.enemyPool.KeyUnlock(gameItemVG.ItemId);
                                }
                                else if (FieldGuideManager.Instance != null)
                                {
                                    EventManager.CallGalleryUpdate(gameItemVG.ItemId);
                                    EventManager.BuyKeyInGallery();
                                }
                                GameObject gameObj = _uiViewLoader.LoadOverlayView("GachaResultMenuView", null, false, Time.timeScale == 0);
                                GachaResultViewController gachaResultViewController = gameObj.GetComponent<GachaResultViewController>();
                                gachaResultViewController.SetItemId(gameItemVG, GachaType.Purchase);
                            }
                            
                            isCurrencyPack = false;
                            
                        }
                    }

                    decimal itemPrice = 0;
                    string originalJson;
                    string signature;

                    if (isCurrencyPack)
                    {
                        itemPrice = Convert.ToDecimal(AOMAssets.CurrencyPackMarketPrice(pvi.ItemId));
                    }
                    else
                    {
                        itemPrice = Convert.ToDecimal(AOMAssets.ProductMarketPrice(pvi.ItemId));
                    }

                    // TryGetValue leaves originalJson and signature null when a key is missing,
                    // the same as the null assignment used when extra itself is null.
                    if (extra != null)
                    {
                        extra.TryGetValue("originalJson", out originalJson);
                        extra.TryGetValue("signature", out signature);
                    }
                    else
                    {
                        originalJson = null;
                        signature = null;
                    }
                    // The purchase type is cast to PurchaseWithMarket to read the market item's
                    // currency code.
                    string currencyCode = ((PurchaseWithMarket)pvi.PurchaseType).MarketItem.MarketCurrencyCode;

                    // Report the transaction to analytics
                    Analytics.Transaction(pvi.ItemId, itemPrice, currencyCode, originalJson, signature);
                    
                    Debug.Log("pvi.ItemId - " + pvi.ItemId);
                    Debug.Log("itemPrice - " + itemPrice);
                    Debug.Log("currencyCode - " + currencyCode);
                    Debug.Log("receiptData - " + originalJson);
                    Debug.Log("signature - " + signature);

                }
			}
        }

        /// <summary>
        /// Picks which promotional pack, if any, to show for the stage reached. Multiples of 100
        /// alternate: an even hundreds count such as 200 or 400 offers the gold pack, and an odd
        /// one such as 100 or 300 offers the silver pack. Stages 35, 50 and 80 offer the bronze
        /// pack only while the Prestige stat is 0. A pack whose id plus _PURCHASED flag in
        /// PlayerPrefs is non-zero is never offered.
        /// </summary>
        public void ShowPromotionalOffer(bool isShow, int currentStage)
        {
            if (isShow)
            {
                if (!promotionalOfferShowing)
                {
                    string itemID = string.Empty;
                    if (currentStage % 100 == 0)
                    {
                        if ((currentStage / 100) % 2 == 0)
                        {
                            if (PlayerPrefs.GetInt("promotional_goldpack" + "_PURCHASED", 0) == 0)
                            {
                                itemID = "promotional_goldpack";
                            }
                        }
                        else
                        {
                            if (PlayerPrefs.GetInt("promotional_silverpack" + "_PURCHASED", 0) == 0)
                            {
                                itemID = "promotional_silverpack";
                            }
                            
                        }
                    }
                    else if (currentStage == 35 || currentStage == 50 || currentStage == 80)
                    {
                        if (GamePlayStatManager.Instance.Stat[StatType.Prestige] == 0)
                        {
                            if (PlayerPrefs.GetInt("promotional_bronzepack" + "_PURCHASED", 0) == 0)
                            {
                                itemID = "promotional_bronzepack";
                            }
                            
                        }
                    }

                    // An empty itemID means no pack qualified, so no view opens and the showing
                    // flag stays false.
                    if (itemID != string.Empty)
                    {
                        GameObject gameObj = _uiViewLoader.LoadOverlayView("PromotionalOfferView", null, false, false);

                        PromotionalOfferViewController promotionalOfferViewController = gameObj.GetComponent<PromotionalOfferViewController>();
                        promotionalOfferViewController.InitPromotionalItemPack(itemID);

                        promotionalOfferShowing = true;
                    }
                }
            }
            else
            {
                // isShow false only clears the flag; no view is closed here.
                promotionalOfferShowing = false;
            }
            
        }

        /// <summary>
        /// Opens a message popup with the localized IAP failure title and message and the btn_ok
        /// button key. The last LoadOverlayView flag is set when time scale is zero.
        /// </summary>
        public void ShowSyncConsumableItemFailPopup()
        {
            GameObject gameObj = _uiViewLoader.LoadOverlayView("MsgPopupOverlay", null, false, Time.timeScale == 0);
            MsgPopupViewController msgPopupViewController = gameObj.GetComponent<MsgPopupViewController>();
            msgPopupViewController.InputMsg(
                LanguageManager.Instance.GetTextValue("iap_fail_title"), 
                LanguageManager.Instance.GetTextValue("iap_fail_msg"), 
                "btn_ok");
        }
    }
}
