/*
 * Carries a link request: flags, the source account's link code and a nonce, serialized as keyed
 * members. All three are written on every send, even when zero. On read, each key fills its own
 * field, so the member order on the wire does not matter.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
    public sealed class LinkRequestMessage : MessageBody
    {
        #region Fields

        ///<summary>
        /// Specifies additional request operations.
        ///</summary>
        public LinkRequestFlags RequestFlags;

        /// <summary>
        /// Specifies the link code of the source account.
        /// </summary>
        public ulong LinkCode;

        /// <summary>
        /// Specifies the nonce used to cipher/de-cipher request and response messages.
        /// </summary>
        public ulong Nonce;

        #endregion

        /// <summary>
        /// Puts the message back into the "no flags, zero code, zero nonce" state.
        /// </summary>
        protected override void InitializeMembers()
        {
            base.InitializeMembers();
            RequestFlags = LinkRequestFlags.None;
            LinkCode = 0;
            Nonce = 0;
        }

        protected override void WriteMembers(IObjectWriter writer)
        {
            // Unlike the invitation request, zero and None values are still written, so a reader
            // always receives all three keys from this writer.
            writer.WriteMember(MemberKey.RequestFlags, (int)RequestFlags);
            writer.WriteMember(MemberKey.LinkCode, LinkCode);
            writer.WriteMember(MemberKey.Nonce, Nonce);
        }

        /// <summary>
        /// Unknown member keys are ignored, so a sender can add members without breaking this
        /// reader.
        /// </summary>
        protected override void ReadMember(IObjectReader reader)
        {
            switch (reader.MemberKey)
            {
                case MemberKey.RequestFlags:
                    RequestFlags = (LinkRequestFlags)reader.ReadValueAsInt32();
                    break;
                case MemberKey.LinkCode:
                    LinkCode = reader.ReadValueAsUInt64();
                    break;
                case MemberKey.Nonce:
                    Nonce = reader.ReadValueAsUInt64();
                    break;
            }
        }

        #region Constructors and Destructors
        public LinkRequestMessage()
        {
        }
        #endregion

        /// <summary>
        /// Wire identifiers 1 to 3. Keys must stay in step with the peer's reader.
        /// </summary>
        private static class MemberKey
        {
            public const int RequestFlags = 1;
            public const int LinkCode = 2;
            public const int Nonce = 3;
        }
    }
}
