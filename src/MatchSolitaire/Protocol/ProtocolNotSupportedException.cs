/*
 * An exception whose only constructor sets the fixed message below, with no inner exception.
 */
using System;

namespace MatchSolitaire.Protocol
{
    public sealed class ProtocolNotSupportedException : Exception
    {
        private const string _Message = "The server requires a newer protocol.";

        public ProtocolNotSupportedException()
            : base(_Message)
        {
        }
    }
}
