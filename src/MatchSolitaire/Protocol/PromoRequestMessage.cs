/*
 * Carries a promo request (flags, promo code, nonce and a coin count) as keyed members. The writer
 * always emits all four keys. The reader fills each field by key and skips keys it does not know.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
    public sealed class PromoRequestMessage : MessageBody
    {
        #region Fields

        /// <summary>
        /// Coins is a signed 32-bit value on the wire, while the promo code and nonce are unsigned
        /// 64-bit values.
        /// </summary>
        public PromoRequestFlags RequestFlags;
        public ulong PromoCode;
        public ulong Nonce;
        public int Coins;

        #endregion

        /// <summary>
        /// Restores the "no flags, zero values" state before the message is filled or reused.
        /// </summary>
        protected override void InitializeMembers()
        {
            base.InitializeMembers();
            RequestFlags = PromoRequestFlags.None;
            PromoCode = 0;
            Nonce = 0;
            Coins = 0;
        }

        protected override void WriteMembers(IObjectWriter writer)
        {
            // All four members are written unconditionally, so a zero Coins value still goes on
            // the wire as key 4.
            writer.WriteMember(MemberKey.RequestFlags, (int)RequestFlags);
            writer.WriteMember(MemberKey.PromoCode, PromoCode);
            writer.WriteMember(MemberKey.Nonce, Nonce);
            writer.WriteMember(MemberKey.Coins, Coins);
        }

        /// <summary>
        /// Each value is read with the reader method that matches its written type. A mismatch here
        /// would misread the member.
        /// </summary>
        protected override void ReadMember(IObjectReader reader)
        {
            switch (reader.MemberKey)
            {
                case MemberKey.RequestFlags:
                    RequestFlags = (PromoRequestFlags)reader.ReadValueAsInt32();
                    break;
                case MemberKey.PromoCode:
                    PromoCode = reader.ReadValueAsUInt64();
                    break;
                case MemberKey.Nonce:
                    Nonce = reader.ReadValueAsUInt64();
                    break;
                case MemberKey.Coins:
                    Coins = reader.ReadValueAsInt32();
                    break;
            }
        }

        #region Constructors and Destructors
        public PromoRequestMessage()
        {
        }
        #endregion

        /// <summary>
        /// Keys 1 to 4. The numbers, not the member order, pair writer fields with reader fields.
        /// </summary>
        private static class MemberKey
        {
            public const int RequestFlags = 1;
            public const int PromoCode = 2;
            public const int Nonce = 3;
            public const int Coins = 4;
        }
    }
}
