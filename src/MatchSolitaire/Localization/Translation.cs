using System.Collections.Generic;
using System.Globalization;
using NorreTo.Game.Controls;

namespace MatchSolitaire.Localization
{
    /// <summary>
    /// The texts of one language; a text the table does not hold stays as the code gives it (English).
    /// </summary>
    public sealed class Translation
    {
        public static readonly Translation Default = new Translation(new CultureInfo("en"), null);

        private readonly Dictionary<string, string> _table;

        internal Translation(CultureInfo cultureInfo, Dictionary<string, string> table)
        {
            CultureInfo = cultureInfo;
            _table = table;
        }

        public static Translation Current { get; set; } = Default;

        public CultureInfo CultureInfo { get; }

        /// <summary>
        /// Chinese and Japanese text may break between any two characters.
        /// </summary>
        public LineBreakMode LineBreakMode
        {
            get
            {
                var language = CultureInfo.TwoLetterISOLanguageName;
                return language == "zh" || language == "ja" ? LineBreakMode.Any : LineBreakMode.Whitespace;
            }
        }

        public string GetTranslationOrDefault(string text)
        {
            if (_table != null && text != null && _table.TryGetValue(text, out var translation))
            {
                return translation;
            }

            return text;
        }

        public string GetTranslationOrDefault(string singular, string plural, int count)
        {
            return GetTranslationOrDefault(count == 1 ? singular : plural);
        }
    }
}
