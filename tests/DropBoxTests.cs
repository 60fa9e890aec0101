/*
 * Tests for the drop box page, which lists gifts stored as DropBoxItem records on the Parse server
 * as table rows for the signed-in user and lets that user collect them. Each test saves gifts with
 * Gift and opens the page with OpenDropBox. It then acts on the rows and checks the rendered text,
 * the inventory balances and the server count from GiftsOnServer. The cases are filtering by user,
 * row rendering per gift type, granting every gift kind, a gift message that must be confirmed
 * first, and two failures (no connection and a server refusal) that both leave the gift in place.
 */
using System.Collections.Generic;
using System.Linq;
using Alritix.AOM;
using Parse;
using UnityEngine;
using Xunit;

namespace Alritix.AOM.Tests
{
    public class DropBoxTests : TestGame
    {
        /// <summary>
        /// Blocks on SaveAsync so the record is on the server before any page loads. The message
        /// and title stay null unless given.
        /// </summary>
        private static DropBoxItem Gift(ParseUser user, string type, string value, string msg = null, IDictionary<string, string> title = null)
        {
            DropBoxItem item = new DropBoxItem() { User = user, Type = type, Value = value, Msg = msg, Title = title };
            item.SaveAsync().Wait();
            return item;
        }

        private List<DropBoxTableCell> OpenDropBox()
        {
            // Cells is read only after one player-loop frame has run, which gives the controller a
            // frame to fill its rows.
            GameObject view = Resolve<UIViewLoader>().LoadPageView("DropBoxView", null);
            PlayerLoop.RunFrames(1);
            return view.GetComponent<DropBoxTableViewController>().Cells;
        }

        private static int GiftsOnServer()
        {
            // Has no user filter, so it counts the gifts of every user on the server.
            return new ParseQuery<DropBoxItem>().FindAsync().Result.Count();
        }

        [Fact]
        public void TheDropBoxListsOnlyTheSignedInUsersGifts()
        {
            // This gift belongs to a user who is logged out before the second sign-up, so it must
            // not appear in the second user's list.
            Gift(SignUp(), "Gold", "1");
            Resolve<IUserService>().Logout((e) => { });
            ParseUser me = SignUp();
            Gift(me, "Gems", "5");
            Gift(me, "AdFree", "0");

            List<DropBoxTableCell> rows = OpenDropBox();

            // The rows keep the order in which the gifts were saved.
            Assert.Equal(new[] { "Gems", "AdFree" }, rows.Select((r) => r.Data.Type));
        }

        [Fact]
        public void ARowShowsTitleTimeDescriptionIconAndButton()
        {
            ParseUser me = SignUp();
            Gift(me, "Gold", "500", null, new Dictionary<string, string> { { "en", "Welcome back" } });
            Gift(me, "Moetifacts", "AR030", "Thanks for playing");
            Gift(me, "MoetanPackages", "key_001");

            List<DropBoxTableCell> rows = OpenDropBox();

            // Only the gift that carries a title dictionary shows its "en" entry. The other two
            // fall back to "Free gift".
            Assert.Equal(new[] { "Welcome back", "Free gift", "Free gift" }, rows.Select((r) => r.itemTitle.text));
            Assert.Equal(new[] { "500 gold", "Moetifact: Ad club badge", "Package: Key 1" }, rows.Select((r) => r.itemDesc.text));
            Assert.Equal(new[] { "Gold", "AR030", "key_001" }, rows.Select((r) => r.itemIcon.sprite.name));
            // The gift with a message shows "View" instead of "Collect", which matches the
            // confirm-first flow tested below.
            Assert.Equal(new[] { "Collect", "View", "Collect" }, rows.Select((r) => r.itemBtnLabel.text));
            // Only a prefix of the remaining time is compared, so minutes passing during the run
            // do not break the check.
            Assert.StartsWith("6d 23:5", rows[0].itemTimeRemain.text);
        }

