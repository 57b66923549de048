using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Match.Client;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;
using NorreTo.KeyChain;
using NorreTo.Messaging;
using NorreTo.PlatformServices;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/GameServer, built beside the tests) on 127.0.0.1 with an empty state file.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private static int _port;
        private readonly string _statePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        private readonly Process _server;

        // HttpClient takes its proxy on its first request, so every request of the process goes to the port the
        // stand-in will listen on: GameClient's .example host is reached through it.
        [ModuleInitializer]
        internal static void UseServerAsProxy()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            HttpClient.DefaultProxy = new WebProxy("http://" + listener.LocalEndpoint + "/");
            listener.Stop();
        }

        public ServerFixture()
        {
            ServiceRegistry.Default.LocalSettings ??= new LocalSettingsService();
            ServiceRegistry.Default.ApplicationIdentity ??= new ApplicationIdentityService();

            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "GameServer")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string server = Directory.GetFiles(Path.Combine(root, "stubs", "GameServer", "bin"), "GameServer.dll", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();

            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(server);
            startInfo.ArgumentList.Add(_port.ToString());
            startInfo.ArgumentList.Add(_statePath);
            _server = Process.Start(startInfo);
            _server.StandardOutput.ReadLine(); // "Listening on ..."
        }

        public void Dispose()
        {
            _server.Kill();
            _server.Dispose();
            File.Delete(_statePath);
        }
    }

    // GameClient and the settings are one per process: these tests run alone.
    [CollectionDefinition("Server", DisableParallelization = true)]
    public class ServerCollection
    {
    }

    [Collection("Server")]
    public class ServerTests : IClassFixture<ServerFixture>
    {
        private static readonly byte[] AppSecret = new byte[64]; // GameClient.AppSecret

        private static GameClient Client => GameClient.Instance;

        /// <summary>
        /// Makes this process another device: it forgets its credentials (the next call gets a new account) or takes
        /// those given. Returns the credentials it had.
        /// </summary>
        private static (byte[], byte[]) SwitchDevice((byte[] AccessToken, byte[] ProofKey) device = default)
        {
            var previous = (Settings.Instance.AccessToken, Settings.Instance.ProofKey);
            var keyChain = new KeyChain("com.draritia.matchsolitaire");
            keyChain.RemoveValue("accessToken");
            keyChain.RemoveValue("proofKey");
            Settings.Instance.AccessToken = device.AccessToken;
            Settings.Instance.ProofKey = device.ProofKey;
            Settings.Instance.InvitationCode = 0;
            Client.ResetSyncTimer();
            return previous;
        }

        /// <summary>
        /// Sends a sync as another device of this account would, signed with the given application secret.
        /// </summary>
        private static async Task SyncFromOtherDevice(int journeyLevelIndex, byte[] appSecret)
        {
            using (var client = new HttpMessagingClient("test", 3, new byte[0]))
            {
                var signer = MessageSignerService.Default.Create(appSecret, Settings.Instance.ProofKey);
                var request = new SyncProgressRequestMessage { JourneyLevelIndex = journeyLevelIndex };
                await client.SendMessage(new Uri(GameClient.ServiceAddress + "sync.ashx"), new MessageCredentials(Settings.Instance.AccessToken, signer), request, new SyncProgressResponseMessage());
            }
        }

        [Fact]
        public async Task FirstContactGetsTokenAndSyncReturnsMergedProgress()
        {
            SwitchDevice();
            Assert.True(await Client.SyncProgressAsync());
            Assert.NotNull(Settings.Instance.AccessToken);

            int level = Journey.Main.FurthestLevelIndex + 700;
            await SyncFromOtherDevice(level, AppSecret);
            Client.ResetSyncTimer();
            Assert.True(await Client.SyncProgressAsync());
            Assert.Equal(level, Settings.Instance.SyncedLevelIndex);
        }

        [Fact]
        public async Task RequestWithBadSignatureIsRefused()
        {
            SwitchDevice();
            Assert.True(await Client.SyncProgressAsync());
            await Assert.ThrowsAnyAsync<Exception>(() => SyncFromOtherDevice(1, new byte[] { 1 }));
        }

        [Fact]
        public async Task StatsRankPlayersByJourneyLevel()
        {
            SwitchDevice();
            Assert.True(await Client.SyncProgressAsync());
            await SyncFromOtherDevice(100000, AppSecret);

            SwitchDevice();
            GetStatsResult stats = await Client.TryGetStatsAsync(99999, true);
            Assert.True(stats.Success);
            Assert.Equal(2, stats.Rank);
            Assert.Equal(100000, stats.NextLevelId);
            int[] histogram = HistogramEncoding.Decode(stats.HistogramData);
            Assert.Equal(201, histogram.Length);
            Assert.Equal(1, histogram[200]);
        }

        [Fact]
        public async Task GiftIsRedeemedOnceByAnotherPlayer()
        {
            SwitchDevice();
            Journey.Main.CollectReward(Reward.CreateCoinReward(50));
            CreatePromoCodeResult gift = await Client.TryCreatePromoCodeAsync(50);
            Assert.Equal(ErrorCode.Success, gift.ErrorCode);
            Assert.Equal(PromoRewardErrorCode.OwnCode, (int)(await Client.TryClaimPromoRewardAsync(gift.PromoCode)).ErrorCode);

            var sender = SwitchDevice();
            PromoRewardResult first = await Client.TryClaimPromoRewardAsync(gift.PromoCode);
            Assert.Equal(ErrorCode.Success, first.ErrorCode);
            Assert.Equal(50, first.CoinReward);
            Assert.Equal(PromoRewardErrorCode.AlreadyClaimed, (int)(await Client.TryClaimPromoRewardAsync(gift.PromoCode)).ErrorCode);

            SwitchDevice(sender);
            PromoInfo sent = Assert.Single((await Client.TryGetPromoHistoryAsync()).PromoInfos);
            Assert.True(sent.IsComplete);
        }

        [Fact]
        public async Task LinkCodeAttachesAnotherDeviceToTheAccount()
        {
            SwitchDevice();
            CreateLinkCodeResult link = await Client.TryCreateLinkCodeAsync();
            Assert.Equal(ErrorCode.Success, link.ErrorCode);
            Assert.Equal(ErrorCode.LinkingLimitExceeded, await Client.TryLinkDeviceAsync(link.LinkCode));
            Assert.True(await Client.TryGetInvitationCodeAsync());
            ulong invitationCode = Settings.Instance.InvitationCode;

            SwitchDevice();
            Assert.True((int)await Client.TryLinkDeviceAsync(link.LinkCode + 1) > 0);
            Assert.Equal(ErrorCode.Success, await Client.TryLinkDeviceAsync(link.LinkCode));
            Assert.True(await Client.TryGetInvitationCodeAsync());
            Assert.Equal(invitationCode, Settings.Instance.InvitationCode);
        }

        [Fact]
        public async Task InvitationIsClaimedOnce()
        {
            SwitchDevice();
            Assert.True(await Client.TryGetInvitationCodeAsync());
            ulong invitationCode = Settings.Instance.InvitationCode;

            SwitchDevice();
            InvitationRewardResult first = await Client.TryClaimInvitationRewardAsync(invitationCode);
            Assert.Equal(ErrorCode.Success, first.ErrorCode);
            Assert.Equal(100, first.CoinReward);
            Assert.Equal(InvitationRewardErrorCode.AlreadyClaimed, (int)(await Client.TryClaimInvitationRewardAsync(invitationCode)).ErrorCode);
        }
    }
}
