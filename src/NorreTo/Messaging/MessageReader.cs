/*
 * Reads a header and a body from an object reader and, when a signer factory is given, verifies
 * their signature. A fresh signer is set as the reader's inspector so it sees the header and body
 * content. The inspector is cleared before the trailing signature object, so the signature is not
 * hashed into itself. The signer is disposed even when reading or verification throws.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    public sealed class MessageReader
    {
        private IObjectReader _reader;
        private IMessageSignerFactory _signerFactory;

        public MessageReader(IObjectReader reader, IMessageSignerFactory signerFactory = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            _reader = reader;
            _signerFactory = signerFactory;
        }

        public void Read(MessageHeader header, MessageBody body)
        {
            IMessageSigner signer = null;

            if (_signerFactory != null)
            {
                signer = _signerFactory.CreateInstance();
            }

            try
            {
                // Assigning null when there is no factory also clears any inspector left from
                // earlier use of the reader.
                _reader.Inspector = signer;

                header.ReadFrom(_reader);
                body.ReadFrom(_reader);

                if (signer != null)
                {
                    _reader.Inspector = null;
                    var messageSignature = new MessageSignature(signer);
                    messageSignature.VerifyFrom(_reader);
                }
            }
            finally
            {
                if (signer != null)
                {
                    signer.Dispose();
                }
            }
        }
    }
}
