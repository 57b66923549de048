using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
	/// <summary>
	/// Represents the header section of a response for the Match Solitaire protocol.
	/// </summary>
	public sealed class ResponseHeader : MessageHeader
	{
		private static class MemberKey
		{
			public const int ErrorCode = 1;
		}

		internal ResponseHeader()
		{
		}

		/// <summary>
		/// Gets the network error code for the request.
		/// </summary>
		public ResponseErrorCode ErrorCode { get; internal set; }

		/// <inheritdoc />
		protected override void WriteMembers(IObjectWriter writer)
		{
			// None is omitted on the wire. A new header that reads no ErrorCode member keeps the
			// enum's default value.
			if (ErrorCode != ResponseErrorCode.None)
			{
				writer.WriteMember(MemberKey.ErrorCode, (int)ErrorCode);
			}
		}

		/// <inheritdoc />
		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					// The cast keeps integers that match no ResponseErrorCode member as they are.
					ErrorCode = (ResponseErrorCode)reader.ReadValueAsInt32();
					break;
			}
		}
	}
}
