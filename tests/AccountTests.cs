/*
 * Tests of the account flows, driven through IUserService and InitManager with the TestGame
 * helpers SignUp, StartGame, EndSessionFromAnotherDevice, Resolve and Find. Each test subscribes
 * to EventManager events, which record outcomes as booleans or strings, then calls one flow. It
 * checks the recorded events together with the stored Parse objects or the current users. The
 * asserts run straight after each call on variables set inside callbacks and handlers, so every
 * callback and event must fire before the call returns. Offline cases come from setting
 * Application.internetReachability, and Google accounts from setting
 * PlayGamesPlatform.DeviceAccount.
 */
using System.Collections.Generic;
using Alritix.AOM;
using GooglePlayGames;
using Parse;
using UnityEngine;
using Xunit;

namespace Alritix.AOM.Tests
{
    public class AccountTests : TestGame
    {
        /// <summary>
        /// Resolved again on each access rather than kept, so a test always reaches the container's
        /// current binding.
        /// </summary>
        private IUserService Users { get { return Resolve<IUserService>(); } }

        /// <summary>
        /// Reads the message text of the CloudSavingOverlay; failed sign-ins are checked through
        /// it, so the overlay must still exist after a failure.
        /// </summary>
        private static string OverlayMessage()
        {
            return Find<CloudSavingOverlayController>("CloudSavingOverlay").messageText.text;
        }

        /// <summary>
        /// linked is set only inside the callback, so the assert holds only if linking finishes
        /// before LinkUserEmail returns; the email later shows up as the user's Username.
        /// </summary>
        private ParseUser SignUpWithEmail()
        {
            ParseUser user = SignUp();
            bool linked = false;
            Users.LinkUserEmail("mia@example.com", "secret", (e) => linked = e == null);
            Assert.True(linked);
            return user;
        }

        [Fact]
        public void SignUpMakesAUserWithASummaryRegistersTheInstallAndSavesProgress()
        {
            // The balances are set before sign-up because the new summary copies them: 120
            // diamonds show up as Gem and 7 relics as Moecrystal, next to a starting friend limit
            // of 5.
            AOMStoreInventory.ResetDiamond(120);
            AOMStoreInventory.ResetRelic(7);
            bool? saved = null;
            // Only save events change saved; a load event writes the old value back, and with no
            // save event it stays null, which Assert.True rejects.
            EventManager.OnSyncGameProgress += (success, isSave) => saved = isSave ? success : saved;

            ParseUser user = SignUp();

            // The summary, installation and GameData records are each found on the server by their
            // user pointer.
            UserSummary summary = new ParseQuery<UserSummary>().WhereEqualTo("user", user).FirstAsync().Result;
            Assert.Equal(new[] { 5, 120, 7 }, new[] { summary.FriendLimit, summary.Gem, summary.Moecrystal });
            Assert.NotNull(ParseObject.GetQuery("_Installation").WhereEqualTo("user", user).FirstOrDefaultAsync().Result);
            Assert.NotNull(ParseObject.GetQuery("GameData").WhereEqualTo("user", user).FirstOrDefaultAsync().Result);
            Assert.True(saved);
        }

        [Fact]
        public void SignInWithEmailLogsInAndClosesTheOverlay()
        {
            ParseUser user = SignUpWithEmail();
            Assert.True(Users.IsLinkedEmail());
            // A fresh install has signed up a user of its own.
            Users.Logout((e) => { });
            SignUp();
            bool? signedIn = null;
            EventManager.OnParseSignIn += (success) => signedIn = success;

            // Signs in as the email user while the second, freshly signed-up user is current; both
            // the Parse session and the service's user must switch back to the first one.
            Resolve<InitManager>().ParseSignIn("mia@example.com", "secret");

            Assert.True(signedIn);
            Assert.Equal(user.ObjectId, ParseUser.CurrentUser.ObjectId);
            Assert.Equal(user.ObjectId, Users.CurrentUser.UserId);
            Assert.Null(GameObject.Find("CloudSavingOverlay"));
        }

