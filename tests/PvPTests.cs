/*
 * Tests for friends and duels. Several players are signed up in turn with Player, the tests switch
 * between them with SignInAs, and they drive the PvP menu rows and the friend and challenge
 * services resolved from the container. A row's PvPStatus is derived from the latest BattleLog
 * between two friends. The main scenario follows one record from challenge through the answer and
 * both claims to expiry, reading it back from the server with Record. ParseUser.CurrentUser is
 * shared state, so after several Player calls the last one created is the one signed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alritix.AOM;
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Alritix.AOM.Tests
{
    public class PvPTests : TestGame
    {
        /// <summary>
        /// Each of these properties resolves its service again on every access.
        /// </summary>
        private IUserService Users { get { return Resolve<IUserService>(); } }
        private IFriendService Friends { get { return Resolve<IFriendService>(); } }
        private IPvPChallengeService Duels { get { return Resolve<IPvPChallengeService>(); } }

        /// <summary>Signs up a player with an email login and a display name, and keeps it signed in.</summary>
        private ParseUser Player(string name)
        {
            // Logging out first means every call signs up from a state where no user is signed in.
            if (ParseUser.CurrentUser != null)
            {
                Users.Logout((e) => { });
            }
            ParseUser user = SignUp();
            // The email login is built from the name with a fixed password, which lets SignInAs
            // return to this player later. Errors fail the test through the callbacks.
            Users.LinkUserEmail(name + "@example.com", "pw", (e) => Assert.Null(e));
            Users.UpdateUserDisplayName(name, (s) => Assert.NotNull(s));
            return user;
        }

        private void SignInAs(string name)
        {
            Users.Logout((e) => { });
            Users.LoginWithUserEmail(name + "@example.com", "pw", (e) => Assert.Null(e));
        }

        private PvPMenuViewController OpenMenu()
        {
            // Any earlier menu is destroyed before a fresh one is loaded, so the new rows reflect
            // the current records.
            UnityEngine.Object.Destroy(GameObject.Find("PvPMenuView"));
            PvPMenuViewController menu = Resolve<UIViewLoader>().LoadPageView("PvPMenuView", null).GetComponent<PvPMenuViewController>();
            PlayerLoop.RunFrames(1);
            return menu;
        }

        private static BattleLog Record(string id)
        {
            // Reads the stored record by id, so claim and expiry flags are checked on the server
            // and not in a cell.
            return new ParseQuery<BattleLog>().GetAsync(id).Result;
        }

        [Fact]
        public void ADuelRunsFromChallengeToBothClaims()
        {
            ParseUser bea = Player("Bea");
            // Ann is created last and stays signed in, so she adds Bea and sends the challenge.
            Player("Ann");
            Friends.AddFriend(bea.ObjectId, (r) => { }, (e) => Assert.Fail(e));

            // Ann challenges Bea.
            PvPTableCell beaRow = OpenMenu().Cells[1];
            Assert.Equal(new[] { "Bea", PvPStatus.AvailableChallenge.ToString() }, new[] { beaRow.nameLabel.text, beaRow.pvpStatus.ToString() });
            beaRow.PvP_Action();
            // On an available row the action loads the battle scene. The challenge itself is then
            // sent through the service with a score of 120.
            Assert.Equal(PvPMenuViewController.PVP_BATTLE_SCENE, SceneManager.GetActiveScene().name);
            Duels.ChallengeFriend(120, () => { }, (e) => Assert.Fail(e));
            Assert.Equal(PvPStatus.ChallengeExpireCD, OpenMenu().Cells[1].pvpStatus);

            // Bea answers it and loses.
            SignInAs("Bea");
            PvPTableCell received = OpenMenu().Cells[1];
            Assert.Equal(new[] { "Ann", PvPStatus.ReceiveChallenge.ToString() }, new[] { received.nameLabel.text, received.pvpStatus.ToString() });
            received.PvP_Action();
            // Bea answers with 90, below the sender's 120, so the record marks the sender as the
            // winner.
            Duels.AcceptChallenge(90, () => { }, (e) => Assert.Fail(e));
            string recordId = Duels.SelectedChallenge.ObjectId;
            Assert.True(Record(recordId).SenderWin);
            PvPMenuViewController menu = OpenMenu();
            received = menu.Cells[1];
            Assert.Equal(PvPStatus.Result_Lose, received.pvpStatus);
            // The score is spread over three digit labels, so 90 reads "090".
            Assert.Equal("090", string.Concat(received.resultLabel_me.Select((l) => l.text)));
            // The first claim is made offline: it only shows the "No connection" popup, and the
            // second claim, made after reconnecting, goes through.
            Application.internetReachability = NetworkReachability.NotReachable;
            received.PvP_Action();
            Assert.Equal("No connection", Find<MsgPopupViewController>("MsgPopupOverlay").titleText.text);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            received.PvP_Action();
            // The loser's claim shows 5 on the FP label, spawns the gain effect and removes the
            // row, leaving only the other cell.
            Assert.Equal("5", menu.fpLabel.text);
            Assert.True(Record(recordId).ReceiverClaim);
            Assert.Single(menu.Cells);
            Assert.NotNull(GameObject.Find("GainFP_effect(Clone)"));

            // Ann claims her win, then resets the wait for the next challenge.
            SignInAs("Ann");
            menu = OpenMenu();
            beaRow = menu.Cells[1];
            Assert.Equal(PvPStatus.Result_Win, beaRow.pvpStatus);
            beaRow.PvP_Action();
            // After the winner's claim the label shows 10, against 5 for the loser, and the
            // record's SenderClaim is set.
            Assert.Equal("10", menu.fpLabel.text);
            Assert.True(Record(recordId).SenderClaim);
            Assert.Equal(PvPStatus.NextChallengeCD, beaRow.pvpStatus);
            PlayerLoop.RunFrames(2);
            // With both claims made, the row waits on NextChallengeCD. Acting on it opens the
            // reset panel, and confirming marks the record Expired, which makes the friend
            // available again.
            beaRow.PvP_Action();
            Assert.True(menu.resetChallengeCDPanel.activeSelf);
            menu.ConfirmResetChallengeCD();
            Assert.True(Record(recordId).Expired);
            Assert.Equal(PvPStatus.AvailableChallenge, beaRow.pvpStatus);
        }

        [Fact]
        public void RowsDeriveTheirStatusFromTheRecord()
        {
            ParseUser bea = Player("Bea");
            ParseUser ann = Player("Ann");
            PvPMenuViewController menu = OpenMenu();
            UserSummary beaSummary = new ParseQuery<UserSummary>().WhereEqualTo("user", bea).FirstAsync().Result;

            // Saves a record sent from Ann to Bea with the given flags and returns the status that
            // a freshly made cell derives from it. An unanswered record has ReceivedAt set to
            // DateTime.MinValue.
            PvPStatus Sent(bool answered, bool senderWin, bool senderClaim, bool expired)
            {
                BattleLog log = new BattleLog() { Sender = ann, Receiver = bea, SenderScore = 7, SenderWin = senderWin, SenderClaim = senderClaim, Expired = expired,
                    ReceivedAt = answered ? DateTime.UtcNow : DateTime.MinValue };
                log.SaveAsync().Wait();
                PvPTableCell cell = Container.InstantiatePrefab(Resources.Load("UI/Prefab/Cell/PvPTableCell")).GetComponent<PvPTableCell>();
                cell.InitFriendRelation(menu, new FriendRelation() { User = ann, Friend = bea }, beaSummary);
                cell.UpdateLatestBattleRecord(log);
                return cell.pvpStatus;
            }

            // The traced rules are: unanswered and not expired gives ChallengeExpireCD; answered
            // with an unclaimed sender win gives Result_Win; answered with a sender loss gives
            // Result_Lose even when Expired is set; won and claimed gives NextChallengeCD; expired
            // while unanswered, or expired after a claim, gives AvailableChallenge.
            Assert.Equal(PvPStatus.ChallengeExpireCD, Sent(false, false, false, false));
            Assert.Equal(PvPStatus.Result_Win, Sent(true, true, false, false));
            Assert.Equal(PvPStatus.Result_Lose, Sent(true, false, false, true));
            Assert.Equal(PvPStatus.NextChallengeCD, Sent(true, true, true, false));
            Assert.Equal(PvPStatus.AvailableChallenge, Sent(false, false, false, true));
            Assert.Equal(PvPStatus.AvailableChallenge, Sent(true, true, true, true));

            // Seen from the receiver's side, Bea sent 12, Ann answered 30 and SenderWin is false,
            // so Ann's cell shows Result_Win. This record is never saved.
            BattleLog answered = new BattleLog() { Sender = bea, Receiver = ann, SenderScore = 12, ReceiverScore = 30, SenderWin = false, ReceivedAt = DateTime.UtcNow };
            PvPTableCell receiver = Container.InstantiatePrefab(Resources.Load("UI/Prefab/Cell/PvPTableCell")).GetComponent<PvPTableCell>();
            receiver.InitReceivedChallenge(menu, beaSummary, answered);
            Assert.Equal(PvPStatus.Result_Win, receiver.pvpStatus);
            Assert.Equal(new[] { "012", "030" }, new[] { string.Concat(receiver.resultLabel_friend.Select((l) => l.text)), string.Concat(receiver.resultLabel_me.Select((l) => l.text)) });
        }

        [Fact]
        public void AddingAFriendIsRefusedForAnUnknownUserAFriendAlreadyAddedAndPastTheLimit()
        {
            ParseUser bea = Player("Bea");
            ParseUser cat = Player("Cat");
            Player("Ann");
            // The callback asserts that the limit ends at 1 after this update.
            Users.UpdateFriendLimit(-4, (s) => Assert.Equal(1, s.FriendLimit));
            List<string> errors = new List<string>();

            // Four attempts are made: an unknown id, a first add of Bea that succeeds and reports
            // no error, a duplicate, and Cat past the limit of 1. Only three errors arrive, in
            // that order, and a single relation exists.
            Friends.AddFriend("nobody", (r) => { }, errors.Add);
            Friends.AddFriend(bea.ObjectId, (r) => { }, errors.Add);
            Friends.AddFriend(bea.ObjectId, (r) => { }, errors.Add);
            Friends.AddFriend(cat.ObjectId, (r) => { }, errors.Add);

            Assert.Equal(new[] { FriendService.ERROR_USER_NOT_FOUND, FriendService.ERROR_ALREADY_FRIEND, FriendService.ERROR_FRIEND_LIMIT }, errors);
            Assert.Equal(1, new ParseQuery<FriendRelation>().FindAsync().Result.Count());
        }

        [Fact]
        public void RemovingAFriendDeletesTheRelationAndTheRow()
        {
            ParseUser bea = Player("Bea");
            Player("Ann");
            Friends.AddFriend(bea.ObjectId, (r) => { }, (e) => Assert.Fail(e));
            PvPMenuViewController menu = OpenMenu();
            PvPTableCell row = menu.Cells[1];

            // ShowRemoveButton only reveals the button and RemoveThisFriend only prompts with the
            // friend's display name. The relation is deleted on ConfirmRemoveFriend.
            row.ShowRemoveButton();
            Assert.True(row.btnRemoveFriend.gameObject.activeSelf);
            row.RemoveThisFriend();
            Assert.Equal("Remove Bea from your friends?", menu.removeFriendText.text);
            menu.ConfirmRemoveFriend();

            Assert.Equal(0, new ParseQuery<FriendRelation>().FindAsync().Result.Count());
            Assert.Single(menu.Cells);
        }

        [Fact]
        public void AChallengeToSeveralFriendsReachesEachAndCanBeRemoved()
        {
            ParseUser bea = Player("Bea");
            ParseUser cat = Player("Cat");
            Player("Ann");
            bool sent = false;

            // The selection stored by InitMultipleChallenge is read back and sent with a score of
            // 50. Both the success callback and ChallengeCompleted must be set.
            Duels.InitMultipleChallenge(new List<ParseUser> { bea, cat }, () => { });
            Duels.ChallengeMultipleFriends(Duels.SelectedFriendUsers, 50, () => sent = true, (e) => Assert.Fail(e));

            Assert.True(sent && Duels.ChallengeCompleted);
            BattleLog toCat = null;
            Duels.FindLatestSentByFriendUser(cat, (log) => toCat = log, (e) => Assert.Fail(e));
            Assert.Equal(new object[] { cat.ObjectId, 50 }, new object[] { toCat.Receiver.ObjectId, toCat.SenderScore });
            // ResetSelectedData clears the selected users back to null.
            Duels.ResetSelectedData();
            Assert.Null(Duels.SelectedFriendUsers);
            SignInAs("Bea");
            Duels.FindAllReceivedChallenge((list) => { }, (e) => Assert.Fail(e));
            Assert.Equal(1, Duels.ReceivedChallengeCount);
            // Bea finds her single received challenge and removes it, so only the record sent to
            // Cat stays on the server.
            Duels.Remove(Duels.ReceivedChallengeList[0], () => { }, (e) => Assert.Fail(e));
            Assert.Equal(1, new ParseQuery<BattleLog>().FindAsync().Result.Count());
        }
    }
}
