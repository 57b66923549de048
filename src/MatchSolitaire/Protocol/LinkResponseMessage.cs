/*
 * Carries the reply to a link request: an error code, the nonce, the account's link code and an
 * optional refresh token. The first three members are always written, and the token goes on the
 * wire only when present. The reader maps each key back to its field and caps the token size.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
    public sealed class LinkResponseMessage : MessageBody
    {
        #region Fields

        /// <summary>
        /// Specifies the error code.
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// Specifies the nonce used to cipher/de-cipher request and response
        /// messages.
        /// </summary>
        public ulong Nonce;

        /// <summary>
        /// Specifies the link code of the account.
        /// </summary>
        public ulong LinkCode;

        /// <summary>
        /// Specifies the refresh token used to get new access tokens.
        /// </summary>
        public byte[] RefreshTokenBytes;

        #endregion

        /// <summary>
        /// A null RefreshTokenBytes here means "no token", which the writer relies on to omit the
        /// member.
        /// </summary>
        protected override void InitializeMembers()
        {
            base.InitializeMembers();
            ErrorCode = 0;
            LinkCode = 0;
            Nonce = 0;
            RefreshTokenBytes = null;
        }

        protected override void WriteMembers(IObjectWriter writer)
        {
            writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
            // LinkCode travels under the key named PromoCode, value 2. The reader uses the same
            // key, so both sides stay consistent.
            writer.WriteMember(MemberKey.PromoCode, LinkCode);
            writer.WriteMember(MemberKey.Nonce, Nonce);
            // With no token only keys 1 to 3 are sent, and the reader's RefreshTokenBytes stays at
            // its prior value.
            if (RefreshTokenBytes != null)
            {
                writer.WriteMember(MemberKey.RefreshTokenBytes, RefreshTokenBytes);
            }
        }

        protected override void ReadMember(IObjectReader reader)
        {
            switch (reader.MemberKey)
            {
                case MemberKey.ErrorCode:
                    ErrorCode = reader.ReadValueAsInt32();
                    break;
                case MemberKey.PromoCode:
                    LinkCode = reader.ReadValueAsUInt64();
                    break;
                case MemberKey.Nonce:
                    Nonce = reader.ReadValueAsUInt64();
                    break;
                case MemberKey.RefreshTokenBytes:
                    // Reads at most 16384 bytes for the token.
                    RefreshTokenBytes = reader.ReadValueAsBytes(16384);
                    break;
             }
        }

        #region Constructors and Destructors
        public LinkResponseMessage()
        {
        }
        #endregion

        /// <summary>
        /// Key 2 is named PromoCode but carries LinkCode in both directions.
        /// </summary>
        private static class MemberKey
        {
            public const int ErrorCode = 1;
            public const int PromoCode = 2;
            public const int Nonce = 3;
            public const int RefreshTokenBytes = 4;
        }
    }
}