        [Fact]
        public void SignInFailsWithAWrongPasswordAndOffline()
        {
            SignUpWithEmail();
            Users.Logout((e) => { });
            List<bool> results = new List<bool>();
            EventManager.OnParseSignIn += (success) => results.Add(success);

            // A wrong password fails and leaves the overlay showing its message; then the right
            // password fails as well because the device is offline, and neither attempt logs
            // anyone in.
            Resolve<InitManager>().ParseSignIn("mia@example.com", "wrong");
            Assert.Equal("Sign-in failed.", OverlayMessage());
            Application.internetReachability = NetworkReachability.NotReachable;
            Resolve<InitManager>().ParseSignIn("mia@example.com", "secret");

            Assert.Equal(new[] { false, false }, results);
            Assert.Null(ParseUser.CurrentUser);
        }

        [Fact]
        public void GoogleSignInAfterTheSessionEndedElsewhereFailsThenLogsInTheLinkedUser()
        {
            ParseUser user = SignUpWithEmail();
            PlayGamesPlatform.DeviceAccount = new GoogleAccount { Id = "g-1", Email = "mia@gmail.com" };
            // Authenticating makes a server auth code available, and with it the Google id is
            // linked to the email user before the session is ended elsewhere.
            PlayGamesPlatform.Instance.Authenticate((ok) => { });
            Users.LinkGoogleAccount(PlayGamesPlatform.Instance.GetServerAuthCode(), (e) => Assert.Null(e));
            EndSessionFromAnotherDevice();
            List<string> events = new List<string>();
            EventManager.OnGoogleSignIn += (success) => events.Add("google " + success);
            EventManager.OnParseSignIn += (success) => events.Add("parse " + success);

            // The first attempt finds the Google account, but the Parse sign-in fails on the ended
            // session and the overlay still closes. The second attempt logs in the linked user, so
            // events arrive in pairs, Google first.
            Resolve<InitManager>().GoogleSignIn();
            Assert.Equal(new[] { "google True", "parse False" }, events);
            Assert.Null(GameObject.Find("CloudSavingOverlay"));

            Resolve<InitManager>().GoogleSignIn();
            Assert.Equal(new[] { "google True", "parse False", "google True", "parse True" }, events);
            Assert.Equal(user.ObjectId, ParseUser.CurrentUser.ObjectId);
        }

        [Fact]
        public void GoogleSignInWithAnUnknownAccountSignsUpANewUser()
        {
            // No user carries g-2, so Google sign-in creates one and copies the account's id and
            // email onto it.
            PlayGamesPlatform.DeviceAccount = new GoogleAccount { Id = "g-2", Email = "new@gmail.com" };
            bool? parse = null;
            EventManager.OnParseSignIn += (success) => parse = success;

            Resolve<InitManager>().GoogleSignIn();

            Assert.True(parse);
            Assert.Equal("g-2", ParseUser.CurrentUser["googleUserId"]);
            Assert.Equal("new@gmail.com", ParseUser.CurrentUser["email"]);
            Assert.True(Users.IsLinkedGoogle());
        }

        [Fact]
        public void GoogleSignInIsCancelledWithoutAnAccountOrOffline()
        {
            List<bool> results = new List<bool>();
            EventManager.OnGoogleSignIn += (success) => results.Add(success);

            // No DeviceAccount has been set yet, so the first attempt fails; the second attempt
            // has an account but no network.
            Resolve<InitManager>().GoogleSignIn();
            Assert.Equal("Sign-in failed.", OverlayMessage());
            PlayGamesPlatform.DeviceAccount = new GoogleAccount { Id = "g-3" };
            Application.internetReachability = NetworkReachability.NotReachable;
            Resolve<InitManager>().GoogleSignIn();

            Assert.Equal(new[] { false, false }, results);
            Assert.Null(ParseUser.CurrentUser);
        }

