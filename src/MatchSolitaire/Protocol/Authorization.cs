/*
 * Holds a non-null token byte array and hands back that same array reference from GetBytes, so
 * changing the returned array changes the stored token.
 */
using System;

namespace MatchSolitaire.Protocol
{
    public sealed class Authorization
    {
        private byte[] _tokenBytes;

        public Authorization(byte[] tokenBytes)
        {
            if (tokenBytes == null)
            {
                throw new ArgumentNullException("tokenBytes");
            }

            _tokenBytes = tokenBytes;
        }

        public byte[] GetBytes()
        {
            return _tokenBytes;
        }
    }
}
