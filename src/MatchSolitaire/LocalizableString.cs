/*
 * Routes translation and culture-dependent formatting through Translation.Current, so the culture,
 * line-break mode, uppercasing and translated text all follow whichever translation is current at
 * the moment of the call. The formatting helpers translate the format template first and then fill
 * in its arguments with String.Format under the current culture. The plural helpers pass the
 * singular form, the plural form and the count together to the translation lookup. WillLocalize
 * returns its text unchanged, so values can be stored untranslated and translated later when they
 * are read.
 */
using NorreTo.Game.Controls;
using MatchSolitaire.Localization;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace MatchSolitaire
{
    static class LocalizableString
    {
        internal static CultureInfo CurrentCulture
        {
            get { return Translation.Current.CultureInfo; }
        }

        internal static LineBreakMode LineBreakMode
        {
            get { return Translation.Current.LineBreakMode; }
        }

        /// <summary>
        /// Picks the shortest format that fits, always using the invariant culture: 1 day 2h 3m 4s
        /// gives "1.02:03:04", 90 minutes gives "01:30:00", and 75 seconds gives "01:15". Anything
        /// under one second, including negative spans, gives "00:00".
        /// </summary>
        internal static string FormatTimeRemaining(TimeSpan timeRemaining)
        {
            if (timeRemaining.TotalDays >= 1.0)
                return timeRemaining.ToString(@"d\.hh\:mm\:ss", CultureInfo.InvariantCulture);
            if (timeRemaining.TotalHours >= 1.0)
                return timeRemaining.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            if (timeRemaining.TotalSeconds >= 1.0)
                return timeRemaining.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
            return "00:00";
        }

        internal static string ToUpper(string text)
        {
            return Translation.Current.CultureInfo.TextInfo.ToUpper(text);
        }

        /// <summary>
        /// Returns the text as is; the text is translated only when something later passes it to a
        /// lookup, as StoreProductInfo.ProductName does.
        /// </summary>
        internal static string WillLocalize(this string localizable)
        {
            return localizable;
        }

        internal static string Localize(this string localizable)
        {
            return LocalizeString(localizable);
        }

        internal static string LocalizePlural(string singular, string plural, int count)
        {
            return LocalizePluralString(singular, plural, count);
        }

        /// <summary>
        /// The lookup key is the template with placeholders, not the filled-in text: $"TUTORIAL
        /// {level} OF 3" is looked up as "TUTORIAL {0} OF 3", and level is then inserted.
        /// </summary>
        internal static string Formattable(FormattableString formattable)
        {
            return String.Format(Translation.Current.CultureInfo, LocalizeString(formattable.Format), formattable.GetArguments());
        }

        /// <summary>
        /// Only the singular's arguments are used, so both templates must place their arguments at
        /// the same indexes.
        /// </summary>
        internal static string FormattablePlural(FormattableString singular, FormattableString plural, int count)
        {
            var format = LocalizePluralString(singular.Format, plural.Format, count);
            return String.Format(Translation.Current.CultureInfo, format, singular.GetArguments());
        }

        /// <summary>
        /// The chosen template's {0} receives the count itself.
        /// </summary>
        internal static string FormatPlural(string singular, string plural, int count)
        {
            var format = LocalizePluralString(singular, plural, count);
            return String.Format(Translation.Current.CultureInfo, format, count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string LocalizeString(string localizable)
        {
            return Translation.Current.GetTranslationOrDefault(localizable);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string LocalizePluralString(string singular, string plural, int count)
        {
            return Translation.Current.GetTranslationOrDefault(singular, plural, count);
        }
    }
}
