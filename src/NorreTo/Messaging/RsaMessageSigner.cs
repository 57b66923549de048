using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
    /// <summary>
    /// Signs or verifies content with RSA over a SHA-256 digest. AddContent streams bytes into the
    /// hash. The first Sign or VerifySignature call finalizes the hash and caches the digest, after
    /// which no more content is accepted. Signing needs the private parts of the imported key,
    /// while verifying needs only the modulus and exponent. Dispose releases both algorithms, and
    /// later calls then throw ObjectDisposedException.
    /// </summary>
    public sealed class RsaMessageSigner : IMessageSigner
    {
        private static readonly byte[] _EmptyBuffer = new byte[0];

        private RSA _rsa;
        private HashAlgorithm _hashAlgorithm;
        private byte[] _hashValue;
        private bool _isFinalized;

        internal RsaMessageSigner(RSAParameters rsaParameters)
        {
            var rsa = RSA.Create();
            rsa.ImportParameters(rsaParameters);
            _rsa = rsa;
            _hashAlgorithm = new SHA256Managed();
        }

        public void AddContent(byte[] bytes, int offset, int count)
        {
            if (_rsa == null)
            {
                throw new ObjectDisposedException("RsaMessageSigner");
            }

            if (_isFinalized)
            {
                throw new InvalidOperationException("Signature is finalized.");
            }

            if (bytes == null)
            {
                // A null array is allowed only as an empty range, so callers can pass empty
                // content.
                if (offset == 0 && count == 0)
                {
                    return;
                }

                throw new ArgumentNullException("bytes");
            }

            // Passing the input array as the output makes the copy land on itself, so only the
            // hash state advances.
            _hashAlgorithm.TransformBlock(bytes, offset, count, bytes, offset);
        }

        public byte[] Sign()
        {
            if (_rsa == null)
            {
                throw new ObjectDisposedException("RsaMessageSigner");
            }

            if (!_isFinalized)
            {
                _hashAlgorithm.TransformFinalBlock(_EmptyBuffer, 0, 0);
                // The digest is cached because the hash can be finalized only once. Repeated Sign
                // calls re-sign the same digest.
                _hashValue = _hashAlgorithm.Hash;
                _isFinalized = true;
            }

            // Uses PKCS#1 v1.5 padding with the SHA-256 identifier. VerifySignature checks with
            // the same settings.
            return _rsa.SignHash(_hashValue, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public void VerifySignature(byte[] signature)
        {
            if (_rsa == null)
            {
                throw new ObjectDisposedException("RsaMessageSigner");
            }

            if (!_isFinalized)
            {
                _hashAlgorithm.TransformFinalBlock(_EmptyBuffer, 0, 0);
                _hashValue = _hashAlgorithm.Hash;
                _isFinalized = true;
            }

            // VerifyHash reports a mismatch as false, and the method converts it to the shared
            // exception so callers handle MAC and RSA failures the same way.
            if (!_rsa.VerifyHash(_hashValue, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                throw new InvalidSignatureException();
            }
        }

        public void Dispose()
        {
            var rsa = _rsa;
            if (rsa != null)
            {
                rsa.Dispose();
                _rsa = null;
            }

            var hashAlgorithm = _hashAlgorithm;
            if (hashAlgorithm != null)
            {
                hashAlgorithm.Dispose();
                _hashAlgorithm = null;
            }

            _hashValue = null;
        }
    }
}
