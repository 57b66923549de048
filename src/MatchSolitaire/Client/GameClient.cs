/*
 * Runs as one shared client for the game service: it builds every endpoint address from a single
 * base address, signs each request with credentials kept in a key chain and mirrored in the
 * settings, and writes each reply back into the local game state. Every public call returns its
 * empty result when the client is disabled in the settings. Otherwise it asks for a security token
 * if no access token and proof key pair is stored, and sends its message only once that pair
 * exists. SyncProgressAsync and CompleteLevelAsync share a next-allowed-sync time, so timed syncs
 * are spaced by an interval and held off while a level completion is being sent. The promo-code
 * and link-code flows first fetch a nonce from the server and then return it in a second request.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.Model;
using NorreTo.Diagnostics;
using NorreTo.KeyChain;
using NorreTo.Messaging;
using NorreTo.PlatformServices;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.Client
{
    /// <summary>
    /// The constructor is private, so Instance is the only object; it owns the messaging client
    /// that Dispose releases.
    /// </summary>
    internal sealed class GameClient : IDisposable
    {
        /// <summary>
        /// Passed to the messaging client together with the user agent and the session public key
        /// when the client is built.
        /// </summary>
        private const int ProtocolVersion = 3;
        public  const string ServiceAddress = "http://game-service.example/api/";

        /// <summary>
        /// Key-chain entry names; the stored pair only counts when both entries are present.
        /// </summary>
        private const string AccessTokenKey = "accessToken";
        private const string ProofKeyKey = "proofKey";

        // Placeholder value: supply the application secret.
        static readonly byte[] AppSecret = new byte[64];
        // The session public key of the stand-in server (stubs/GameServer holds its private key).
        static readonly byte[] EncryptedSessionPublicKey = Convert.FromBase64String("xASwAwEAAQawggABnIVXhtqXJF81PB8qjmbImhKWXzM0J/rVDodI9FrKrJJ/8xAZ0XuV3n2ygejbheytCSeJV8lxydBc1gizYBDpUtsFhQMfOpLeh85FAKLp7GwY7dhBk0ECZtZ4Q8wPRdzX560TQTDnQDZUcYvJixYKWoXyFYeaLCX6UEM/1pfKwyyo6c97Y+O1wlLAZa2t/Ppr/s5/OIhx/mmEg4htVWQ44L8IEat28C7w7hYVCoGrdjTcK5iBvt8VtKOOfJlU+yBCxsRaKGJa4NxrMHe2ZcpYkv9wa46m22YLiwX16Gx5dhLdkFXTV3AKYOrsLiQ3nSqxLc3YRO9mO6KZMP8/B0mR3cI=");

        /// <summary>
        /// Built when the class is first used, and the constructor reads the application identity
        /// from the service registry, so that registry must be ready before anything touches
        /// GameClient.
        /// </summary>
        public static readonly GameClient Instance = new GameClient();
        /// <summary>
        /// Holds the access token and proof key for the credential methods below, which read and
        /// write it alongside Settings.
        /// </summary>
        static readonly KeyChain DefaultKeyChain = new KeyChain("com.draritia.matchsolitaire");

        /// <summary>
        /// Dispose sets this to null, so no service call can be made on Instance after Dispose.
        /// </summary>
        private HttpMessagingClient _messagingClient;

        /// <summary>
        /// Base for all endpoint addresses; the seven endpoints below are resolved against it.
        /// </summary>
        private Uri _serviceAddress;
        private Uri _rstEndpointAddress;
        private Uri _syncEndpointAddress;
        private Uri _statsEndpointAddress;
        private Uri _eventEndpointAddress;
        private Uri _invitationEndpointAddress;
        private Uri _promoEndpointAddress;
        private Uri _linkEndpointAddress;

        /// <summary>
        /// Raised as the last step of UpdateProgress, after every synced value has been applied.
        /// </summary>
        public event EventHandler ProgressSynced;

        /// <summary>
        /// MinValue lets the next SyncProgressAsync go ahead at once; MaxValue holds off timed
        /// syncs until a running call's finally block sets a real time.
        /// </summary>
        private DateTime _nextSyncTime = DateTime.MinValue;
        /// <summary>
        /// Minimum gap between the end of one sync and the start of the next timed sync.
        /// </summary>
        private TimeSpan _minSyncInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Guards only the check-and-reserve of _nextSyncTime in SyncProgressAsync, so two callers
        /// cannot both pass the time check.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Builds the messaging client first, because GetUserAgent supplies its user agent, then
        /// resolves each endpoint once so that later calls reuse the Uri objects.
        /// </summary>
        private GameClient()
        {
            // Create the messaging client
            _messagingClient = new HttpMessagingClient(GetUserAgent(), ProtocolVersion, EncryptedSessionPublicKey);

            // Create endpoint addresses
            _serviceAddress = new Uri(ServiceAddress);
            // The base address ends with a slash, so each relative name is appended to its path;
            // without the trailing slash, Uri resolution would replace the last path segment
            // instead.
            _rstEndpointAddress = new Uri(_serviceAddress, "rst.ashx");
            _syncEndpointAddress = new Uri(_serviceAddress, "sync.ashx");
            _statsEndpointAddress = new Uri(_serviceAddress, "stats.ashx");
            _eventEndpointAddress = new Uri(_serviceAddress, "event.ashx");
            _invitationEndpointAddress = new Uri(_serviceAddress, "invite.ashx");
            _promoEndpointAddress = new Uri(_serviceAddress, "promo.ashx");
            _linkEndpointAddress = new Uri(_serviceAddress, "link.ashx");
        }

        #region Dispose/finalize

        /// <summary>
        /// Releases the messaging client and drops the reference; the static Instance itself stays
        /// in place.
        /// </summary>
        public void Dispose()
        {
            _messagingClient.Dispose();
            _messagingClient = null;
        }

        #endregion

        /// <summary>
        /// Produces "matchsolitaire/&lt;build&gt; &lt;os&gt; (&lt;device&gt;)". Parentheses inside
        /// the device description are removed so that the only pair is the one wrapping it; for
        /// example "Tablet (Wi-Fi)" becomes "Tablet Wi-Fi".
        /// </summary>
        private string GetUserAgent()
        {
            IApplicationIdentityService applicationIdentity = ServiceRegistry.Default.ApplicationIdentity;
            //Parenthesis don't agree with our message parsing - remove them 
            return string.Format(CultureInfo.InvariantCulture, "matchsolitaire/{0} {1} ({2})", applicationIdentity.BuildVersion, applicationIdentity.OperatingSystem, applicationIdentity.DeviceDescription.Replace("(", "").Replace(")", ""));
        }

        /// <summary>
        /// True when both the access token and the proof key exist, either both in the key chain
        /// or, failing that, both in the settings cache. If the key chain has only one of them, the
        /// settings alone decide for both values.
        /// </summary>
        private bool HasValidCredentials
        {
            get
            {
                // Only the presence of each value matters here, so both lookups write into the
                // same throwaway variable.
                byte[] test;

                bool hasAccessToken = DefaultKeyChain.TryGetValue(AccessTokenKey, out test);
                bool hasProofKey = DefaultKeyChain.TryGetValue(ProofKeyKey, out test);

                // If the credentials cannot be found in the key chain, 
                // check the credential cache in the settings. 
                if ((!hasAccessToken) || (!hasProofKey))
                {
                    // A null in the settings means that value is missing; the two values are
                    // checked separately, so one non-null value is not enough.
                    hasAccessToken = (Settings.Instance.AccessToken != null);
                    hasProofKey = (Settings.Instance.ProofKey != null);
                }

                // Callers check this before and again after TryRequestSecurityToken; it decides
                // whether a request is sent at all.
                return (hasAccessToken && hasProofKey);
            }
        }

        /// <summary>
        /// Treats the key chain as the source of truth when it holds both values, and rewrites the
        /// settings cache if the cached copy differs. Otherwise it falls back to the cached
        /// settings, where either value may be null. The result pairs the access token (possibly
        /// null) with a signer.
        /// </summary>
        private MessageCredentials GetCredentials()
        {
            byte[] accessToken;
            bool hasAccessToken = DefaultKeyChain.TryGetValue(AccessTokenKey, out accessToken);

            byte[] proofKey;
            bool hasProofKey = DefaultKeyChain.TryGetValue(ProofKeyKey, out proofKey);

            if (hasAccessToken && hasProofKey)
            {
                byte[] cachedAccessToken = Settings.Instance.AccessToken;
                byte[] cachedProofKey = Settings.Instance.ProofKey;

                // Compares the byte contents, so the cache is rewritten only when a value actually
                // changed.
                if (!(ByteArrayComparer.Equals(accessToken, cachedAccessToken) && ByteArrayComparer.Equals(proofKey, cachedProofKey)))
                {
                    // The cache is cleared before the new values are written, the same order that
                    // UpdateCredentials uses.
                    Settings.Instance.AccessToken = null;
                    Settings.Instance.ProofKey = null;
                    Settings.Instance.AccessToken = accessToken;
                    Settings.Instance.ProofKey = proofKey;
                }
            }
            else
            {
                // No complete pair in the key chain, so the settings copies are used as they
                // stand, nulls included.
                accessToken = Settings.Instance.AccessToken;
                proofKey = Settings.Instance.ProofKey;
            }

            IMessageSignerFactory signer = null;
            // A full pair gives a signer keyed by both the app secret and the proof key. Without
            // the pair, only the app secret is used, which is the state in which a security token
            // is first requested.
            if ((accessToken != null) && (proofKey != null))
            {
                signer = MessageSignerService.Default.Create(AppSecret, proofKey);
            }
            else
            {
                signer = MessageSignerService.Default.Create(AppSecret);
            }

            return new MessageCredentials(accessToken, signer);
        }

        /// <summary>
        /// Stores a newly issued pair in both the key chain and the settings. It does nothing
        /// unless both values are non-null, so a failed or partial token response leaves the old
        /// credentials in place.
        /// </summary>
        private void UpdateCredentials(byte[] accessToken, byte[] proofKey)
        {
            if ((accessToken != null) && (proofKey != null))
            {
                // The old entries are removed before the new ones are written, so a stale value
                // never sits next to a new one under the same key.
                DefaultKeyChain.RemoveValue(AccessTokenKey);
                DefaultKeyChain.RemoveValue(ProofKeyKey);
                DefaultKeyChain.SetValue(AccessTokenKey, accessToken);
                DefaultKeyChain.SetValue(ProofKeyKey, proofKey);

                Settings.Instance.AccessToken = null;
                Settings.Instance.ProofKey = null;
                // The team belongs to the previous identity, so it is reset to 0; UpdateProgress
                // then stores the next team id the server reports that differs from 0.
                Settings.Instance.EventTeamId = 0;
                Settings.Instance.AccessToken = accessToken;
                Settings.Instance.ProofKey = proofKey;
            }
        }

        /// <summary>
        /// Replaces only the access token and keeps the current proof key. A null argument is
        /// ignored, so callers can pass a refresh field that the response may not contain.
        /// </summary>
        private void UpdateAccessToken(byte[] accessToken)
        {
            if (accessToken != null)
            {
                DefaultKeyChain.SetValue(AccessTokenKey, accessToken);
                Settings.Instance.AccessToken = accessToken;
            }
        }

        #region Synchronize

        /// <summary>
        /// Lets the next SyncProgressAsync call go ahead at once. If a sync is running, its finally
        /// block overwrites this value when it ends.
        /// </summary>
        public void ResetSyncTimer()
        {
            _nextSyncTime = DateTime.MinValue;
        }

        /// <summary>
        /// Timed progress sync. It returns false without contacting the server when the client is
        /// disabled or the interval has not passed. Otherwise it reserves the slot, makes sure
        /// credentials exist, sends the current progress, and returns whether the server accepted
        /// it.
        /// </summary>
        public async Task<bool> SyncProgressAsync()
        {
            // Checked before the lock, so a disabled client never reserves the sync slot.
            if (Settings.Instance.IsGameClientDisabled)
                return false;

            lock (_syncObject)
            {
                // For example, if a sync ended at time t, then _nextSyncTime is t + 30 s; a call
                // at t + 10 s returns false, and a call at t + 30 s or later goes ahead.
                if (DateTime.UtcNow < _nextSyncTime)
                {
                    return false;
                }
                // This will prevent another thread from setting up another invocation
                // assuming that the communication might take more than the wait time.
                _nextSyncTime = DateTime.MaxValue;
            }

            // Stays false when no credentials can be obtained, because in that case nothing is
            // sent.
            bool succeeded = false;
            try
            {
                // The token request may fail without throwing, so the check on the next step
                // decides whether anything is sent.
                if (!this.HasValidCredentials)
                {
                    await TryRequestSecurityToken();
                }

                if (this.HasValidCredentials)
                {
                    // Asks the server to merge the device statistics and to return the event
                    // statistics; TrySyncProgressAsync fills in the rest from local state.
                    SyncProgressRequestMessage request = new SyncProgressRequestMessage
                    {
                        RequestFlags = SyncProgressRequestFlags.SyncDeviceStatistics | SyncProgressRequestFlags.GetEventStatistics
                    };

                    bool retVal = await TrySyncProgressAsync(request);
                    succeeded = retVal;
                }
            }
            finally
            {
                // If the SyncProgressAsync() method was invoked to frequently, we stop it for 30
                // seconds regardless if the invokation succeeded or failed. 
                _nextSyncTime = DateTime.UtcNow + _minSyncInterval;
            }

            // False covers the interval block, a disabled client, missing credentials, a server
            // error code and a caught exception alike.
            return succeeded;
        }

        /// <summary>
        /// Fire-and-forget report of a finished level: the caller gets no result and cannot await
        /// it. Unlike SyncProgressAsync it ignores the interval, so every completion is sent while
        /// the client is enabled, and afterwards the interval restarts from the time it finished.
        /// </summary>
        public async void CompleteLevelAsync(
            int  levelIndex,
            int  powerupCount,
            bool didUseHints,
            int  autoplayCount,
            int  moveCount,
            string solutionId,
            int solutionMoveCount,
            byte[] solutionBytes
            )
        {
            if (Settings.Instance.IsGameClientDisabled)
                return;

            // This will prevent SyncProgressAsync() from initiating communication
            // until after our explicit invocation.
            _nextSyncTime = DateTime.MaxValue;

            // While this runs, _nextSyncTime holds MaxValue, so any timed SyncProgressAsync
            // returns false until the finally block below runs.
            try
            {
                if (!this.HasValidCredentials)
                {
                    await TryRequestSecurityToken();
                }

                if (this.HasValidCredentials)
                {
                    // Carries the completion details on top of the same two sync flags that a
                    // timed sync uses.
                    SyncProgressRequestMessage request = new SyncProgressRequestMessage
                    {
                        CompletedLevelIndex = levelIndex,
                        CompletedPowerups = powerupCount,
                        CompletedHints = didUseHints ? 1 : 0,
                        CompletedAutoplays = autoplayCount,
                        CompletedMoveCount = moveCount,
                        RequestFlags = SyncProgressRequestFlags.SyncDeviceStatistics | SyncProgressRequestFlags.GetEventStatistics
                    };

                    // The solution is attached only when all its parts are present, it has at
                    // least one move, and no power-ups were used. For example, powerupCount 1
                    // drops the solution, but the completion counts are still sent.
                    if ((solutionId != null) && (solutionBytes != null) && (solutionMoveCount > 0) && (powerupCount == 0))
                    {
                        request.CompletedSolutionId = solutionId;
                        request.CompletedSolutionMoveCount = solutionMoveCount;
                        request.CompletedSolutionBytes = solutionBytes;
                    }

                    // The boolean result is not used; the server's reply is still applied through
                    // UpdateProgress when it succeeds.
                    await TrySyncProgressAsync(request);
                }
            }
            finally
            {
                // Set the next allowed sync time
                _nextSyncTime = DateTime.UtcNow + _minSyncInterval;
            }
        }

        /// <summary>
        /// Returns the stored device id. On first use it takes the id the platform gives for this
        /// application, or a random one if the platform gives none, and saves it so that later
        /// syncs send the same id.
        /// </summary>
        private DeviceIdentifier EnsureDeviceId()
        {
            DeviceIdentifier deviceId = Settings.Instance.DeviceId;
            if (deviceId == null)
            {
                deviceId = DeviceIdentification.GetDeviceIdentifierForApplication("com.draritia.matchsolitaire");
                if (deviceId == null)
                {
                    deviceId = DeviceIdentifier.CreateRandomDeviceIdentifier();
                }

                Settings.Instance.DeviceId = deviceId;
            }

            return deviceId;
        }

        /// <summary>
        /// Writes the server's view of progress back into local state: team, refreshed access
        /// token, journey level, per-generator indexes, daily challenge, and, when the flags say
        /// they are included, device and event statistics. It runs only for a successful sync
        /// response.
        /// </summary>
        private void UpdateProgress(SyncProgressResponseMessage response)
        {
            // Update team Id if the sync response has the team Id set (a new team ID was assigned)
            if (response.TeamId != Settings.Instance.EventTeamId)
                UpdateTeam(response.TeamId);

            // Update the access token in the key chain and the settings
            if (response.RefreshTokenBytes != null)
            {
                // The refresh token replaces only the access token; the proof key stays the same.
                UpdateAccessToken(response.RefreshTokenBytes);
            }

            // Update the synced journey level
            if (response.JourneyLevelIndex != Settings.Instance.SyncedLevelIndex)
            {
                // Written only when the value changed, so the settings are not touched on every
                // sync.
                Settings.Instance.SyncedLevelIndex = response.JourneyLevelIndex;
            }

            // Journey user statistics, the seven level indexes and the daily-challenge values are
            // applied on every successful sync, whatever the response flags are.
            Journey.Main.SyncUserStatistics(response.JourneyPerfectGamesCount, response.JourneyWorldRecordsCount);

            // Each generator gets back the index that TrySyncProgressAsync sent from its
            // CurrentSeed, as merged by the server.
            MatchSolitaire.ViewModel.LevelGenerator.Level1.SetSyncedStatistics(response.Level1Index);
            MatchSolitaire.ViewModel.LevelGenerator.Level2.SetSyncedStatistics(response.Level2Index);
            MatchSolitaire.ViewModel.LevelGenerator.Level3.SetSyncedStatistics(response.Level3Index);
            MatchSolitaire.ViewModel.LevelGenerator.Level4.SetSyncedStatistics(response.Level4Index);
            MatchSolitaire.ViewModel.LevelGenerator.Level5.SetSyncedStatistics(response.Level5Index);
            MatchSolitaire.ViewModel.LevelGenerator.Level6.SetSyncedStatistics(response.Level6Index);
            MatchSolitaire.ViewModel.LevelGenerator.Level7.SetSyncedStatistics(response.Level7Index);

            // Mirrors the daily and streak values that TrySyncProgressAsync read from
            // GetSyncStatistics, in the same order.
            DailyChallenge.Instance.SyncStatistics(
                response.DailyPeriod, response.DailyLevel, response.DailyCount,
                response.StreakPeriod, response.StreakCount, response.StreakScore, response.StreakRating);

            // Device statistics are applied only when the server marks them as included, even
            // though every sync request here asks for them.
            if (response.ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesDeviceStatistics))
            {
                // Update device statistics if the repsonse has it set
                Journey.Main.SyncDeviceStatistics(
                    response.SyncVersion,
                    response.CoinCount,
                    response.HintCount,
                    response.SinkCount,
                    response.WildCount,
                    response.CollectCount);
            }

            // Event statistics are likewise applied only when the flag is set in the response.
            if (response.ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesEventStatistics))
            {
                EventManager.Instance.UpdateStatistics(
                    response.EventId,
                    response.EventStatus,
                    response.EventEndTime,
                    response.EventNextStartTime,
                    response.EventValue,
                    response.EventTeam1Score,
                    response.EventTeam2Score,
                    response.EventTeam3Score,
                    response.EventTeam4Score,
                    response.EventUserTicketCount,
                    response.EventWinningTicketValue);
            }

            // A zero or negative reward is ignored, so only a positive referral reward is claimed
            // locally.
            if (response.CoinReward > 0)
            {
                InvitationManager.Instance.ClaimReferralReward(response.CoinReward);
            }

            // Raise the ProgressSynced event
            if (ProgressSynced != null)
                ProgressSynced(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used both by sync responses and by a successful team join.
        /// </summary>
        private void UpdateTeam(int teamId)
        {
            Settings.Instance.EventTeamId = teamId;
        }

        private void UpdateInvitation(UInt64 invitationCode)
        {
            Settings.Instance.InvitationCode = invitationCode;
        }

        #endregion

        #region Service Calls

        /// <summary>
        /// Obtains a new access token and proof key pair and stores it through UpdateCredentials.
        /// The callers here use it only when HasValidCredentials is false, so GetCredentials then
        /// supplies a signer made from the app secret alone. It returns true only on a Success
        /// code; callers ignore this and check HasValidCredentials again.
        /// </summary>
        async private Task<bool> TryRequestSecurityToken()
        {
            Trace.Write(2813950468u, "TryRequestSecurityToken");

            RequestSecurityTokenRequestMessage  request = new RequestSecurityTokenRequestMessage();
            RequestSecurityTokenResponseMessage response = new RequestSecurityTokenResponseMessage();


            try
            {
                // The response object is passed in and filled by SendMessage, and it is read
                // afterwards.
                await _messagingClient.SendMessage<RequestSecurityTokenResponseMessage>(_rstEndpointAddress, this.GetCredentials(), request, response, true);
                if (response.ErrorCode == AuthorizationErrorCode.Success)
                {
                    // A success reply missing either value changes nothing, because
                    // UpdateCredentials needs both.
                    UpdateCredentials(response.AccessToken, response.ProofKey);
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Send failures are logged and reported as false instead of being thrown to the
                // caller.
                Trace.Write(609579236u, exception);
            }

            return false;
        }

        /// <summary>
        /// Fills the request with the current local progress, the device id, optional device
        /// statistics and any pending event points, then sends it. A Success reply is applied
        /// through UpdateProgress, and UpgradeRequired clears the stored credentials. It returns
        /// true only for Success.
        /// </summary>
        private async Task<bool> TrySyncProgressAsync(SyncProgressRequestMessage request)
        {
            Trace.Write(2459303355u, "SyncProgressAsync");

            // Nothing to do until the user has logged in
            if (!this.HasValidCredentials)
            {
                // The callers have already checked this; it is checked again because the method
                // sends nothing without a token.
                return false;
            }

            // Update progress
            request.JourneyLevelIndex = MatchSolitaire.ViewModel.Journey.Main.FurthestLevelIndex;
            request.JourneyPerfectGamesCount = MatchSolitaire.ViewModel.Journey.Main.PerfectGamesCount;
            request.JourneyWorldRecordsCount = MatchSolitaire.ViewModel.Journey.Main.WorldRecordsCount;
            // The sync field for each generator is filled from its statistics' CurrentSeed.
            request.Level1Index = MatchSolitaire.ViewModel.LevelGenerator.Level1.GetStatistics().CurrentSeed;
            request.Level2Index = MatchSolitaire.ViewModel.LevelGenerator.Level2.GetStatistics().CurrentSeed;
            request.Level3Index = MatchSolitaire.ViewModel.LevelGenerator.Level3.GetStatistics().CurrentSeed;
            request.Level4Index = MatchSolitaire.ViewModel.LevelGenerator.Level4.GetStatistics().CurrentSeed;
            request.Level5Index = MatchSolitaire.ViewModel.LevelGenerator.Level5.GetStatistics().CurrentSeed;
            request.Level6Index = MatchSolitaire.ViewModel.LevelGenerator.Level6.GetStatistics().CurrentSeed;
            request.Level7Index = MatchSolitaire.ViewModel.LevelGenerator.Level7.GetStatistics().CurrentSeed;

            int dailyPeriod = 0;
            int dailyLevel = 0;
            GameSeriesStatistics dailyStatistics;
            // The period and level come straight from the out parameters; the counts, streak,
            // score and rating come from the returned statistics object.
            DailyChallenge.Instance.GetSyncStatistics(out dailyPeriod, out dailyLevel, out dailyStatistics);

            request.DailyPeriod = dailyPeriod;
            request.DailyLevel = dailyLevel;
            request.DailyCount = dailyStatistics.CompletedCount;
            request.StreakPeriod = dailyStatistics.Period;
            request.StreakCount = dailyStatistics.Streak;
            request.StreakScore = dailyStatistics.NextPeriodScore;
            request.StreakRating = dailyStatistics.Rating;

            // Update Device ID
            DeviceIdentifier deviceId = EnsureDeviceId();
            // The device id is sent on every sync, and EnsureDeviceId creates and saves it on the
            // first call.
            request.DeviceId = deviceId.ToByteArray();

            // Update device statistics
            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.SyncDeviceStatistics))
            {
                // Filled only when the caller set SyncDeviceStatistics, which both callers here
                // always do.
                request.SyncVersion = MatchSolitaire.ViewModel.Journey.Main.SyncVersion;
                request.CoinCount = MatchSolitaire.ViewModel.Journey.Main.CoinCount;
                request.HintCount = MatchSolitaire.ViewModel.Journey.Main.GetItemCount(PowerUp.Hint);
                request.SinkCount = MatchSolitaire.ViewModel.Journey.Main.GetItemCount(PowerUp.Sink);
                request.WildCount = MatchSolitaire.ViewModel.Journey.Main.GetItemCount(PowerUp.Wild);
                request.CollectCount = MatchSolitaire.ViewModel.Journey.Main.GetItemCount(PowerUp.Collect);
            }

            // Update event values
            EventManager eventManager = EventManager.Instance;
            // Points are sent only when a team is selected and the dequeued amount is positive.
            // The UpdateEventStatistics flag is added only in that case, so the server applies the
            // points only when they are present.
            if (eventManager.HasSelectedTeam)
            {
                // Dequeuing takes the pending points out of the event manager before the request
                // is sent.
                int eventValue = eventManager.DequeueTeamPoints();
                if (eventValue > 0)
                {
                    request.EventTeamId = eventManager.TeamId;
                    request.EventPointsAdded = eventValue;

                    request.RequestFlags |= SyncProgressRequestFlags.UpdateEventStatistics;
                }
            }

            // Create a response message container
            SyncProgressResponseMessage response = new SyncProgressResponseMessage();

            // Send request and wait for a response
            try
            {
                // Both the ErrorCode value and the exception decide the result; any other error
                // code falls through to false.
                await _messagingClient.SendMessage<SyncProgressResponseMessage>(_syncEndpointAddress, this.GetCredentials(), request, response);
                if (response.ErrorCode == (int)ErrorCode.Success)
                {
                    UpdateProgress(response);
                    return true;
                }
                else if (response.ErrorCode == (int)ErrorCode.UpgradeRequired)
                {
                    // Log out by clearing the authentication information.
                    DefaultKeyChain.RemoveValue(AccessTokenKey);
                    DefaultKeyChain.RemoveValue(ProofKeyKey);
                    // The settings copies are cleared as well, because HasValidCredentials falls
                    // back to them; without this, the client would still count as logged in.
                    Settings.Instance.AccessToken = null;
                    Settings.Instance.ProofKey = null;
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the send or from applying the reply are logged, and the method
                // returns false.
                Trace.Write(1984249312u, exception);
            }

            return false;
        }

        /// <summary>
        /// Gets a user's ranking
        /// </summary>
        /// <returns>A GetStatsResult structure with the fields populated from the response or an error code.</returns>
        public async Task<GetStatsResult> TryGetStatsAsync(int journeyLevel, bool requestHistogramData)
        {
            // Returned as created when the client is disabled or no credentials can be obtained.
            GetStatsResult result = new GetStatsResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                StatsRequestMessage request = new StatsRequestMessage
                {
                    JourneyLevel = journeyLevel,
                    RequestFlags = requestHistogramData ? StatsRequestFlags.Histogram : StatsRequestFlags.None
                };

                StatsResponseMessage response = new StatsResponseMessage();

                try
                {
                    // The response fields are copied without checking any error code; Success only
                    // means that the exchange finished without an exception.
                    await _messagingClient.SendMessage<StatsResponseMessage>(_statsEndpointAddress, this.GetCredentials(), request, response);
                    result.Rank = response.Rank;
                    result.NextLevelId = response.NextLevelId;
                    result.PreviousLevelId = response.PreviousLevelId;
                    result.TopPercent = response.TopPercent;
                    result.HistogramData = response.HistogramData;
                    result.Success = true;
                }
                catch (Exception exception)
                {
                    result.Success = false;
                    Trace.Write(1188150933u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the server to put the user on a team. On success it stores the refreshed access
        /// token and the team id the server confirms, which may differ from the id that was asked
        /// for.
        /// </summary>
        public async Task<bool> TryJoinTeamAsync(int teamId)
        {
            bool success = false;

            if (Settings.Instance.IsGameClientDisabled)
                return success;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                EventRequestMessage request = new EventRequestMessage
                {
                    RequestFlags = EventRequestFlags.JoinTeam,
                    TeamId = teamId
                };

                EventResponseMessage response = new EventResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<EventResponseMessage>(_eventEndpointAddress, this.GetCredentials(), request, response);

                    // The response's own Success flag decides the result, not an error code.
                    success = response.Success;

                    if (success)
                    {
                        UpdateAccessToken(response.RefreshTokenBytes);
                        UpdateTeam(response.TeamId);
                    }
                }
                catch (Exception exception)
                {
                    success = false;
                    Trace.Write(3538253294u, exception);
                }
            }

            return success;
        }

        /// <summary>
        /// Spends tickets on an event and, on success, stores the ticket count the server returns
        /// for that event.
        /// </summary>
        public async Task<bool> TryEnterEventAsync(int eventId, int ticketCount)
        {
            bool success = false;

            if (Settings.Instance.IsGameClientDisabled)
                return success;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                EventRequestMessage request = new EventRequestMessage
                {
                    RequestFlags = EventRequestFlags.EnterEvent,
                    EventId = eventId,
                    TicketCount = ticketCount
                };

                EventResponseMessage response = new EventResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<EventResponseMessage>(_eventEndpointAddress, this.GetCredentials(), request, response);

                    success = response.Success;

                    if (success)
                    {
                        EventManager.Instance.UpdateTicketCount(eventId, response.TicketCount);
                    }
                }
                catch (Exception exception)
                {
                    success = false;
                    Trace.Write(1035769122u, exception);
                }
            }

            return success;
        }

        /// <summary>
        /// Claims an event reward. On success it copies the coin reward and sets the local ticket
        /// count for that event to 0.
        /// </summary>
        public async Task<EventRewardResult> TryClaimRewardAsync(int eventId)
        {
            EventRewardResult result = new EventRewardResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                EventRequestMessage request = new EventRequestMessage
                {
                    RequestFlags = EventRequestFlags.ClaimReward,
                    EventId = eventId
                };

                EventResponseMessage response = new EventResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<EventResponseMessage>(_eventEndpointAddress, this.GetCredentials(), request, response);

                    // Success and the reward come only from the response; an exception leaves the
                    // result as it was created.
                    result.Success = response.Success;

                    if (response.Success)
                    {
                        result.CoinReward = response.CoinReward;
                        EventManager.Instance.UpdateTicketCount(eventId, 0);
                    }
                }
                catch (Exception exception)
                {
                    Trace.Write(2703917758u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches the user's invitation code and saves it in the settings when the error code is
        /// 0.
        /// </summary>
        public async Task<bool> TryGetInvitationCodeAsync()
        {
            bool success = false;

            if (Settings.Instance.IsGameClientDisabled)
                return success;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                InvitationRequestMessage request = new InvitationRequestMessage
                {
                    RequestFlags = InvitationRequestFlags.GetInvitationCode,
                };

                InvitationResponseMessage response = new InvitationResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<InvitationResponseMessage>(_invitationEndpointAddress, this.GetCredentials(), request, response);

                    success = (response.ErrorCode == 0);

                    if (success)
                    {
                        UpdateInvitation(response.InvitationCode);
                    }
                }
                catch (Exception exception)
                {
                    success = false;
                    Trace.Write(2361244210u, exception);
                }
            }

            return success;
        }

        /// <summary>
        /// Redeems someone else's invitation code. The server's error code is passed back as it is,
        /// and the coin reward is filled in only on Success.
        /// </summary>
        public async Task<InvitationRewardResult> TryClaimInvitationRewardAsync(UInt64 invitationCode)
        {
            InvitationRewardResult result = new InvitationRewardResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                InvitationRequestMessage request = new InvitationRequestMessage
                {
                    RequestFlags = InvitationRequestFlags.ClaimInvitationReward,
                    InvitationCode = invitationCode,
                };

                InvitationResponseMessage response = new InvitationResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<InvitationResponseMessage>(_invitationEndpointAddress, this.GetCredentials(), request, response);

                    // The integer code is cast to ErrorCode without checking, so any value the
                    // server sends is passed on.
                    result.ErrorCode = (ErrorCode)response.ErrorCode;
                    if (result.ErrorCode == ErrorCode.Success)
                    {
                        result.CoinReward = response.CoinReward;
                    }
                }
                catch (Exception exception)
                {
                    Trace.Write(2269600243u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Turns coins into a promo code in two steps: fetch a code and nonce, then activate that
        /// code with the nonce and the coin amount. It stops before any network call if the journey
        /// holds fewer coins than requested.
        /// </summary>
        public async Task<CreatePromoCodeResult> TryCreatePromoCodeAsync(int coins)
        {
            CreatePromoCodeResult result = new CreatePromoCodeResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // For example, with 40 coins and a request for 50, the result is returned untouched
            // and nothing is sent.
            if (Journey.Main.CoinCount < coins)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                PromoRequestMessage getRequest = new PromoRequestMessage
                {
                    RequestFlags = PromoRequestFlags.GetPromoCode
                };

                PromoResponseMessage getResponse = new PromoResponseMessage();

                try
                {
                    // The same extra arguments, true and 0, are used on every promo and link call
                    // here.
                    await _messagingClient.SendMessage<PromoResponseMessage>(_promoEndpointAddress, this.GetCredentials(), getRequest, getResponse, true, 0);

                    if (getResponse.ErrorCode == (int)ErrorCode.Success)
                    {
                        // The nonce from the first reply must be sent back with the same promo
                        // code, so this request can only be built after the first one succeeds.
                        PromoRequestMessage activateRequest = new PromoRequestMessage
                        {
                            RequestFlags = PromoRequestFlags.ActivatePromoCode,
                            PromoCode = getResponse.PromoCode,
                            Nonce = getResponse.Nonce,
                            Coins = coins,
                        };

                        PromoResponseMessage activateResponse = new PromoResponseMessage();

                        try
                        {
                            await _messagingClient.SendMessage<PromoResponseMessage>(_promoEndpointAddress, this.GetCredentials(), activateRequest, activateResponse, true, 0);

                            if (activateResponse.ErrorCode == (int)ErrorCode.Success)
                            {
                                // Coins are taken locally only after the server confirms
                                // activation; if activation fails or throws, the local coin count
                                // stays the same.
                                Journey.Main.PurchasePromoCode(coins);
                                result.ErrorCode = ErrorCode.Success;
                                // The code returned to the caller comes from the first reply; the
                                // activation reply is checked only for its error code.
                                result.PromoCode = getResponse.PromoCode;
                            }
                            else
                            {
                                result.ErrorCode = (ErrorCode)activateResponse.ErrorCode;
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure in either step is reported as CommunicationError, so the
                            // caller cannot tell which step failed.
                            result.ErrorCode = ErrorCode.CommunicationError;
                            Trace.Write(3390474963u, exception);
                        }
                    }
                    else
                    {
                        result.ErrorCode = (ErrorCode)getResponse.ErrorCode;
                    }
                }
                catch (Exception exception)
                {
                    result.ErrorCode = ErrorCode.CommunicationError;
                    Trace.Write(3390474963u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Redeems a promo code and returns the server's error code, plus the coin reward on
        /// Success; coins are not added locally here.
        /// </summary>
        public async Task<PromoRewardResult> TryClaimPromoRewardAsync(UInt64 promoCode)
        {
            PromoRewardResult result = new PromoRewardResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                PromoRequestMessage request = new PromoRequestMessage
                {
                    RequestFlags = PromoRequestFlags.ClaimPromoReward,
                    PromoCode = promoCode,
                };

                PromoResponseMessage response = new PromoResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<PromoResponseMessage>(_promoEndpointAddress, this.GetCredentials(), request, response, true, 0);

                    result.ErrorCode = (ErrorCode)response.ErrorCode;
                    if (result.ErrorCode == ErrorCode.Success)
                    {
                        result.CoinReward = response.CoinReward;
                    }
                }
                catch (Exception exception)
                {
                    Trace.Write(4268670470u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches the user's promo history. The list is copied only on Success, and an exception
        /// leaves the result as it was created.
        /// </summary>
        public async Task<PromoHistoryResult> TryGetPromoHistoryAsync()
        {
            PromoHistoryResult result = new PromoHistoryResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                PromoRequestMessage request = new PromoRequestMessage
                {
                    RequestFlags = PromoRequestFlags.GetPromoHistory,
                };

                PromoResponseMessage response = new PromoResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<PromoResponseMessage>(_promoEndpointAddress, this.GetCredentials(), request, response, true, 0);

                    result.ErrorCode = (ErrorCode)response.ErrorCode;
                    if (result.ErrorCode == ErrorCode.Success)
                    {
                        result.PromoInfos = response.PromoInfos;
                    }
                }
                catch (Exception exception)
                {
                    Trace.Write(3550571681u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a link code in two steps: fetch a nonce, then request the code with that nonce.
        /// A failure in either step shows up as that step's error code, or as Undefined if an
        /// exception was thrown.
        /// </summary>
        public async Task<CreateLinkCodeResult> TryCreateLinkCodeAsync()
        {
            CreateLinkCodeResult result = new CreateLinkCodeResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                LinkRequestMessage getRequest = new LinkRequestMessage
                {
                    RequestFlags = LinkRequestFlags.GetNonce
                };

                LinkResponseMessage getResponse = new LinkResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<LinkResponseMessage>(_linkEndpointAddress, this.GetCredentials(), getRequest, getResponse, true, 0);

                    if (getResponse.ErrorCode == (int)ErrorCode.Success)
                    {
                        // The nonce from the first reply is the only data the create request
                        // carries apart from its flag.
                        LinkRequestMessage createRequest = new LinkRequestMessage
                        {
                            RequestFlags = LinkRequestFlags.CreateLinkCode,
                            Nonce = getResponse.Nonce,
                        };

                        LinkResponseMessage createResponse = new LinkResponseMessage();

                        try
                        {
                            await _messagingClient.SendMessage<LinkResponseMessage>(_linkEndpointAddress, this.GetCredentials(), createRequest, createResponse, true, 0);

                            if (createResponse.ErrorCode == (int)ErrorCode.Success)
                            {
                                result.ErrorCode = ErrorCode.Success;
                                result.LinkCode = createResponse.LinkCode;
                            }
                            else
                            {
                                result.ErrorCode = (ErrorCode)createResponse.ErrorCode;
                            }
                        }
                        catch (Exception exception)
                        {
                            result.ErrorCode = ErrorCode.Undefined;
                            Trace.Write(3390474963u, exception);
                        }
                    }
                    else
                    {
                        result.ErrorCode = (ErrorCode)getResponse.ErrorCode;
                    }
                }
                catch (Exception exception)
                {
                    result.ErrorCode = ErrorCode.Undefined;
                    Trace.Write(3390474963u, exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Links this device with a link code using the same nonce-then-request pattern. On Success
        /// it stores the refreshed access token the server returns.
        /// </summary>
        public async Task<ErrorCode> TryLinkDeviceAsync(UInt64 linkCode)
        {
            // default(ErrorCode) is also what the method returns when the client is disabled, when
            // no credentials can be obtained, or when an exception is caught.
            ErrorCode result = default(ErrorCode);

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (!this.HasValidCredentials)
            {
                await TryRequestSecurityToken();
            }

            if (this.HasValidCredentials)
            {
                LinkRequestMessage getRequest = new LinkRequestMessage
                {
                    RequestFlags = LinkRequestFlags.GetNonce
                };

                LinkResponseMessage getResponse = new LinkResponseMessage();

                try
                {
                    await _messagingClient.SendMessage<LinkResponseMessage>(_linkEndpointAddress, this.GetCredentials(), getRequest, getResponse, true, 0);

                    if (getResponse.ErrorCode == (int)ErrorCode.Success)
                    {
                        LinkRequestMessage createRequest = new LinkRequestMessage
                        {
                            RequestFlags = LinkRequestFlags.LinkDevice,
                            Nonce = getResponse.Nonce,
                            LinkCode = linkCode,
                        };

                        LinkResponseMessage createResponse = new LinkResponseMessage();

                        try
                        {
                            await _messagingClient.SendMessage<LinkResponseMessage>(_linkEndpointAddress, this.GetCredentials(), createRequest, createResponse, true, 0);

                            // The server's error code is returned as it is; only Success updates
                            // the access token.
                            result = (ErrorCode)createResponse.ErrorCode;
                            if (result == ErrorCode.Success)
                            {
                                UpdateAccessToken(createResponse.RefreshTokenBytes);
                            }
                        }
                        catch (Exception exception)
                        {
                            Trace.Write(4268670470u, exception);
                        }
                    }
                    else
                    {
                        result = (ErrorCode)getResponse.ErrorCode;
                    }
                }
                catch (Exception exception)
                {
                    Trace.Write(4268670470u, exception);
                }
            }

            return result;
        }

        #endregion
    }
}
