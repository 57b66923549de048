using System.Collections.Generic;
using System.Linq;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Provides extension methods for unicode characters.
    /// </summary>
    internal static class UnicodeExtensions
    {
        /// <summary>
        /// Returns the unicode values from an UTF-16 string.
        /// </summary>
        public static IEnumerable<int> GetUnicodeCodePoints(this string text) 
        {
            if (!string.IsNullOrEmpty(text))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    // A high surrogate is combined with the following char into one code point,
                    // and the low half is skipped so each pair yields once. A high surrogate
                    // without its low half makes ConvertToUtf32 throw.
                    if (!char.IsLowSurrogate(text, i))
                        yield return char.ConvertToUtf32(text, i);
                }
            }
        }

        /// <summary>
        /// Returns an UTF-16 string from an unicode value.
        /// </summary>
        /// <param name="unicodeCodePoint">The value that identifies the unicode character.</param>
        public static string GetUtf8String(this int unicodeCodePoint) 
        {
            // ConvertFromUtf32 throws for surrogate values and for values above 0x10FFFF.
            return char.ConvertFromUtf32(unicodeCodePoint);
        }
    }
}
