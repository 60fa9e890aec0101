using System;
using GooglePlayGames;
using Parse;
using UnityEngine;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Signs the player in to Google and to Parse through IUserService, and keeps the flag for a
    /// Parse session the server has ended.
    /// </summary>
    public class SocialManager
    {
        private readonly IUserService _userService;

        [Inject]
        public SocialManager(IUserService userService)
        {
            _userService = userService;
            EventManager.OnParseUserSessionTokenInvalid += () => _userService.ParseSessionTokenInvalid = true;
        }

        public static bool CheckForInternetConnection()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public bool ParseUserTokenExpired
        {
            get { return _userService.ParseSessionTokenInvalid; }
        }

        public void GoogleSignIn(bool silent, Action onComplete, Action onCanceled)
        {
            PlayGamesPlatform.Instance.Authenticate((bool success) =>
            {
                if (success)
                {
                    onComplete();
                }
                else
                {
                    onCanceled();
                }
            });
        }

        public void ParseSignInWithGoogle(Action onComplete, Action onFailed)
        {
            string authCode = PlayGamesPlatform.Instance.GetServerAuthCode();
            if (authCode == null)
            {
                onFailed();
                return;
            }
            _userService.LoginWithGoogleAuthCode(authCode, (ServiceException e) => Finish(e, onComplete, onFailed));
        }

        public void ParseSignUp(Action onComplete, Action onFailed)
        {
            _userService.SignUp(null, null, (ServiceException e, IUser user) => Finish(e, onComplete, onFailed));
        }

        /// <summary>
        /// A user signed in on this device (such as the one made at the first start) is signed out
        /// first, as the log-in only runs with nobody signed in.
        /// </summary>
        public void ParseSignIn(string id, string password, Action onComplete, Action onFailed)
        {
            if (ParseUser.CurrentUser != null)
            {
                _userService.Logout((ServiceException e) => ParseSignIn(id, password, onComplete, onFailed));
                return;
            }
            _userService.LoginWithUserEmail(id, password, (ServiceException e) => Finish(e, onComplete, onFailed));
        }

        private void Finish(ServiceException e, Action onComplete, Action onFailed)
        {
            if (e == null)
            {
                _userService.ParseSessionTokenInvalid = false;
                onComplete();
            }
            else
            {
                onFailed();
            }
        }
    }
}
