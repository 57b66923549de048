/*
 * Holds an optional access token, wrapped as an Authorization, and the required signer factory
 * that SendMessage passes to its message writer and reader.
 */
using System;
using MatchSolitaire.Protocol;
using NorreTo.Messaging;

namespace MatchSolitaire.Client
{
    internal sealed class MessageCredentials
    {
        internal MessageCredentials(byte[] accessToken, IMessageSignerFactory signer)
        {
            if (signer == null)
            {
                throw new ArgumentNullException("signer");
            }

            // A null token gives an unauthenticated credential, which IsAuthenticated then reports
            // as false.
            if (accessToken == null)
            {
                this.Authorization = null;
            }
            else
            {
                this.Authorization = new Authorization(accessToken);
            }

            this.Signer = signer;
        }

        internal Authorization Authorization { get; private set; }
        internal IMessageSignerFactory Signer { get; private set; }

        internal bool IsAuthenticated
        {
            get
            {
                return (this.Authorization != null);
            }
        }
    }
}
