/*
 * Exposes preferences and saved progress as properties backed by the platform's local settings
 * store, each keyed by its own property name through CallerMemberName. Getters read the store on
 * every access and fall back to a default when the key is absent. Setters write at once and raise
 * PropertyChanged under the same key. Byte arrays and serialized progress objects are kept as
 * Base64 strings. Level statistics and journey settings use a caller-supplied save name as their
 * key. Initialize copies the stored developer mode into the collectibles debug flag.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// The application preferences, kept in the local settings service under their property names.
    /// </summary>
    public sealed class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the shared instance; any other instance would read the same store but raise its
        /// own PropertyChanged events.
        /// </summary>
        public static readonly Settings Instance = new Settings();

        internal Settings()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Initialize()
        {
            // This is a one-time copy: later changes to IsDeveloperModeEnabled reach Collectible
            // only if Initialize runs again.
            Collectible.IsDebugModeEnabled = IsDeveloperModeEnabled;
        }

        #region Preferences

        /// <summary>
        /// Renaming any of these properties changes its store key, so values saved earlier would no
        /// longer be found and the default would be returned.
        /// </summary>
        public bool SoundEnabled { get => GetBool(true); set => Set(value); }

        public bool DarkMode { get => GetBool(false); set => Set(value); }

        public int DeckTheme { get => GetInt(0); set => Set(value); }

        /// <summary>
        /// The culture name of the chosen language; null to follow the device.
        /// </summary>
        public string Locale { get => GetString(); set => Set(value); }

        /// <summary>
        /// The version of the last run; 0.0 on the first run.
        /// </summary>
        public Version UpgradeVersion
        {
            // Missing or unparsable text reads as 0.0. Setting null stores null, which also reads
            // back as 0.0.
            get => Version.TryParse(GetString(), out var version) ? version : new Version(0, 0);
            set => Set(value?.ToString());
        }

        public bool IsDeveloperModeEnabled { get => GetBool(false); set => Set(value); }

        public bool IsDebugCollectiblesModeEnabled { get => GetBool(false); set => Set(value); }

        public bool IsFlipViewHintEnabled { get => GetBool(true); set => Set(value); }

        public int StartPageIndex { get => GetInt(0); set => Set(value); }

        public int SelectedSectionIndex { get => GetInt(0); set => Set(value); }

        public byte[] TileIndexes { get => GetBytes(); set => Set(value); }

        public int UndoButton { get => GetInt(0); set => Set(value); }

        public int GameCounter { get => GetInt(0); set => Set(value); }

        /// <summary>
        /// Enum preferences are stored as their underlying int; with no stored value the
        /// CardGameParameters default is returned.
        /// </summary>
        public MatchType MatchType { get => (MatchType)GetInt((int)CardGameParameters.DefaultMatchType); set => Set((int)value); }

        public SuitType SuitType { get => (SuitType)GetInt((int)CardGameParameters.DefaultSuitType); set => Set((int)value); }

        public DeckType DeckType { get => (DeckType)GetInt((int)CardGameParameters.DefaultDeckType); set => Set((int)value); }

        public GameType GameType { get => (GameType)GetInt((int)CardGameParameters.DefaultGameType); set => Set((int)value); }

        public CardGameParameters GetGameParameters()
        {
            // This makes four separate store reads on each call.
            return CardGameParameters.Create(MatchType, SuitType, DeckType, GameType);
        }

        #endregion

        #region Game Progress

        public JourneySettings GetJourneySettings(string saveName)
        {
            return JourneySettings.FromBytes(GetBytes(saveName));
        }

        public void SetJourneySettings(string saveName, JourneySettings settings)
        {
            // The save name is the store key, so PropertyChanged is raised with the save name as
            // the property name rather than a property of this class.
            Set(settings.ToBytes(), saveName);
        }

        internal LevelStatistics GetLevelStatistics(string saveName)
        {
            return LevelStatistics.FromBytes(GetBytes(saveName));
        }

        internal void SetLevelStatistics(string saveName, LevelStatistics statistics)
        {
            Set(statistics.ToBytes(), saveName);
        }

        public int DailyPeriod { get => GetInt(0); set => Set(value); }

        public int DailyLevel { get => GetInt(0); set => Set(value); }

        /// <summary>
        /// The setter calls ToBytes on the value, so it must not be null. The getter passes this
        /// property's name to GetStatistics as the key, as do the other series statistics.
        /// </summary>
        public GameSeriesStatistics DailyStatistics { get => GetStatistics(); set => Set(value.ToBytes()); }

        public int DailyBonusPeriod { get => GetInt(0); set => Set(value); }

        public int DailyBonusLevel { get => GetInt(0); set => Set(value); }

        public GameSeriesStatistics DailyBonusStatistics { get => GetStatistics(); set => Set(value.ToBytes()); }

        public int DailyTwosPeriod { get => GetInt(0); set => Set(value); }

        public int DailyTwosLevel { get => GetInt(0); set => Set(value); }

        public GameSeriesStatistics DailyTwosStatistics { get => GetStatistics(); set => Set(value.ToBytes()); }

        public int DailyThreesPeriod { get => GetInt(0); set => Set(value); }

        public int DailyThreesLevel { get => GetInt(0); set => Set(value); }

        public GameSeriesStatistics DailyThreesStatistics { get => GetStatistics(); set => Set(value.ToBytes()); }

        public int WeeklyPeriod { get => GetInt(0); set => Set(value); }

        public int WeeklyLevel { get => GetInt(0); set => Set(value); }

        public GameSeriesStatistics WeeklyStatistics { get => GetStatistics(); set => Set(value.ToBytes()); }

        public int TutorialLevel { get => GetInt(0); set => Set(value); }

        public byte[] EventState { get => GetBytes(); set => Set(value); }

        public byte[] GameResults { get => GetBytes(); set => Set(value); }

        #endregion

        #region Game Client

        public int SyncedLevelIndex { get => GetInt(0); set => Set(value); }

        public int EventTeamId { get => GetInt(0); set => Set(value); }

        public ulong InvitationCode
        {
            // NumberStyles.None accepts digits only, with no sign, spaces or separators; missing
            // or unparsable text reads as 0.
            get => ulong.TryParse(GetString(), NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : 0;
            set => Set(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Cache of the access token kept in the key chain.
        /// </summary>
        public byte[] AccessToken { get => GetBytes(); set => Set(value); }

        /// <summary>
        /// Cache of the proof key kept in the key chain.
        /// </summary>
        public byte[] ProofKey { get => GetBytes(); set => Set(value); }

        public DeviceIdentifier DeviceId
        {
            get
            {
                var bytes = GetBytes();
                // With no stored bytes this returns null rather than an empty identifier; setting
                // null clears the key.
                return bytes != null ? new DeviceIdentifier(bytes) : null;
            }
            set => Set(value?.ToByteArray());
        }

        /// <summary>
        /// This has no setter, so this class only reads the flag; an absent key reads false.
        /// EnableLargePurchases below works the same way.
        /// </summary>
        public bool IsGameClientDisabled => GetBool(false);

        #endregion

        #region Store and Ads

        public bool HasPurchased { get => GetBool(false); set => Set(value); }

        public bool EnableLargePurchases => GetBool(false);

        /// <summary>
        /// True or false to force ads off or on; null to follow the purchase and the remote configuration. Nothing in the
        /// game sets it, and it is not read from the preferences, so that no edit of them passes the purchase check.
        /// </summary>
        public bool? IsAdvertisingDisabledOverride { get; }

        public bool IsRemoteAdsEnabled { get => GetBool(true); set => Set(value); }

        public string RemoteAdProvider { get => GetString(); set => Set(value); }

        public int RemoteFirstAdsLevel { get => GetInt(20); set => Set(value); }

        public TimeSpan RemoteAdInterval
        {
            // The value is written in the invariant "c" format, so two minutes is stored as
            // 00:02:00, which TryParse reads back. Missing or unparsable text gives two minutes.
            get => TimeSpan.TryParse(GetString(), CultureInfo.InvariantCulture, out var value) ? value : TimeSpan.FromMinutes(2);
            set => Set(value.ToString("c", CultureInfo.InvariantCulture));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// ServiceRegistry is consulted on every access, so its local settings service must be set
        /// before any property is read or written.
        /// </summary>
        private static ISettingsService Store => ServiceRegistry.Default.LocalSettings;

        private static bool GetBool(bool defaultValue, [CallerMemberName] string key = null)
        {
            // The compiler fills key with the calling property's name, which is why the properties
            // pass only a default.
            return Store.TryGetValue(key, out bool value) ? value : defaultValue;
        }

        private static int GetInt(int defaultValue, [CallerMemberName] string key = null)
        {
            return Store.TryGetValue(key, out int value) ? value : defaultValue;
        }

        private static string GetString([CallerMemberName] string key = null)
        {
            return Store.TryGetValue(key, out string value) ? value : null;
        }

        private static byte[] GetBytes([CallerMemberName] string key = null)
        {
            var text = GetString(key);
            // Null or empty text reads as null. Any other text must be valid Base64, or
            // Convert.FromBase64String throws FormatException.
            return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
        }

        private static GameSeriesStatistics GetStatistics([CallerMemberName] string key = null)
        {
            // This shares the Base64 path of GetBytes, so an absent key passes null to
            // GameSeriesStatistics.FromBytes.
            return GameSeriesStatistics.FromBytes(GetBytes(key));
        }

        /// <summary>
        /// The value is written before the event is raised, so a handler that reads the property
        /// sees the new value. The event is raised even when the value is unchanged.
        /// </summary>
        private void Set(bool value, [CallerMemberName] string key = null)
        {
            Store.SetValue(key, value);
            OnPropertyChanged(key);
        }

        private void Set(int value, [CallerMemberName] string key = null)
        {
            Store.SetValue(key, value);
            OnPropertyChanged(key);
        }

        private void Set(string value, [CallerMemberName] string key = null)
        {
            Store.SetValue(key, value);
            OnPropertyChanged(key);
        }

        private void Set(byte[] value, [CallerMemberName] string key = null)
        {
            // This goes through the string overload with the same key, so a null array stores null
            // and the event names the original key.
            Set(value != null ? Convert.ToBase64String(value) : null, key);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
