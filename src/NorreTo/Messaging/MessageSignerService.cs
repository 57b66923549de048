/*
 * Exposes MAC signer factory creation through a service interface. One argument uses the bytes
 * directly as the key, and two arguments hash secret and proof key together.
 */
namespace NorreTo.Messaging
{
	public sealed class MessageSignerService : IMessageSignerService
    {
        public static readonly MessageSignerService Default = new MessageSignerService();

        #region IMessageSignerService Members

        public IMessageSignerFactory Create(byte[] appSecret)
        {
            return MacMessageSignerFactory.Create(appSecret);
        }

        public IMessageSignerFactory Create(byte[] appSecret, byte[] proofKey)
        {
            return MacMessageSignerFactory.Create(appSecret, proofKey);
        }

        #endregion
    }
}
