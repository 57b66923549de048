/*
 * Encrypted session contract: the session key is exported encrypted or loaded from that form, an
 * IV is generated or set, and streams are wrapped for reading or writing.
 */
using System.IO;

namespace NorreTo.Messaging
{
    public interface IEncryptedSession : System.IDisposable
    {
        byte[] IV { get; set; }

        byte[] EncryptSessionKey();

        void DecryptSessionKey(byte[] encryptedSessionKey);

        void GenerateIV();

        Stream CreateStreamForRead(Stream stream);

        Stream CreateStreamForWrite(Stream stream);
    }
}
