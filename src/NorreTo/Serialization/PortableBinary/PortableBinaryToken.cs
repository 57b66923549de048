namespace NorreTo.Serialization.PortableBinary
{
    static class PortableBinaryToken
    {
        internal const int StartObjectToken = unchecked((sbyte)0xC4);
        internal const int EndObjectToken = unchecked((sbyte)0xC2);
        internal const int StartArrayToken = unchecked((sbyte)0xE4);
        internal const int EndArrayToken = unchecked((sbyte)0xE2);
        internal const int NullValueToken = unchecked((sbyte)0xC1);
        internal const int TrueValueToken = unchecked((sbyte)0xCB);
        internal const int FalseValueToken = unchecked((sbyte)0xD9);
    }
}
