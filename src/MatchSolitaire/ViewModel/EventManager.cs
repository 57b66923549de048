/*
 * Keeps the client's copy of the weekly team event: status, end time, team scores, jackpot and the
 * player's ticket count. The server fills it through UpdateStatistics, and it is kept across runs
 * as bytes in Settings. The status gates what the player can do: choose a team, buy tickets or
 * claim a win. Coins earned in play are queued as team points under a lock and taken out whole
 * when a sync sends them. SaveState and RestoreState write and read the same keyed members, and a
 * flag lets the saved copy apply only while nothing newer has been set in this run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using NorreTo.Serialization.PortableBinary;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// The weekly team event: four teams collect points, players buy tickets on a team, the winning team's tickets pay out.
    /// </summary>
    public sealed class EventManager
    {
        /// <summary>
        /// Single shared instance; the constructor is private.
        /// </summary>
        public static readonly EventManager Instance = new EventManager();

        /// <summary>
        /// These numbers are stored with the data, so changing one leaves that member unreadable in
        /// earlier saves.
        /// </summary>
        private static class MemberKeys
        {
            public const int EventId = 1;
            public const int Status = 2;
            public const int EndTime = 3;
            public const int NextStartTime = 4;
            public const int EventValue = 5;
            public const int Team1Score = 6;
            public const int Team2Score = 7;
            public const int Team3Score = 8;
            public const int Team4Score = 9;
            public const int TicketCount = 10;
            public const int WinningTicketValue = 11;
            public const int QueuedPoints = 12;
        }

        /// <summary>
        /// The lock guards only _queuedPoints; every other field is read and written without it.
        /// </summary>
        private readonly object _syncObject = new object();
        private int _eventId;
        private EventStatus _status;
        private DateTime _endTime;
        private int _queuedPoints;
        /// <summary>
        /// True once this run holds state from the server, a save or a restore; RestoreState reads
        /// the saved bytes only while it is false.
        /// </summary>
        private bool _isRestored;

        private EventManager()
        {
        }

        #region Properties

        /// <summary>
        /// The chosen team lives in Settings, not in this class; 0 or less means no team yet.
        /// </summary>
        public int TeamId => Settings.Instance.EventTeamId;

        public bool HasSelectedTeam => TeamId > 0;

        public bool IsEnabled => _status != EventStatus.Inactive;

        public bool IsActive => _status == EventStatus.ActiveOpen || _status == EventStatus.ActiveClosed;

        public bool IsOpen => _status == EventStatus.ActiveOpen;

        public bool IsComplete => _status == EventStatus.Complete;

        public bool CanSelectTeam => IsOpen && !HasSelectedTeam;

        public bool CanBuyTicket => IsOpen && HasSelectedTeam;

        /// <summary>
        /// A reward is claimable only after the event completes, with at least one ticket, and when
        /// the highest-scoring team is the player's own.
        /// </summary>
        public bool CanClaimReward => IsComplete && TicketCount > 0 && WinningTeamId == TeamId;

        public int TicketCount { get; private set; }

        /// <summary>
        /// The jackpot.
        /// </summary>
        public int EventValue { get; private set; }

        public int Team1Score { get; private set; }

        public int Team2Score { get; private set; }

        public int Team3Score { get; private set; }

        public int Team4Score { get; private set; }

        /// <summary>
        /// The team (1 to 4) with the highest score.
        /// </summary>
        public int WinningTeamId
        {
            get
            {
                var scores = new[] { Team1Score, Team2Score, Team3Score, Team4Score };
                // Ties go to the lowest team number, since IndexOf finds the first match: scores
                // 40, 70, 70, 10 give team 2; all zero gives team 1.
                return Array.IndexOf(scores, GetHighScore()) + 1;
            }
        }

        public int WinningTicketValue { get; private set; }

        public DateTime NextStartTime { get; private set; }

        #endregion

        #region Methods

        public int GetHighScore()
        {
            return Math.Max(Math.Max(Team1Score, Team2Score), Math.Max(Team3Score, Team4Score));
        }

        public TimeSpan GetTimeRemaining()
        {
            var remaining = _endTime - DateTime.UtcNow;
            // Once the end time has passed, the result stays at zero instead of going negative.
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }

        public string GetTeamName(int teamId)
        {
            // Any id other than 1, 2 or 3, including 0 and out-of-range values, names the fourth
            // team.
            switch (teamId)
            {
                case 1:
                    return LocalizableString.Localize("Hearts");
                case 2:
                    return LocalizableString.Localize("Spades");
                case 3:
                    return LocalizableString.Localize("Clubs");
                default:
                    return LocalizableString.Localize("Diamonds");
            }
        }

        /// <summary>
        /// Abbreviates a value, e.g. 12500 as "12.5K".
        /// </summary>
        public static string GetAbbreviatedValue(int value)
        {
            // Gives at most one decimal and drops a trailing zero: 2,400,000 gives "2.4M", 3000
            // gives "3K", 999 stays "999". Negative values fall through to the plain number. The
            // invariant culture keeps the decimal point a period.
            if (value >= 1000000)
                return (value / 1000000.0).ToString("0.#", CultureInfo.InvariantCulture) + "M";
            if (value >= 1000)
                return (value / 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + "K";
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Closes the event locally when its time is up; as the server does, it ends complete only for a player on a team.
        /// </summary>
        public void Update()
        {
            // Acts only while active and once the end time is reached; a player with no team goes
            // to inactive rather than complete.
            if (IsActive && DateTime.UtcNow >= _endTime)
            {
                _status = HasSelectedTeam ? EventStatus.Complete : EventStatus.Inactive;
            }
        }

        public void UpdateStatistics(int eventId, EventStatus status, DateTime endTime, DateTime nextStartTime, int eventValue,
            int team1Score, int team2Score, int team3Score, int team4Score, int userTicketCount, int winningTicketValue)
        {
            // Overwrites every event field with the server's values; queued points are left alone,
            // so points not yet sent survive the update.
            _eventId = eventId;
            _status = status;
            _endTime = endTime;
            NextStartTime = nextStartTime;
            EventValue = eventValue;
            Team1Score = team1Score;
            Team2Score = team2Score;
            Team3Score = team3Score;
            Team4Score = team4Score;
            TicketCount = userTicketCount;
            WinningTicketValue = winningTicketValue;
            // Marks the state as current so a later RestoreState cannot replace these server
            // values with older saved ones.
            _isRestored = true;
        }

        public void UpdateTicketCount(int eventId, int count)
        {
            // A count for another event, such as a reply that arrives after the event changed, is
            // ignored.
            if (eventId == _eventId)
            {
                TicketCount = count;
            }
        }

        /// <summary>
        /// Queues coins collected as points for the player's team; they go with the next sync.
        /// </summary>
        public void QueueTeamPoints(int points)
        {
            lock (_syncObject)
            {
                // Points add up until DequeueTeamPoints takes them; a negative value lowers the
                // total.
                _queuedPoints += points;
            }
        }

        public int DequeueTeamPoints()
        {
            // The first sync of a run starts with the home page, before GameMain.OnResume: the points saved by the last run
            // go with it.
            RestoreState();
            lock (_syncObject)
            {
                // Reading and zeroing inside one lock means points queued while a sync runs go to
                // the next sync rather than being lost or sent twice.
                var points = _queuedPoints;
                _queuedPoints = 0;
                return points;
            }
        }

        public Task<bool> TrySelectTeam(int teamId)
        {
            return GameClient.Instance.TryJoinTeamAsync(teamId);
        }

        public async Task<bool> BuyTicketAsync()
        {
            // Checks locally first, then asks the server to enter one ticket. Only after the
            // server agrees is the purchase recorded in the journey, so a server refusal leaves
            // the journey untouched.
            if (!CanBuyTicket || !Journey.Main.CanPurchaseEventTickets(1))
                return false;

            if (!await GameClient.Instance.TryEnterEventAsync(_eventId, 1))
                return false;

            return Journey.Main.PurchaseEventTickets(1);
        }

        public async Task ClaimRewardAsync()
        {
            var result = await GameClient.Instance.TryClaimRewardAsync(_eventId);
            // A failed claim or a zero reward shows nothing; otherwise the reward is queued for
            // display before it is collected.
            if (result.Success && result.CoinReward > 0)
            {
                var reward = Reward.CreateCoinReward(result.CoinReward, source: RewardSource.TeamEvent);
                Journey.Main.QueueRewardForDisplay(reward);
                Journey.Main.CollectReward(reward);
            }
        }

        public void SaveState()
        {
            // Set first so that RestoreState in this run does not apply these bytes again;
            // restored queued points are added, not assigned, so that would count them twice.
            _isRestored = true;
            using (MemoryStream stream = new MemoryStream())
            {
                PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(stream);
                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.EventId, _eventId);
                writer.WriteMember(MemberKeys.Status, (int)_status);
                writer.WriteMember(MemberKeys.EndTime, _endTime);
                writer.WriteMember(MemberKeys.NextStartTime, NextStartTime);
                writer.WriteMember(MemberKeys.EventValue, EventValue);
                writer.WriteMember(MemberKeys.Team1Score, Team1Score);
                writer.WriteMember(MemberKeys.Team2Score, Team2Score);
                writer.WriteMember(MemberKeys.Team3Score, Team3Score);
                writer.WriteMember(MemberKeys.Team4Score, Team4Score);
                writer.WriteMember(MemberKeys.TicketCount, TicketCount);
                writer.WriteMember(MemberKeys.WinningTicketValue, WinningTicketValue);
                writer.WriteMember(MemberKeys.QueuedPoints, _queuedPoints);
                writer.WriteEndObject();
                writer.Flush();
                // Each save replaces the whole stored state; queued points go in too, so points
                // not yet synced reach the next run.
                Settings.Instance.EventState = stream.ToArray();
            }
        }

        /// <summary>
        /// Restores the state saved by a previous run, unless this run already has one.
        /// </summary>
        public void RestoreState()
        {
            var bytes = Settings.Instance.EventState;
            // Returns at once when this run already has state or nothing was ever saved, so at
            // most one restore reads the bytes per run.
            if (_isRestored || bytes == null)
                return;

            // Set before reading, so a failure partway through does not lead to a second read of
            // the same bytes.
            _isRestored = true;
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                if (reader.ReadStartObject())
                {
                    while (reader.ReadNextMemberKey())
                    {
                        // Members absent from the bytes keep their current values; keys this
                        // switch does not list assign nothing.
                        switch (reader.MemberKey)
                        {
                            case MemberKeys.EventId: _eventId = reader.ReadValueAsInt32(); break;
                            case MemberKeys.Status: _status = (EventStatus)reader.ReadValueAsInt32(); break;
                            case MemberKeys.EndTime: _endTime = reader.ReadValueAsDateTime(); break;
                            case MemberKeys.NextStartTime: NextStartTime = reader.ReadValueAsDateTime(); break;
                            case MemberKeys.EventValue: EventValue = reader.ReadValueAsInt32(); break;
                            case MemberKeys.Team1Score: Team1Score = reader.ReadValueAsInt32(); break;
                            case MemberKeys.Team2Score: Team2Score = reader.ReadValueAsInt32(); break;
                            case MemberKeys.Team3Score: Team3Score = reader.ReadValueAsInt32(); break;
                            case MemberKeys.Team4Score: Team4Score = reader.ReadValueAsInt32(); break;
                            case MemberKeys.TicketCount: TicketCount = reader.ReadValueAsInt32(); break;
                            case MemberKeys.WinningTicketValue: WinningTicketValue = reader.ReadValueAsInt32(); break;
                            // Added through QueueTeamPoints rather than assigned, so points queued
                            // in this run before the restore are kept along with the saved ones.
                            case MemberKeys.QueuedPoints: QueueTeamPoints(reader.ReadValueAsInt32()); break;
                        }
                    }
                    reader.ReadEndObject();
                }
            }
        }

        #endregion
    }
}