        [Fact]
        public void CollectingEachKindGrantsItAndRemovesTheGift()
        {
            // Diamonds start at 10, so the 50-gem gift gives the 60 checked below.
            AOMStoreInventory.ResetDiamond(10);
            ParseUser me = SignUp();
            foreach (string[] gift in new[] { new[] { "AdFree", "0" }, new[] { "Gems", "50" }, new[] { "Gold", "500" }, new[] { "MoeCrystal", "7" },
                new[] { "MoetanPackages", "key_003" }, new[] { "Moetifacts", "AR002" } })
            {
                Gift(me, gift[0], gift[1]);
            }
            // Added before the page opens. The package gift is later checked against
            // GalleryCore.Girls[2].
            new GameObject("GameManager").AddComponent<GameManager>();
            int refreshes = 0;
            EventManager.OnTableRefresh += () => refreshes++;
            List<DropBoxTableCell> rows = OpenDropBox();

            // Loops over a copy because collecting removes the row from the live Cells list, which
            // is asserted empty afterwards.
            foreach (DropBoxTableCell row in rows.ToList())
            {
                row.CollectItem();
            }

            Assert.True(AdMobManager.Instance.ShouldNoADs);
            // 10 + 50 = 60 diamonds. The MoeCrystal gift of 7 shows up as the relic balance.
            Assert.Equal(new[] { 60, 7 }, new[] { AOMStoreInventory.GetDiamondBalance(), AOMStoreInventory.GetRelicBalance() });
            UserSummary summary = new ParseQuery<UserSummary>().WhereEqualTo("user", me).FirstAsync().Result;
            // The server summary must hold the same two numbers as the local inventory.
            Assert.Equal(new[] { 60, 7 }, new[] { summary.Gem, summary.Moecrystal });
            Assert.Equal(500, AOMStoreInventory.GetGoldBalance());
            Assert.Equal(1, AOMAssets.GetGameItemVGFromItemId("key_003").GetBalance());
            Assert.Equal((int)MonsterGirlStatus.Showed, GalleryCore.Girls[2].Status);
            Assert.Equal(1, ArtifactAssets.Artifacts.First((a) => a.ItemId == "AR002").GetBalance());
            // One table refresh is raised per collected gift, six in all.
            Assert.Equal(6, refreshes);
            Assert.Empty(rows);
            Assert.Equal(0, GiftsOnServer());
            Assert.Equal("No more ads", Find<GachaResultViewController>("GachaResultMenuView").itemDesc.text);
        }

        [Fact]
        public void AGiftWithAMessageIsGrantedOnlyOnceTheMessageIsConfirmed()
        {
            Gift(SignUp(), "Gold", "30", "Thanks for playing");
            GameObject view = Resolve<UIViewLoader>().LoadPageView("DropBoxView", null);
            PlayerLoop.RunFrames(1);
            DropBoxTableViewController box = view.GetComponent<DropBoxTableViewController>();

            // With a message, collecting only opens the attachment panel and grants nothing. The
            // 30 gold and the deletion wait for ConfirmAttachment.
            box.Cells[0].CollectItem();
            Assert.True(box.attachmentPanel.activeSelf);
            Assert.Equal("Thanks for playing", box.attachmentMsg.text);
            Assert.Equal(0, AOMStoreInventory.GetGoldBalance());

            box.ConfirmAttachment();
            Assert.Equal(30, AOMStoreInventory.GetGoldBalance());
            Assert.Equal(0, GiftsOnServer());
        }

        [Fact]
        public void OfflineNothingIsCollected()
        {
            Gift(SignUp(), "Gold", "30");
            List<DropBoxTableCell> rows = OpenDropBox();
            // Reachability is cut after the rows are loaded online, so only the collect call sees
            // no connection.
            Application.internetReachability = NetworkReachability.NotReachable;

            rows[0].CollectItem();

            Assert.Equal("No connection", Find<MsgPopupViewController>("MsgPopupOverlay").titleText.text);
            Assert.Equal(0, AOMStoreInventory.GetGoldBalance());
            Assert.Single(rows);
            Assert.Equal(1, GiftsOnServer());
        }

        [Fact]
        public void AGemGrantTheServerRefusesKeepsTheGift()
        {
            Gift(SignUp(), "Gems", "50");
            List<DropBoxTableCell> rows = OpenDropBox();
            // Ending the session elsewhere makes the server refuse the gem grant. The row, the
            // server record and the diamond balance must all stay unchanged.
            EndSessionFromAnotherDevice();

            rows[0].CollectItem();

            Assert.Single(rows);
            Assert.Equal(1, GiftsOnServer());
            Assert.Equal(0, AOMStoreInventory.GetDiamondBalance());
        }
    }
}
