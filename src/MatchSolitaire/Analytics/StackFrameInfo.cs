/*
 * A plain holder of one stack frame's details, each a settable property with no checks of its own.
 */
namespace MatchSolitaire.Analytics
{
    public sealed class StackFrameInfo
    {
        public string DeclaringTypeName { get; set; }

        public string MethodFullName { get; set; }

        public string MethodName { get; set; }

        public int Offset { get; set; }

        public string FileName { get; set; }

        public int LineNumber { get; set; }
    }
}
