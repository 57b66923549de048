/*
 * Carries the server's reply to a progress sync and moves it to and from the serialization stream.
 * InitializeMembers resets every field to a default. WriteMembers emits each value under an
 * integer key from MemberKey, and ReadMember assigns a field by matching that same key. Some
 * groups are written only under a condition: device statistics need a response flag, event data
 * needs a non-zero EventId, and the token, team and reward need a non-null or non-zero value. A
 * reader that does not receive a group keeps whatever defaults were in place before reading.
 */
using System;
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchSolitaire.Protocol
{
	/// <summary>
	/// Represents the response from the server for a progress sync message.
	/// </summary>
	/// <seealso cref="SyncProgressRequestMessage"/>
	public sealed class SyncProgressResponseMessage : MessageBody
	{
		public int ErrorCode;
		/// <summary>
		/// Besides describing the response, the IncludesDeviceStatistics bit decides whether
		/// WriteMembers emits SyncVersion and the five counts below.
		/// </summary>
		public SyncProgressResponseFlags ResponseFlags;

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
		/// Written only when ResponseFlags includes IncludesDeviceStatistics, so these can be
		/// absent from a received message.
		/// </summary>
		public ulong SyncVersion;
		public int CoinCount;
		public int HintCount;
		public int SinkCount;
		public int WildCount;
		public int CollectCount;

		/// <summary>
		/// Sent only when EventId is non-zero; an EventId of 0 means no event data is written at
		/// all.
		/// </summary>
		internal int EventId;
		internal EventStatus EventStatus;
		internal DateTime EventEndTime;
		internal DateTime EventNextStartTime;
		internal int EventValue;
		internal int EventTeam1Score;
		internal int EventTeam2Score;
		internal int EventTeam3Score;
		internal int EventTeam4Score;
		internal int EventUserTicketCount;
		internal int EventWinningTicketValue;

		/// <summary>
		/// Read with a 16384-byte limit passed to the reader, and written only when not null.
		/// </summary>
		internal byte[] RefreshTokenBytes;
		internal int TeamId;

		internal int CoinReward;

		/// <summary>
		/// Keys identify members on the wire, and ReadMember matches them by number, not by order.
		/// They do not follow field order (for example, EventTeam4Score is 36 while EventTeam3Score
		/// is 32). Each key must stay unique and unchanged, or a message written under one number
		/// is read into the wrong field or ignored.
		/// </summary>
		private static class MemberKey
		{
			public const int ErrorCode = 1;
			public const int JourneyLevelIndex = 2;
			public const int Level1Index = 3;
			public const int Level2Index = 4;
			public const int Level3Index = 5;
			public const int Level4Index = 6;
			public const int Level5Index = 7;
			public const int Level6Index = 8;
			public const int Level7Index = 9;
			public const int DailyPeriod = 10;
			public const int DailyLevel = 11;
			public const int DailyCount = 12;
			public const int StreakPeriod = 13;
			public const int StreakCount = 14;
			public const int StreakScore = 15;
			public const int StreakRating = 16;
			public const int ResponseFlags = 17;
			public const int SyncVersion = 18;
			public const int CoinCount = 19;
			public const int HintCount = 20;
			public const int SinkCount = 21;
			public const int WildCount = 22;
			public const int CollectCount = 23;
			public const int JourneyPerfectGamesCount = 24;
			public const int JourneyWorldRecordsCount = 25;
			public const int EventId = 26;
			public const int EventStatus = 27;
			public const int EventEndTime = 28;
			public const int EventValue = 29;
			public const int EventTeam1Score = 30;
			public const int EventTeam2Score = 31;
			public const int EventTeam3Score = 32;
			public const int RefreshTokenBytes = 33;
			public const int TeamId = 34;
			public const int EventUserTicketCount = 35;
			public const int EventTeam4Score = 36;
			public const int EventWinningTicketValue = 37;
			public const int EventNextStartTime = 38;
			public const int CoinReward = 39;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncProgressResponseMessage"/> class.
		/// </summary>
		public SyncProgressResponseMessage()
		{
		}

		/// <inheritdoc />
		protected override void InitializeMembers()
		{
			ErrorCode = 0;
			ResponseFlags = SyncProgressResponseFlags.None;

			JourneyLevelIndex = 0;
			JourneyPerfectGamesCount = 0;
			JourneyWorldRecordsCount = 0;

			// The chained assignment sets all seven level indexes to zero in one statement.
			Level1Index = Level2Index = Level3Index = Level4Index =
				Level5Index = Level6Index = Level7Index = 0;

			DailyPeriod = DailyLevel = DailyCount = 0;

			StreakPeriod = StreakCount = 0;
			StreakScore = StreakRating = 0.0f;

			SyncVersion = 0;

			// These counts default to -1 rather than 0. If the device-statistics group is never
			// read, they stay at -1, which tells "not sent" apart from a real count of zero.
			CoinCount = HintCount = SinkCount = WildCount = CollectCount = -1;

			EventId = 0;
			// The event defaults match what a reader sees when the writer skips the event group
			// because EventId is 0.
			EventStatus = EventStatus.Inactive;
			EventEndTime = default(DateTime);
			EventNextStartTime = default(DateTime);
			EventValue = 0;
			EventTeam1Score = 0;
			EventTeam2Score = 0;
			EventTeam3Score = 0;
			EventTeam4Score = 0;
			EventUserTicketCount = 0;
			EventWinningTicketValue = 0;

			RefreshTokenBytes = null;
			TeamId = 0;

			CoinReward = 0;
		}

		/// <inheritdoc />
		protected override void WriteMembers(IObjectWriter writer)
		{
			// ErrorCode and ResponseFlags are always written, so a reader always gets both
			// regardless of the other groups.
			writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
			writer.WriteMember(MemberKey.ResponseFlags, (int)ResponseFlags);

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

			// DailyLevel is written before DailyPeriod. This is harmless because ReadMember
			// dispatches on the key, not on position.
			writer.WriteMember(MemberKey.DailyLevel, DailyLevel);
			writer.WriteMember(MemberKey.DailyPeriod, DailyPeriod);
			writer.WriteMember(MemberKey.DailyCount, DailyCount);

			writer.WriteMember(MemberKey.StreakPeriod, StreakPeriod);
			writer.WriteMember(MemberKey.StreakCount, StreakCount);
			writer.WriteMember(MemberKey.StreakScore, StreakScore);
			writer.WriteMember(MemberKey.StreakRating, StreakRating);

			// HasFlag tests one bit. For example, with flags holding IncludesDeviceStatistics plus
			// any other bit, all six members are written; without that bit, none are.
			if (ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesDeviceStatistics))
			{
				writer.WriteMember(MemberKey.SyncVersion, SyncVersion);
				writer.WriteMember(MemberKey.CoinCount, CoinCount);
				writer.WriteMember(MemberKey.HintCount, HintCount);
				writer.WriteMember(MemberKey.SinkCount, SinkCount);
				writer.WriteMember(MemberKey.WildCount, WildCount);
				writer.WriteMember(MemberKey.CollectCount, CollectCount);
			}

			// The whole event block depends on EventId, so an event with id 0 cannot be
			// transmitted.
			if (EventId != 0)
			{
				writer.WriteMember(MemberKey.EventId, EventId);
				writer.WriteMember(MemberKey.EventStatus, (int)EventStatus);
				// A default DateTime is treated as "unset" and omitted, so the reader keeps
				// default(DateTime) for it too.
				if (EventEndTime != default(DateTime))
				{
					writer.WriteMember(MemberKey.EventEndTime, EventEndTime);
				}
				if (EventNextStartTime != default(DateTime))
				{
					writer.WriteMember(MemberKey.EventNextStartTime, EventNextStartTime);
				}
				writer.WriteMember(MemberKey.EventValue, EventValue);
				writer.WriteMember(MemberKey.EventTeam1Score, EventTeam1Score);
				writer.WriteMember(MemberKey.EventTeam2Score, EventTeam2Score);
				writer.WriteMember(MemberKey.EventTeam3Score, EventTeam3Score);
				writer.WriteMember(MemberKey.EventTeam4Score, EventTeam4Score);
				writer.WriteMember(MemberKey.EventUserTicketCount, EventUserTicketCount);
				writer.WriteMember(MemberKey.EventWinningTicketValue, EventWinningTicketValue);
			}

			// Null means no token is sent, and TeamId and CoinReward are skipped when zero. In
			// each case the receiving side ends with the same null or zero as its default.
			if (RefreshTokenBytes != null)
			{
				writer.WriteMember(MemberKey.RefreshTokenBytes, RefreshTokenBytes);
			}
			if (TeamId != 0)
			{
				writer.WriteMember(MemberKey.TeamId, TeamId);
			}

			if (CoinReward != 0)
			{
				writer.WriteMember(MemberKey.CoinReward, CoinReward);
			}
		}

		/// <inheritdoc />
		protected override void ReadMember(IObjectReader reader)
		{
			// Any key not listed here assigns nothing, so an unrecognized member leaves every
			// field unchanged.
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					// ErrorCode is kept as a plain int here, while ResponseFlags is cast to its
					// enum.
					ErrorCode = reader.ReadValueAsInt32();
					break;
				case MemberKey.ResponseFlags:
					// The cast keeps whatever bits arrive, including bits with no named flag, so
					// HasFlag checks later act on the raw value.
					ResponseFlags = (SyncProgressResponseFlags)reader.ReadValueAsInt32();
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
					// Score and rating are written as floats and read back with ReadValueAsSingle,
					// so both sides use the same 32-bit type.
					StreakScore = reader.ReadValueAsSingle();
					break;
				case MemberKey.StreakRating:
					StreakRating = reader.ReadValueAsSingle();
					break;
				case MemberKey.SyncVersion:
					// SyncVersion is the only unsigned 64-bit member, read with ReadValueAsUInt64
					// to match the ulong written by WriteMembers.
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
				case MemberKey.EventId:
					EventId = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventStatus:
					// The int is cast to EventStatus without a range check, so a value with no
					// named member is stored as is.
					EventStatus = (EventStatus)reader.ReadValueAsInt32();
					break;
				case MemberKey.EventEndTime:
					// Arrives only when the writer's value was not default(DateTime); otherwise
					// the field keeps its reset default.
					EventEndTime = reader.ReadValueAsDateTime();
					break;
				case MemberKey.EventNextStartTime:
					EventNextStartTime = reader.ReadValueAsDateTime();
					break;
				case MemberKey.EventValue:
					EventValue = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventTeam1Score:
					EventTeam1Score = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventTeam2Score:
					EventTeam2Score = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventTeam3Score:
					EventTeam3Score = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventTeam4Score:
					EventTeam4Score = reader.ReadValueAsInt32();
					break;
				case MemberKey.RefreshTokenBytes:
					// The same 16384-byte limit is used when reading; the returned array, which
					// may be null, replaces the field directly.
					RefreshTokenBytes = reader.ReadValueAsBytes(16384);
					break;
				case MemberKey.TeamId:
					TeamId = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventUserTicketCount:
					EventUserTicketCount = reader.ReadValueAsInt32();
					break;
				case MemberKey.EventWinningTicketValue:
					EventWinningTicketValue = reader.ReadValueAsInt32();
					break;
				case MemberKey.CoinReward:
					// CoinReward is present only when it was non-zero on the writing side, so
					// reading nothing leaves 0.
					CoinReward = reader.ReadValueAsInt32();
					break;
			}
		}
	}
}
