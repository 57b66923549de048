/*
 * Holds one MAC key and hands out a fresh HMAC-SHA256 signer for each message. The key is either
 * supplied directly or derived as the SHA-512 hash of an app secret followed by a proof key.
 * GenerateProofKey fills 64 random bytes from a shared generator that is created lazily under a
 * lock.
 */
using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
    public sealed class MacMessageSignerFactory : IMessageSignerFactory
    {
        private static RandomNumberGenerator CryptoRandom;
        private static readonly object SyncObject = new object();

        private byte[] _key;

        private MacMessageSignerFactory(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            _key = key;
        }

        public static MacMessageSignerFactory Create(byte[] appSecret, byte[] proofKey)
        {
            if (appSecret == null)
            {
                throw new ArgumentNullException("appSecret");
            }

            if (proofKey == null)
            {
                throw new ArgumentNullException("proofKey");
            }

            // Order matters: appSecret comes first, then proofKey. A 3-byte secret and a 64-byte
            // proof key give 67 bytes, which hash to a 64-byte key.
            var bytes = new byte[appSecret.Length + proofKey.Length];
            appSecret.CopyTo(bytes, 0);
            proofKey.CopyTo(bytes, appSecret.Length);

            byte[] key;

            using (var sha512 = new SHA512Managed())
            {
                key = sha512.ComputeHash(bytes);
            }

            return new MacMessageSignerFactory(key);
        }

        public static MacMessageSignerFactory Create(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            return new MacMessageSignerFactory(key);
        }

        public static byte[] GenerateProofKey()
        {
            byte[] key;

            // The lock covers both the lazy creation and GetBytes on the shared static generator.
            lock (SyncObject)
            {
                if (CryptoRandom == null)
                {
                    CryptoRandom = new RNGCryptoServiceProvider();
                }

                key = new byte[64];
                CryptoRandom.GetBytes(key);
            }

            return key;
        }

        public IMessageSigner CreateInstance()
        {
            // Each call builds its own HMAC instance, because a signer is finalized and disposed
            // after a single message.
            return new MacMessageSigner(new HMACSHA256(_key));
        }
    }
}
