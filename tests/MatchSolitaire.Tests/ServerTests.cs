using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;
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
        /// <summary>
        /// Set by the module initializer before any fixture starts, and shared by every start of
        /// the server.
        /// </summary>
        private static int _port;
        private readonly string _statePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        private Process _server;

        // HttpClient takes its proxy on its first request, so every request of the process goes to the port the
        // stand-in will listen on: GameClient's .example host is reached through it.
        [ModuleInitializer]
        internal static void UseServerAsProxy()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            HttpClient.DefaultProxy = new WebProxy("http://" + listener.LocalEndpoint + "/");
            listener.Stop();
        }

        public ServerFixture()
        {
            // ??= keeps services that are already registered.
            ServiceRegistry.Default.LocalSettings ??= new LocalSettingsService();
            ServiceRegistry.Default.ApplicationIdentity ??= new ApplicationIdentityService();

            string root = AppContext.BaseDirectory;
            // Walks up from the output directory; if no folder above has stubs/GameServer, root
            // becomes null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "stubs", "GameServer")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string server = Directory.GetFiles(Path.Combine(root, "stubs", "GameServer", "bin"), "GameServer.dll", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();

            Start(server, null);
        }

        /// <summary>Starts the stand-in again on the same port and state, taking the given date (yyyy-MM-dd) as today.</summary>
        public void Restart(string today)
        {
            // Waiting for the exit frees the port and the state file before the new start.
            _server.Kill();
            _server.WaitForExit();
            // The first argument is the server's path, so the same build starts again.
            Start(_server.StartInfo.ArgumentList[0], today);
        }

        private void Start(string server, string today)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(server);
            startInfo.ArgumentList.Add(_port.ToString());
            startInfo.ArgumentList.Add(_statePath);
            if (today != null)
            {
                startInfo.ArgumentList.Add(today);
            }

            _server = Process.Start(startInfo);
            // Blocks until the server's first line, so no request is sent before it listens.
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
        /// Sends a sync as another device of this account would.
        /// </summary>
        private static async Task SyncFromOtherDevice(int journeyLevelIndex)
        {
            using (var client = new HttpMessagingClient("test", 3, new byte[0]))
            {
                // Signs with this device's proof key and access token, so the server sees the same
                // account.
                var signer = MessageSignerService.Default.Create(AppSecret, Settings.Instance.ProofKey);
                var request = new SyncProgressRequestMessage { JourneyLevelIndex = journeyLevelIndex };
                await client.SendMessage(new Uri(GameClient.ServiceAddress + "sync.ashx"), new MessageCredentials(Settings.Instance.AccessToken, signer), request, new SyncProgressResponseMessage());
            }
        }

        [Fact]
        public async Task FirstContactGetsTokenAndSyncReturnsMergedProgress()
        {
            // A fresh device, so this first sync is a first contact and hands out a token.
            GameFixture.SwitchDevice();
            Assert.True(await Client.SyncProgressAsync());
            Assert.NotNull(Settings.Instance.AccessToken);

            // 700 past anything this device has reached, so the synced value can only come from
            // the other device.
            int level = Journey.Main.FurthestLevelIndex + 700;
            await SyncFromOtherDevice(level);
            // The timer is reset so the second sync runs straight after the first.
            Client.ResetSyncTimer();
            Assert.True(await Client.SyncProgressAsync());
            Assert.Equal(level, Settings.Instance.SyncedLevelIndex);
        }
    }
}
