using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.Localization
{
    /// <summary>
    /// Describes one of the offered languages. Its table is the content file Content/Localization/{name}.txt:
    /// one "text TAB translation" a line, with "\n" for a line break inside a text.
    /// </summary>
    public sealed class TranslationInfo
    {
        private static readonly Dictionary<string, string> NativeNames = new Dictionary<string, string>
        {
            { "de", "Deutsch" },
            { "en", "English" },
            { "es", "Español" },
            { "fr", "Français" },
            { "ru", "Русский" },
            { "zh-Hans", "简体中文" },
        };

        private TranslationInfo(CultureInfo cultureInfo, bool supportsAutoSelection)
        {
            CultureInfo = cultureInfo;
            SupportsAutoSelection = supportsAutoSelection;
        }

        public CultureInfo CultureInfo { get; }

        public string NativeName => NativeNames[CultureInfo.Name];

        /// <summary>
        /// True if the language is offered, so that it may follow the device's language.
        /// </summary>
        public bool SupportsAutoSelection { get; }

        /// <summary>
        /// Gets the offered language of the culture (or of the device's culture when null); English when none is offered.
        /// </summary>
        public static TranslationInfo FromCultureName(string cultureName)
        {
            var culture = cultureName != null ? new CultureInfo(cultureName) : CultureInfo.CurrentUICulture;
            for (; !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                if (NativeNames.ContainsKey(culture.Name))
                {
                    return new TranslationInfo(culture, true);
                }
            }

            return new TranslationInfo(Translation.Default.CultureInfo, false);
        }

        public Translation CreateTranslation()
        {
            if (CultureInfo.Name == Translation.Default.CultureInfo.Name)
            {
                return Translation.Default;
            }

            var table = new Dictionary<string, string>();
            try
            {
                using (var reader = new StreamReader(TitleContainer.OpenStream("Content/Localization/" + CultureInfo.Name + ".txt")))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var parts = line.Replace("\\n", "\n").Split('\t');
                        if (parts.Length == 2)
                        {
                            table[parts[0]] = parts[1];
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // No table for this language: the texts stay as the code gives them.
            }

            return new Translation(CultureInfo, table);
        }
    }
}