        [Fact]
        public void LinksAreKeptOnTheUserAndUnlinkAndLogoutUndoThem()
        {
            SignUpWithEmail();
            PlayGamesPlatform.DeviceAccount = new GoogleAccount { Id = "g-4" };
            PlayGamesPlatform.Instance.Authenticate((ok) => { });
            Users.LinkGoogleAccount(PlayGamesPlatform.Instance.GetServerAuthCode(), (e) => Assert.Null(e));
            Assert.True(Users.IsLinkedEmail());
            Assert.True(Users.IsLinkedGoogle());

            // Unlinking is checked on the copy fetched from the server, where googleUserId must be
            // gone while the email stays the Username.
            Users.UnlinkGoogleAccount();
            Assert.False(Users.IsLinkedGoogle());
            ParseUser stored = ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result;
            Assert.False(stored.ContainsKey("googleUserId"));
            Assert.Equal("mia@example.com", stored.Username);

            bool loggedOut = false;
            // Logout must clear both the Parse current user and the service's CurrentUser.
            Users.Logout((e) => loggedOut = e == null);
            Assert.True(loggedOut);
            Assert.Null(ParseUser.CurrentUser);
            Assert.Null(Users.CurrentUser);
        }

        [Fact]
        public void SummaryUpdatesAreSavedOnTheServer()
        {
            ParseUser user = SignUp();
            // Clearing the cached summary makes FindUserSummary fetch it from the server.
            Users.CurrentUserSummary = null;
            UserSummary found = null;
            Users.FindUserSummary((s) => found = s);
            Assert.NotNull(found);

            Users.UpdateUserDisplayName("Mia", (s) => Assert.NotNull(s));
            Users.UpdateFriendPoint(10, (s) => Assert.NotNull(s));
            // The friend limit is raised by the argument: the 5 a new summary starts with, plus 2,
            // gives the stored 7.
            Users.UpdateFriendLimit(2, (s) => Assert.NotNull(s));
            Users.UpdateRubyBalance(3, (s) => Assert.NotNull(s));
            Users.UpdateGemBalance(40, (s) => Assert.NotNull(s));
            Users.UpdateMoecrystalBalance(5, (s) => Assert.Equal(5, s.Moecrystal));

            // Read back from the server rather than from the cache, so each update must have been
            // saved.
            UserSummary stored = new ParseQuery<UserSummary>().WhereEqualTo("user", user).FirstAsync().Result;
            Assert.Equal("Mia", stored.DisplayName);
            Assert.Equal(new[] { 10, 7, 3, 40, 5 }, new[] { stored.FriendPoint, stored.FriendLimit, stored.Ruby, stored.Gem, stored.Moecrystal });
        }

        [Fact]
        public void ASessionEndedByAnotherLoginLogsOutAndMarksTheNextStartAsNew()
        {
            SignUp();
            // Play time is saved before the session ends, so the NewInstall check at the end
            // cannot come from empty stats.
            GamePlayStatManager.Instance.Stat[StatType.PlayingDuration] = 300;
            GamePlayStatManager.Instance.Save();
            EndSessionFromAnotherDevice();
            bool ended = false;
            EventManager.OnParseUserSessionTokenInvalid += () => ended = true;

            // result starts non-null, so the null assert proves the callback ran and got null for
            // the ended session.
            UserSummary result = new UserSummary();
            Users.UpdateFriendPoint(1, (s) => result = s);

            Assert.Null(result);
            Assert.True(ended);
            Assert.Null(ParseUser.CurrentUser);
            Assert.True(Resolve<SocialManager>().ParseUserTokenExpired);
            // Ten frames let start-up run before NewInstall is read.
            StartGame();
            PlayerLoop.RunFrames(10);
            Assert.True(Resolve<InitManager>().NewInstall);
        }
    }
}
