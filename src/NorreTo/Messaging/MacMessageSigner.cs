/*
 * Computes a keyed hash over streamed content and checks it against a received tag. AddContent
 * feeds bytes until the first Sign finalizes the hash. After that, Sign and VerifySignature reuse
 * the cached hash, and further content is rejected. The signer owns the algorithm it is given and
 * disposes it through its explicit IDisposable implementation.
 */
using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
    public sealed class MacMessageSigner : IMessageSigner
    {
        private static readonly byte[] _EmptyBuffer = new byte[0];

        private KeyedHashAlgorithm _algorithm;
        private bool _isFinalized;

        public MacMessageSigner(KeyedHashAlgorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }

            _algorithm = algorithm;
        }

        public void AddContent(byte[] bytes, int offset, int count)
        {
            if (_isFinalized)
            {
                throw new InvalidOperationException("Hash is finalized");
            }

            if (bytes == null)
            {
                // A null array is accepted only as an empty range (offset 0, count 0), so callers
                // can pass empty content without a separate branch.
                if (offset == 0 && count == 0)
                {
                    return;
                }

                throw new ArgumentNullException("bytes");
            }

            // Passing the input array as the output makes the copy land on itself, so only the
            // hash state changes.
            _algorithm.TransformBlock(bytes, offset, count, bytes, offset);
        }

        public byte[] Sign()
        {
            if (!_isFinalized)
            {
                // Finalizing with an empty block closes the hash. The flag makes later calls
                // return the same stored hash instead of finalizing again.
                _algorithm.TransformFinalBlock(_EmptyBuffer, 0, 0);
                _isFinalized = true;
            }

            return _algorithm.Hash;
        }

        public void VerifySignature(byte[] signature)
        {
            var expectedSignature = this.Sign();

            if (!ByteArrayComparer.Equals(signature, expectedSignature))
            {
                throw new InvalidSignatureException();
            }
        }

        void IDisposable.Dispose()
        {
            var algorithm = _algorithm;
            if (algorithm != null)
            {
                algorithm.Dispose();
                _algorithm = null;
            }
        }

        private static class ByteArrayComparer
        {
            /// <summary>
            /// Every byte pair is XORed and ORed into difference rather than stopping at the first
            /// mismatch. For example, {1,2} against {1,3} gives 0 and then 1, so the result is
            /// false. Two nulls count as equal, and a single null does not.
            /// </summary>
            public static bool Equals(byte[] a, byte[] b)
            {
                if (a == null || b == null)
                {
                    return a == b;
                }

                if (a.Length != b.Length)
                {
                    return false;
                }

                int difference = 0;
                for (int index = 0; index < a.Length; index++)
                {
                    difference |= a[index] ^ b[index];
                }

                return difference == 0;
            }
        }
    }
}
