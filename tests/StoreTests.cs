/*
 * Tests for in-app purchases and promotional offers. The constructor starts the game, so every
 * test runs against a started store. Paid raises the store's market purchase event directly with
 * an order id, as the billing service would after payment. It looks the item up among currency
 * packs first and among game items second. The tests check server and local diamond balances, the
 * ad club grant, the analytics line, the refusal popup, promotional pack records and stage rules,
 * key unlocks, and the rows of a pack.
 */
using System.Collections.Generic;
using System.Linq;
using Alritix.AOM;
using Parse;
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace Alritix.AOM.Tests
{
    public class StoreTests : TestGame
    {
        public StoreTests()
        {
            StartGame();
        }

        // What the billing service does once the player has paid.
        private static void Paid(string itemId)
        {
            // When no currency pack matches, the lookup falls back to the game item. The cast
            // gives both branches the PurchasableVirtualItem type.
            PurchasableVirtualItem item = StoreInfo.CurrencyPacks.FirstOrDefault((p) => p.ItemId == itemId) ?? (PurchasableVirtualItem)AOMAssets.GetGameItemVGFromItemId(itemId);
            StoreEvents.OnMarketPurchase(item, "payload", new Dictionary<string, string> { { "orderId", "GPA.1" } });
        }

        [Fact]
        public void APaidDiamondPackGoesToTheServerBalanceAndGivesTheAdClub()
        {
            // 100 starting diamonds plus the 1200 pack gives the 1300 checked both on the server
            // and locally.
            AOMStoreInventory.ResetDiamond(100);
            ParseUser user = SignUp();
            bool refreshed = false;
            EventManager.OnTableRefresh += () => refreshed = true;
            // Console output is redirected only around the purchase, so the analytics line can be
            // read from the log. It is restored right after.
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.IO.TextWriter console = System.Console.Out;
            System.Console.SetOut(log);

            Paid("diamonds_1200");
            System.Console.SetOut(console);

            UserSummary summary = new ParseQuery<UserSummary>().WhereEqualTo("user", user).FirstAsync().Result;
            Assert.Equal(1300, summary.Gem);
            Assert.Equal(1300, AOMStoreInventory.GetDiamondBalance());
            // The diamond pack also grants AR030 and turns off ads.
            Assert.Equal(1, ArtifactAssets.Artifacts.First((a) => a.ItemId == "AR030").GetBalance());
            Assert.True(AdMobManager.Instance.ShouldNoADs);
            Assert.True(refreshed);
            Assert.Contains("Analytics transaction: diamonds_1200 4.99 USD", log.ToString());
        }

        [Fact]
        public void ADiamondPackTheServerRefusesShowsTheFailPopup()
        {
            SignUp();
            // Ending the session elsewhere makes the server refuse the diamond grant, which brings
            // up the fail popup.
            EndSessionFromAnotherDevice();

            Paid("diamonds_3100");

            MsgPopupViewController popup = Find<MsgPopupViewController>("MsgPopupOverlay");
            Assert.Equal(new[] { "Purchase not granted", "Your diamonds could not be granted. Please contact us.", "OK" },
                new[] { popup.titleText.text, popup.msgText.text, popup.btnLabel.text });
        }

        [Fact]
        public void APaidPromotionalPackIsRecordedAndNotOfferedAgain()
        {
            SignUp();
            EventManager.PromotionalPackOfferTime(true, 200);
            Assert.Equal("Gold pack", Find<PromotionalOfferViewController>("PromotionalOfferView").packTitle.text);
            string purchased = null;
            EventManager.OnPromotionalPackPurchased += (id) => purchased = id;

            Paid("promotional_goldpack");

            Assert.Equal("promotional_goldpack", purchased);
            // The purchase is recorded under the pack id plus "_PURCHASED" and the offer view
            // closes. A new offer period at stage 400 then shows nothing.
            Assert.Equal(1, PlayerPrefs.GetInt("promotional_goldpack_PURCHASED"));
            Assert.Null(GameObject.Find("PromotionalOfferView"));
            EventManager.PromotionalPackOfferTime(false, 0);
            EventManager.PromotionalPackOfferTime(true, 400);
            Assert.Null(GameObject.Find("PromotionalOfferView"));
        }

        [Fact]
        public void APaidKeyUnlocksItsGirlInTheGameAndShowsTheResult()
        {
            new GameObject("GameManager").AddComponent<GameManager>();

            Paid("key_002");

            // The key's balance becomes 1, GalleryCore.Girls[1] is shown, and the result view
            // shows the key's icon and name.
            Assert.Equal(1, AOMAssets.GetGameItemVGFromItemId("key_002").GetBalance());
            Assert.Equal((int)MonsterGirlStatus.Showed, GalleryCore.Girls[1].Status);
            GachaResultViewController result = Find<GachaResultViewController>("GachaResultMenuView");
            Assert.Equal("key_002", result.itemIcon.sprite.name);
            Assert.Equal("Key 2", result.itemDesc.text);
        }

        [Fact]
        public void OffersFollowTheStageRules()
        {
            string Offer(int stage)
            {
                // Clears any shown view and ends the previous offer time before starting a new
                // one, returning the shown pack title or null.
                Object.Destroy(GameObject.Find("PromotionalOfferView"));
                EventManager.PromotionalPackOfferTime(false, 0);
                EventManager.PromotionalPackOfferTime(true, stage);
                PromotionalOfferViewController view = Find<PromotionalOfferViewController>("PromotionalOfferView");
                return view == null ? null : view.packTitle.text;
            }

            // Traced rules: 200 gives gold, 300 silver, 35 bronze and 36 nothing. After the silver
            // pack is marked purchased, 100 shows nothing. With a prestige stat of 1, 80 shows
            // nothing.
            Assert.Equal("Gold pack", Offer(200));
            Assert.Equal("Silver pack", Offer(300));
            Assert.Equal("Bronze pack", Offer(35));
            Assert.Null(Offer(36));
            PlayerPrefs.SetInt("promotional_silverpack_PURCHASED", 1);
            Assert.Null(Offer(100));
            GamePlayStatManager.Instance.Stat[StatType.Prestige] = 1;
            Assert.Null(Offer(80));

            // Shown once until the offer time ends.
            Object.Destroy(GameObject.Find("PromotionalOfferView"));
            // The offer time is not ended between these two starts, so once the view is destroyed
            // the second start shows nothing.
            EventManager.PromotionalPackOfferTime(true, 400);
            Object.Destroy(GameObject.Find("PromotionalOfferView"));
            EventManager.PromotionalPackOfferTime(true, 400);
            Assert.Null(GameObject.Find("PromotionalOfferView"));
        }

        [Fact]
        public void PackRowsShowTheirTextAndIcon()
        {
            // The gold pack at stage 200 lists three rows. The badge row's description joins two
            // effect lines with a newline.
            EventManager.PromotionalPackOfferTime(true, 200);
            List<PromotionalPackTableCell> rows = Find<PromotionalOfferViewController>("PromotionalOfferView").Cells;

            Assert.Equal(new[] { "5000 diamonds", "Ad-free", "Ad club badge" }, rows.Select((r) => r.itemName.text));
            Assert.Equal(new[] { "Gems", "AdFree", "AR030" }, rows.Select((r) => r.icon.sprite.name));
            Assert.Equal("Effect +5%\nAll damage +25%", rows[2].itemDesc.text);
        }
    }
}
