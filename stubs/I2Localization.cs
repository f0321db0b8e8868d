// Stand-in for the game's I2 Localization library (I2.Loc): language sources holding languages and
// terms, and a manager with the current language that asks the shown texts to relocalize.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageInfo
    {
        public string Name;
        public string Code;
    }

    public class TermData
    {
        public string Term;
        /// <summary>One text for each language of the source, by its index.</summary>
        public string[] Languages;
    }

    public class LanguageSource
    {
        public List<LanguageInfo> mLanguages = new List<LanguageInfo>();
        public List<TermData> mTerms = new List<TermData>();
        private readonly Dictionary<string, TermData> dictionary = new Dictionary<string, TermData>(StringComparer.Ordinal);

        /// <summary>The index of the language with this name, or -1.</summary>
        public int GetLanguageIndex(string language, bool allowDiscardingRegion = true, bool skipDisabled = true) =>
            mLanguages.FindIndex(info => info.Name == language);

        /// <summary>Adds the language; the terms' Languages arrays stay as they are.</summary>
        public void AddLanguage(string languageName, string languageCode)
        {
            if (GetLanguageIndex(languageName, false, false) < 0)
                mLanguages.Add(new LanguageInfo { Name = languageName, Code = languageCode });
        }

        public void UpdateDictionary(bool force = false)
        {
            dictionary.Clear();
            foreach (TermData term in mTerms)
                dictionary[term.Term] = term;
        }

        /// <summary>The term's text in that language, or null where there is none.</summary>
        public string GetTranslation(string term, string language)
        {
            int index = GetLanguageIndex(language, false, false);
            return index >= 0 && dictionary.TryGetValue(term, out TermData data) && index < data.Languages.Length
                ? data.Languages[index]
                : null;
        }
    }

    public static class LocalizationManager
    {
        public static List<LanguageSource> Sources { get; } = new List<LanguageSource>();
        public static string CurrentLanguage { get; set; } = "English";

        /// <summary>Raised when the shown texts must localize themselves again.</summary>
        public static event Action OnLocalize;

        public static void LocalizeAll(bool force = false) => OnLocalize?.Invoke();
    }
}
