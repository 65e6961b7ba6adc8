// Stand-in for the I2 Localization plug-in (I2.Loc): reads the game's language table
// (Localization.csv, shipped from src/ next to the assembly; header "Key,<language>,...") on first
// use. Get returns the term's text in the current language, or the term itself when unknown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string term)
        {
            return LocalizationManager.GetTranslation(term);
        }
    }

    public static class LocalizationManager
    {
        private static List<string> s_languages;
        private static Dictionary<string, string[]> s_terms;
        private static string s_currentLanguage;

        public static string CurrentLanguage
        {
            get { Load(); return s_currentLanguage; }
            set { if (HasLanguage(value)) s_currentLanguage = value; }
        }

        public static bool HasLanguage(string language)
        {
            Load();
            return language != null && s_languages.Contains(language);
        }

        internal static string GetTranslation(string term)
        {
            Load();
            string[] texts;
            int column = s_languages.IndexOf(s_currentLanguage);
            if (term == null || !s_terms.TryGetValue(term, out texts) || column < 0 || column >= texts.Length || texts[column].Length == 0)
                return term;
            return texts[column];
        }

        private static void Load()
        {
            if (s_terms != null) return;
            List<List<string>> rows = ParseCsv(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localization.csv"), Encoding.UTF8));
            s_languages = new List<string>();
            s_terms = new Dictionary<string, string[]>();
            if (rows.Count > 0)
            {
                s_languages.AddRange(rows[0].GetRange(1, rows[0].Count - 1));
                for (int i = 1; i < rows.Count; i++)
                {
                    if (rows[i].Count < 2 || rows[i][0].Length == 0) continue;
                    s_terms[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1).ToArray();
                }
            }
            // The first language column becomes the current language, whereas the real plug-in
            // picks its starting language from the device setting or a saved choice.
            if (s_currentLanguage == null && s_languages.Count > 0) s_currentLanguage = s_languages[0];
        }

        /// <summary>Rows of fields; a field in double quotes may hold commas, newlines and "" for a quote.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    field.Clear();
                    if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            row.Add(field.ToString());
            if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
            return rows;
        }

        internal static void ResetStatics()
        {
            s_languages = null;
            s_terms = null;
            s_currentLanguage = null;
        }
    }
}
