// Stand-in for the game's Parse server: objects, users and sessions kept in memory for the
// process, and the cloud functions the client calls (clearSessionToken, getUserSessionToken,
// linkGoogleID). No network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using GooglePlayGames;

namespace Parse
{
    /// <summary>
    /// Keeps every object, user and session in this process's memory, and each call runs at once
    /// and hands back an already completed Task, where the Parse SDK sends its requests to a server
    /// over the network.
    /// </summary>
    public static class ParseServer
    {
        /// <summary>The code the game's server puts in its error JSON when no user has the Google id.</summary>
        public const int UserNotFoundCode = 1000;

        private static readonly Dictionary<string, Row> _rows = new Dictionary<string, Row>();
        private static readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();

        internal class Row
        {
            internal string ClassName, Id;
            internal Dictionary<string, object> Data;
            internal DateTime CreatedAt, UpdatedAt;

            internal object Value(string key)
            {
                switch (key)
                {
                    case "objectId": return Id;
                    case "createdAt": return CreatedAt;
                    case "updatedAt": return UpdatedAt;
                }
                object v;
                return Data.TryGetValue(key, out v) ? v : null;
            }

            internal ParseObject Materialize(Type wanted)
            {
                ParseObject o = ParseObject.Create(ClassName, wanted);
                Load(o);
                return o;
            }

            internal void Load(ParseObject o)
            {
                o.data = new Dictionary<string, object>(Data);
                o.ObjectId = Id;
                o.CreatedAt = CreatedAt;
                o.UpdatedAt = UpdatedAt;
            }
        }

        /// <summary>Clears every object, user and session, and signs the client out.</summary>
        public static void Reset()
        {
            _rows.Clear();
            _passwords.Clear();
            _sessions.Clear();
            ParseUser.CurrentUser = null;
        }

        internal static Task Run(Action call)
        {
            return Run(() => { call(); return true; });
        }

