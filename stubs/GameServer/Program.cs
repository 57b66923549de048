// Stand-in for the game's own server, which is not part of this code base. It answers the seven operations that
// GameClient calls (rst, sync, stats, event, invite, promo, link) on 127.0.0.1 only, with the game's own Protocol,
// Messaging and Serialization code, and keeps its accounts in a JSON file so that a restart keeps them.
// Usage: GameServer PORT [STATE-FILE] [TODAY]   (PORT 0 picks a free port; the first line printed names the address;
// TODAY, e.g. 2026-12-12, is the UTC date the team event takes as today)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using MatchSolitaire.Protocol;
using NorreTo.Messaging;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.GameServer
{
    internal static class Program
    {
        // The application secret GameClient signs with (GameClient.AppSecret).
        private static readonly byte[] AppSecret = new byte[64];
        private const int InvitationReward = 100;
        private const int EventTicketPrice = 100;
        private static readonly TimeSpan LinkCodeLifetime = TimeSpan.FromMinutes(5);
        private static readonly DateTime FirstEventStart = new DateTime(2024, 1, 6, 0, 0, 0, DateTimeKind.Utc);
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };
        private static readonly object SyncObject = new object();

        // The error codes the game reads: a claim's InvitationRewardErrorCode or PromoRewardErrorCode (the game tells only
        // None from the others) and a link's ErrorCode.LinkingLimitExceeded.
        private const int InvalidCode = 1;
        private const int AlreadyClaimed = 2;
        private const int OwnCode = 3;
        private const int LinkingLimitExceeded = 2;

        private static byte[] _privateKey;
        private static string _statePath;
        private static State _state;
        private static TimeSpan _clockOffset;

        private static void Main(string[] args)
        {
            _statePath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "state.json");
            _state = File.Exists(_statePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(_statePath), JsonOptions) : new State();
            _clockOffset = args.Length > 2 ? DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture) - DateTime.UtcNow.Date : TimeSpan.Zero;

            // The private half of the key whose public half is GameClient.EncryptedSessionPublicKey
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "private-key.pem")));
                _privateKey = RsaParametersConverter.FromRsaParameters(rsa.ExportParameters(true));
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0], CultureInfo.InvariantCulture));
            listener.Start();
            Console.WriteLine("Listening on http://" + listener.LocalEndpoint + "/");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        #region HTTP

        /// <summary>
        /// Answers one HTTP/1.1 POST (origin or proxy form) and closes the connection.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string[] requestLine = ReadLine(stream).Split(' ');
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                {
                    int colon = line.IndexOf(':');
                    headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                }

                byte[] body = new byte[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length, CultureInfo.InvariantCulture) : 0];
                stream.ReadExactly(body);

                string path = new Uri(new Uri("http://localhost/"), requestLine[1]).AbsolutePath;
                byte[] answer = null;
                if (requestLine[0] == "POST" && path.StartsWith("/api/", StringComparison.Ordinal) && path.EndsWith(".ashx", StringComparison.Ordinal))
                {
                    answer = Answer(path.Substring(5, path.Length - 10), headers.GetValueOrDefault("X-ZENTANIX-SessionInfo"), body);
                }

                string status = (answer != null) ? "200 OK" : "403 Forbidden";
                answer = answer ?? new byte[0];
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(answer);
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte())
            {
                if (c < 0)
                    throw new EndOfStreamException();
                if (c != '\r')
                    line.Append((char)c);
            }

            return line.ToString();
        }

        /// <summary>
        /// Decrypts, verifies and answers one message; returns null when the request is refused.
        /// </summary>
        private static byte[] Answer(string operation, string sessionInfo, byte[] body)
        {
            EncryptedSession session = null;
            try
            {
                if (sessionInfo != null)
                {
                    // The client's AES session key (wrapped for our public key) and IV
                    PortableBinaryObjectReader infoReader = new PortableBinaryObjectReader(new MemoryStream(Convert.FromBase64String(sessionInfo)));
                    byte[] sessionKey = null;
                    byte[] iv = null;
                    infoReader.ReadStartObject();
                    while (infoReader.ReadNextMemberKey())
                    {
                        if (infoReader.MemberKey == 1)
                            sessionKey = infoReader.ReadValueAsBytes(1024);
                        else
                            iv = infoReader.ReadValueAsBytes(1024);
                    }

                    session = EncryptedSession.Create(_privateKey);
                    session.DecryptSessionKey(sessionKey);
                    session.IV = iv;
                    MemoryStream plain = new MemoryStream();
                    using (Stream cipher = session.CreateStreamForRead(new MemoryStream(body)))
                    {
                        cipher.CopyTo(plain);
                    }
                    body = plain.ToArray();
                }

                lock (SyncObject)
                {
                    // The header names the access token, whose proof key is part of the signing key
                    RequestHeader header = new RequestHeader();
                    new MessageReader(new PortableBinaryObjectReader(new MemoryStream(body))).Read(header, new MessageBody());
                    string token = null;
                    Account account = null;
                    IMessageSignerFactory signer = MessageSignerService.Default.Create(AppSecret);
                    if (header.Authorization != null)
                    {
                        token = Convert.ToBase64String(header.Authorization.GetBytes());
                        Credential credential = _state.Credentials[token];
                        account = _state.Accounts[credential.Account];
                        signer = MessageSignerService.Default.Create(AppSecret, credential.ProofKey);
                    }
                    else if (operation != "rst")
                    {
                        return null;
                    }

                    MessageBody request = operation switch
                    {
                        "rst" => new RequestSecurityTokenRequestMessage(),
                        "sync" => new SyncProgressRequestMessage(),
                        "stats" => new StatsRequestMessage(),
                        "event" => new EventRequestMessage(),
                        "invite" => new InvitationRequestMessage(),
                        "promo" => new PromoRequestMessage(),
                        "link" => new LinkRequestMessage(),
                        _ => throw new NotSupportedException(operation),
                    };
                    new MessageReader(new PortableBinaryObjectReader(new MemoryStream(body)), signer).Read(new RequestHeader(), request);

                    MessageBody response = request switch
                    {
                        SyncProgressRequestMessage sync => Sync(account, sync),
                        StatsRequestMessage stats => Stats(account, stats),
                        EventRequestMessage teamEvent => Event(account, teamEvent),
                        InvitationRequestMessage invitation => Invitation(account, invitation),
                        PromoRequestMessage promo => Promo(account, promo),
                        LinkRequestMessage link => Link(token, link),
                        _ => RequestSecurityToken(),
                    };
                    File.WriteAllText(_statePath, JsonSerializer.Serialize(_state, JsonOptions));

                    MemoryStream output = new MemoryStream();
                    using (Stream stream = (session != null) ? session.CreateStreamForWrite(output) : output)
                    {
                        new MessageWriter(new PortableBinaryObjectWriter(stream), signer).Write(new ResponseHeader(), response);
                    }
                    return output.ToArray();
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(operation + " refused: " + exception.Message);
                return null;
            }
            finally
            {
                session?.Dispose();
            }
        }

        #endregion

        #region Operations

        private static MessageBody RequestSecurityToken()
        {
            Account account = new Account { Id = Guid.NewGuid() };
            _state.Accounts[account.Id] = account;

            byte[] token = RandomNumberGenerator.GetBytes(32);
            byte[] proofKey = MacMessageSignerFactory.GenerateProofKey();
            _state.Credentials[Convert.ToBase64String(token)] = new Credential { Account = account.Id, ProofKey = proofKey };

            return new RequestSecurityTokenResponseMessage { AccessToken = token, ProofKey = proofKey, UserId = account.Id };
        }

        /// <summary>
        /// Merges the progress the way the client merges it (Journey, LevelGenerator, DailyChallenge) and returns it.
        /// </summary>
        private static MessageBody Sync(Account account, SyncProgressRequestMessage request)
        {
            SyncProgressRequestMessage progress = account.Progress;
            progress.JourneyLevelIndex = Math.Max(progress.JourneyLevelIndex, request.JourneyLevelIndex);
            progress.JourneyPerfectGamesCount = Math.Max(progress.JourneyPerfectGamesCount, request.JourneyPerfectGamesCount);
            progress.JourneyWorldRecordsCount = Math.Max(progress.JourneyWorldRecordsCount, request.JourneyWorldRecordsCount);
            progress.Level1Index = Math.Max(progress.Level1Index, request.Level1Index);
            progress.Level2Index = Math.Max(progress.Level2Index, request.Level2Index);
            progress.Level3Index = Math.Max(progress.Level3Index, request.Level3Index);
            progress.Level4Index = Math.Max(progress.Level4Index, request.Level4Index);
            progress.Level5Index = Math.Max(progress.Level5Index, request.Level5Index);
            progress.Level6Index = Math.Max(progress.Level6Index, request.Level6Index);
            progress.Level7Index = Math.Max(progress.Level7Index, request.Level7Index);

            if (request.DailyPeriod > progress.DailyPeriod || request.DailyPeriod == progress.DailyPeriod && request.DailyLevel > progress.DailyLevel)
            {
                progress.DailyPeriod = request.DailyPeriod;
                progress.DailyLevel = request.DailyLevel;
            }

            if (request.StreakPeriod > progress.StreakPeriod)
            {
                progress.StreakPeriod = request.StreakPeriod;
                progress.StreakCount = request.StreakCount;
                progress.StreakScore = request.StreakScore;
                progress.StreakRating = request.StreakRating;
            }
            else if (request.StreakPeriod == progress.StreakPeriod)
            {
                progress.StreakCount = Math.Max(progress.StreakCount, request.StreakCount);
                progress.StreakScore = Math.Max(progress.StreakScore, request.StreakScore);
                progress.StreakRating = Math.Max(progress.StreakRating, request.StreakRating);
            }
            progress.DailyCount = Math.Max(progress.DailyCount, request.DailyCount);

            bool withDeviceStatistics = request.RequestFlags.HasFlag(SyncProgressRequestFlags.SyncDeviceStatistics);
            if (withDeviceStatistics && request.SyncVersion > progress.SyncVersion)
            {
                progress.SyncVersion = request.SyncVersion;
                progress.CoinCount = request.CoinCount;
                progress.HintCount = request.HintCount;
                progress.SinkCount = request.SinkCount;
                progress.WildCount = request.WildCount;
                progress.CollectCount = request.CollectCount;
            }

            TeamEvent current = new TeamEvent(_state, DateTime.UtcNow + _clockOffset);
            bool joined = (account.TeamEventId == current.Id);
            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.UpdateEventStatistics) && current.IsOpen && joined && request.EventTeamId == account.TeamId)
            {
                current.Scores[account.TeamId - 1] += request.EventPointsAdded;
            }

            SyncProgressResponseMessage response = new SyncProgressResponseMessage
            {
                JourneyLevelIndex = progress.JourneyLevelIndex,
                JourneyPerfectGamesCount = progress.JourneyPerfectGamesCount,
                JourneyWorldRecordsCount = progress.JourneyWorldRecordsCount,
                Level1Index = progress.Level1Index,
                Level2Index = progress.Level2Index,
                Level3Index = progress.Level3Index,
                Level4Index = progress.Level4Index,
                Level5Index = progress.Level5Index,
                Level6Index = progress.Level6Index,
                Level7Index = progress.Level7Index,
                DailyPeriod = progress.DailyPeriod,
                DailyLevel = progress.DailyLevel,
                DailyCount = progress.DailyCount,
                StreakPeriod = progress.StreakPeriod,
                StreakCount = progress.StreakCount,
                StreakScore = progress.StreakScore,
                StreakRating = progress.StreakRating,
                TeamId = joined ? account.TeamId : 0,
                CoinReward = account.PendingCoins,
            };
            account.PendingCoins = 0;

            if (withDeviceStatistics)
            {
                response.ResponseFlags |= SyncProgressResponseFlags.IncludesDeviceStatistics;
                response.SyncVersion = progress.SyncVersion;
                response.CoinCount = progress.CoinCount;
                response.HintCount = progress.HintCount;
                response.SinkCount = progress.SinkCount;
                response.WildCount = progress.WildCount;
                response.CollectCount = progress.CollectCount;
            }

            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.GetEventStatistics))
            {
                response.ResponseFlags |= SyncProgressResponseFlags.IncludesEventStatistics;
                response.EventId = current.Id;
                response.EventStatus = current.IsOpen ? EventStatus.ActiveOpen : joined ? EventStatus.Complete : EventStatus.Inactive;
                response.EventEndTime = current.Start.AddDays(2);
                response.EventNextStartTime = current.Start.AddDays(7);
                response.EventValue = current.Jackpot;
                response.EventTeam1Score = current.Scores[0];
                response.EventTeam2Score = current.Scores[1];
                response.EventTeam3Score = current.Scores[2];
                response.EventTeam4Score = current.Scores[3];
                response.EventUserTicketCount = (joined && !account.IsRewardClaimed) ? account.TicketCount : 0;
                response.EventWinningTicketValue = current.WinningTicketValue;
            }

            return response;
        }

        /// <summary>
        /// Ranks the player by journey level among all players.
        /// </summary>
        private static MessageBody Stats(Account account, StatsRequestMessage request)
        {
            int level = request.JourneyLevel;
            List<int> others = _state.Accounts.Values.Where(a => a != account).Select(a => a.Progress.JourneyLevelIndex).ToList();

            StatsResponseMessage response = new StatsResponseMessage
            {
                Rank = 1 + others.Count(l => l > level),
                NextLevelId = others.Where(l => l > level).DefaultIfEmpty().Min(),
                PreviousLevelId = others.Where(l => l <= level).DefaultIfEmpty().Max(),
            };
            response.TopPercent = (response.Rank * 100 + others.Count) / (others.Count + 1);

            if (request.RequestFlags.HasFlag(StatsRequestFlags.Histogram))
            {
                // Players per 500 journey levels
                others.Add(level);
                int[] counts = new int[others.Max() / 500 + 1];
                others.ForEach(l => counts[l / 500]++);
                response.HistogramData = HistogramEncoding.Encode(counts.ToList());
            }

            return response;
        }

        /// <summary>
        /// Team event: join a team while it is open, buy tickets, and claim the winners' share of the jackpot.
        /// </summary>
        private static MessageBody Event(Account account, EventRequestMessage request)
        {
            TeamEvent current = new TeamEvent(_state, DateTime.UtcNow + _clockOffset);
            bool joined = (account.TeamEventId == current.Id);
            EventResponseMessage response = new EventResponseMessage();

            if (request.RequestFlags.HasFlag(EventRequestFlags.JoinTeam) && current.IsOpen && !joined && request.TeamId >= 1 && request.TeamId <= 4)
            {
                account.TeamId = request.TeamId;
                account.TeamEventId = current.Id;
                account.TicketCount = 0;
                account.IsRewardClaimed = false;
                response.Success = true;
                response.TeamId = account.TeamId;
            }
            else if (request.RequestFlags.HasFlag(EventRequestFlags.EnterEvent) && current.IsOpen && joined && request.EventId == current.Id && request.TicketCount > 0)
            {
                account.TicketCount += request.TicketCount;
                response.Success = true;
                response.TicketCount = account.TicketCount;
            }
            else if (request.RequestFlags.HasFlag(EventRequestFlags.ClaimReward) && !current.IsOpen && joined && request.EventId == current.Id
                && account.TeamId == current.WinningTeamId && !account.IsRewardClaimed)
            {
                account.IsRewardClaimed = true;
                response.Success = true;
                response.CoinReward = account.TicketCount * current.WinningTicketValue;
            }

            return response;
        }

        /// <summary>
        /// A stable invitation code per player; a new player claims one invitation, and both get the reward.
        /// </summary>
        private static MessageBody Invitation(Account account, InvitationRequestMessage request)
        {
            InvitationResponseMessage response = new InvitationResponseMessage();

            if (request.RequestFlags.HasFlag(InvitationRequestFlags.GetInvitationCode))
            {
                if (account.InvitationCode == 0)
                {
                    account.InvitationCode = NewCode(100000000000, 3000000000000, code => !_state.Accounts.Values.Any(a => a.InvitationCode == code));
                }
                response.InvitationCode = account.InvitationCode;
            }
            else if (request.RequestFlags.HasFlag(InvitationRequestFlags.ClaimInvitationReward))
            {
                Account inviter = _state.Accounts.Values.FirstOrDefault(a => a.InvitationCode != 0 && a.InvitationCode == request.InvitationCode);
                if (inviter == null)
                {
                    response.ErrorCode = InvalidCode;
                }
                else if (inviter == account)
                {
                    response.ErrorCode = OwnCode;
                }
                else if (account.HasClaimedInvitation)
                {
                    response.ErrorCode = AlreadyClaimed;
                }
                else
                {
                    // The inviter gets the reward with the next sync
                    account.HasClaimedInvitation = true;
                    inviter.PendingCoins += InvitationReward;
                    response.CoinReward = InvitationReward;
                }
            }

            return response;
        }

        /// <summary>
        /// Gift codes: reserved, activated with the coins by the sender, claimed once by another player.
        /// </summary>
        private static MessageBody Promo(Account account, PromoRequestMessage request)
        {
            PromoResponseMessage response = new PromoResponseMessage();
            _state.Gifts.TryGetValue(request.PromoCode, out Gift gift);

            if (request.RequestFlags.HasFlag(PromoRequestFlags.GetPromoCode))
            {
                response.PromoCode = NewCode(3000000000000, 5000000000000, code => !_state.Gifts.ContainsKey(code));
                response.Nonce = NewNonce();
                _state.Gifts[response.PromoCode] = new Gift { Sender = account.Id, Nonce = response.Nonce };
            }
            else if (request.RequestFlags.HasFlag(PromoRequestFlags.ActivatePromoCode))
            {
                if (gift == null || gift.Sender != account.Id || gift.Nonce != request.Nonce || gift.Created != null || request.Coins <= 0)
                {
                    response.ErrorCode = InvalidCode;
                }
                else
                {
                    gift.Coins = request.Coins;
                    gift.Created = DateTime.UtcNow;
                }
            }
            else if (request.RequestFlags.HasFlag(PromoRequestFlags.ClaimPromoReward))
            {
                if (gift == null || gift.Created == null)
                {
                    response.ErrorCode = InvalidCode;
                }
                else if (gift.Claimed != null)
                {
                    response.ErrorCode = AlreadyClaimed;
                }
                else if (gift.Sender == account.Id)
                {
                    response.ErrorCode = OwnCode;
                }
                else
                {
                    gift.Claimed = DateTime.UtcNow;
                    response.CoinReward = gift.Coins;
                }
            }
            else if (request.RequestFlags.HasFlag(PromoRequestFlags.GetPromoHistory))
            {
                response.PromoInfos = _state.Gifts
                    .Where(g => g.Value.Sender == account.Id && g.Value.Created != null)
                    .Select(g => new PromoInfo { PromoCode = g.Key, Coins = g.Value.Coins, Created = g.Value.Created.Value, Claimed = g.Value.Claimed })
                    .ToArray();
            }

            return response;
        }

        /// <summary>
        /// Device link: the old device shows a code valid for 5 minutes, the new device enters it and is attached to
        /// the old device's account (it keeps its proof key and gets a new access token).
        /// </summary>
        private static MessageBody Link(string token, LinkRequestMessage request)
        {
            Credential credential = _state.Credentials[token];
            LinkResponseMessage response = new LinkResponseMessage();

            if (request.RequestFlags.HasFlag(LinkRequestFlags.GetNonce))
            {
                credential.Nonce = response.Nonce = NewNonce();
                return response;
            }

            bool isNonceValid = (request.Nonce != 0 && request.Nonce == credential.Nonce);
            credential.Nonce = 0;
            if (!isNonceValid)
            {
                response.ErrorCode = (int)AuthorizationErrorCode.Fail;
            }
            else if (request.RequestFlags.HasFlag(LinkRequestFlags.CreateLinkCode))
            {
                response.LinkCode = NewCode(1000000000000, 10000000000000, code => !_state.LinkCodes.ContainsKey(code));
                _state.LinkCodes[response.LinkCode] = new LinkCode { Account = credential.Account, Expires = DateTime.UtcNow + LinkCodeLifetime };
            }
            else if (request.RequestFlags.HasFlag(LinkRequestFlags.LinkDevice))
            {
                if (!_state.LinkCodes.TryGetValue(request.LinkCode, out LinkCode linkCode) || linkCode.Expires < DateTime.UtcNow)
                {
                    response.ErrorCode = (int)AuthorizationErrorCode.InvalidPin;
                }
                else if (linkCode.Account == credential.Account)
                {
                    response.ErrorCode = LinkingLimitExceeded;
                }
                else
                {
                    _state.LinkCodes.Remove(request.LinkCode);
                    _state.Credentials.Remove(token);
                    credential.Account = linkCode.Account;
                    response.RefreshTokenBytes = RandomNumberGenerator.GetBytes(32);
                    _state.Credentials[Convert.ToBase64String(response.RefreshTokenBytes)] = credential;
                }
            }

            return response;
        }

        private static ulong NewCode(long min, long max, Func<ulong, bool> isFree)
        {
            ulong code;
            do
            {
                code = (ulong)Random.Shared.NextInt64(min, max);
            }
            while (!isFree(code));

            return code;
        }

        private static ulong NewNonce()
        {
            return BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8)) | 1;
        }

        #endregion

        #region State

        private sealed class State
        {
            public string About = "State of the stand-in for the game's server (stubs/GameServer)";
            public Dictionary<string, Credential> Credentials = new Dictionary<string, Credential>();
            public Dictionary<Guid, Account> Accounts = new Dictionary<Guid, Account>();
            public Dictionary<ulong, Gift> Gifts = new Dictionary<ulong, Gift>();
            public Dictionary<ulong, LinkCode> LinkCodes = new Dictionary<ulong, LinkCode>();
            public Dictionary<int, int[]> EventScores = new Dictionary<int, int[]>();
        }

        private sealed class Credential
        {
            public Guid Account;
            public byte[] ProofKey;
            public ulong Nonce;
        }

        private sealed class Account
        {
            public Guid Id;
            public SyncProgressRequestMessage Progress = new SyncProgressRequestMessage();
            public ulong InvitationCode;
            public bool HasClaimedInvitation;
            public int PendingCoins;
            public int TeamEventId;
            public int TeamId;
            public int TicketCount;
            public bool IsRewardClaimed;
        }

        private sealed class Gift
        {
            public Guid Sender;
            public ulong Nonce;
            public int Coins;
            public DateTime? Created;
            public DateTime? Claimed;
        }

        private sealed class LinkCode
        {
            public Guid Account;
            public DateTime Expires;
        }

        /// <summary>
        /// The team event of the week: open every weekend (Saturday and Sunday, UTC), complete until the next one.
        /// </summary>
        private sealed class TeamEvent
        {
            public readonly int Id;
            public readonly DateTime Start;
            public readonly bool IsOpen;
            public readonly int[] Scores;
            public readonly int Jackpot;
            public readonly int WinningTeamId;
            public readonly int WinningTicketValue;

            public TeamEvent(State state, DateTime now)
            {
                int index = (int)((now - FirstEventStart).Ticks / TimeSpan.FromDays(7).Ticks);
                Id = index + 1;
                Start = FirstEventStart.AddDays(7 * index);
                IsOpen = (now < Start.AddDays(2));
                if (!state.EventScores.TryGetValue(Id, out Scores))
                {
                    Scores = state.EventScores[Id] = new int[4];
                }

                List<Account> players = state.Accounts.Values.Where(a => a.TeamEventId == Id).ToList();
                Jackpot = players.Sum(a => a.TicketCount) * EventTicketPrice;
                WinningTeamId = Array.IndexOf(Scores, Scores.Max()) + 1;
                int winningTickets = players.Where(a => a.TeamId == WinningTeamId).Sum(a => a.TicketCount);
                WinningTicketValue = (!IsOpen && winningTickets > 0) ? Jackpot / winningTickets : 0;
            }
        }

        #endregion
    }
}
