/*
 * Hosts the game: it registers platform services when constructed, then on initialize compares the
 * stored version with the build to detect an install or upgrade, picks layout metrics from the
 * orientation, starts the scene manager and journey, and ties sound, theme and purchases to
 * settings. Lifecycle overrides save and restore event state, sync progress and apply locale and
 * theme. Deep links go through HandleDeepLink, wait in _deepLinkUri, and run through
 * ExecuteDeepLink only while CanExecuteDeepLink is true. OnStart and OnResume set that flag and
 * OnDeactivated clears it. Running a link unwinds navigation to the root, then starts free play or
 * claims an invitation or promo reward.
 */
using System;
using System.IO;
using System.Resources;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.PlatformServices;
using MatchSolitaire.Localization;
using MatchSolitaire.ViewModel;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Size = NorreTo.Game.Size;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MatchSolitaire.View
{
    public class GameMain : GameBase
    {
        /// <summary>
        /// Set in the constructor to the most recently created instance, so static code can reach
        /// the running game.
        /// </summary>
        internal static GameMain GameInstance;

        /// <summary>
        /// Links under this base start free play. CanHandleDeepLink and OnDeepLink test the three
        /// bases in the same order, so a link matching more than one base takes the first match.
        /// </summary>
        internal static readonly Uri PlayLaunchUriBase = new Uri("https://links.example/play/");

        internal static readonly Uri InvitationLaunchUriBase = new Uri("https://links.example/download/");

        internal static readonly Uri RedeemLaunchUriBase = new Uri("https://links.example/redeem/");

        /// <summary>
        /// Pending deep link. HandleDeepLink sets it, and ExecuteDeepLink clears it after running
        /// or rejecting it. A newer accepted link replaces one that has not run yet.
        /// </summary>
        private Uri _deepLinkUri;

        /// <summary>
        /// Queried only on first install and only when no deep link is already pending. A non-null
        /// result is routed through HandleDeepLink on the synchronization context that was current
        /// in OnInstall.
        /// </summary>
        public Func<Task<Uri>> AttributionUriCallback;

        /// <summary>
        /// False until OnStart calls ExecuteDeepLink, and false again from OnDeactivated until
        /// OnResume. While it is false, HandleDeepLink only stores the link.
        /// </summary>
        private bool CanExecuteDeepLink;

        public GameMain()
        {
            // Set up the platform services.
            InitializePlatformServices();

            Content.RootDirectory = "Content";

            // This can be useful to allow class members to access the game instance.
            GameInstance = this;

            // Fixed timestep prevent various visual issues which can occur
            // on devices that have CPU clock throttling enabled (such as iPhone 6 Plus).
            IsFixedTimeStep = true;
        }

        #region Properties

        public bool IsZoomEnabled { get; set; }

        protected override bool IsFullScreen
        {
            get { return true; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Settings are initialized before the version check and the sound setup read them.
        /// </summary>
        protected override void OnInitialize()
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(OnInitialize));

            Settings.Instance.Initialize();

            var currentVersion = NorreTo.PlatformServices.ServiceRegistry.Default.ApplicationIdentity.BuildVersion;
            var upgradeVersion = Settings.Instance.UpgradeVersion;
            // A stored version of 0.0 marks a first run. Any other stored value that differs from
            // the build, older or newer, passes both versions to OnUpgrade.
            if (upgradeVersion == new Version(0, 0))
            {
                OnInstall();
            }
            else if (upgradeVersion != currentVersion)
            {
                OnUpgrade(upgradeVersion, currentVersion);
            }

            // Stored after the install or upgrade step, so the next launch of the same build skips
            // both.
            Settings.Instance.UpgradeVersion = currentVersion;

            // Set metrics before the scene manager loads the first scene.
            LayoutMetrics.Current = Orientation == Orientation.Landscape ? LayoutMetrics.LandscapeRight : LayoutMetrics.Portrait;
            VirtualSize = LayoutMetrics.Current.VirtualSceneSize;

            // The scene manager will load the first scene.
            SceneManager.Initialize(this);
            Journey.Main.Initialize();

            // Sound effects and music follow one setting, and Settings_PropertyChanged keeps them
            // in step afterwards.
            Sound.Enabled = Settings.Instance.SoundEnabled;
            MusicService.Instance.Enabled = Settings.Instance.SoundEnabled;

            // Not ready for audio ads
            AdManager.Instance.Muted = true;

            Settings.Instance.PropertyChanged += Settings_PropertyChanged;

            // Consumable and durable product IDs are registered, with OnProductPurchased as the
            // callback that credits each completed purchase to the journey.
            Store.InAppPurchaseManager.Instance.Initialize(StoreProductInfo.GetConsumableProductIds(), StoreProductInfo.GetDurableProductIds(), OnProductPurchased);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(OnActivated));

            base.OnActivated(sender, args);

            // Purchases are restored on every activation, as long as the purchase manager reports
            // that automatic restore is allowed.
            if (Store.InAppPurchaseManager.Instance.CanAutoRestorePurchases)
            {
                Store.InAppPurchaseManager.Instance.RestorePurchases();
            }

            AccessibilitySettings.Instance.Reset();
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(OnExiting));

            base.OnExiting(sender, args);

            // The purchase manager is disposed after the base exit handling has run.
            Store.InAppPurchaseManager.Instance.Dispose();
        }

        protected override void LoadContent()
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(LoadContent));

            base.LoadContent();

            // The locale is applied before the theme manager is initialized and loads content. The
            // letterbox color is read only after the theme mode from settings has been set.
            SetLocale();
            ThemeManager.Instance.Initialize(this);
            ThemeManager.Instance.LoadContent();
            ThemeManager.Instance.SetMode(Settings.Instance.DarkMode ? ThemeMode.Dark : ThemeMode.Light);
            LetterboxColor = ThemeManager.Instance.DefaultLetterboxColor;
        }

        internal void SetLocale()
        {
            var locale = Settings.Instance.Locale;
            var translation = Translation.Default;

            // A stored locale is always used. When the locale is null, the default translation is
            // kept unless the looked-up info supports automatic selection.
            var translationInfo = TranslationInfo.FromCultureName(locale);
            if (translationInfo.SupportsAutoSelection || locale != null)
            {
                translation = translationInfo.CreateTranslation();
            }

            Translation.Current = translation;
            Assets.CultureInfo = translation.CultureInfo;
            // The default culture is passed to Assets alongside the current one.
            Assets.DefaultCultureInfo = Translation.Default.CultureInfo;

            ThemeManager.Instance.OnLocaleChanged();
        }

        internal Stream OpenContentStream(string relativePath)
        {
            // Opens a content file by a path relative to the content root; for example "a.bin"
            // becomes Path.Combine("Content", "a.bin").
            return Microsoft.Xna.Framework.TitleContainer.OpenStream(Path.Combine(Content.RootDirectory, relativePath));
        }

        protected override void UnloadContent()
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(UnloadContent));

            ThemeManager.Instance.UnloadContent();
            base.UnloadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Countdown synchronization advances once per frame, after the base update.
            CountdownSynchronizer.Default.Update(gameTime);
        }

        protected override void OnOrientationChanged(Orientation orientation)
        {
            Trace.Write(WellKnownTraceSource.Debug, "OnOrientationChanged: {0}", orientation);

            base.OnOrientationChanged(orientation);

            // Only Landscape selects the landscape metrics, and every other orientation falls back
            // to portrait. VirtualSize follows the chosen scene size: 640x480 for landscape or
            // 360x640 for portrait.
            if (orientation == Orientation.Landscape)
            {
                var landscapeRightMetrics = LayoutMetrics.LandscapeRight;
                LayoutMetrics.Current = landscapeRightMetrics;
                VirtualSize = landscapeRightMetrics.VirtualSceneSize;
            }
            else
            {
                var portraitMetrics = LayoutMetrics.Portrait;
                LayoutMetrics.Current = portraitMetrics;
                VirtualSize = portraitMetrics.VirtualSceneSize;
            }
        }

        /// <summary>
        /// Called from the constructor, so the registry is filled before OnInitialize reads the
        /// build version from it.
        /// </summary>
        private void InitializePlatformServices()
        {
            var registry = NorreTo.PlatformServices.ServiceRegistry.Default;
            registry.ApplicationIdentity = new ApplicationIdentityService();
            registry.Dispatcher = new DispatcherService();
            registry.LocalSettings = new LocalSettingsService();
            registry.RandomSequence = new RandomSequenceService();
            registry.TimerService = new TimerService();
        }

        #endregion

        #region Event Handlers

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ads stay muted whether sound is turned on or off. Turning sound off also stops any
            // queued sounds and the playing music.
            if (e.PropertyName == nameof(Settings.SoundEnabled))
            {
                Sound.Enabled = Settings.Instance.SoundEnabled;
                MusicService.Instance.Enabled = Settings.Instance.SoundEnabled;

                // Not ready for audio ads
                AdManager.Instance.Muted = true;

                if (!Settings.Instance.SoundEnabled)
                {
                    SoundPlayerQueue.Default.Stop();
                    MusicService.Instance.Stop();
                }
            }
            else if (e.PropertyName == nameof(Settings.DarkMode))
            {
                if (Settings.Instance.DarkMode)
                {
                    ThemeManager.Instance.SetMode(ThemeMode.Dark);
                }
                else
                {
                    ThemeManager.Instance.SetMode(ThemeMode.Light);
                }
            }
        }

        protected override void OnStart()
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(OnStart));

            base.OnStart();

            // The start scene is navigated to before any pending deep link runs, because
            // OnDeepLink acts on SceneManager.JourneyStartScene.
            Navigation.NavigateTo(SceneManager.JourneyStartScene);
            ExecuteDeepLink();
        }

        protected override void OnResume()
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(OnResume));

            // Offerwall rewards are processed before the start scene resumes. The final
            // ExecuteDeepLink call runs any stored link and turns deep link handling back on.
            AdManager.Instance.ProcessOfferwallRewards();
            SceneManager.JourneyStartScene?.OnResume();

            EventManager.Instance.RestoreState();
            Client.GameClient.Instance.SyncProgressAsync();
            ExecuteDeepLink();
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            Trace.Write(WellKnownTraceSource.Debug, nameof(OnDeactivated));

            // Don't allow the deep link to be handled now.
            CanExecuteDeepLink = false;

            base.OnDeactivated(sender, args);

            // Both scenes are notified, and the play scene saves its active game in this call.
            // Event state is saved afterwards.
            SceneManager.JourneyStartScene?.OnDeactivated();
            SceneManager.PlayScene?.OnDeactivated();

            EventManager.Instance.SaveState();
        }

        private void OnInstall()
        {
            // The progress sync is waited on synchronously, so SyncLevelIndex runs against the
            // synced progress.
            Task.Run(Client.GameClient.Instance.SyncProgressAsync).Wait();
            Journey.Main.SyncLevelIndex();

            if (AttributionUriCallback != null && (null == _deepLinkUri))
            {
                var task = AttributionUriCallback();
                // The continuation runs only if the attribution task completed successfully, and
                // it runs on the current synchronization context. A null result is ignored.
                task.ContinueWith(_ =>
                {
                    var uri = task.Result;
                    if (null != uri)
                    {
                        HandleDeepLink(uri);
                    }
                }, System.Threading.CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void OnUpgrade(Version fromVersion, Version toVersion)
        {
            // Each threshold is checked on its own, so an upgrade from a build older than both
            // applies both repairs, in this order.
            if (fromVersion < new Version(1, 27, 287))
            {
                Journey.Main.RepairHintCount();
            }

            if (fromVersion < new Version(1, 44, 380))
            {
                // Reset InvitationCode due to server changes
                Settings.Instance.InvitationCode = 0;
            }
        }

        private void OnProductPurchased(Store.InAppPurchase purchase)
        {
            Journey.Main.PurchaseItem(purchase);
        }

        /// <summary>
        /// Returns true only for a non-null link under one of the three bases. An accepted link is
        /// stored and runs at once only if CanExecuteDeepLink is true; otherwise it waits for
        /// OnStart or OnResume.
        /// </summary>
        public bool HandleDeepLink(Uri link)
        {
            var canHandleLink = false;
            if ((null != link))
            {
                Trace.Write(WellKnownTraceSource.Debug, link.ToString());

                canHandleLink = CanHandleDeepLink(link);

                if (canHandleLink)
                {
                    _deepLinkUri = link;
                    if (CanExecuteDeepLink)
                    {
                        ExecuteDeepLink();
                    }
                }
            }

            return canHandleLink;
        }

        private void ExecuteDeepLink()
        {
            if ((null != _deepLinkUri))
            {
                Trace.Write(WellKnownTraceSource.Info, _deepLinkUri.ToString());

                // The link is checked again and cleared either way, so it runs at most once. The
                // flag is set even when nothing was pending.
                if (CanHandleDeepLink(_deepLinkUri))
                {
                    OnDeepLink(_deepLinkUri);
                }

                _deepLinkUri = null;
            }

            CanExecuteDeepLink = true;
        }

        private bool CanHandleDeepLink(Uri link)
        {
            var canHandleLink = false;
            if (PlayLaunchUriBase.IsPrefixOf(link, true))
            {
                canHandleLink = true;
            }
            else if (InvitationLaunchUriBase.IsPrefixOf(link, true))
            {
                canHandleLink = true;
            }
            else if (RedeemLaunchUriBase.IsPrefixOf(link, true))
            {
                canHandleLink = true;
            }

            return canHandleLink;
        }

        private void OnDeepLink(Uri link)
        {
            // The navigation stack is unwound to its root before acting, so the link is handled
            // from the first scene.
            while (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }

            if (PlayLaunchUriBase.IsPrefixOf(link, true))
            {
                SceneManager.JourneyStartScene.StartFreePlay(link);
            }
            else if (InvitationLaunchUriBase.IsPrefixOf(link, true))
            {
                // Queued rewards are applied when the claim task finishes, whatever its outcome,
                // on the synchronization context that is current here.
                InvitationManager.Instance.TryClaimInvitationRewardAsync(link).ContinueWith(_ => SceneManager.JourneyStartScene.ApplyQueuedRewardsIfFocused(), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else if (RedeemLaunchUriBase.IsPrefixOf(link, true))
            {
                InvitationManager.Instance.TryClaimPromoRewardAsync(link).ContinueWith(_ => SceneManager.JourneyStartScene.ApplyQueuedRewardsIfFocused(), TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        #endregion
    }
}
