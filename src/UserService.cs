/*
 * Manages the signed-in player's account on a Parse backend: sign-up, login by email or Google
 * auth code, linking and unlinking those identities, and loading and saving the player's summary
 * row and game data. Every remote call returns a Task, and its outcome is handled in a
 * continuation passed to ContinueWhenTaskCompleted. That continuation turns Parse failures into
 * ServiceException values, routes each one through HandleParseError, and reports the result to the
 * caller's callback. ParseUser.CurrentUser is the shared record of who is signed in; the class
 * caches a wrapper of it in _currentUser and the user's summary in CurrentUserSummary. Login and
 * sign-up load the summary before reporting success, so the summary-changing methods usually find
 * it cached, and they fetch it first when it is not. Two PlayerPrefs keys persist a session-token
 * flag and the last known update time of the game data.
 */
namespace Alritix.AOM
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Parse;
    using System.Threading.Tasks;

    /// <summary>
    /// Implements IUserService on the Parse SDK. Its instance state is only the cached user wrapper
    /// and the cached summary, and both follow whichever Parse user is current.
    /// </summary>
    public class UserService : AbstractService, IUserService
    {
        /// <summary>
        /// Shape of the JSON text a failing cloud function puts in its error message. JsonUtility
        /// fills these public fields by name, so renaming a field stops that value from being read.
        /// </summary>
        [Serializable]
        public class ServerResponse
        {
            /// <summary>
            /// Read as the service's own error enum. LoginWithGoogleAuthCode checks it for
            /// UserNotFound to decide whether to create an account.
            /// </summary>
            public ServiceException.ErrorCode code;
            public string message;
            /// <summary>
            /// When the server reports no matching user, this field and googleId seed the new
            /// account through SignUp.
            /// </summary>
            public string email;
            public string googleId;
        }

        /// <summary>
        /// PlayerPrefs key for the flag read and written by ParseSessionTokenInvalid.
        /// </summary>
        public readonly string PP_PARSE_SESSION_TOKEN_INVALID = "PP_PARSE_SESSION_TOKEN_INVALID";
        /// <summary>
        /// PlayerPrefs key holding the UpdatedAt text of the newest game-data row. It is written
        /// after a successful load, save or timestamp fetch and read by LastSaveDateTime.
        /// </summary>
        public readonly string PP_PARSE_GAME_DATA_UPDATEDAT = "PP_PARSE_GAME_DATA_UPDATEDAT";

        /// <summary>
        /// Cached wrapper around ParseUser.CurrentUser. Only the CurrentUser getter and SignUp
        /// assign it, and the getter discards it whenever it no longer matches the Parse current
        /// user.
        /// </summary>
        private IUser _currentUser;

        public UserService()
        {
        }

        /// <summary>
        /// Shared reaction to backend errors, called for every converted exception from every Parse
        /// call in this class. Only an invalid session token triggers anything here, namely a
        /// logout and an event broadcast; all other codes are left to the caller's callback.
        /// </summary>
        public void HandleParseError(ServiceException e)
        {
            switch (e.Code)
            {
                case ServiceException.ErrorCode.InvalidSessionToken:
                    HandleInvalidSessionToken();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stored as an int so it survives restarts. True is written as 1 and false as 0, and any
        /// stored value above zero reads back as true. With no key stored yet, the default 0 makes
        /// it false. Nothing in this class sets it.
        /// </summary>
        public bool ParseSessionTokenInvalid
        {
            get
            {
                return (PlayerPrefs.GetInt(this.PP_PARSE_SESSION_TOKEN_INVALID, 0) > 0);
            }
            set
            {
                PlayerPrefs.SetInt(this.PP_PARSE_SESSION_TOKEN_INVALID, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Static because it touches only the Parse SDK and EventManager. The logout task is
        /// started but not awaited before the event is raised.
        /// </summary>
        private static void HandleInvalidSessionToken()
        {
            Debug.Log("Invalid Session Token Handler");
            ParseUser.LogOutAsync();
            EventManager.ParseUserSessionTokenInvalid();
        }

        /// <summary>
        /// Returns the UpdatedAt text last stored by SaveGameData, LoadGameData or
        /// FetchGameDataUpdatedAt. It returns an empty string if none of them has succeeded on this
        /// device.
        /// </summary>
        public string LastSaveDateTime
        {
            get
            {
                return PlayerPrefs.GetString(this.PP_PARSE_GAME_DATA_UPDATEDAT, string.Empty);
            }
        }

        /**
         * @ IUserService implementation
         */
        public IUser CurrentUser
        {
            // Rebuilds the wrapper lazily. Suppose the cache wraps a user with ObjectId "a" and
            // Parse now reports "b" after another login: the ids differ, so the cache is dropped
            // and a new wrapper for "b" is made. If Parse reports no current user, the getter
            // returns null. While the ids match, the same wrapper instance is returned on every
            // call.
            get
            {
                // The two null checks come first, so the ObjectId comparison only runs when both
                // objects exist.
                if(_currentUser == null || ParseUser.CurrentUser == null || _currentUser.UserId != ParseUser.CurrentUser.ObjectId)
                {
                    // Cleared before rebuilding, so a logged-out state yields null rather than the
                    // stale wrapper.
                    _currentUser = null;
                    if(ParseUser.CurrentUser != null)
                    {
                        _currentUser = new ParseUserWrapper(ParseUser.CurrentUser);
                    }
                }

                return _currentUser;
            }
        }

        /// <summary>
        /// Cached summary row of the current user. FindUserSummary fills it, and the Update methods
        /// read it, fetching it first when it is null.
        /// </summary>
        public UserSummary CurrentUserSummary { get; set; }

        /// <summary>
        /// Creates a fresh Parse account whose username and password are random GUIDs, so the
        /// account is identified by its optional Google fields rather than a chosen name. On
        /// success, the cached wrapper is set to the new user and the summary is loaded, or created
        /// if absent, before the callback receives the wrapper. On failure, the callback gets the
        /// last converted exception and a null user.
        /// </summary>
        public void SignUp(string googleId, string googleEmail, Action<ServiceException, IUser> callback)
        {
            // Two independent GUIDs. This method does not keep the password anywhere after the
            // sign-up call.
            string userId = System.Guid.NewGuid().ToString();
            string uuIdPassword = System.Guid.NewGuid().ToString();

            ParseUser user = new ParseUser() { Username = userId, Password = uuIdPassword};

            // A null argument leaves that field unset rather than writing a null value.
            if(googleId != null)
            {
                user["googleUserId"] = googleId;
            }

            if (googleEmail != null)
            {
                user["email"] = googleEmail;
            }

            Task signUpTask = user.SignUpAsync();
            ContinueWhenTaskCompleted(signUpTask, (t) =>
            {
                if(t.IsCanceled)
                {

                }
                else if(t.IsFaulted)
                {
                    // Every inner exception is converted, passed to HandleParseError and logged,
                    // and e keeps only the last one. With two inner exceptions, the callback
                    // receives the second. The same pattern repeats in every continuation below.
                    ServiceException e = null;

                    if(t.Exception != null)
                    {
                        foreach(ParseException ex in t.Exception.InnerExceptions)
                        {
                            e = new ServiceException(ex.Code, ex.Message, ex);
                            HandleParseError(e);
                            Debug.LogErrorFormat("Sign up fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                            Debug.LogException(ex);
                        }
                    }

                    callback.Invoke(e, null);
                }
                else if(t.IsCompleted)
                {
                    // Assigned before the summary lookup, so the cache already holds the new user
                    // when the callback runs.
                    this._currentUser = new ParseUserWrapper(user);
                    this.FindUserSummary(delegate (UserSummary userSummaryData)
                    {
                        // The summary argument is ignored. Success is reported even when the
                        // summary query failed and passed null.
                        callback.Invoke(null, this._currentUser);
                    });
                }
            });
        }

        /// <summary>
        /// Signs out of Parse when someone is signed in, reporting null on success or the last
        /// converted error on failure. With no signed-in user, no task is started.
        /// </summary>
        public void Logout(Action<ServiceException> callback)
        {
            if (ParseUser.CurrentUser != null)
            {
                Task logoutTask = ParseUser.LogOutAsync();

                ContinueWhenTaskCompleted(logoutTask, (t) => {
                    if (t.IsCanceled)
                    {
                        
                    }
                    else if (t.IsFaulted)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("Logout user fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                Debug.LogException(ex);
                            }
                        }

                        callback.Invoke(e);
                    }
                    else if (t.IsCompleted)
                    {
                        // _currentUser is not cleared here. The CurrentUser getter drops it on its
                        // next read, because ParseUser.CurrentUser is then null.
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Email login in two steps: the cloud function clearSessionToken is called with the same
        /// username and password, and LogInAsync runs only after that call succeeds. The email is
        /// used as the Parse username, which matches how LinkUserEmail stores it. The whole
        /// sequence runs only when no user is signed in.
        /// </summary>
        public void LoginWithUserEmail(string userEmail, string password, Action<ServiceException> callback)
        {
            if (ParseUser.CurrentUser == null)
            {
                IDictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "username", userEmail },
                    { "password", password }
                };
                // The function's string result is never read. Only success or failure matters, and
                // a failure stops the login before LogInAsync is tried.
                Task task = ParseCloud.CallFunctionAsync<string>("clearSessionToken", parameters);

                ContinueWhenTaskCompleted(task, (t) =>
                {
                    // Logs the task state at error level for every outcome, including success.
                    Debug.LogError(
                        ">> clearSessionToken: " +
                        "IsFaulted: " + t.IsFaulted +
                        " - IsCanceled: " + t.IsCanceled +
                        " - IsCompleted: " + t.IsCompleted + "\n"
                    );

                    if (t.IsCanceled)
                    {

                    }
                    else if (t.IsFaulted)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("clear session token fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                Debug.LogException(ex);
                            }
                        }

                        callback.Invoke(e);
                    }
                    else if (t.IsCompleted)
                    {
                        // Started inside the first continuation, so it always follows the cloud
                        // call's completion.
                        Task loginTask = ParseUser.LogInAsync(userEmail, password);

                        ContinueWhenTaskCompleted(loginTask, (tk) =>
                        {
                            if (tk.IsCanceled)
                            {

                            }
                            else if (tk.IsFaulted)
                            {
                                ServiceException e = null;

                                if (tk.Exception != null)
                                {
                                    foreach (ParseException ex in tk.Exception.InnerExceptions)
                                    {
                                        e = new ServiceException(ex.Code, ex.Message, ex);
                                        HandleParseError(e);
                                        Debug.LogErrorFormat("Login by email fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                        Debug.LogException(ex);
                                    }
                                }

                                callback.Invoke(e);
                            }
                            else if (tk.IsCompleted)
                            {
                                // As with sign-up, the summary is loaded before success is
                                // reported, and its result is ignored. _currentUser is not set
                                // here; the CurrentUser getter builds it from the new Parse user
                                // on its next access.
                                this.FindUserSummary(delegate (UserSummary userSummaryData)
                                {
                                    callback.Invoke(null);
                                });
                            }
                        });
                        
                    }
                });
            }
        }

        /// <summary>
        /// Turns the signed-in account into an email login by setting username and email to the
        /// address, setting the password, then saving. It is refused with an OtherCause error when
        /// nobody is signed in or when the account already has a googleUserId. After a successful
        /// save, IsLinkedEmail returns true because the email field and the username are equal.
        /// </summary>
        public void LinkUserEmail(string userEmail, string password, Action<ServiceException> callback)
        {
            if (ParseUser.CurrentUser != null)
            {
                if (!this.IsLinkedGoogle())
                {
                    ParseUser user = ParseUser.CurrentUser;
                    // Kept so the username can be put back if the save fails.
                    string currentUsername = user.Username;
                    user.Username = userEmail;
                    user.Password = password;
                    user["email"] = userEmail;

                    Task task = user.SaveAsync();
                    ContinueWhenTaskCompleted(task, (t) =>
                    {
                        if (t.IsCanceled)
                        {

                        }
                        else if (t.IsFaulted)
                        {
                            ServiceException e = null;

                            if (t.Exception != null)
                            {
                                foreach (ParseException ex in t.Exception.InnerExceptions)
                                {
                                    e = new ServiceException(ex.Code, ex.Message, ex);
                                    HandleParseError(e);
                                    Debug.LogErrorFormat("Link email fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                    Debug.LogException(ex);
                                }
                            }

                            // Puts the local username back and drops the email field.
                            // IsLinkedEmail therefore stays false for an object whose save was
                            // rejected.
                            user.Username = currentUsername;
                            user.Remove("email");

                            callback.Invoke(e);
                        }
                        else if (t.IsCompleted)
                        {
                            callback.Invoke(null);
                        }
                    });
                }
                else
                {
                    callback.Invoke(new ServiceException(ParseException.ErrorCode.OtherCause, "Link email fail - the user is linked to Google", null));
                }
            }
            else
            {
                callback.Invoke(new ServiceException(ParseException.ErrorCode.OtherCause, "Link email fail - no user is logged in", null));
            }
        }

        /// <summary>
        /// Requires a signed-in user, because ParseUser.CurrentUser is dereferenced without a
        /// check. It is true only when an email field exists and equals the username. An email
        /// stored by SignUp from Google sits beside a GUID username, so such an account reads as
        /// not linked.
        /// </summary>
        public bool IsLinkedEmail()
        {
            return (ParseUser.CurrentUser.ContainsKey("email") && ParseUser.CurrentUser["email"].ToString() == ParseUser.CurrentUser.Username);
        }

        /// <summary>
        /// Google login through the cloud function getUserSessionToken, which answers with a
        /// dictionary containing a sessionToken. BecomeAsync then makes that session the current
        /// Parse user. When the function fails with server JSON whose code is UserNotFound, a new
        /// account is created through SignUp using the googleId and email from that JSON. Every
        /// success path loads the summary before the callback gets null.
        /// </summary>
        public void LoginWithGoogleAuthCode(string authCode, Action<ServiceException> callback)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "authCode", authCode }
            };
            Task<IDictionary<string, object>> serverAuthCodeTask = ParseCloud.CallFunctionAsync<IDictionary<string, object>>("getUserSessionToken", parameters);

            ContinueWhenTaskCompleted(serverAuthCodeTask, (t) =>
            {
                if (t.IsCanceled)
                {

                }
                else if (t.IsFaulted)
                {
                    ServiceException e = null;

                    if (t.Exception != null)
                    {
                        foreach (ParseException ex in t.Exception.InnerExceptions)
                        {
                            e = new ServiceException(ex.Code, ex.Message, ex);
                            HandleParseError(e);
                            Debug.LogErrorFormat("Get session token fail - {0}. Error Code: {1}", ex.Message, ex.Code);

                            // Only cloud code answers with the server's JSON.
                            ServerResponse s = ex.Code == ParseException.ErrorCode.ScriptFailed ? JsonUtility.FromJson<ServerResponse>(ex.Message) : new ServerResponse();
                            // Only this code leads to sign-up. Any other code is passed to the
                            // caller as the converted error.
                            if (s.code == ServiceException.ErrorCode.UserNotFound)
                            {
                                Debug.Log("user not found with auth code, signup new one instead");

                                // If sign-up fails, the caller receives the original lookup error
                                // e and not e2, which is only logged. SignUp already loads the
                                // summary, so on success the FindUserSummary below queries it a
                                // second time.
                                this.SignUp(s.googleId, s.email, delegate (ServiceException e2, IUser user) {
                                    if(e2 != null)
                                    {
                                        Debug.LogErrorFormat("sign up fail - {0}. Error Code: {1}", e2.Message, e2.Code);
                                        callback.Invoke(e);
                                    }
                                    else
                                    {
                                        Debug.Log("sign up success");
                                        this.FindUserSummary(delegate (UserSummary userSummaryData)
                                        {
                                            callback.Invoke(null);
                                        });
                                    }
                                });
                            }
                            else
                            {
                                callback.Invoke(e);
                            }
                        }
                    }
                }
                else if (t.IsCompleted && t.Result != null)
                {
                    // The reply dictionary is expected to carry a sessionToken entry holding text.
                    IDictionary<string, object> result = t.Result;
                    string token = result["sessionToken"] as string;
                    // BecomeAsync replaces the current Parse user with the owner of the token.
                    // Later CurrentUser reads and summary queries then act on that user.
                    Task task = ParseUser.BecomeAsync(token);
                    ContinueWhenTaskCompleted(task, (tk) =>
                    {
                        if (tk.IsCanceled)
                        {

                        }
                        else if (tk.IsFaulted)
                        {
                            ServiceException e = null;

                            if (tk.Exception != null)
                            {
                                foreach (ParseException ex in tk.Exception.InnerExceptions)
                                {
                                    e = new ServiceException(ex.Code, ex.Message, ex);
                                    HandleParseError(e);
                                    Debug.LogErrorFormat("Become user fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                    Debug.LogException(ex);
                                }
                            }
                            
                            callback.Invoke(e);
                        }
                        else if (tk.IsCompleted)
                        {
                            Debug.Log("Login with google success - Parse Username: " + ParseUser.CurrentUser.Username);
                            this.FindUserSummary(delegate (UserSummary userSummaryData)
                            {
                                callback.Invoke(null);
                            });
                        }
                    });
                }
            });
        }

        /// <summary>
        /// The link itself is made on the server by the cloud function linkGoogleID, so the local
        /// user object does not see the new googleUserId until FetchAsync refreshes it. Success is
        /// reported only after that refresh, which is also when IsLinkedGoogle starts returning
        /// true.
        /// </summary>
        public void LinkGoogleAccount(string authCode, Action<ServiceException> callback)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "authCode", authCode }
            };
            Task<string> linkGoogleTask = ParseCloud.CallFunctionAsync<string>("linkGoogleID", parameters);
            
            ContinueWhenTaskCompleted(linkGoogleTask, (t) =>
            {
                if (t.IsCanceled)
                {

                }
                else if (t.IsFaulted)
                {
                    ServiceException e = null;

                    if (t.Exception != null)
                    {
                        foreach (ParseException ex in t.Exception.InnerExceptions)
                        {
                            e = new ServiceException(ex.Code, ex.Message, ex);
                            HandleParseError(e);
                            Debug.LogErrorFormat("Link google ID fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                            Debug.LogException(ex);
                        }
                    }

                    callback.Invoke(e);
                }
                else if (t.IsCompleted)
                {
                    // The function's string result is only logged.
                    Debug.Log(t.Result);
                    Task serverTask = ParseUser.CurrentUser.FetchAsync();
                    ContinueWhenTaskCompleted(serverTask, (tk) =>
                    {
                        // Unlike the first step, cancellation and fault share one branch here, so
                        // both reach the callback.
                        if (tk.IsFaulted || tk.IsCanceled)
                        {
                            ServiceException e = null;

                            if (tk.Exception != null)
                            {
                                foreach (ParseException ex in tk.Exception.InnerExceptions)
                                {
                                    e = new ServiceException(ex.Code, ex.Message, ex);
                                    HandleParseError(e);
                                    Debug.LogErrorFormat("Fetch user fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                    Debug.LogException(ex);
                                }
                            }

                            callback.Invoke(e);
                        }
                        else if (tk.IsCompleted)
                        {
                            callback.Invoke(null);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Removes googleUserId locally and saves the user. There is no callback, so the outcome is
        /// visible only through logs and IsLinkedGoogle. Nothing happens unless a signed-in user is
        /// linked to Google.
        /// </summary>
        public void UnlinkGoogleAccount()
        {
            if (ParseUser.CurrentUser != null && this.IsLinkedGoogle())
            {
                ParseUser user = ParseUser.CurrentUser;
                // Kept so the local field can be restored if the save fails.
                object googleUserId = user["googleUserId"];
                user.Remove("googleUserId");
                Task task = user.SaveAsync();

                ContinueWhenTaskCompleted(task, (t) => {
                    if (t.IsCanceled)
                    {
                        
                    }
                    else if (t.IsFaulted)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("Unlink google ID fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                Debug.LogException(ex);
                            }
                        }

                        // Restores the old id on the local object, so IsLinkedGoogle keeps
                        // matching the server after a failed save.
                        user["googleUserId"] = googleUserId;
                    }
                });
            }
        }

        /// <summary>
        /// Requires a signed-in user. It checks only the local copy of the user, which is why
        /// LinkGoogleAccount refetches after linking.
        /// </summary>
        public bool IsLinkedGoogle()
        {
            return ParseUser.CurrentUser.ContainsKey("googleUserId");
        }
        
        /// <summary>
        /// Loads the first UserSummary row whose user pointer matches the current user. When none
        /// exists, it builds one with an empty display name, FriendPoint and Ruby at 0, FriendLimit
        /// at 5, and Gem and Moecrystal taken from AOMStoreInventory's balances. It caches that
        /// summary and starts saving it. On query failure, the callback gets null and the cached
        /// summary is not changed.
        /// </summary>
        public void FindUserSummary(Action<UserSummary> callback)
        {
            var query = new ParseQuery<UserSummary>().WhereEqualTo("user", ParseUser.CurrentUser);

            Task<UserSummary> task = query.FirstOrDefaultAsync();

            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    ServiceException e = null;

                    if (t.Exception != null)
                    {
                        foreach (ParseException ex in t.Exception.InnerExceptions)
                        {
                            e = new ServiceException(ex.Code, ex.Message, ex);
                            HandleParseError(e);
                            Debug.LogErrorFormat("Load user summary fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                            Debug.LogException(ex);
                        }
                    }

                    callback.Invoke(null);
                }
                else if (t.IsCompleted)
                {
                    this.CurrentUserSummary = null;

                    if (t.Result != null)
                    {
                        this.CurrentUserSummary = t.Result;
                    }
                    else
                    {
                        this.CurrentUserSummary = new UserSummary()
                        {
                            User = ParseUser.CurrentUser,
                            DisplayName = string.Empty,
                            FriendPoint = 0,
                            FriendLimit = 5,
                            Ruby = 0,
                            Gem = AOMStoreInventory.GetDiamondBalance(),
                            Moecrystal = AOMStoreInventory.GetRelicBalance()
                        };

                        // The new summary's save is started here. The callback below receives the
                        // summary without waiting for that save, and a failed save is only logged.
                        Task serverTask = this.CurrentUserSummary.SaveAsync();
                        ContinueWhenTaskCompleted(serverTask, (t2) => {
                            if (t2.IsFaulted || t2.IsCanceled)
                            {
                                ServiceException e = null;

                                if (t2.Exception != null)
                                {
                                    foreach (ParseException ex in t2.Exception.InnerExceptions)
                                    {
                                        e = new ServiceException(ex.Code, ex.Message, ex);
                                        HandleParseError(e);
                                        Debug.LogErrorFormat("Save game data fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                        Debug.LogException(ex);
                                    }
                                }
                            }
                        });
                    }

                    callback.Invoke(this.CurrentUserSummary);
                }
            });
        }

        /// <summary>
        /// Sets the display name on the cached summary, or on a freshly fetched one when nothing is
        /// cached, and saves it through UpdateUserSummary. The callback gets the updated summary on
        /// success. It gets null on any failure, including when no summary could be loaded.
        /// </summary>
        public void UpdateUserDisplayName(string displayName, System.Action<UserSummary> callback)
        {
            if (this.CurrentUserSummary != null)
            {
                this.CurrentUserSummary.DisplayName = displayName;
                this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                    if (e != null)
                    {
                        Debug.LogError("Update User Display Name fail");
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(this.CurrentUserSummary);
                    }
                });
            }
            else
            {
                this.FindUserSummary(delegate (UserSummary userSummary)
                {
                    // Writes null into the cache when the lookup failed, so the failure branch
                    // below runs.
                    this.CurrentUserSummary = userSummary;

                    if (this.CurrentUserSummary != null)
                    {
                        this.CurrentUserSummary.DisplayName = displayName;
                        this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                            if (e != null)
                            {
                                Debug.LogError("Update User Display Name fail");
                                callback.Invoke(null);
                            }
                            else
                            {
                                callback.Invoke(this.CurrentUserSummary);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Update User Display Name fail");
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Adds the delta to FriendPoint on the cached or freshly fetched summary, then saves; a
        /// negative delta subtracts. For example, FriendPoint 10 with additionalFp 3 becomes 13,
        /// and the callback receives the summary holding 13. The sum is computed on this client,
        /// and the resulting total is what gets saved.
        /// </summary>
        public void UpdateFriendPoint(int additionalFp, System.Action<UserSummary> callback)
        {
            if (this.CurrentUserSummary != null)
            {
                this.CurrentUserSummary.FriendPoint += additionalFp;
                this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                    if(e != null)
                    {
                        Debug.LogError("Update Friend Point fail");
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(this.CurrentUserSummary);
                    }
                });
            }
            else
            {
                this.FindUserSummary(delegate (UserSummary userSummary) {
                    this.CurrentUserSummary = userSummary;

                    if (this.CurrentUserSummary != null)
                    {
                        this.CurrentUserSummary.FriendPoint += additionalFp;
                        this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                            if (e != null)
                            {
                                Debug.LogError("Update Friend Point fail");
                                callback.Invoke(null);
                            }
                            else
                            {
                                callback.Invoke(this.CurrentUserSummary);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Update Friend Point fail");
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Same fetch-then-add-then-save flow for FriendLimit. A summary just created with limit 5
        /// and an additionalFriendLimit of 2 is saved with 7.
        /// </summary>
        public void UpdateFriendLimit(int additionalFriendLimit, System.Action<UserSummary> callback)
        {
            if (this.CurrentUserSummary != null)
            {
                this.CurrentUserSummary.FriendLimit += additionalFriendLimit;
                this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                    if (e != null)
                    {
                        Debug.LogError("Update Friend Limit fail");
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(this.CurrentUserSummary);
                    }
                });
            }
            else
            {
                this.FindUserSummary(delegate (UserSummary userSummary) {
                    this.CurrentUserSummary = userSummary;

                    if (this.CurrentUserSummary != null)
                    {
                        this.CurrentUserSummary.FriendLimit += additionalFriendLimit;
                        this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                            if (e != null)
                            {
                                Debug.LogError("Update Friend Limit fail");
                                callback.Invoke(null);
                            }
                            else
                            {
                                callback.Invoke(this.CurrentUserSummary);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Update Friend Limit fail");
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Same flow for Ruby. A new summary starts at 0, so adding 50 saves 50.
        /// </summary>
        public void UpdateRubyBalance(int additionalRuby, System.Action<UserSummary> callback)
        {
            if (this.CurrentUserSummary != null)
            {
                this.CurrentUserSummary.Ruby += additionalRuby;
                this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                    if (e != null)
                    {
                        Debug.LogError("Update Ruby Balance fail");
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(this.CurrentUserSummary);
                    }
                });
            }
            else
            {
                this.FindUserSummary(delegate (UserSummary userSummary) {
                    this.CurrentUserSummary = userSummary;

                    if (this.CurrentUserSummary != null)
                    {
                        this.CurrentUserSummary.Ruby += additionalRuby;
                        this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                            if (e != null)
                            {
                                Debug.LogError("Update Ruby Balance fail");
                                callback.Invoke(null);
                            }
                            else
                            {
                                callback.Invoke(this.CurrentUserSummary);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Update Ruby Balance fail");
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Same flow for Gem. A newly created summary starts from the diamond balance read at
        /// creation time, so a balance of 120 plus 30 saves 150.
        /// </summary>
        public void UpdateGemBalance(int additionalGems, System.Action<UserSummary> callback)
        {
            if (this.CurrentUserSummary != null)
            {
                this.CurrentUserSummary.Gem += additionalGems;
                this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                    if (e != null)
                    {
                        Debug.LogError("Update Gems Balance fail");
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(this.CurrentUserSummary);
                    }
                });
            }
            else
            {
                this.FindUserSummary(delegate (UserSummary userSummary) {
                    this.CurrentUserSummary = userSummary;

                    if (this.CurrentUserSummary != null)
                    {
                        this.CurrentUserSummary.Gem += additionalGems;
                        this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                            if (e != null)
                            {
                                Debug.LogError("Update Gems Balance fail");
                                callback.Invoke(null);
                            }
                            else
                            {
                                callback.Invoke(this.CurrentUserSummary);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Update Gems Balance fail");
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Same flow for Moecrystal, which starts from the relic balance when the summary is first
        /// created.
        /// </summary>
        public void UpdateMoecrystalBalance(int additionalMoecrystals, System.Action<UserSummary> callback)
        {
            if (this.CurrentUserSummary != null)
            {
                this.CurrentUserSummary.Moecrystal += additionalMoecrystals;
                this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                    if (e != null)
                    {
                        Debug.LogError("Update Moecrystals Balance fail");
                        callback.Invoke(null);
                    }
                    else
                    {
                        callback.Invoke(this.CurrentUserSummary);
                    }
                });
            }
            else
            {
                this.FindUserSummary(delegate (UserSummary userSummary) {
                    this.CurrentUserSummary = userSummary;

                    if (this.CurrentUserSummary != null)
                    {
                        this.CurrentUserSummary.Moecrystal += additionalMoecrystals;
                        this.UpdateUserSummary(this.CurrentUserSummary, delegate (ServiceException e) {
                            if (e != null)
                            {
                                Debug.LogError("Update Moecrystals Balance fail");
                                callback.Invoke(null);
                            }
                            else
                            {
                                callback.Invoke(this.CurrentUserSummary);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Update Moecrystals Balance fail");
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Saves whichever summary object it is given, not necessarily the cached one. The callback
        /// receives null on success or the last converted error on failure. A null summary starts
        /// no save.
        /// </summary>
        public void UpdateUserSummary(UserSummary userSummary, Action<ServiceException> callback)
        {
            if (userSummary != null)
            {
                Task task = userSummary.SaveAsync();

                ContinueWhenTaskCompleted(task, (t) => {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("Update UserSummary fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                Debug.LogException(ex);
                            }
                        }

                        callback.Invoke(e);
                    }
                    else if (t.IsCompleted)
                    {
                        callback.Invoke(null);
                    }
                });
            }
        }

        /// <summary>
        /// Stores the whole SaveData as one JSON string in the "data" field of the user's GameData
        /// row. It picks the user's most recently updated row, or creates a new row with a user
        /// pointer when none exists. After a successful save, the row's UpdatedAt is written to
        /// PlayerPrefs for LastSaveDateTime. It is refused with OtherCause when data is null or
        /// nobody is signed in.
        /// </summary>
        public void SaveGameData(SaveData data, System.Action<ServiceException> callback)
        {
            if (data != null && ParseUser.CurrentUser != null)
            {
                // Sorting by updatedAt descending makes FirstOrDefaultAsync return the newest row
                // when several exist. LoadGameData and FetchGameDataUpdatedAt use the same query,
                // so all three agree on which row is current.
                ParseQuery<ParseObject> query = ParseObject.GetQuery("GameData").WhereEqualTo("user", ParseUser.CurrentUser).OrderByDescending("updatedAt");

                Task<ParseObject> task = query.FirstOrDefaultAsync();

                ContinueWhenTaskCompleted(task, (t) => {
                    if (t.IsCanceled)
                    {

                    }
                    else if (t.IsFaulted)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("Load data fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                            }
                        }

                        callback.Invoke(e);
                    }
                    else if (t.IsCompleted)
                    {
                        ParseObject gameData = null;
                        // The new JSON replaces the row's previous "data" string as a whole;
                        // nothing is merged.
                        string dataJson = JsonUtility.ToJson(data);

                        if (t.Result != null)
                        {
                            gameData = t.Result;
                        }
                        else
                        {
                            gameData = new ParseObject("GameData");
                            gameData["user"] = ParseUser.CurrentUser;
                        }

                        gameData["data"] = dataJson;

                        Task task2 = gameData.SaveAsync();
                        ContinueWhenTaskCompleted(task2, (t2) => {
                            if (t2.IsCanceled)
                            {

                            }
                            else if (t2.IsFaulted)
                            {
                                ServiceException e = null;

                                if (t2.Exception != null)
                                {
                                    foreach (ParseException ex in t2.Exception.InnerExceptions)
                                    {
                                        e = new ServiceException(ex.Code, ex.Message, ex);
                                        HandleParseError(e);
                                        Debug.LogErrorFormat("Save game data fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                        Debug.LogException(ex);
                                    }
                                }

                                callback.Invoke(e);
                            }
                            else if (t2.IsCompleted)
                            {
                                // Read after the save completes, so the stored text reflects this
                                // save's update time on the server.
                                PlayerPrefs.SetString(this.PP_PARSE_GAME_DATA_UPDATEDAT, gameData.UpdatedAt.ToString());
                                callback.Invoke(null);
                            }
                        });
                    }
                });
            }
            else
            {
                callback.Invoke(new ServiceException(ParseException.ErrorCode.OtherCause, "Save game data fail - no data or no user is logged in", null));
            }
        }

        /// <summary>
        /// Reads the newest GameData row and deserializes its "data" JSON. The callback gets the
        /// error and null when the query fails, null and null when the user has no row or the row's
        /// data string is empty, and null and the SaveData otherwise. Whenever a row is found, its
        /// UpdatedAt is also recorded in PlayerPrefs.
        /// </summary>
        public void LoadGameData(Action<ServiceException, SaveData> callback)
        {
            if (ParseUser.CurrentUser != null)
            {
                ParseQuery<ParseObject> query = ParseObject.GetQuery("GameData").WhereEqualTo("user", ParseUser.CurrentUser).OrderByDescending("updatedAt");

                Task<ParseObject> task = query.FirstOrDefaultAsync();

                ContinueWhenTaskCompleted(task, (t) => {
                    if (t.IsCanceled)
                    {
                        
                    }
                    else if (t.IsFaulted)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("Load Game Data fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                Debug.LogException(ex);
                            }
                        }

                        callback.Invoke(e, null);
                    }
                    else if (t.IsCompleted)
                    {
                        Debug.Log(t.Result);
                        if (t.Result != null)
                        {
                            ParseObject gameData = t.Result;

                            string data = gameData.Get<string>("data");
                            
                            Debug.Log("LoadData: " + data);

                            SaveData saveData = null;

                            // An empty string skips deserialization and leaves saveData null.
                            if (data.Length > 0)
                            {
                                saveData = JsonUtility.FromJson<SaveData>(data);
                            }

                            Debug.Log("load data date: " + gameData.UpdatedAt);
                            // Stored even when the data was empty, so LastSaveDateTime still
                            // tracks the row.
                            PlayerPrefs.SetString(this.PP_PARSE_GAME_DATA_UPDATEDAT, gameData.UpdatedAt.ToString());

                            callback.Invoke(null, saveData);
                        }
                        else
                        {
                            Debug.Log("null game data from parse");
                            callback.Invoke(null, null);
                        }
                    }
                });
            }
            else
            {
                callback.Invoke(new ServiceException(ParseException.ErrorCode.OtherCause, "Load game data fail - no user is logged in", null), null);
            }
        }

        /// <summary>
        /// Refreshes only the PlayerPrefs copy of the newest row's UpdatedAt, without deserializing
        /// its data and without a callback. Errors go only to HandleParseError and the log. When
        /// the user has no row, the previously stored value is left unchanged.
        /// </summary>
        public void FetchGameDataUpdatedAt()
        {
            if (ParseUser.CurrentUser != null)
            {
                ParseQuery<ParseObject> query = ParseObject.GetQuery("GameData").WhereEqualTo("user", ParseUser.CurrentUser).OrderByDescending("updatedAt");

                Task<ParseObject> task = query.FirstOrDefaultAsync();

                ContinueWhenTaskCompleted(task, (t) => {
                    if (t.IsCanceled)
                    {

                    }
                    else if (t.IsFaulted)
                    {
                        ServiceException e = null;

                        if (t.Exception != null)
                        {
                            foreach (ParseException ex in t.Exception.InnerExceptions)
                            {
                                e = new ServiceException(ex.Code, ex.Message, ex);
                                HandleParseError(e);
                                Debug.LogErrorFormat("Fetch Game Data UpdatedAt fail - {0}. Error Code: {1}", ex.Message, ex.Code);
                                Debug.LogException(ex);
                            }
                        }
                    }
                    else if (t.IsCompleted)
                    {
                        Debug.Log(t.Result);
                        if (t.Result != null)
                        {
                            ParseObject gameData = t.Result;

                            Debug.Log("load data date: " + gameData.UpdatedAt);
                            PlayerPrefs.SetString(this.PP_PARSE_GAME_DATA_UPDATEDAT, gameData.UpdatedAt.ToString());
                        }
                    }
                });
            }
        }
    }
}
