using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework.Content;
using CalteRia.Context;

namespace CalteRia.System.Localisation
{
    /// <summary>
    /// Holds the list of languages and the strings of the current one. The strings of a language
    /// are the content asset "Localisation\{code name}", a table from string ID to text; they are
    /// loaded when the language is chosen.
    /// </summary>
    public class LocManager
    {
        public class LanguageInfo
        {
            /// <summary>
            /// The name that saves, asset packs and voice-over settings use for the language.
            /// </summary>
            public string Codename { get; set; }

            /// <summary>
            /// The name shown in the options, written in the language itself.
            /// </summary>
            public string LanguageName { get; set; }

            public string Locale { get; set; }
        }

        private const string STRINGS_FOLDER = "Localisation";

        private static LocManager _singleton;
        public static LocManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new LocManager();
                }
                return _singleton;
            }
        }

        private readonly List<LanguageInfo> _languageList = new List<LanguageInfo>();
        private readonly List<string> _strings = new List<string>();
        private readonly Dictionary<string, int> _stringIndices = new Dictionary<string, int>();
        private int _currentLanguage = -1;

        public List<LanguageInfo> LanguageList
        {
            get { return _languageList; }
        }

        /// <summary>
        /// The language matching the device's culture, else the first one of the list.
        /// </summary>
        public int DefaultLanguage { get; private set; }

        /// <summary>
        /// Index in LanguageList. Setting another index loads that language's strings.
        /// </summary>
        public int CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                if (value < 0 || value >= _languageList.Count || value == _currentLanguage)
                {
                    return;
                }
                _currentLanguage = value;
                LoadStrings();
            }
        }

        public string LanguageCodeName
        {
            get
            {
                if (_currentLanguage < 0 || _currentLanguage >= _languageList.Count)
                {
                    return "";
                }
                return _languageList[_currentLanguage].Codename;
            }
        }

        /// <summary>
        /// The code name of the voice-over language; null for the original (English) voices.
        /// </summary>
        public string VoiceOverLanguageName { get; set; }

        /// <summary>
        /// The three arrays run in parallel: code names, display names and locales.
        /// </summary>
        public void Init(string[] languages, string[] languageNames, string[] locales)
        {
            _languageList.Clear();
            for (int i = 0; i < languages.Length; i++)
            {
                _languageList.Add(new LanguageInfo
                {
                    Codename = languages[i],
                    LanguageName = i < languageNames.Length ? languageNames[i] : languages[i],
                    Locale = i < locales.Length ? locales[i] : "",
                });
            }

            DefaultLanguage = FindDefaultLanguage();
            _currentLanguage = -1;
            CurrentLanguage = DefaultLanguage;
        }

        private int FindDefaultLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // An exact locale match wins over a match on the language alone (pt-PT takes pt-BR).
            for (int i = 0; i < _languageList.Count; i++)
            {
                if (string.Equals(_languageList[i].Locale, culture.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            for (int i = 0; i < _languageList.Count; i++)
            {
                string locale = _languageList[i].Locale;
                int dash = locale.IndexOf('-');
                string language = dash >= 0 ? locale.Substring(0, dash) : locale;
                if (string.Equals(language, culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Chooses the language by code name. An empty or unknown name keeps the current language.
        /// </summary>
        public void SetLanguage(string codeName)
        {
            if (string.IsNullOrEmpty(codeName))
            {
                return;
            }
            for (int i = 0; i < _languageList.Count; i++)
            {
                if (_languageList[i].Codename == codeName)
                {
                    CurrentLanguage = i;
                    return;
                }
            }
        }

        public LanguageInfo GetLanguageInfo(string codeName)
        {
            foreach (LanguageInfo info in _languageList)
            {
                if (info.Codename == codeName)
                {
                    return info;
                }
            }
            return null;
        }

        private void LoadStrings()
        {
            _strings.Clear();
            _stringIndices.Clear();

            Dictionary<string, string> table = null;
            if (ContextManager.Singleton != null)
            {
                try
                {
                    table = ContextManager.Singleton.LoadContent<Dictionary<string, string>>(global::System.IO.Path.Combine(STRINGS_FOLDER, LanguageCodeName), true);
                }
                catch (ContentLoadException)
                {
                    // A language without its strings asset shows the string IDs.
                    table = null;
                }
            }
            if (table == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> entry in table)
            {
                _stringIndices[entry.Key] = _strings.Count;
                _strings.Add(entry.Value);
            }
        }

        /// <summary>
        /// Index of the string for GetString(int), or -1 when the current language lacks it.
        /// </summary>
        public int GetStringIndex(string id)
        {
            int index;
            if (id != null && _stringIndices.TryGetValue(id, out index))
            {
                return index;
            }
            return -1;
        }

        public string GetString(int index)
        {
            if (index < 0 || index >= _strings.Count)
            {
                return "";
            }
            return _strings[index];
        }

        /// <summary>
        /// The text of the string ID in the current language. A missing ID comes back as itself,
        /// so it shows on screen and can be found.
        /// </summary>
        public string GetString(string id)
        {
            int index = GetStringIndex(id);
            if (index < 0)
            {
                return id ?? "";
            }
            return _strings[index];
        }

        /// <summary>
        /// Kana and CJK ideographs, the characters that Japanese text wraps between.
        /// </summary>
        public static bool IsJapaneseCharacter(char c)
        {
            return (c >= '\u3000' && c <= '\u303F')   // CJK symbols and punctuation
                || (c >= '\u3040' && c <= '\u309F')   // hiragana
                || (c >= '\u30A0' && c <= '\u30FF')   // katakana
                || (c >= '\u4E00' && c <= '\u9FFF')   // CJK unified ideographs
                || (c >= '\uFF00' && c <= '\uFFEF');  // half- and full-width forms
        }
    }
}
