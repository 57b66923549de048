/*
 * Answers a security-token request with an access token, an optional proof key, an error code, the
 * user id, the player name, a name-change flag and the player level. Some members are written only
 * when they differ from the values InitializeMembers sets, so an omitted member means its default.
 * The reader fills fields by key and ignores unknown keys, so the two methods together round-trip
 * the message.
 */
using System;
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
    public sealed class RequestSecurityTokenResponseMessage : MessageBody
    {
        /// <summary>
        /// Keys 1 to 7 are the wire identifiers. Keys 2, 3 and 6 are optional on send.
        /// </summary>
        private static class MemberKey
        {
            public const int AccessToken = 1;
            public const int ProofKey = 2;
            public const int ErrorCode = 3;
            public const int UserId = 4;
            public const int PlayerName = 5;
            public const int IsPlayerNameChangeEnabled = 6;
            public const int PlayerLevel = 7;
        }

        #region Constructors and Destructor

        public RequestSecurityTokenResponseMessage()
        {
        }

        #endregion

        #region IBinaryWritable Implementation

        /// <summary>
        /// Example: success, no proof key and name change disabled write only keys 1, 4, 5 and 7.
        /// The reader's ProofKey, ErrorCode and IsPlayerNameChangeEnabled keep their prior values.
        /// </summary>
        protected override void WriteMembers(IObjectWriter writer)
        {
            writer.WriteMember(MemberKey.AccessToken, AccessToken);

            // A null proof key is left off the wire rather than written.
            if (ProofKey != null)
                writer.WriteMember(MemberKey.ProofKey, ProofKey);

            // Success is never sent. A reader that starts from InitializeMembers therefore treats
            // a missing error code as Success.
            if (ErrorCode != AuthorizationErrorCode.Success)
                writer.WriteMember(MemberKey.ErrorCode, (int)ErrorCode);

            // The user id is always sent, so Guid.Empty also goes on the wire when no user is set.
            writer.WriteMember(MemberKey.UserId, UserId);
            writer.WriteMember(MemberKey.PlayerName, PlayerName);

            // Only a true value is sent, so a missing key 6 means false for a reader reset by
            // InitializeMembers.
            if (IsPlayerNameChangeEnabled)
                writer.WriteMember(MemberKey.IsPlayerNameChangeEnabled, IsPlayerNameChangeEnabled);
            
            writer.WriteMember(MemberKey.PlayerLevel, PlayerLevel);
        }

        /// <summary>
        /// These defaults are the values that the writer's conditional members stand for when left
        /// out.
        /// </summary>
        protected override void InitializeMembers()
        {
            // Initialize AccessToken
            AccessToken = null;

            // Initialize ProofKey
            ProofKey = null;

            // Initialize ErrorCode
            ErrorCode = AuthorizationErrorCode.Success;

            // Initialize UserId
            UserId = Guid.Empty;

            // Initialize Name
            PlayerName = null;

            // Initialize if player name changes are enabled.
            IsPlayerNameChangeEnabled = false;

            // Initialize PlayerLevel
            PlayerLevel = 0;
        }

        #endregion

        #region IBinaryReadbale Implementation

        /// <summary>
        /// Byte arrays are capped at 16384 bytes and the name at 150 characters.
        /// </summary>
        protected override void ReadMember(IObjectReader reader)
        {
            switch (reader.MemberKey)
            {
                case MemberKey.AccessToken:
                    AccessToken = reader.ReadValueAsBytes(16384);
                    break;

                case MemberKey.ProofKey:
                    ProofKey = reader.ReadValueAsBytes(16384);
                    break;

                case MemberKey.ErrorCode:
                    // The integer is cast to the enum without a range check, so an unknown code
                    // arrives as an undefined enum value.
                    ErrorCode = (AuthorizationErrorCode)reader.ReadValueAsInt32();
                    break;

                case MemberKey.UserId:
                    UserId = reader.ReadValueAsGuid();
                    break;

                case MemberKey.PlayerName:
                    PlayerName = reader.ReadValueAsString(150);
                    break;

                case MemberKey.IsPlayerNameChangeEnabled:
                    IsPlayerNameChangeEnabled = reader.ReadValueAsBoolean();
                    break;
                    
                case MemberKey.PlayerLevel:
                    PlayerLevel = reader.ReadValueAsInt32();
                    break;

                // Unknown keys are ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the authorization token.
        /// </summary>
        public byte[] AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the proof key.
        /// </summary>
        public byte[] ProofKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public AuthorizationErrorCode ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        public Guid UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the player name if it already exists;
        /// otherwise <c>null</c>.
        /// </summary>
        public string PlayerName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets if the player name can be changed.
        /// </summary>
        public bool IsPlayerNameChangeEnabled
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets the player's level.
        /// </summary>
        public int PlayerLevel
        {
            get;
            set;
        }
        #endregion
    }
}
