/*
 * Encodes a ulong as zero-padded decimal digits plus one Verhoeff check digit, and decodes such
 * text after checking it. Both directions use GetChecksum, which folds the digits from the right
 * through the three tables; encoding shifts the positions by one to leave room for the check
 * digit, and decoding runs over the whole text and accepts only a checksum of 0.
 */
using System.Globalization;

namespace MatchSolitaire
{
    /// <summary>
    /// Writes a value as 13 decimal digits followed by a Verhoeff check digit, which catches every
    /// single-digit error and every swap of adjacent digits.
    /// </summary>
    public static class VerhoeffCheckDigitEncoding
    {
        /// <summary>
        /// Indexed [running checksum, permuted digit] to fold in the next digit.
        /// </summary>
        private static readonly byte[,] Multiplication =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 2, 3, 4, 0, 6, 7, 8, 9, 5 },
            { 2, 3, 4, 0, 1, 7, 8, 9, 5, 6 },
            { 3, 4, 0, 1, 2, 8, 9, 5, 6, 7 },
            { 4, 0, 1, 2, 3, 9, 5, 6, 7, 8 },
            { 5, 9, 8, 7, 6, 0, 4, 3, 2, 1 },
            { 6, 5, 9, 8, 7, 1, 0, 4, 3, 2 },
            { 7, 6, 5, 9, 8, 2, 1, 0, 4, 3 },
            { 8, 7, 6, 5, 9, 3, 2, 1, 0, 4 },
            { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 },
        };

        /// <summary>
        /// Eight rows, chosen by digit position mod 8; each row maps a digit to its permuted digit.
        /// </summary>
        private static readonly byte[,] Permutation =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 5, 7, 6, 2, 8, 3, 0, 9, 4 },
            { 5, 8, 0, 3, 7, 9, 6, 1, 4, 2 },
            { 8, 9, 1, 6, 0, 4, 3, 5, 2, 7 },
            { 9, 4, 5, 3, 1, 2, 6, 8, 7, 0 },
            { 4, 2, 8, 6, 5, 7, 3, 9, 0, 1 },
            { 2, 7, 9, 3, 8, 0, 6, 4, 1, 5 },
            { 7, 0, 4, 6, 9, 1, 3, 2, 5, 8 },
        };

        /// <summary>
        /// Turns the checksum of the data digits into the check digit to append.
        /// </summary>
        private static readonly byte[] Inverse = { 0, 4, 3, 2, 1, 5, 6, 7, 8, 9 };

        public static string EncodeValueWithCheckDigit(ulong value)
        {
            // D13 pads but never truncates: 5 gives 0000000000005, and a value longer than 13
            // digits keeps all of its digits.
            var digits = value.ToString("D13", CultureInfo.InvariantCulture);
            // The check digit will sit at position 0 from the right, so the data digits are folded
            // from position 1.
            return digits + (char)('0' + Inverse[GetChecksum(digits, 1)]);
        }

        public static bool TryDecodeValueWithCheckDigit(string text, out ulong value)
        {
            value = 0;

            if (text == null || text.Length < 2)
            {
                return false;
            }

            foreach (var c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            // Over the full text, a valid check digit brings the checksum to 0. Any length from 2
            // digits up is accepted, a number too large for ulong fails TryParse, and value is 0
            // on every false result.
            return GetChecksum(text, 0) == 0
                && ulong.TryParse(text.Substring(0, text.Length - 1), NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        private static int GetChecksum(string digits, int offset)
        {
            var checksum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                checksum = Multiplication[checksum, Permutation[(i + offset) % 8, digit]];
            }

            return checksum;
        }
    }
}
