namespace NorreTo.Serialization.PortableBinary
{
    static class PortableBinaryToken
    {
        /// <summary>
        /// The unchecked casts give each byte its signed value. Every token here falls below
        /// MinInlineInteger, so none can be read as an inline integer.
        /// </summary>
        internal const int StartObjectToken = unchecked((sbyte)0xC4);
        internal const int EndObjectToken = unchecked((sbyte)0xC2);
        internal const int StartArrayToken = unchecked((sbyte)0xE4);
        internal const int EndArrayToken = unchecked((sbyte)0xE2);
        internal const int NullValueToken = unchecked((sbyte)0xC1);
        internal const int TrueValueToken = unchecked((sbyte)0xCB);
        internal const int FalseValueToken = unchecked((sbyte)0xD9);

        // Integers from -16 to 127 are the token itself; IntegerToken + n is followed by n little-endian bytes.
        internal const int MinInlineInteger = -16;
        internal const int IntegerToken = unchecked((sbyte)0x80);
        internal const int SingleValueToken = unchecked((sbyte)0xA4);
        internal const int DoubleValueToken = unchecked((sbyte)0xA8);

        // Followed by the length as an integer, then the bytes (strings in UTF-8).
        internal const int BytesValueToken = unchecked((sbyte)0xB0);
        internal const int StringValueToken = unchecked((sbyte)0xB1);
    }
}
