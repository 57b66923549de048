/*
 * Writes or checks the signature object that trails a signed message, whose single member under
 * key 1 holds the signer's output. VerifyFrom reads only that member, and the signer decides
 * whether it matches.
 */
using System;
using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    internal sealed class MessageSignature
    {
        private const int SignatureMemberKey = 1;
        private IMessageSigner _signer;

        public MessageSignature(IMessageSigner signer)
        {
            if (signer == null)
            {
                throw new ArgumentNullException("signer");
            }

            _signer = signer;
        }

        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The signature must be taken after the header and body have been fed to the signer,
            // because the first Sign call finalizes the content.
            var signature = _signer.Sign();

            writer.WriteStartObject();
            writer.WriteMember(SignatureMemberKey, signature);
            writer.WriteEndObject();
        }

        public void VerifyFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            byte[] signature = null;

            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    switch (reader.MemberKey)
                    {
                        case SignatureMemberKey:
                            signature = reader.ReadValueAsBytes(65536);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Verification runs even when no object or no signature member was found, so a missing
            // signature reaches the signer as null.
            _signer.VerifySignature(signature);
        }
    }
}
