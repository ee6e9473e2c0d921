// Stand-in for I2 Localization (I2.Loc.LocalizationManager): the game's terms are read from the language file
// that ships with it, Resources/Languages.csv next to the running assembly (AppContext.BaseDirectory). Its header row is
// "Key,<Language>[<code>],..." and each further row a term and its text in each language; a field holding a comma or a
// quote is written in double quotes, a quote inside it doubled. The first language is the current one until a code is set.

namespace I2.Loc
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Each public member calls Load first, which reads the file once on the first access and keeps
    /// its languages and terms for the rest of the run. Real I2 Localization instead takes its
    /// terms from its language source assets, and here a missing file makes that first call throw
    /// from File.ReadAllLines.
    /// </summary>
    public static class LocalizationManager
    {
        private static List<string> mLanguages;
        private static List<string> mLanguageCodes;
        private static Dictionary<string, string[]> mTerms;
        private static int mCurrentIndex;

        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return (mLanguageCodes.Count > 0) ? mLanguageCodes[mCurrentIndex] : string.Empty;
            }

            set
            {
                Load();

                for (int i = 0; i < mLanguageCodes.Count; i++)
                {
                    if (string.Equals(mLanguageCodes[i], value, StringComparison.OrdinalIgnoreCase))
                    {
                        mCurrentIndex = i;
                        return;
                    }
                }
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return (mLanguages.Count > 0) ? mLanguages[mCurrentIndex] : string.Empty;
            }
        }

        /// <summary> The term's text in the current language, null if there is no such term. </summary>
        public static string GetTermTranslation(string term)
        {
            Load();

            string[] texts;
            if (term == null || !mTerms.TryGetValue(term, out texts))
            {
                return null;
            }

            return (mCurrentIndex < texts.Length) ? texts[mCurrentIndex] : string.Empty;
        }

        public static List<string> GetAllLanguages()
        {
            Load();
            return new List<string>(mLanguages);
        }

        public static string GetLanguageCode(string language)
        {
            Load();

            int index = mLanguages.IndexOf(language);
            return (index >= 0) ? mLanguageCodes[index] : null;
        }

        private static void Load()
        {
            if (mTerms != null)
            {
                return;
            }

            mLanguages = new List<string>();
            mLanguageCodes = new List<string>();
            mTerms = new Dictionary<string, string[]>();

            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Languages.csv"), Encoding.UTF8);
            if (lines.Length <= 0)
            {
                return;
            }

            ////-- header: Key,English[en],...
            List<string> header = SplitLine(lines[0]);
            for (int i = 1; i < header.Count; i++)
            {
                string column = header[i];
                int open = column.IndexOf('[');
                int close = column.IndexOf(']', open + 1);
                if (open < 0 || close < 0)
                {
                    mLanguages.Add(column.Trim());
                    mLanguageCodes.Add(column.Trim());
                    continue;
                }

                mLanguages.Add(column.Substring(0, open).Trim());
                mLanguageCodes.Add(column.Substring(open + 1, close - open - 1).Trim());
            }

            for (int l = 1; l < lines.Length; l++)
            {
                List<string> fields = SplitLine(lines[l]);
                if (fields.Count <= 0 || fields[0].Length <= 0)
                {
                    continue;
                }

                string key = fields[0];
                fields.RemoveAt(0);
                mTerms[key] = fields.ToArray();
            }
        }

        private static List<string> SplitLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool isQuoted = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (isQuoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append(c);
                        i++;
                    }
                    else
                    {
                        isQuoted = false;
                    }
                }
                else if (c == '"')
                {
                    isQuoted = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                }
                else
                {
                    field.Append(c);
                }
            }

            if (line.Length > 0)
            {
                fields.Add(field.ToString());
            }

            return fields;
        }
    }
}
