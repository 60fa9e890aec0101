/*
 * Manages the current user's friends on Parse: it lists relations and their user summaries, adds
 * and removes friends, and reports failures through string error callbacks. Each result is handled
 * in a continuation passed to ContinueWhenTaskCompleted, and failures go through ReportError with
 * the user service. FriendRelationList and FriendUserSummaryList cache the latest results and are
 * replaced on each find. AddFriend and Remove keep FriendRelationList in step after a successful
 * write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using Zenject;

namespace Alritix.AOM
{
    public class FriendService : AbstractService, IFriendService
    {
        public const string ERROR_USER_NOT_FOUND = "UserNotFound";
        public const string ERROR_ALREADY_FRIEND = "AlreadyFriend";
        public const string ERROR_FRIEND_LIMIT = "FriendLimitReached";

        private readonly IUserService _userService;

        [Inject]
        public FriendService(IUserService userService)
        {
            _userService = userService;
        }

        public List<FriendRelation> FriendRelationList { get; set; }

        public List<UserSummary> FriendUserSummaryList { get; set; }

        public void FindAllFriendRelation(Action<IList<FriendRelation>> success, Action<string> error)
        {
            // Ordered by createdAt, so the oldest friendship comes first; the query uses whoever
            // is ParseUser.CurrentUser at the time of the call.
            Task<IEnumerable<FriendRelation>> task = new ParseQuery<FriendRelation>().WhereEqualTo("user", ParseUser.CurrentUser).OrderBy("createdAt").FindAsync();

            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    FriendRelationList = t.Result.ToList();
                    success(FriendRelationList);
                }
            });
        }

        public void FindAllFriendUserSummary(IList<ParseUser> friendUsers, Action<IList<UserSummary>> success, Action<string> error)
        {
            // A single query covers all friends. With no ordering given, summaries do not follow
            // the order of friendUsers, and users without a summary are simply absent.
            Task<IEnumerable<UserSummary>> task = new ParseQuery<UserSummary>().WhereContainedIn("user", friendUsers).FindAsync();

            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    FriendUserSummaryList = t.Result.ToList();
                    success(FriendUserSummaryList);
                }
            });
        }

        public void FindFriendUserSummary(ParseUser friendUser, Action<UserSummary> success, Action<string> error)
        {
            Task<UserSummary> task = new ParseQuery<UserSummary>().WhereEqualTo("user", friendUser).FirstOrDefaultAsync();

            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    // FirstOrDefaultAsync yields null when the friend has no summary, and that
                    // null is passed to success.
                    success(t.Result);
                }
            });
        }

        /// <summary>
        /// Refused with ERROR_USER_NOT_FOUND for an unknown id, ERROR_ALREADY_FRIEND for a friend
        /// already added, and ERROR_FRIEND_LIMIT once the user's FriendLimit is reached.
        /// </summary>
        public void AddFriend(string targetUserID, Action<FriendRelation> success, Action<string> error)
        {
            Task<ParseUser> task = ParseUser.Query.GetAsync(targetUserID);

            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    // Whatever message ReportError passes on is replaced by ERROR_USER_NOT_FOUND,
                    // whatever the cause of the failed lookup.
                    ReportError(t, _userService, (string message) => error(ERROR_USER_NOT_FOUND));
                    return;
                }

                // Reloading the relations also refreshes FriendRelationList, which the save step
                // below appends to.
                FindAllFriendRelation((IList<FriendRelation> relations) =>
                {
                    // The duplicate check compares object ids against this freshly loaded list
                    // only.
                    if (relations.Any((r) => r.Friend.ObjectId == targetUserID))
                    {
                        error(ERROR_ALREADY_FRIEND);
                        return;
                    }

                    _userService.FindUserSummary((UserSummary userSummary) =>
                    {
                        // A missing summary is treated as a reached limit. With FriendLimit 20, a
                        // user holding 20 relations is refused, while one holding 19 may add a
                        // twentieth.
                        if (userSummary == null || relations.Count >= userSummary.FriendLimit)
                        {
                            error(ERROR_FRIEND_LIMIT);
                            return;
                        }

                        FriendRelation relation = new FriendRelation() { User = ParseUser.CurrentUser, Friend = t.Result };
                        ContinueWhenTaskCompleted(relation.SaveAsync(), (t2) =>
                        {
                            if (t2.IsFaulted || t2.IsCanceled)
                            {
                                ReportError(t2, _userService, error);
                            }
                            else
                            {
                                // The cache is updated only after the save succeeds.
                                FriendRelationList.Add(relation);
                                success(relation);
                            }
                        });
                    });
                }, error);
            });
        }

        public void Remove(FriendRelation entity, Action success, Action<string> error)
        {
            ContinueWhenTaskCompleted(entity.DeleteAsync(), (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ReportError(t, _userService, error);
                }
                else
                {
                    // The cache may never have been loaded, so it is checked before the removal.
                    if (FriendRelationList != null)
                    {
                        FriendRelationList.Remove(entity);
                    }
                    success();
                }
            });
        }
    }
}
