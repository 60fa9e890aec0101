// Stand-in for the Unity engine's services: PlayerPrefs (kept for the process), Debug (the
// console), Application, WWW (file:// and http(s)://), Resources (files under Resources/ in the
// build output) and JsonUtility (public fields, through System.Text.Json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return _values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void SetString(string key, string value) { _values[key] = value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return _values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static void SetInt(string key, int value) { _values[key] = value; }

        public static void DeleteAll() { _values.Clear(); }

        /// <summary>
        /// Save writes nothing, and the values live only in this process's memory; Unity's
        /// PlayerPrefs writes them to disk, so there they outlast a restart.
        /// </summary>
        public static void Save() { }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { LogError(exception); }
    }

    public enum SystemLanguage
    {
        /// <summary>
        /// Unity's SystemLanguage has many more members, with other numeric values, so only these
        /// few can be produced or stored here.
        /// </summary>
        ChineseSimplified, ChineseTraditional, English, Japanese, Korean, Unknown
    }

    public enum NetworkReachability
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "AOM-persistent");

        /// <summary>Set by the host (or a test) to play on another machine.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
            set { _persistentDataPath = value; }
        }

        public static string version { get; set; } = "1.0.0";

        public static SystemLanguage systemLanguage { get; set; } = FromCulture(CultureInfo.CurrentUICulture);

        /// <summary>
        /// In Unity, internetReachability, version and persistentDataPath have no setter; here they
        /// can be set. Reachability is read once, when the class first loads, not on each access.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } =
            System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void LoadLevel(string name)
        {
            SceneManagement.SceneManager.LoadScene(name);
        }

        private static SystemLanguage FromCulture(CultureInfo c)
        {
            if (c.Name.StartsWith("zh-Hant") || c.Name == "zh-TW" || c.Name == "zh-HK") return SystemLanguage.ChineseTraditional;
            switch (c.TwoLetterISOLanguageName)
            {
                case "zh": return SystemLanguage.ChineseSimplified;
                case "ja": return SystemLanguage.Japanese;
                case "ko": return SystemLanguage.Korean;
                case "en": return SystemLanguage.English;
                default: return SystemLanguage.Unknown;
            }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly Task<byte[]> _download;
        private byte[] _bytes;
        private string _error;

        public WWW(string url)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    _bytes = File.ReadAllBytes(url.Substring("file://".Length));
                }
                else if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    System.Threading.Interlocked.Increment(ref PlayerLoop.pendingDownloads);
                    _download = _http.GetByteArrayAsync(url);
                    _download.ContinueWith(t => System.Threading.Interlocked.Decrement(ref PlayerLoop.pendingDownloads));
                }
                else
                {
                    _error = "Unsupported URL";
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }

        public bool isDone { get { return _download == null || _download.IsCompleted; } }

        public override bool keepWaiting { get { return !isDone; } }

        public string error { get { Finish(); return _error; } }

        public byte[] bytes { get { Finish(); return _bytes ?? new byte[0]; } }

        public Texture2D texture { get { return Texture2D.FromBytes(bytes); } }

        private void Finish()
        {
            if (_download == null || _bytes != null || _error != null) return;
            try
            {
                _bytes = _download.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }
    }

    public static class Resources
    {
        private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            switch (Path.GetExtension(file))
            {
                case ".prefab":
                    return new GameObject(Path.GetFileNameWithoutExtension(file), false) { prefabLines = File.ReadAllLines(file) } as T;
                case ".png":
                    return Sprite.FromFile(file) as T;
                default:
                    return new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) } as T;
            }
        }

        /// <summary>A sprite sheet is a folder holding one image a sprite, named as the sprite.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
            {
                return new T[0];
            }
            // Only .png files lying directly in the folder become sprites, in ordinal name order;
            // Unity's LoadAll also returns other asset types found under the path.
            return Directory.GetFiles(dir, "*.png").OrderBy(f => f, StringComparer.Ordinal).Select(f => Sprite.FromFile(f)).OfType<T>().ToArray();
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also writes public properties and handles dictionaries, which Unity's
        /// JsonUtility skips, so the JSON text can differ from Unity's for the same object.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), _options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Scenes are not written here: loading one records which was asked for.</summary>
    public static class SceneManager
    {
        private static Scene _active = new Scene { name = string.Empty };

        public static void LoadScene(string sceneName)
        {
            Debug.Log("Scene requested: " + sceneName);
            _active = new Scene { name = sceneName };
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>Analytics service stand-in: it logs the transaction.</summary>
    public static class Analytics
    {
        public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Debug.Log("Analytics transaction: " + productId + " " + amount + " " + currency);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public float fillAmount { get; set; } = 1f;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
    }

    public class Button : Behaviour
    {
        public SpriteState spriteState { get; set; }
    }

    public class InputField : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