        internal static Task<T> Run<T>(Func<T> call)
        {
            try
            {
                return Task.FromResult(call());
            }
            catch (ParseException e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static bool Same(object stored, object wanted)
        {
            ParseObject a = stored as ParseObject, b = wanted as ParseObject;
            if (a != null && b != null)
            {
                return a.ClassName == b.ClassName && a.ObjectId == b.ObjectId;
            }
            return Equals(stored, wanted);
        }

        internal static IEnumerable<Row> Query(string className)
        {
            CheckSession();
            // Returns every row of the class with no ACL or class-level permission check, both of
            // which Parse Server would apply before answering a query.
            return _rows.Values.Where(r => r.ClassName == className).ToList();
        }

        internal static void Save(ParseObject o)
        {
            CheckSession();
            ParseUser user = o as ParseUser;
            if (user != null)
            {
                if (o.ObjectId == null || ParseUser.CurrentUser == null || ParseUser.CurrentUser.ObjectId != o.ObjectId)
                {
                    throw new ParseException(ParseException.ErrorCode.OtherCause, "A user can only be saved by itself once signed up.");
                }
                CheckUsername(user);
                if (user.password != null)
                {
                    _passwords[user.ObjectId] = user.password;
                }
            }
            Row row;
            // An ObjectId with no stored row makes a new row under that same id, where Parse
            // Server answers an update of a missing object with ObjectNotFound.
            if (o.ObjectId == null || !_rows.TryGetValue(o.ObjectId, out row))
            {
                row = new Row { ClassName = o.ClassName, Id = o.ObjectId ?? NewId(), CreatedAt = Now() };
                _rows[row.Id] = row;
            }
            row.Data = new Dictionary<string, object>(o.data);
            row.UpdatedAt = Now();
            o.ObjectId = row.Id;
            o.CreatedAt = row.CreatedAt;
            o.UpdatedAt = row.UpdatedAt;
        }

        internal static void Delete(ParseObject o)
        {
            CheckSession();
            if (o.ObjectId == null || !_rows.Remove(o.ObjectId))
            {
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
            }
        }

        internal static void Fetch(ParseObject o)
        {
            CheckSession();
            Row row;
            if (o.ObjectId == null || !_rows.TryGetValue(o.ObjectId, out row))
            {
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
            }
            row.Load(o);
        }

        internal static void SignUp(ParseUser user)
        {
            if (string.IsNullOrEmpty(user.Username) || string.IsNullOrEmpty(user.password))
            {
                throw new ParseException(ParseException.ErrorCode.OtherCause, "Username and password are required.");
            }
            CheckUsername(user);
            Row row = new Row { ClassName = user.ClassName, Id = NewId(), CreatedAt = Now() };
            row.UpdatedAt = row.CreatedAt;
            row.Data = new Dictionary<string, object>(user.data);
            _rows[row.Id] = row;
            _passwords[row.Id] = user.password;
            user.ObjectId = row.Id;
            user.CreatedAt = row.CreatedAt;
            user.UpdatedAt = row.UpdatedAt;
            StartSession(user);
        }

        internal static ParseUser LogIn(string username, string password)
        {
            Row row = UserRow(username, password);
            if (row == null)
            {
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
            }
            ParseUser user = (ParseUser)row.Materialize(typeof(ParseUser));
            StartSession(user);
            return user;
        }

        internal static void LogOut()
        {
            if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.SessionToken != null)
            {
                _sessions.Remove(ParseUser.CurrentUser.SessionToken);
            }
            ParseUser.CurrentUser = null;
        }

        internal static ParseUser Become(string token)
        {
            string userId;
            if (token == null || !_sessions.TryGetValue(token, out userId))
            {
                throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token");
            }
            ParseUser user = (ParseUser)_rows[userId].Materialize(typeof(ParseUser));
            user.SessionToken = token;
            ParseUser.CurrentUser = user;
            return user;
        }

        internal static object CallFunction(string name, IDictionary<string, object> parameters)
        {
            CheckSession();
            switch (name)
            {
                case "clearSessionToken":
                    Row row = UserRow(parameters["username"] as string, parameters["password"] as string);
                    if (row == null)
                    {
                        throw ScriptError("Invalid username/password.");
                    }
                    foreach (string token in _sessions.Where(s => s.Value == row.Id).Select(s => s.Key).ToList())
                    {
                        _sessions.Remove(token);
                    }
                    return "cleared";
                case "getUserSessionToken":
                    GoogleAccount account = Account(parameters);
                    Row linked = _rows.Values.FirstOrDefault(r => r.ClassName == "_User" && Equals(r.Value("googleUserId"), account.Id));
                    if (linked == null)
                    {
                        throw ScriptError("User not found", UserNotFoundCode, account);
                    }
                    string newToken = NewToken(linked.Id);
                    return new Dictionary<string, object> { { "sessionToken", newToken } };
                case "linkGoogleID":
                    if (ParseUser.CurrentUser == null)
                    {
                        throw ScriptError("Sign in first.");
                    }
                    Row me = _rows[ParseUser.CurrentUser.ObjectId];
                    me.Data["googleUserId"] = Account(parameters).Id;
                    me.UpdatedAt = Now();
                    return "linked";
                default:
                    throw ScriptError("Invalid function: " + name);
            }
        }

        // Cloud code answers an error with JSON: its code and message, and for an unknown Google
        // account that account's email and id.
        private static ParseException ScriptError(string message, int code = (int)ParseException.ErrorCode.ScriptFailed, GoogleAccount account = null)
        {
            Dictionary<string, object> error = new Dictionary<string, object> { { "code", code }, { "message", message } };
            if (account != null)
            {
                error["email"] = account.Email;
                error["googleId"] = account.Id;
            }
            return new ParseException(ParseException.ErrorCode.ScriptFailed, JsonSerializer.Serialize(error));
        }

        private static GoogleAccount Account(IDictionary<string, object> parameters)
        {
            GoogleAccount account = PlayGamesPlatform.ResolveServerAuthCode(parameters["authCode"] as string);
            if (account == null)
            {
                throw ScriptError("Invalid auth code.");
            }
            return account;
        }

        private static void CheckSession()
        {
            ParseUser current = ParseUser.CurrentUser;
            if (current != null && (current.SessionToken == null || !_sessions.ContainsKey(current.SessionToken)))
            {
                throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token");
            }
        }

        private static void CheckUsername(ParseUser user)
        {
            if (_rows.Values.Any(r => r.ClassName == "_User" && r.Id != user.ObjectId && Equals(r.Value("username"), user.Username)))
            {
                throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
            }
        }

        private static Row UserRow(string username, string password)
        {
            return _rows.Values.FirstOrDefault(r => r.ClassName == "_User" && Equals(r.Value("username"), username) && _passwords[r.Id] == password);
        }

        private static void StartSession(ParseUser user)
        {
            user.SessionToken = NewToken(user.ObjectId);
            ParseUser.CurrentUser = user;
        }

        private static string NewToken(string userId)
        {
            string token = "r:" + Guid.NewGuid().ToString("N");
            _sessions[token] = userId;
            return token;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        // Distinct and rising, as a server's timestamps are.
        private static DateTime _last;

        private static DateTime Now()
        {
            DateTime now = DateTime.UtcNow;
            _last = now > _last ? now : _last.AddTicks(1);
            return _last;
        }
    }
}
