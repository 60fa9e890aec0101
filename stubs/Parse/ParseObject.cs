// Stand-in for the Parse SDK client (ParseObject, ParseUser, ParseInstallation, ParseQuery,
// ParseCloud, ParseException). Every call goes to the in-process server in ParseServer.cs; the
// returned tasks are already finished, and a faulted one carries only a ParseException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1, ObjectNotFound = 101, ScriptFailed = 141, UsernameTaken = 202, InvalidSessionToken = 209
        }

        public ParseException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ParseClassNameAttribute : Attribute
    {
        public ParseClassNameAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class ParseObject
    {
        private static readonly Dictionary<string, Type> _subclasses = new Dictionary<string, Type>();
        internal Dictionary<string, object> data = new Dictionary<string, object>();

        public ParseObject(string className)
        {
            ClassName = className;
        }

        protected ParseObject()
        {
            ClassName = ClassNameOf(GetType());
        }

        public string ClassName { get; private set; }
        public string ObjectId { get; internal set; }
        public DateTime? CreatedAt { get; internal set; }
        public DateTime? UpdatedAt { get; internal set; }

        public object this[string key]
        {
            get
            {
                object v;
                if (!data.TryGetValue(key, out v))
                {
                    throw new KeyNotFoundException("Key " + key + " not found in " + ClassName);
                }
                return v;
            }
            set { data[key] = value; }
        }

        public T Get<T>(string key)
        {
            return ConvertTo<T>(this[key]);
        }

        public bool ContainsKey(string key)
        {
            return data.ContainsKey(key);
        }

        public void Remove(string key)
        {
            data.Remove(key);
        }

        protected T GetProperty<T>(string key)
        {
            object v;
            return data.TryGetValue(key, out v) ? ConvertTo<T>(v) : default(T);
        }

        protected void SetProperty<T>(T value, string key)
        {
            data[key] = value;
        }

        public Task SaveAsync()
        {
            return ParseServer.Run(() => ParseServer.Save(this));
        }

        public Task DeleteAsync()
        {
            return ParseServer.Run(() => ParseServer.Delete(this));
        }

        public Task FetchAsync()
        {
            return ParseServer.Run(() => ParseServer.Fetch(this));
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        public static void RegisterSubclass<T>() where T : ParseObject, new()
        {
            _subclasses[ClassNameOf(typeof(T))] = typeof(T);
        }

        internal static ParseObject Create(string className, Type wanted)
        {
            Type t;
            if (wanted != typeof(ParseObject))
            {
                t = wanted;
            }
            else if (!_subclasses.TryGetValue(className, out t))
            {
                return new ParseObject(className);
            }
            return (ParseObject)Activator.CreateInstance(t, true);
        }

        internal static string ClassNameOf(Type t)
        {
            ParseClassNameAttribute a = t.GetCustomAttribute<ParseClassNameAttribute>();
            if (a == null)
            {
                throw new InvalidOperationException(t + " has no ParseClassName");
            }
            return a.ClassName;
        }

        private static T ConvertTo<T>(object v)
        {
            if (v == null || v is T)
            {
                return (T)v;
            }
            return (T)Convert.ChangeType(v, typeof(T));
        }
    }

    [ParseClassName("_User")]
    public class ParseUser : ParseObject
    {
        internal string password;

        public ParseUser()
        {
        }

        public static ParseUser CurrentUser { get; internal set; }

        public static ParseQuery<ParseUser> Query { get { return new ParseQuery<ParseUser>(); } }

        public string Username
        {
            get { return GetProperty<string>("username"); }
            set { SetProperty(value, "username"); }
        }

        public string Password
        {
            set { password = value; }
        }

        public string SessionToken { get; internal set; }

        public Task SignUpAsync()
        {
            return ParseServer.Run(() => ParseServer.SignUp(this));
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseServer.Run(() => ParseServer.LogIn(username, password));
        }

        public static Task LogOutAsync()
        {
            return ParseServer.Run(ParseServer.LogOut);
        }

        public static Task<ParseUser> BecomeAsync(string sessionToken)
        {
            return ParseServer.Run(() => ParseServer.Become(sessionToken));
        }
    }

    [ParseClassName("_Installation")]
    public class ParseInstallation : ParseObject
    {
        private static ParseInstallation _current;

        public ParseInstallation()
        {
        }

        /// <summary>This device's installation, made once a process.</summary>
        public static ParseInstallation CurrentInstallation
        {
            // Made fresh with a new random installationId in each process, unlike the Parse SDK,
            // which stores the installation and keeps its id across launches.
            get
            {
                if (_current == null)
                {
                    _current = new ParseInstallation();
                    _current["installationId"] = Guid.NewGuid().ToString();
                }
                return _current;
            }
        }
    }

    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string _className;
        private readonly List<Func<ParseServer.Row, bool>> _filters;
        private readonly string _orderKey;
        private readonly bool _descending;

        public ParseQuery() : this(ParseObject.ClassNameOf(typeof(T)))
        {
        }

        internal ParseQuery(string className) : this(className, new List<Func<ParseServer.Row, bool>>(), null, false)
        {
        }

        private ParseQuery(string className, List<Func<ParseServer.Row, bool>> filters, string orderKey, bool descending)
        {
            _className = className;
            _filters = filters;
            _orderKey = orderKey;
            _descending = descending;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return Where(r => ParseServer.Same(r.Value(key), value));
        }

        public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
        {
            List<TIn> list = values.ToList();
            return Where(r => list.Any(v => ParseServer.Same(r.Value(key), v)));
        }

        public ParseQuery<T> OrderBy(string key)
        {
            return new ParseQuery<T>(_className, _filters, key, false);
        }

        public ParseQuery<T> OrderByDescending(string key)
        {
            return new ParseQuery<T>(_className, _filters, key, true);
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return ParseServer.Run(() => Find());
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return ParseServer.Run(() => Find().FirstOrDefault());
        }

        public Task<T> FirstAsync()
        {
            return ParseServer.Run(() => Find().FirstOrDefault() ?? throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query."));
        }

        public Task<T> GetAsync(string objectId)
        {
            return WhereEqualTo("objectId", objectId).FirstAsync();
        }

        private ParseQuery<T> Where(Func<ParseServer.Row, bool> filter)
        {
            return new ParseQuery<T>(_className, _filters.Append(filter).ToList(), _orderKey, _descending);
        }

        /// <summary>
        /// Returns every matching row with no result limit, unlike a Parse server, which returns at
        /// most 100 results when no limit is set.
        /// </summary>
        private IEnumerable<T> Find()
        {
            IEnumerable<ParseServer.Row> rows = ParseServer.Query(_className).Where(r => _filters.All(f => f(r)));
            if (_orderKey != null)
            {
                rows = _descending ? rows.OrderByDescending(r => r.Value(_orderKey)) : rows.OrderBy(r => r.Value(_orderKey));
            }
            return rows.Select(r => (T)r.Materialize(typeof(T))).ToList();
        }
    }

    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseServer.Run(() => (T)ParseServer.CallFunction(name, parameters));
        }
    }
}
