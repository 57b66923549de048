using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
	/// <summary>
	/// Represents the header section of a request for the Match Solitaire protocol.
	/// </summary>
	public sealed class RequestHeader : MessageHeader
	{
		private static class MemberKey
		{
			public const int ProtocolVersion = 1;
			public const int Authorization = 2;
		}

		internal RequestHeader()
		{
		}

		/// <summary>
		/// Gets the version of the Match Solitaire protocol that the
		/// request was formatted for.
		/// </summary>
		public int ProtocolVersion { get; internal set; }

		/// <summary>
		/// Gets the authorization credentials for the request.
		/// </summary>
		public Authorization Authorization { get; internal set; }

		/// <inheritdoc />
		protected override void WriteMembers(IObjectWriter writer)
		{
			// 0 is not written. A new header that reads no such member keeps 0, so 0 still
			// round-trips.
			if (ProtocolVersion != 0)
			{
				writer.WriteMember(MemberKey.ProtocolVersion, ProtocolVersion);
			}
			// Null is omitted. Reading leaves Authorization unset when the member is absent or its
			// bytes are null.
			if (Authorization != null)
			{
				writer.WriteMember(MemberKey.Authorization, Authorization.GetBytes());
			}
		}

		/// <inheritdoc />
		protected override void ReadMember(IObjectReader reader)
		{
			// Member keys not listed here are ignored.
			switch (reader.MemberKey)
			{
				case MemberKey.ProtocolVersion:
					ProtocolVersion = reader.ReadValueAsInt32();
					break;
				case MemberKey.Authorization:
					byte[] authorizationBytes = reader.ReadValueAsBytes(16384);
					if (authorizationBytes != null)
					{
						Authorization = new Authorization(authorizationBytes);
					}
					break;
			}
		}
	}
}
