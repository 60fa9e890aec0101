// Stand-in for SmartLocalization: loads a language's key/value file (Resources/Localization/
// Language.<code>.json, read as a TextAsset) and answers text by key. A language with no file
// leaves the loaded one in place.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        private static LanguageManager _instance;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        public static LanguageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguageManager();
                    _instance.ChangeLanguage("en");
                }
                return _instance;
            }
        }

        public string LoadedLanguage { get; private set; }

        public void ChangeLanguage(string languageCode)
        {
            TextAsset file = Resources.Load<TextAsset>("Localization/Language." + languageCode);
            if (file == null)
            {
                Debug.LogWarning("No language file for " + languageCode + "; keeping " + LoadedLanguage);
                return;
            }
            _texts = JsonSerializer.Deserialize<Dictionary<string, string>>(file.text);
            LoadedLanguage = languageCode;
        }

        public string GetTextValue(string key)
        {
            string v;
            return _texts.TryGetValue(key, out v) ? v : null;
        }
    }
}
