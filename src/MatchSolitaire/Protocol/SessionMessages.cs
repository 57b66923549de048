/*
 * Defines session message bodies that each write their public fields as numbered members through
 * an IObjectWriter and read them back one member at a time in ReadMember, which is keyed by
 * reader.MemberKey. InitializeMembers sets each field to the value a reader should see when its
 * member is missing. The writers therefore leave out optional members (null, zero or unflagged),
 * and on the receiving side those fields keep their initial values. Keys that no case matches
 * assign nothing. HistogramEncoding is a separate codec that turns an integer list into
 * variable-length bytes and back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
	/// <summary>
	/// Response carrying an error code, a promo code, its nonce, the coin reward and an optional
	/// list of PromoInfo records, which is written as a nested array of objects.
	/// </summary>
	public sealed class PromoResponseMessage : MessageBody
	{
		/// <summary>
		/// The error code from the promo message (if any).
		/// </summary>
		public int ErrorCode;
		
		/// <summary>
		/// The promo code
		/// </summary>
		public UInt64 PromoCode;

		/// <summary>
		/// The Nonce used to sign the promo message
		/// </summary>
		public UInt64 Nonce;

		/// <summary>
		/// The amount of coins the user received upon activating a promo code.
		/// </summary>
		public Int32 CoinReward;

		/// <summary>
		/// The list of promo codes
		/// </summary>
		public PromoInfo[] PromoInfos;

		/// <summary>
		/// Runs before members are read. A field whose key never arrives keeps the value set here.
		/// </summary>
		protected override void InitializeMembers()
		{
			base.InitializeMembers();

			ErrorCode = 0;
			PromoCode = 0;
			Nonce = 0;
			CoinReward = 0;
			// Null means the member was not sent. ReadMember builds an array whenever the key is
			// present, so an empty list on the wire reads back as an empty array, not null.
			PromoInfos = null;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
			writer.WriteMember(MemberKey.PromoCode, PromoCode);
			writer.WriteMember(MemberKey.Nonce, Nonce);
			writer.WriteMember(MemberKey.CoinReward, CoinReward);

			// When PromoInfos is null the member is not written at all. An empty array is still
			// written as an array member with no elements.
			if (PromoInfos != null)
			{
				// Member start, array start, one object per element, array end, member end:
				// ReadMember walks this same nesting, so the order must stay matched on both
				// sides.
				writer.WriteStartMember(MemberKey.PromoInfos);
				writer.WriteStartArray();
				foreach (PromoInfo promoInfo in PromoInfos)
					PromoInfoReaderWriter.WritePromoInfo(writer, promoInfo);
				writer.WriteEndArray();
				writer.WriteEndMember();
			}
		}

		/// <summary>
		/// Called once per incoming member. The field to fill is chosen by the current MemberKey,
		/// so members may arrive in any order.
		/// </summary>
		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					ErrorCode = reader.ReadValueAsInt32();
					break;
				case MemberKey.PromoCode:
					PromoCode = reader.ReadValueAsUInt64();
					break;
				case MemberKey.Nonce:
					Nonce = reader.ReadValueAsUInt64();
					break;
				case MemberKey.CoinReward:
					CoinReward = reader.ReadValueAsInt32();
					break;
				case MemberKey.PromoInfos:
					{
						// A growable list is used because the element count is not known until the
						// array ends.
						List<PromoInfo> promoInfoList = new List<PromoInfo>();
						// If ReadStartArray returns false, no elements are read and ReadEndArray
						// is skipped. PromoInfos then becomes an empty array.
						if (reader.ReadStartArray())
						{
							while (reader.MoveToNextArrayValue())
							{
								PromoInfo promoInfo = PromoInfoReaderWriter.ReadPromoInfo(reader);
								promoInfoList.Add(promoInfo);
							}
							reader.ReadEndArray();
						}
						// If the key appears twice, this replaces the earlier array instead of
						// appending to it.
						PromoInfos = promoInfoList.ToArray();
					}
					break;
			}
		}

		/// <summary>
		/// Wire numbers for the top-level members. The nested PromoInfo objects use their own key
		/// set, so PromoCode is 2 here and 1 inside an element without clashing.
		/// </summary>
		static class MemberKey
		{
			public const int ErrorCode = 1;
			public const int PromoCode = 2;
			public const int Nonce = 3;
			public const int CoinReward = 4;
			public const int PromoInfos = 5;
		}

		/// <summary>
		/// Writes and reads one PromoInfo as a nested object, using the key set declared at the end
		/// of this class.
		/// </summary>
		static class PromoInfoReaderWriter
		{
			internal static void WritePromoInfo(IObjectWriter writer, PromoInfo promoInfo)
			{
				writer.WriteStartObject();
				writer.WriteMember(MemberKey.PromoCode, promoInfo.PromoCode);
				writer.WriteMember(MemberKey.Coins, promoInfo.Coins);
				writer.WriteMember(MemberKey.Created, promoInfo.Created);
				// Claimed is written only when it has a value. A reader then leaves it null, so
				// IsComplete stays false after the round trip.
				if (promoInfo.Claimed.HasValue)
				{
					writer.WriteMember(MemberKey.Claimed, promoInfo.Claimed.Value);
				}

				writer.WriteEndObject();
			}

			internal static PromoInfo ReadPromoInfo(IObjectReader reader)
			{
				// Starts from the struct default. Any member that is missing stays at that
				// default, for example Created at DateTime.MinValue and Claimed at null.
				PromoInfo promoInfo = new PromoInfo();

				if (reader.ReadStartObject())
				{
					// Each key goes through the if/else chain. A key that matches none of the four
					// branches assigns nothing.
					while (reader.ReadNextMemberKey())
					{
						if (reader.MemberKey == MemberKey.PromoCode)
						{
							promoInfo.PromoCode = reader.ReadValueAsUInt64();
						}
						else if (reader.MemberKey == MemberKey.Coins)
						{
							promoInfo.Coins = reader.ReadValueAsInt32();
						}
						else if (reader.MemberKey == MemberKey.Created)
						{
							promoInfo.Created = reader.ReadValueAsDateTime();
						}
						else if (reader.MemberKey == MemberKey.Claimed)
						{
							promoInfo.Claimed = reader.ReadValueAsDateTime();
						}
					}

					// Called only when ReadStartObject succeeded. This mirrors the array handling
					// in ReadMember.
					reader.ReadEndObject();
				}

				return promoInfo;
			}

			/// <summary>
			/// Keys inside each PromoInfo object. They are separate from the outer MemberKey class
			/// of the message.
			/// </summary>
			static class MemberKey
			{
				public const int PromoCode = 1;
				public const int Coins = 2;
				public const int Created = 3;
				public const int Claimed = 4;
			}
		}
	}

	/// <summary>
	/// Value type: storing or passing a PromoInfo copies its fields, so a changed copy does not
	/// change the array element.
	/// </summary>
	public struct PromoInfo
	{
		/// <summary>
		/// The promo code
		/// </summary>
		public UInt64 PromoCode;

		/// <summary>
		/// The amount of coins obtained through the promo code.
		/// </summary>
		public Int32 Coins;

		/// <summary>
		/// The date the promo code was created
		/// </summary>
		public DateTime Created;

		/// <summary>
		/// The date the promo code was "claimed"
		/// </summary>
		public DateTime? Claimed;

		/// <summary>
		/// Gets the state of the completion of the promo code.
		/// </summary>
		public bool IsComplete
		{
			// True exactly when Claimed holds a date. The value of the date plays no part.
			get { return Claimed != null; }
		}
	}
	
	/// <summary>
	/// Response with an error code, an invitation code and a coin reward. All three members are
	/// always written, even when zero.
	/// </summary>
	public sealed class InvitationResponseMessage : MessageBody
	{
		/// <summary>
		/// The error code from the invitation message (if any).
		/// </summary>
		public int ErrorCode;
		
		/// <summary>
		/// The invitation code
		/// </summary>
		public ulong InvitationCode;

		/// <summary>
		/// The amount of coins the user received upon activating an invitation code.
		/// </summary>
		public Int32 CoinReward;

		protected override void InitializeMembers()
		{
			base.InitializeMembers();

			ErrorCode = 0;
			InvitationCode = 0;
			CoinReward = 0;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
			writer.WriteMember(MemberKey.InvitationCode, InvitationCode);
			writer.WriteMember(MemberKey.CoinReward, CoinReward);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
				ErrorCode = reader.ReadValueAsInt32();
					break;
				case MemberKey.InvitationCode:
				InvitationCode = reader.ReadValueAsUInt64();
					break;
				case MemberKey.CoinReward:
					CoinReward = reader.ReadValueAsInt32();
					break;
			}
		}

		static class MemberKey
		{
			public const int ErrorCode = 1;
			public const int InvitationCode = 2;
			public const int CoinReward = 3;
		}
	}
	
	/// <summary>
	/// Request naming an event and a team with a ticket count. Only the flags member is optional.
	/// </summary>
	public sealed class EventRequestMessage : MessageBody
	{
		public EventRequestFlags RequestFlags;
		public Int32 EventId;
		public Int32 TeamId;
		public int TicketCount;

		protected override void InitializeMembers()
		{
			base.InitializeMembers();

			RequestFlags = EventRequestFlags.None;
			EventId = 0;
			TeamId = 0;
			TicketCount = 0;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			// A None flags value is not sent. The reader keeps None from InitializeMembers, so the
			// value still round-trips.
			if(RequestFlags != EventRequestFlags.None)
				writer.WriteMember(MemberKey.RequestFlags, (int)RequestFlags);
			writer.WriteMember(MemberKey.EventId, EventId);
			writer.WriteMember(MemberKey.TeamId, TeamId);
			writer.WriteMember(MemberKey.TicketCount, TicketCount);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.RequestFlags:
					// The int is cast straight to the enum, so the reader accepts combinations and
					// values that have no name.
					RequestFlags = (EventRequestFlags) reader.ReadValueAsInt32();
					break;
				case MemberKey.EventId:
					EventId = reader.ReadValueAsInt32();
					break;
				case MemberKey.TeamId:
					TeamId = reader.ReadValueAsInt32();
					break;
				case MemberKey.TicketCount:
					TicketCount = reader.ReadValueAsInt32();
					break;
			}
		}

		static class MemberKey
		{
			public const int RequestFlags = 1;
			public const int EventId = 2;
			public const int TeamId = 3;
			public const int TicketCount = 4;
		}
	}

	/// <summary>
	/// Stats request with flags, a level and optional raw histogram bytes. Unlike
	/// EventRequestMessage, the flags are always written, even when None.
	/// </summary>
	public sealed class StatsRequestMessage : MessageBody
	{
		public StatsRequestFlags RequestFlags;
		public int JourneyLevel;
		public byte[] HistogramData;

		protected override void InitializeMembers()
		{
			base.InitializeMembers();

			RequestFlags = StatsRequestFlags.None;
			JourneyLevel = 0;
			HistogramData = null;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.RequestFlags, (int)RequestFlags);
			writer.WriteMember(MemberKey.JourneyLevel, JourneyLevel);
			
			if (HistogramData != null)
				writer.WriteMember(MemberKey.HistogramData, HistogramData);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.RequestFlags:
					RequestFlags = (StatsRequestFlags)reader.ReadValueAsInt32();
					break;
				case MemberKey.JourneyLevel:
					JourneyLevel = reader.ReadValueAsInt32();
					break;
				case MemberKey.HistogramData:
					// Called with 8192, the same figure StatsResponseMessage passes when it reads
					// its histogram.
					HistogramData = reader.ReadValueAsBytes(8192);
					break;
			}
		}

		/// <summary>
		/// Key numbers do not follow field or write order: JourneyLevel is 1 and RequestFlags is 2,
		/// while WriteMembers sends RequestFlags first. Both ends must keep these numbers the same.
		/// </summary>
		static class MemberKey
		{
			public const int JourneyLevel = 1;
			public const int RequestFlags = 2;
			public const int HistogramData = 3;
		}
	}

	/// <summary>
	/// Event response with a success flag, a reward, an optional team id, optional token bytes and
	/// a ticket count.
	/// </summary>
	public sealed class EventResponseMessage : MessageBody
	{
		public bool Success;
		public int CoinReward;
		public int TeamId;
		public byte[] RefreshTokenBytes;
		public int TicketCount;

		protected override void InitializeMembers()
		{
			base.InitializeMembers();

			Success = false;
			CoinReward = 0;
			TeamId = 0;
			RefreshTokenBytes = null;
			TicketCount = 0;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.Success, Success);
			writer.WriteMember(MemberKey.CoinReward, CoinReward);
			// A TeamId of 0 is not sent. The reader keeps the initial 0, so zero and absent cannot
			// be told apart.
			if(TeamId != 0)
				writer.WriteMember(MemberKey.TeamId, TeamId);
			if (RefreshTokenBytes != null)
				writer.WriteMember(MemberKey.RefreshTokenBytes, RefreshTokenBytes);
			writer.WriteMember(MemberKey.TicketCount, TicketCount);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.Success:
					Success = reader.ReadValueAsBoolean();
					break;
				case MemberKey.CoinReward:
					CoinReward = reader.ReadValueAsInt32();
					break;
				case MemberKey.TeamId:
					TeamId = reader.ReadValueAsInt32();
					break;
				case MemberKey.RefreshTokenBytes:
					// The token bytes are read with 16384, twice the figure used for the histogram
					// members.
					RefreshTokenBytes = reader.ReadValueAsBytes(16384);
					break;
				case MemberKey.TicketCount:
					TicketCount = reader.ReadValueAsInt32();
					break;
			}
		}

		static class MemberKey
		{
			public const int Success = 1;
			public const int CoinReward = 2;
			public const int TeamId = 3;
			public const int RefreshTokenBytes = 4;
			public const int TicketCount = 5;
		}
	}

	/// <summary>
	/// Stats response with rank, percentile figure, optional neighbouring level ids and optional
	/// histogram bytes.
	/// </summary>
	public sealed class StatsResponseMessage : MessageBody
	{
		public int Rank;
		public int TopPercent;
		public byte[] HistogramData;
		public int NextLevelId;
		public int PreviousLevelId;

		protected override void InitializeMembers()
		{
			base.InitializeMembers();

			Rank = 0;
			TopPercent = 0;
			HistogramData = null;
			NextLevelId = 0;
			PreviousLevelId = 0;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.Rank, Rank);
			writer.WriteMember(MemberKey.TopPercent, TopPercent);
			// Zero level ids are not sent. A reader sees 0 either way.
			if(NextLevelId != 0)
				writer.WriteMember(MemberKey.NextLevelId, NextLevelId);
			if(PreviousLevelId != 0)
				writer.WriteMember(MemberKey.PreviousLevelId, PreviousLevelId);
			if (HistogramData != null)
				writer.WriteMember(MemberKey.HistogramData, HistogramData);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.Rank:
					Rank = reader.ReadValueAsInt32();
					break;
				case MemberKey.TopPercent:
					TopPercent = reader.ReadValueAsInt32();
					break;
				case MemberKey.NextLevelId:
					NextLevelId = reader.ReadValueAsInt32();
					break;
				case MemberKey.PreviousLevelId:
					PreviousLevelId = reader.ReadValueAsInt32();
					break;
				case MemberKey.HistogramData:
					HistogramData = reader.ReadValueAsBytes(8192);
					break;
			}
		}

		static class MemberKey
		{
			public const int Rank = 1;
			public const int TopPercent = 2;
			public const int HistogramData = 3;
			public const int NextLevelId = 4;
			public const int PreviousLevelId = 5;
		}
	}

	/// <summary>
	/// Encodes a count followed by that many integers, each in one to five bytes. In every byte but
	/// the last, bit 0x80 marks that more bytes follow, and bit 0x40 of the first byte marks a
	/// negative value.
	/// </summary>
	internal static class HistogramEncoding
	{
		/// <summary>
		/// Serializes a sequence of integers into an array of bytes, prefixed by the number of values.
		/// </summary>
		public static byte[] Encode(List<int> histogramData)
		{
			// Example: [5, -1] gives 0x02 for the count, then 0x05, then 0x40 (since ~(-1) is 0,
			// with the sign flag set), so the result is {0x02, 0x05, 0x40}.
			using (MemoryStream ms = new MemoryStream())
			{
				WritePackedInt(ms, histogramData.Count);

				foreach (int data in histogramData)
				{
					WritePackedInt(ms, data);
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Reverses Encode. Truncated input, or a count that is negative or larger than the
		/// remaining bytes, throws InvalidOperationException.
		/// </summary>
		public static int [] Decode(byte [] encoded)
		{
			using (MemoryStream ms = new MemoryStream(encoded))
			{
				Int32 length = ReadPackedInt(ms);
				// Every value takes at least one byte, so the count cannot exceed the bytes left.
				if (length < 0 || length > ms.Length - ms.Position)
					throw new InvalidOperationException();
				// The capacity comes from the length that has just been checked, so it can never
				// exceed the size of the input.
				var histogramData = new List<Int32>(length);
				for (int i = 0; i < length; i++)
				{
					Int32 value = ReadPackedInt(ms);
					histogramData.Add(value);
				}
				// Any bytes left after the counted values are ignored.
				return histogramData.ToArray();
			}
		}

		/// <summary>
		/// Writes an integer as a variable-length byte sequence. Supports negative numbers by 
		/// storing the negation flag in the first byte of the sequence and writing the complemented value.
		/// </summary>
		static void WritePackedInt(Stream stream, Int32 value)
		{
			// The first byte carries six value bits plus the 0x40 sign flag. Each later byte
			// carries seven bits, and 0x80 marks continuation.
			byte signFlag = 0;

			// Negative numbers are stored as their complement together with the sign flag.
			if (value < 0)
			{
				signFlag = 0x40;
				// The complement maps -1 to 0 and int.MinValue to int.MaxValue. This avoids the
				// overflow that negating int.MinValue would cause, and keeps every stored value
				// non-negative.
				value = ~value;
			}

			// Represent numbers in the range of 0x00..0x3F in one byte so that
			// NUL ('\0') and the negation flag will be handled correctly by the
			// encoder.
			if (value <= 0x3F)
				stream.WriteByte((byte)((UInt32)value | signFlag));
			else if (value <= 0x001FFF)
			{
				// Two bytes hold 6+7 = 13 bits, up to 0x1FFF. Example: 300 (0x12C) gives 0x80|2 =
				// 0x82, then 0x2C. Decoding computes (2 << 7) | 0x2C = 300.
				stream.WriteByte((byte)(0x80 | ((UInt32)value >> 7) | signFlag));
				stream.WriteByte((byte)((UInt32)value & 0x7f));
			}
			else if (value <= 0x000fffff)
			{
				// Three bytes hold 6+7+7 = 20 bits. 0xFFFFF >> 14 is 0x3F, so the leading payload
				// never reaches the 0x40 flag bit.
				stream.WriteByte((byte)(0x80 | ((UInt32)value >> 14) | signFlag));
				stream.WriteByte((byte)(0x80 | (((UInt32)value >> 7) & 0x7f)));
				stream.WriteByte((byte)((UInt32)value & 0x7f));
			}
			else if (value <= 0x07ffffff)
			{
				// Four bytes hold 27 bits, up to 0x7FFFFFF. The top six bits go in the first byte.
				stream.WriteByte((byte)(0x80 | ((UInt32)value >> 21) | signFlag));
				stream.WriteByte((byte)(0x80 | (((UInt32)value >> 14) & 0x7f)));
				stream.WriteByte((byte)(0x80 | (((UInt32)value >> 7) & 0x7f)));
				stream.WriteByte((byte)((UInt32)value & 0x7f));
			}
			else
			{
				// The complement step leaves value at or below 0x7FFFFFFF, so value >> 28 is at
				// most 7. That fits in the first byte below the flag bit.
				stream.WriteByte((byte)(0x80 | ((UInt32)value >> 28) | signFlag));
				stream.WriteByte((byte)(0x80 | (((UInt32)value >> 21) & 0x7f)));
				stream.WriteByte((byte)(0x80 | (((UInt32)value >> 14) & 0x7f)));
				stream.WriteByte((byte)(0x80 | (((UInt32)value >> 7) & 0x7f)));
				stream.WriteByte((byte)((UInt32)value & 0x7f));
			}
		}


		/// <summary>
		/// Reads a byte sequence generated by the method WritePackedInt into an integer value.
		/// </summary>
		static Int32 ReadPackedInt(Stream stream)
		{
			// ReadByte returns -1 at the end of the stream, so a truncated sequence throws instead
			// of decoding a partial value.
			var valueChar = stream.ReadByte();
			if (valueChar == -1)
				throw new InvalidOperationException();
			var valueByte = (byte)valueChar;
			// The sign is taken only from the first byte. Later bytes use all seven low bits for
			// the value.
			var valueIsNegative = (valueByte & 0x40) != 0;

			// Starts with the six value bits of the first byte. Each continuation shifts the value
			// left by seven and adds the next seven bits, until a byte without 0x80 ends the
			// value.
			var value = (Int32)(valueByte & 0x3f);
			while ((valueByte & 0x80) != 0)
			{
				valueChar = stream.ReadByte();
				if (valueChar == -1)
					throw new InvalidOperationException();
				valueByte = (byte)valueChar;

				value = (value << 7) | (valueByte & 0x7f);
			}

			// Undoes the complement applied by WritePackedInt. Example: a single byte 0x40 gives
			// 0, and ~0 is -1.
			if (valueIsNegative)
				value = ~value;

			return value;
		}
	}
	/// <summary>
	/// Progress sync request. It always sends the journey, level, daily and streak figures, and
	/// sends the nullable Completed fields and DeviceId only when set. Two further blocks are sent
	/// only when their flags are present in RequestFlags.
	/// </summary>
	public sealed class SyncProgressRequestMessage : MessageBody
	{
		public SyncProgressRequestMessage() : base() { }

		public int JourneyLevelIndex;
		public int JourneyPerfectGamesCount;
		public int JourneyWorldRecordsCount;
		public int Level1Index;
		public int Level2Index;
		public int Level3Index;
		public int Level4Index;
		public int Level5Index;
		public int Level6Index;
		public int Level7Index;
		public int DailyPeriod;
		public int DailyLevel;
		public int DailyCount;
		public int StreakPeriod;
		public int StreakCount;
		public float StreakScore;
		public float StreakRating;
		/// <summary>
		/// Nullable so that "not sent" differs from a real 0. Each of these is written only when
		/// HasValue is true.
		/// </summary>
		public int? CompletedLevelIndex;
		public int? CompletedPowerups;
		public int? CompletedHints;
		public int? CompletedAutoplays;
		public string CompletedSolutionId;
		public int? CompletedSolutionMoveCount;
		public byte[] CompletedSolutionBytes;
		public int? CompletedMoveCount;
		public byte[] DeviceId;
		public ulong SyncVersion;
		public int CoinCount;
		public int HintCount;
		public int SinkCount;
		public int WildCount;
		public int CollectCount;
		public SyncProgressRequestFlags RequestFlags;
		/// <summary>
		/// Internal event fields. They are written only when RequestFlags includes
		/// UpdateEventStatistics.
		/// </summary>
		internal int EventTeamId;
		internal int EventPointsAdded;
		/// <summary>
		/// The device counts start at -1, not 0. If the SyncDeviceStatistics block is absent, a
		/// reader sees -1 for them and 0 for SyncVersion.
		/// </summary>
		protected override void InitializeMembers()
		{
			RequestFlags = SyncProgressRequestFlags.None;
			JourneyLevelIndex = 0;
			JourneyPerfectGamesCount = 0;
			JourneyWorldRecordsCount = 0;
			Level1Index = 0;
			Level2Index = 0;
			Level3Index = 0;
			Level4Index = 0;
			Level5Index = 0;
			Level6Index = 0;
			Level7Index = 0;
			DailyPeriod = 0;
			DailyLevel = 0;
			DailyCount = 0;
			StreakPeriod = 0;
			StreakCount = 0;
			StreakScore = 0.0f;
			StreakRating = 0.0f;
			CompletedLevelIndex = null;
			CompletedPowerups = null;
			CompletedHints = null;
			CompletedAutoplays = null;
			CompletedSolutionId = null;
			CompletedSolutionMoveCount = null;
			CompletedSolutionBytes = null;
			CompletedMoveCount = null;
			DeviceId = null;
			SyncVersion = 0;
			CoinCount = -1;
			HintCount = -1;
			SinkCount = -1;
			WildCount = -1;
			CollectCount = -1;
			EventTeamId = 0;
			EventPointsAdded = 0;
		}
		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.RequestFlags, (int)RequestFlags);
			writer.WriteMember(MemberKey.JourneyLevelIndex, JourneyLevelIndex);
			writer.WriteMember(MemberKey.JourneyPerfectGamesCount, JourneyPerfectGamesCount);
			writer.WriteMember(MemberKey.JourneyWorldRecordsCount, JourneyWorldRecordsCount);
			writer.WriteMember(MemberKey.Level1Index, Level1Index);
			writer.WriteMember(MemberKey.Level2Index, Level2Index);
			writer.WriteMember(MemberKey.Level3Index, Level3Index);
			writer.WriteMember(MemberKey.Level4Index, Level4Index);
			writer.WriteMember(MemberKey.Level5Index, Level5Index);
			writer.WriteMember(MemberKey.Level6Index, Level6Index);
			writer.WriteMember(MemberKey.Level7Index, Level7Index);
			writer.WriteMember(MemberKey.DailyPeriod, DailyPeriod);
			writer.WriteMember(MemberKey.DailyLevel, DailyLevel);
			writer.WriteMember(MemberKey.DailyCount, DailyCount);
			writer.WriteMember(MemberKey.StreakPeriod, StreakPeriod);
			writer.WriteMember(MemberKey.StreakCount, StreakCount);
			writer.WriteMember(MemberKey.StreakScore, StreakScore);
			writer.WriteMember(MemberKey.StreakRating, StreakRating);
			
			if (CompletedLevelIndex.HasValue)
				writer.WriteMember(MemberKey.CompletedLevelIndex, CompletedLevelIndex.Value);
			
			if (CompletedPowerups.HasValue)
				writer.WriteMember(MemberKey.CompletedPowerups, CompletedPowerups.Value);
			
			if (CompletedHints.HasValue)
				writer.WriteMember(MemberKey.CompletedHints, CompletedHints.Value);
			
			if (CompletedAutoplays.HasValue)
				writer.WriteMember(MemberKey.CompletedAutoplays, CompletedAutoplays.Value);
			
			// An empty id is skipped as well as a null one, so an empty string reads back as null.
			if (!string.IsNullOrEmpty (CompletedSolutionId))
				writer.WriteMember(MemberKey.CompletedSolutionId, CompletedSolutionId);
			
			if (CompletedSolutionMoveCount.HasValue)
				writer.WriteMember(MemberKey.CompletedSolutionMoveCount, CompletedSolutionMoveCount.Value);
			
			if (CompletedSolutionBytes != null)
				writer.WriteMember(MemberKey.CompletedSolutionBytes, CompletedSolutionBytes);
			
			if (CompletedMoveCount.HasValue)
				writer.WriteMember(MemberKey.CompletedMoveCount, CompletedMoveCount.Value);
			
			if (DeviceId != null)
				writer.WriteMember(MemberKey.DeviceId, DeviceId);

			// The device statistics block is sent only when the SyncDeviceStatistics bit is set.
			// Other flag bits have no effect on it.
			if ((RequestFlags & SyncProgressRequestFlags.SyncDeviceStatistics) == SyncProgressRequestFlags.SyncDeviceStatistics)
			{
				writer.WriteMember(MemberKey.SyncVersion, SyncVersion);
				writer.WriteMember(MemberKey.CoinCount, CoinCount);
				writer.WriteMember(MemberKey.HintCount, HintCount);
				writer.WriteMember(MemberKey.SinkCount, SinkCount);
				writer.WriteMember(MemberKey.WildCount, WildCount);
				writer.WriteMember(MemberKey.CollectCount, CollectCount);
			}

			// The event block follows the same rule, using the UpdateEventStatistics bit.
			if ((RequestFlags & SyncProgressRequestFlags.UpdateEventStatistics) == SyncProgressRequestFlags.UpdateEventStatistics)
			{
				writer.WriteMember(MemberKey.EventTeamId, EventTeamId);
				writer.WriteMember(MemberKey.EventPointsAdded, EventPointsAdded);
			}
		}
		/// <summary>
		/// Reading does not check RequestFlags. Any member present is assigned, whether or not its
		/// flag was set.
		/// </summary>
		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.RequestFlags:
					RequestFlags = (SyncProgressRequestFlags)reader.ReadValueAsInt32();
					break;
				case MemberKey.JourneyLevelIndex:
					JourneyLevelIndex = reader.ReadValueAsInt32();
					break;
				case MemberKey.JourneyPerfectGamesCount:
					JourneyPerfectGamesCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.JourneyWorldRecordsCount:
					JourneyWorldRecordsCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level1Index:
					Level1Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level2Index:
					Level2Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level3Index:
					Level3Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level4Index:
					Level4Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level5Index:
					Level5Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level6Index:
					Level6Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.Level7Index:
					Level7Index = reader.ReadValueAsInt32();
					break;
				case MemberKey.DailyPeriod:
					DailyPeriod = reader.ReadValueAsInt32();
					break;
				case MemberKey.DailyLevel:
					DailyLevel = reader.ReadValueAsInt32();
					break;
				case MemberKey.DailyCount:
					DailyCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.StreakPeriod:
					StreakPeriod = reader.ReadValueAsInt32();
					break;
				case MemberKey.StreakCount:
					StreakCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.StreakScore:
					StreakScore = reader.ReadValueAsSingle();
					break;
				case MemberKey.StreakRating:
					StreakRating = reader.ReadValueAsSingle();
					break;
				case MemberKey.CompletedLevelIndex:
					CompletedLevelIndex = reader.ReadValueAsInt32();
					break;
				case MemberKey.CompletedPowerups:
					CompletedPowerups = reader.ReadValueAsInt32();
					break;
				case MemberKey.CompletedHints:
					CompletedHints = reader.ReadValueAsInt32();
					break;
				case MemberKey.CompletedAutoplays:
					CompletedAutoplays = reader.ReadValueAsInt32();
					break;
				case MemberKey.CompletedSolutionId:
					// The id is read with 32, the completed solution bytes with 8192 and DeviceId
					// with 16.
					CompletedSolutionId = reader.ReadValueAsString(32);
					break;
				case MemberKey.CompletedSolutionMoveCount:
					CompletedSolutionMoveCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.CompletedSolutionBytes:
					CompletedSolutionBytes = reader.ReadValueAsBytes(8192);
					break;
				case MemberKey.CompletedMoveCount:
					CompletedMoveCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.DeviceId:
					DeviceId = reader.ReadValueAsBytes(16);
					break;
				case MemberKey.SyncVersion:
					SyncVersion = reader.ReadValueAsUInt64();
					break;
				case MemberKey.CoinCount:
					CoinCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.HintCount:
					HintCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.SinkCount:
					SinkCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.WildCount:
					WildCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.CollectCount:
					CollectCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventTeamId:
					EventTeamId = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventPointsAdded:
					EventPointsAdded = reader.ReadValueAsInt32();
					break;
			}
		}

		/// <summary>
		/// Wire numbers run from 1 to 36, and 34 is not assigned. The numbers are unrelated to
		/// write order, so new members need unused numbers agreed by both ends.
		/// </summary>
		static class MemberKey
		{
			public const int JourneyLevelIndex = 1;
			public const int Level1Index = 2;
			public const int Level2Index = 3;
			public const int Level3Index = 4;
			public const int Level4Index = 5;
			public const int Level5Index = 6;
			public const int Level6Index = 7;
			public const int Level7Index = 8;
			public const int CompletedLevelIndex = 9;
			public const int CompletedPowerups = 10;
			public const int CompletedHints = 11;
			public const int CompletedAutoplays = 12;
			public const int CompletedSolutionId = 13;
			public const int CompletedSolutionMoveCount = 14;
			public const int CompletedSolutionBytes = 15;
			public const int CompletedMoveCount = 16;
			public const int DailyPeriod = 17;
			public const int DailyLevel = 18;
			public const int DailyCount = 19;
			public const int StreakPeriod = 20;
			public const int StreakCount = 21;
			public const int StreakScore = 22;
			public const int StreakRating = 23;
			public const int DeviceId = 24;
			public const int CoinCount = 25;
			public const int HintCount = 26;
			public const int SinkCount = 27;
			public const int WildCount = 28;
			public const int CollectCount = 29;
			public const int SyncVersion = 30;
			public const int RequestFlags = 31;
			public const int JourneyPerfectGamesCount = 32;
			public const int JourneyWorldRecordsCount = 33;
			public const int EventTeamId = 35;
			public const int EventPointsAdded = 36;
		}
	}
}
