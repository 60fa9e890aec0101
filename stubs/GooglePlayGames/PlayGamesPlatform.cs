// Stand-in for Google sign-in and saved games (a sign-in service, not rebuilt): it signs in the
// account the host set, hands out server auth codes that the Parse server stand-in resolves to
// that account, and reads the account's saved game bytes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
    public class GoogleAccount
    {
        public string Id;
        public string Email;
        public Dictionary<string, byte[]> SavedGames = new Dictionary<string, byte[]>();
    }

    public class PlayGamesPlatform
    {
        private static readonly Dictionary<string, GoogleAccount> _authCodes = new Dictionary<string, GoogleAccount>();
        private bool _authenticated;

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        /// <summary>The account on this device, set by the host; null when there is none.</summary>
        public static GoogleAccount DeviceAccount { get; set; }

        public void Authenticate(Action<bool> callback)
        {
            _authenticated = DeviceAccount != null && Application.internetReachability != NetworkReachability.NotReachable;
            callback(_authenticated);
        }

        public bool IsAuthenticated()
        {
            return _authenticated && DeviceAccount != null;
        }

        public string GetServerAuthCode()
        {
            if (!IsAuthenticated())
            {
                return null;
            }
            string code = "4/" + Guid.NewGuid().ToString("N");
            _authCodes[code] = DeviceAccount;
            return code;
        }

        public void ReadSavedGame(string filename, Action<bool, byte[]> callback)
        {
            byte[] data = null;
            bool ok = IsAuthenticated() && DeviceAccount.SavedGames.TryGetValue(filename, out data);
            callback(ok, data);
        }

        /// <summary>The server's side: an auth code is good for one exchange.</summary>
        internal static GoogleAccount ResolveServerAuthCode(string code)
        {
            GoogleAccount account;
            if (code == null || !_authCodes.TryGetValue(code, out account))
            {
                return null;
            }
            _authCodes.Remove(code);
            return account;
        }
    }
}
