/*
 * Raised when a received signature does not match the computed one. Both constructors use one
 * fixed message.
 */
using System;

namespace NorreTo.Messaging
{
    public sealed class InvalidSignatureException : Exception
    {
        private const string _Message = "Invalid signature.";

        public InvalidSignatureException()
            : base(_Message)
        {
        }

        public InvalidSignatureException(Exception innerException)
            : base(_Message, innerException)
        {
        }
    }
}
