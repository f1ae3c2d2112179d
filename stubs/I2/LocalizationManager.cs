// Stand-in for I2 Localization (namespace I2.Loc): LocalizationManager over a term table that the start fills
// (LoadTerms, or LoadTermsFromCsv with I2's CSV export layout "Key[,Type][,Desc],Language1,Language2…").
// A term missing from the table reads back as its key. Translations may hold parameters "{[NAME]}", filled
// from the LocalizationParamsManager components of the object being localized and from the registered
// global parameter sources (RegisterGlobalParameters). Changing CurrentLanguage relocalizes every Localize
// component and raises OnLocalizeEvent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public static event OnLocalizeCallback OnLocalizeEvent;

        // The global parameter sources, asked after the object's own parameters.
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        private static readonly Dictionary<string, Dictionary<string, string>> s_terms = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        private static readonly List<string> s_languages = new List<string>();
        private static readonly Dictionary<string, string> s_codes = new Dictionary<string, string>(StringComparer.Ordinal);
        private static string s_currentLanguage = "";
        private static string s_currentLanguageCode = "";

        private static readonly Dictionary<string, string> s_knownCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", "en" }, { "French", "fr" }, { "German", "de" }, { "Spanish", "es" }, { "Italian", "it" },
            { "Portuguese", "pt" }, { "Russian", "ru" }, { "Polish", "pl" }, { "Dutch", "nl" }, { "Swedish", "sv" },
            { "Japanese", "ja" }, { "Korean", "ko" }, { "Chinese", "zh" }, { "Chinese (Simplified)", "zh-CN" },
            { "Chinese (Traditional)", "zh-TW" }, { "Turkish", "tr" }, { "Arabic", "ar" }, { "Czech", "cs" },
        };

        // Driver: adds (or replaces) the translations of 'language'; the first language loaded becomes current.
        public static void LoadTerms(string language, IDictionary<string, string> terms, string languageCode = null)
        {
            if (string.IsNullOrEmpty(language))
            {
                throw new ArgumentException("A language name is required", "language");
            }
            Dictionary<string, string> table;
            if (!s_terms.TryGetValue(language, out table))
            {
                table = new Dictionary<string, string>(StringComparer.Ordinal);
                s_terms[language] = table;
                s_languages.Add(language);
            }
            if (terms != null)
            {
                foreach (KeyValuePair<string, string> pair in terms)
                {
                    table[pair.Key] = pair.Value;
                }
            }
            string code;
            if (!string.IsNullOrEmpty(languageCode))
            {
                s_codes[language] = languageCode;
            }
            else if (!s_codes.ContainsKey(language))
            {
                s_codes[language] = s_knownCodes.TryGetValue(language, out code) ? code : "";
            }
            if (string.IsNullOrEmpty(s_currentLanguage))
            {
                _setLanguage(language);
            }
        }

        // Driver: loads a CSV in I2's export layout: a header "Key[,Type][,Desc],<language>…", then a row per term.
        public static void LoadTermsFromCsv(string path)
        {
            List<List<string>> rows = _parseCsv(File.ReadAllText(path, Encoding.UTF8));
            if (rows.Count == 0)
            {
                return;
            }
            List<string> header = rows[0];
            int first = 1;
            while (first < header.Count && (header[first] == "Type" || header[first] == "Desc"))
            {
                first++;
            }
            for (int column = first; column < header.Count; column++)
            {
                string language = header[column];
                string code = null;
                int bracket = language.IndexOf('[');
                if (bracket > 0 && language.EndsWith("]"))
                {
                    code = language.Substring(bracket + 1, language.Length - bracket - 2);
                    language = language.Substring(0, bracket).Trim();
                }
                if (string.IsNullOrEmpty(language))
                {
                    continue;
                }
                Dictionary<string, string> terms = new Dictionary<string, string>();
                for (int r = 1; r < rows.Count; r++)
                {
                    List<string> row = rows[r];
                    if (row.Count == 0 || string.IsNullOrEmpty(row[0]) || column >= row.Count || string.IsNullOrEmpty(row[column]))
                    {
                        continue;
                    }
                    terms[row[0]] = row[column];
                }
                LoadTerms(language, terms, code);
            }
        }

        private static List<List<string>> _parseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(cell.ToString());
                    cell.Length = 0;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(cell.ToString());
                    cell.Length = 0;
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    cell.Append(c);
                }
            }
            if (cell.Length > 0 || row.Count > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row);
            }
            return rows;
        }

        public static string CurrentLanguage
        {
            get { return s_currentLanguage; }
            set
            {
                string supported = GetSupportedLanguage(value);
                if (!string.IsNullOrEmpty(supported) && supported != s_currentLanguage)
                {
                    _setLanguage(supported);
                }
            }
        }

        private static void _setLanguage(string language)
        {
            // Unlike I2, which remembers the chosen language for the next run, this stub keeps the
            // current language only in memory.
            s_currentLanguage = language;
            string code;
            s_currentLanguageCode = s_codes.TryGetValue(language, out code) ? code : "";
            LocalizeAll(true);
        }

        // The loaded language that 'language' names: the same name, or the same name without its region.
        public static string GetSupportedLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }
            foreach (string loaded in s_languages)
            {
                if (string.Equals(loaded, language, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            string bare = _withoutRegion(language);
            foreach (string loaded in s_languages)
            {
                if (string.Equals(_withoutRegion(loaded), bare, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            return null;
        }

        /// <summary>
        /// Initialize and SkipDisabled are ignored in this stub, which has no notion of a disabled
        /// language; in I2, SkipDisabled leaves languages that are turned off out of the match.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            if (string.IsNullOrEmpty(Language))
            {
                return false;
            }
            foreach (string loaded in s_languages)
            {
                if (string.Equals(loaded, Language, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            if (!AllowDiscartingRegion)
            {
                return false;
            }
            string bare = _withoutRegion(Language);
            return s_languages.Any(loaded => string.Equals(_withoutRegion(loaded), bare, StringComparison.OrdinalIgnoreCase));
        }

        private static string _withoutRegion(string language)
        {
            int bracket = language.IndexOfAny(new[] { '(', '[' });
            return bracket > 0 ? language.Substring(0, bracket).Trim() : language.Trim();
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string translation;
            TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
            return translation;
        }

        // True when the term is in the table of the language; otherwise the translation is the term itself.
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            // In this stub a term that no table holds reads back as the term itself, where I2
            // gives null. The RTL arguments are ignored, so right-to-left text is never reshaped
            // as I2 does for languages such as Arabic.
            Translation = Term;
            if (string.IsNullOrEmpty(Term))
            {
                return false;
            }
            string language = string.IsNullOrEmpty(overrideLanguage) ? s_currentLanguage : (GetSupportedLanguage(overrideLanguage) ?? overrideLanguage);
            Dictionary<string, string> table;
            string found;
            bool exists = language != null && s_terms.TryGetValue(language, out table) && table.TryGetValue(Term, out found) && (Translation = found) != null;
            if (!exists)
            {
                Translation = Term;
            }
            if (applyParameters)
            {
                ApplyLocalizationParams(ref Translation, localParametersRoot);
            }
            return exists;
        }

        public static void ApplyLocalizationParams(ref string translation, bool allowLocalizedParameters = true)
        {
            ApplyLocalizationParams(ref translation, null, allowLocalizedParameters);
        }

        // Replaces each "{[NAME]}" whose value is known: first from the root's parameter components, then from
        // the global sources. Unknown parameters stay as they are.
        public static void ApplyLocalizationParams(ref string translation, GameObject root, bool allowLocalizedParameters = true)
        {
            if (string.IsNullOrEmpty(translation) || translation.IndexOf("{[", StringComparison.Ordinal) < 0)
            {
                return;
            }
            List<ILocalizationParamsManager> sources = new List<ILocalizationParamsManager>();
            if (root != null)
            {
                foreach (Component component in root.GetComponents<Component>())
                {
                    ILocalizationParamsManager source = component as ILocalizationParamsManager;
                    if (source != null)
                    {
                        sources.Add(source);
                    }
                }
            }
            sources.AddRange(ParamManagers);

            StringBuilder sb = new StringBuilder();
            int index = 0;
            while (index < translation.Length)
            {
                int open = translation.IndexOf("{[", index, StringComparison.Ordinal);
                int close = open < 0 ? -1 : translation.IndexOf("]}", open + 2, StringComparison.Ordinal);
                if (open < 0 || close < 0)
                {
                    sb.Append(translation, index, translation.Length - index);
                    break;
                }
                sb.Append(translation, index, open - index);
                string name = translation.Substring(open + 2, close - open - 2);
                string value = null;
                foreach (ILocalizationParamsManager source in sources)
                {
                    value = source.GetParameterValue(name);
                    if (value != null)
                    {
                        break;
                    }
                }
                if (value != null && allowLocalizedParameters && value.StartsWith("[i2loc]", StringComparison.Ordinal))
                {
                    value = GetTranslation(value.Substring(7));
                }
                sb.Append(value ?? translation.Substring(open, close + 2 - open));
                index = close + 2;
            }
            translation = sb.ToString();
        }

        public static void RelocalizeAll()
        {
            LocalizeAll(true);
        }

        // Updates every live Localize component, then raises OnLocalizeEvent.
        public static void LocalizeAll(bool Force = false)
        {
            // Only enabled Localize components are in s_live, so a disabled one is brought up to
            // date when its OnEnable runs again; I2 reaches every Localize object, disabled ones
            // included.
            foreach (Localize localize in Localize.s_live.ToArray())
            {
                if (localize != null)
                {
                    localize.OnLocalize(Force);
                }
            }
            OnLocalizeCallback handler = OnLocalizeEvent;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
