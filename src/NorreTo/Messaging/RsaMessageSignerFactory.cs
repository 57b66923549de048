using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
    /// <summary>
    /// Decodes an RSA key blob once and builds a new signer from the stored parameters for each
    /// message, so each signer has its own hash state. A public-only key gives signers that can
    /// verify but not sign.
    /// </summary>
    public sealed class RsaMessageSignerFactory : IMessageSignerFactory
    {
        private RSAParameters _rsaParameters;

        private RsaMessageSignerFactory(RSAParameters rsaParameters)
        {
            _rsaParameters = rsaParameters;
        }

        public static RsaMessageSignerFactory Create(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

			var rsaParameters = RsaParametersConverter.ToRsaParameters(key);
            return new RsaMessageSignerFactory(rsaParameters);
        }

        public IMessageSigner CreateInstance()
        {
            return new RsaMessageSigner(_rsaParameters);
        }
    }
}
