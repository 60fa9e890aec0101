/*
 * Holds the duel the player picked, in public properties, and runs the BattleLog queries and saves
 * on Parse. InitChallenge or InitMultipleChallenge must run before ChallengeFriend or
 * AcceptChallenge, because those read SelectedFriendUser or SelectedChallenge; ResetSelectedData
 * clears that state. Every server call ends in Find, Change or Finish. These hand a faulted or
 * cancelled task to ReportError with the error callback and otherwise call the success callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Friend duels. A challenge is a BattleLog from the current user to a friend with the
    /// sender's score; the friend answers it with AcceptChallenge, and each side then claims the
    /// result.
    /// </summary>
    public class PvPChallengeService : AbstractService, IPvPChallengeService
    {
        private readonly IUserService _userService;

        [Inject]
        public PvPChallengeService(IUserService userService)
        {
            _userService = userService;
        }

        public ParseUser SelectedFriendUser { get; set; }

        public string SelectedFriendDisplayName { get; set; }

        public List<ParseUser> SelectedFriendUsers { get; set; }

        public BattleLog SelectedChallenge { get; set; }

        /// <summary>
        /// True when the player is the sender (InitChallenge without a record, or
        /// InitMultipleChallenge) and false when answering a received record.
        /// </summary>
        public bool IsSenderInCurrentChallenge { get; set; }

        /// <summary>
        /// Set to true only after a send or answer save succeeds; ResetSelectedData, and so every
        /// Init call, sets it back to false.
        /// </summary>
        public bool ChallengeCompleted { get; set; }

        /// <summary>
        /// FindLatestBattleLogPerFriend fills this with the newest log per receiver.
        /// </summary>
        public List<BattleLog> LatestSentChallengeList { get; set; }

        public int ReceivedChallengeCount { get; set; }

        /// <summary>
        /// FindAllReceivedChallenge sets this list and ReceivedChallengeCount together, after
        /// filtering.
        /// </summary>
        public List<BattleLog> ReceivedChallengeList { get; set; }

        /// <summary>
        /// Selects the friend to play against: with no record a new challenge is sent, with one
        /// the record is answered.
        /// </summary>
        public void InitChallenge(ParseUser friendUser, string displayName, BattleLog challengeRecord, Action initCallback)
        {
            // Clearing first keeps a friend list from an earlier InitMultipleChallenge, or a stale
            // ChallengeCompleted, out of the new selection.
            ResetSelectedData();
            SelectedFriendUser = friendUser;
            SelectedFriendDisplayName = displayName;
            SelectedChallenge = challengeRecord;
            IsSenderInCurrentChallenge = challengeRecord == null;
            // The callback runs synchronously, after all fields are set.
            initCallback();
        }

        public void InitMultipleChallenge(IList<ParseUser> friendUsers, Action initCallback)
        {
            ResetSelectedData();
            // ToList copies the caller's list, so later changes to it leave the selection as it
            // is.
            SelectedFriendUsers = friendUsers.ToList();
            IsSenderInCurrentChallenge = true;
            initCallback();
        }

        public void ResetSelectedData()
        {
            SelectedFriendUser = null;
            SelectedFriendDisplayName = null;
            SelectedFriendUsers = null;
            SelectedChallenge = null;
            IsSenderInCurrentChallenge = false;
            ChallengeCompleted = false;
        }

        public void FindLatestBattleLogPerFriend(Action<IList<BattleLog>> success, Action<string> error)
        {
            Find(SentQuery(), error, (List<BattleLog> logs) =>
            {
                // SentQuery orders newest first and GroupBy keeps that order inside each group, so
                // First is the latest log per receiver. For example, logs to A at 10:00 and 9:00
                // and to B at 9:30 give A's 10:00 log and B's 9:30 log.
                LatestSentChallengeList = logs.GroupBy((log) => log.Receiver.ObjectId).Select((g) => g.First()).ToList();
                success(LatestSentChallengeList);
            });
        }

        public void FindLatestSentByFriendUser(ParseUser friendUser, Action<BattleLog> success, Action<string> error)
        {
            // success gets the newest log sent to friendUser, or null when none was sent.
            Find(SentQuery().WhereEqualTo("receiver", friendUser), error, (List<BattleLog> logs) => success(logs.FirstOrDefault()));
        }

        /// <summary>
        /// The challenges sent to the current user whose result it has not claimed, less those that
        /// expired unanswered.
        /// </summary>
        public void FindAllReceivedChallenge(Action<IList<BattleLog>> success, Action<string> error)
        {
            // receiverClaim false leaves out logs the receiver has already claimed through
            // AcceptChallengeResult; results come newest first.
            ParseQuery<BattleLog> query = new ParseQuery<BattleLog>().WhereEqualTo("receiver", ParseUser.CurrentUser).WhereEqualTo("receiverClaim", false).OrderByDescending("createdAt");
            Find(query, error, (List<BattleLog> logs) =>
            {
                // Unanswered means ReceivedAt is still DateTime.MinValue, the value
                // ChallengeMultipleFriends writes; a log not marked expired is kept whatever its
                // ReceivedAt.
                ReceivedChallengeList = logs.Where((log) => !log.Expired || log.ReceivedAt != DateTime.MinValue).ToList();
                ReceivedChallengeCount = ReceivedChallengeList.Count;
                success(ReceivedChallengeList);
            });
        }

        public void ChallengeMultipleFriends(IList<ParseUser> selectedFriends, int score, Action success, Action<string> error)
        {
            // pending counts successful saves down from the list size; with an empty list no save
            // runs and neither callback is called.
            int pending = selectedFriends.Count;
            bool failed = false;
            foreach (ParseUser friend in selectedFriends)
            {
                // Each friend gets a separate log with the same sender score; ReceivedAt starts at
                // DateTime.MinValue, which FindAllReceivedChallenge reads as unanswered.
                BattleLog log = new BattleLog()
                {
                    Sender = ParseUser.CurrentUser,
                    Receiver = friend,
                    SenderScore = score,
                    ReceiverScore = 0,
                    ReceivedAt = DateTime.MinValue,
                    Expired = false,
                    SenderClaim = false,
                    ReceiverClaim = false,
                    SenderWin = false
                };
                ContinueWhenTaskCompleted(log.SaveAsync(), (t) =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        // Only the first failure reaches error and later ones are ignored; once a
                        // save has failed, success is never called.
                        if (!failed)
                        {
                            failed = true;
                            ReportError(t, _userService, error);
                        }
                    }
                    else if (--pending == 0 && !failed)
                    {
                        ChallengeCompleted = true;
                        success();
                    }
                });
            }
        }

        public void ChallengeFriend(int score, Action success, Action<string> error)
        {
            // Sends one challenge through the multi-friend path, so InitChallenge must have set
            // SelectedFriendUser first.
            ChallengeMultipleFriends(new List<ParseUser> { SelectedFriendUser }, score, success, error);
        }

        /// <summary>
        /// Answers SelectedChallenge with the receiver's score; the sender wins only with the higher
        /// score.
        /// </summary>
        public void AcceptChallenge(int score, Action success, Action<string> error)
        {
            BattleLog log = SelectedChallenge;
            log.ReceiverScore = score;
            log.ReceivedAt = DateTime.UtcNow;
            // A tie counts as a receiver win: 120 against 120 leaves SenderWin false.
            log.SenderWin = log.SenderScore > score;
            // The fields are changed on SelectedChallenge before the save, so they stay changed
            // locally even if the save fails.
            Save(log, () =>
            {
                ChallengeCompleted = true;
                success();
            }, error);
        }

        public void AcceptChallengeResult(string recordId, bool isSender, Action success, Action<string> error)
        {
            // Each side sets only its own claim flag; once the receiver claims,
            // FindAllReceivedChallenge no longer returns the log, while the sender's flag is
            // untouched.
            Change(recordId, (BattleLog log) =>
            {
                if (isSender)
                {
                    log.SenderClaim = true;
                }
                else
                {
                    log.ReceiverClaim = true;
                }
            }, success, error);
        }

        public void SetChallengeExpired(string recordId, Action success, Action<string> error)
        {
            // After this, FindAllReceivedChallenge hides the log unless it was answered.
            Change(recordId, (BattleLog log) => log.Expired = true, success, error);
        }

        public void Remove(BattleLog entity, Action success, Action<string> error)
        {
            Finish(entity.DeleteAsync(), success, error);
        }

        private static ParseQuery<BattleLog> SentQuery()
        {
            // The base of both sent-log queries: logs from the current user, newest first.
            return new ParseQuery<BattleLog>().WhereEqualTo("sender", ParseUser.CurrentUser).OrderByDescending("createdAt");
        }

        /// <summary>
        /// Gives found a new List of the results, or sends a failed or cancelled fetch to
        /// ReportError.
        /// </summary>
        private void Find(ParseQuery<BattleLog> query, Action<string> error, Action<List<BattleLog>> found)
        {
            ContinueWhenTaskCompleted(query.FindAsync(), (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    found(t.Result.ToList());
                }
            });
        }

        private void Change(string recordId, Action<BattleLog> change, Action success, Action<string> error)
        {
            // Loads the log by id, applies change to the loaded object and saves it; an id with no
            // match fails the fetch, so nothing is saved and error is called.
            ContinueWhenTaskCompleted(new ParseQuery<BattleLog>().GetAsync(recordId), (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    change(t.Result);
                    Save(t.Result, success, error);
                }
            });
        }

        private void Save(BattleLog log, Action success, Action<string> error)
        {
            Finish(log.SaveAsync(), success, error);
        }

        private void Finish(Task task, Action success, Action<string> error)
        {
            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    success();
                }
            });
        }
    }
}
