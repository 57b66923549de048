/*
 * Carries an invitation request as keyed members for the messaging serializer. Flags decide which
 * members go on the wire, and the invitation code is tied to one flag. Reading dispatches on each
 * member key, so writer and reader must agree on the MemberKey numbers.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
    public sealed class InvitationRequestMessage : MessageBody
    {
        /// <summary>
        /// Specifies the flags of request messages.
        /// </summary>
        public InvitationRequestFlags RequestFlags;

        /// <summary>
        /// Specifies the invitation_code of the claimed invitation code.
        /// </summary>
        public ulong InvitationCode;
        /// <summary>
        /// Resets to the "no flags, no code" state, which is also what a sender's empty body stands
        /// for.
        /// </summary>
        protected override void InitializeMembers()
        {
            base.InitializeMembers();
            RequestFlags = InvitationRequestFlags.None;
            InvitationCode = 0;
        }

        protected override void WriteMembers(IObjectWriter writer)
        {
            // With no flags set the body is written empty, so a reader keeps whatever RequestFlags
            // it held before.
            if (RequestFlags != InvitationRequestFlags.None)
            {
                writer.WriteMember(MemberKey.RequestFlags, (int)RequestFlags);
            }
            // The code is sent only when ClaimInvitationReward is set, so with flags None and code
            // 42 no code is written.
            if (RequestFlags.HasFlag(InvitationRequestFlags.ClaimInvitationReward))
            {
                writer.WriteMember(MemberKey.InvitationCode, InvitationCode);
            }
        }

        /// <summary>
        /// Keys not listed here are passed over without reading their value.
        /// </summary>
        protected override void ReadMember(IObjectReader reader)
        {
            switch (reader.MemberKey)
            {
                case MemberKey.RequestFlags:
                    RequestFlags = (InvitationRequestFlags)reader.ReadValueAsInt32();
                    break;
                case MemberKey.InvitationCode:
                    InvitationCode = reader.ReadValueAsUInt64();
                    break;
            }
        }

        #region Constructors and Destructors
        public InvitationRequestMessage()
        {
        }
        #endregion

        /// <summary>
        /// These numbers are the wire identifiers, so renumbering breaks compatibility with peers
        /// already using them.
        /// </summary>
        private static class MemberKey
        {
            public const int RequestFlags = 1;
            public const int InvitationCode = 2;
        }
    }
}
