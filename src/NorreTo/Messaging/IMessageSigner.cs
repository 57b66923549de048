/*
 * Signing contracts. A signer receives content as an ISerializationInspector, then Sign produces a
 * signature or VerifySignature checks one. Factories are created from an app secret, optionally
 * with a proof key.
 */
using NorreTo.Serialization;
using System;

namespace NorreTo.Messaging
{
    public interface IMessageSigner : ISerializationInspector, IDisposable
    {
        byte[] Sign();

        void VerifySignature(byte[] signature);
    }

    public interface IMessageSignerFactory
    {
        IMessageSigner CreateInstance();
    }

    public interface IMessageSignerService
    {
        IMessageSignerFactory Create(byte[] appSecret);

        IMessageSignerFactory Create(byte[] appSecret, byte[] proofKey);
    }
}
