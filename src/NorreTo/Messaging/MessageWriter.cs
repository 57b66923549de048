/*
 * Writes a header and a body and, when given a signer factory, appends a signature over them. The
 * signer inspects output only while the header and body are written. It is detached before the
 * signature object, matching the order MessageReader expects. Flush runs after everything is
 * written, and the signer is disposed even on failure.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    public sealed class MessageWriter
    {
        private IObjectWriter _writer;
        private IMessageSignerFactory _signerFactory;

        public MessageWriter(IObjectWriter writer, IMessageSignerFactory signerFactory = null)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            _writer = writer;
            _signerFactory = signerFactory;
        }

        public void Write(MessageHeader header, MessageBody body)
        {
            IMessageSigner signer = null;

            if (_signerFactory != null)
            {
                signer = _signerFactory.CreateInstance();
            }

            try
            {
                _writer.Inspector = signer;

                header.WriteTo(_writer);
                body.WriteTo(_writer);

                if (signer != null)
                {
                    _writer.Inspector = null;
                    var messageSignature = new MessageSignature(signer);
                    messageSignature.WriteTo(_writer);
                }

                _writer.Flush();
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
