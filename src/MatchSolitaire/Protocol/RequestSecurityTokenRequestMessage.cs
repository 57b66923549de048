/*
 * Asks for a security token, sending an access-token string, a player name, an email and a pin as
 * keyed string members. All four are written whatever their value. The reader caps each string at
 * its own length when filling the auto-properties.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
    public sealed class RequestSecurityTokenRequestMessage : MessageBody
    {
        /// <summary>
        /// Key numbers pair each string with its field on both ends, so they must not change
        /// independently of the peer.
        /// </summary>
        private static class MemberKey
        {
            public const int FacebookAccessToken = 1;
            public const int PlayerName = 2;
            public const int Email = 3;
            public const int Pin = 4;
        }

        #region Constructors and Destructor

        public RequestSecurityTokenRequestMessage()
        {
        }

        #endregion

        #region IBinaryWritable Implementation

        /// <summary>
        /// Every member is written even when its value is still null from InitializeMembers. What
        /// the writer does with null is left to the writer.
        /// </summary>
        protected override void WriteMembers(IObjectWriter writer)
        {
            writer.WriteMember(MemberKey.FacebookAccessToken, FacebookAccessToken);
            writer.WriteMember(MemberKey.PlayerName, PlayerName);
            writer.WriteMember(MemberKey.Email, Email);
            writer.WriteMember(MemberKey.Pin, Pin);
        }

        /// <summary>
        /// Clears all four strings so that a reused message carries no earlier credentials.
        /// </summary>
        protected override void InitializeMembers()
        {
            // Initialize facebook Token to null.
            FacebookAccessToken = null;

            // Initialize name to null.
            PlayerName = null;

            // Initialize email to null.
            Email = null;

            // Initialize pin to null.
            Pin = null;
        }

        #endregion

        #region IBinaryReadable Implementation

        /// <summary>
        /// Length caps differ per field: 16384 for the access token, 150 for the name and pin, and
        /// 1024 for the email.
        /// </summary>
        protected override void ReadMember(IObjectReader reader)
        {
            switch (reader.MemberKey)
            {
                case MemberKey.FacebookAccessToken:
                    FacebookAccessToken = reader.ReadValueAsString(16384);
                    break;

                case MemberKey.PlayerName:
                    PlayerName = reader.ReadValueAsString(150);
                    break;

                case MemberKey.Email:
                    Email = reader.ReadValueAsString(1024);
                    break;

                case MemberKey.Pin:
                    Pin = reader.ReadValueAsString(150);
                    break;
            }
        }

        /// <summary>
        /// Plain auto-properties. Values are not checked here, only length-limited on read.
        /// </summary>
        public string FacebookAccessToken
        {
            get;
            set;
        }

        public string PlayerName
        {
            get;
            set;
        }

        public string Email
        {
            get;
            set;
        }

        public string Pin
        {
            get;
            set;
        }

        #endregion
    }
}
