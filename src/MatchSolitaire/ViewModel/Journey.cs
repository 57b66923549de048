/*
 * Tracks a player's progress through a fixed, numbered run of solitaire levels, along with the
 * coins, stars and power-up items that go with it. Every stored value sits in one JourneySettings
 * object. A change reads it through GetSettings, builds the value to store with Set... calls, and
 * writes it back through UpdateSettings, which persists it under SaveName, refreshes the cache and
 * raises SettingsChanged. Most mutating paths hold a lock on _syncObject around that
 * read-modify-write. InitializeSections lays out the level ranges once by counting levels, and
 * ReadLevel loads a single level from packed data files and attaches its collectibles and coins.
 * CompleteLevel ties these together: it moves progress forward, updates results and statistics,
 * and reports to the game client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NorreTo.Diagnostics;
using NorreTo.PlatformServices;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.Store;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Only one instance exists, Main, because the constructor is private; every caller shares its
    /// cached settings, section layout and level cache.
    /// </summary>
    public sealed class Journey
    {
        // Note: these variables are constants in spite of the false visual studio warnings
        public const int EventTicketPrice = 100;
        public const int LastTutorialLevel = 3;

        #region static properties and methods

        /// <summary>
        /// Progress is saved under "journey_main" and replays under "journey_main_replay".
        /// </summary>
        public static readonly Journey Main = new Journey("journey_main");

        /// <summary>
        /// Looks up a coin count by suit count and deck count, with deck bands below 13, 13 to 25,
        /// and 26 or more. Any suit count other than 1 or 2 uses the last column. For example, 2
        /// suits and 20 decks gives 4, and 4 suits and 30 decks gives 16.
        /// </summary>
        public static int GetCoinCountForGameParameters(CardGameParameters gameParameters)
        {
            int count;

            var suitCount = gameParameters.SuitCount;
            var decksCount = gameParameters.DeckCount;

            if (suitCount == 1)
            {
                if (decksCount < 13)
                    count = 1;
                else if (decksCount < 26)
                    count = 2;
                else
                    count = 4;
            }
            else if (suitCount == 2)
            {
                if (decksCount < 13)
                    count = 2;
                else if (decksCount < 26)
                    count = 4;
                else
                    count = 8;
            }
            else
            {
                if (decksCount < 13)
                    count = 3;
                else if (decksCount < 26)
                    count = 8;
                else
                    count = 16;
            }

            return count;
        }

        /// <summary>
        /// Registers all five outcomes with their weights and lets the selector draw from the given
        /// random sequence. When TrySelect reports no pick, None is returned.
        /// </summary>
        public static CollectibleId ChoosePowerUp(RandomSequenceGenerator random, int noneWeight, int sinkWeight, int wildWeight, int collectWeight, int hintWeight)
        {
            var selector = new RandomWeightedSelector<CollectibleId>();
            selector.AddSelection(noneWeight, CollectibleId.None);
            selector.AddSelection(sinkWeight, CollectibleId.Sink);
            selector.AddSelection(wildWeight, CollectibleId.Wildcard);
            selector.AddSelection(collectWeight, CollectibleId.Collect);
            selector.AddSelection(hintWeight, CollectibleId.Hint);

            CollectibleId powerUp;
            if (!selector.TrySelect(random, out powerUp))
                powerUp = CollectibleId.None;

            return powerUp;
        }

        #endregion

        /// <summary>
        /// Holds rewards waiting to be shown, in first-in, first-out order. Queuing a reward does
        /// not credit it; CollectReward does that.
        /// </summary>
        private readonly Queue<Reward> _rewardQueue = new Queue<Reward>();
        /// <summary>
        /// Stays null until InitializeSections builds it; the Sections getter builds it on demand.
        /// </summary>
        private List<JourneySection> _journeySections;
        /// <summary>
        /// A running level total while sections are built, and afterwards the index of the last
        /// level. GetLevel treats zero as "layout not built yet".
        /// </summary>
        private int _journeyLevelsCount;
        /// <summary>
        /// Serializes the read-modify-write of settings so that two changes cannot overwrite each
        /// other's result.
        /// </summary>
        private readonly object _syncObject = new object();

        private Journey(string saveName)
        {
            SaveName = saveName;
            ReplaySaveName = saveName + "_replay";
        }

        /// <summary>
        /// Sections must exist before UnlockCollectibles reads their unlock state.
        /// </summary>
        public void Initialize()
        {
            InitializeSections();
            UnlockCollectibles();
        }

        /// <summary>
        /// Copies unlock state onto the collectibles. A section collectible is unlocked and
        /// selectable together. A subsection collectible is unlocked when its subsection is, but is
        /// selectable only while that subsection reports IsFurthestSubsection.
        /// </summary>
        private void UnlockCollectibles()
        {
            foreach (var section in Sections)
            {
                var isUnlocked = section.IsCollectibleUnlocked;
                section.SectionCollectible.IsUnlocked = isUnlocked;
                section.SectionCollectible.IsSelectable = isUnlocked;

                if (section.HasSubsections)
                {
                    foreach (var subsection in section.Subsections)
                    {
                        subsection.Collectible.IsUnlocked = subsection.IsUnlocked;
                        subsection.Collectible.IsSelectable = subsection.IsFurthestSubsection;
                    }
                }
            }
        }

        /// <summary>
        /// Always reports true.
        /// </summary>
        public static bool IsActive
        {
            get { return true; }
        }

        public string SaveName { get; }

        public string ReplaySaveName { get; }

        /// <summary>
        /// Compared against incoming versions in SyncDeviceStatistics to decide whether device data
        /// replaces local counts.
        /// </summary>
        public ulong SyncVersion
        {
            get { return GetSettings().Version; }
        }

        public int CoinCount
        {
            get
            {
                var settings = GetSettings();
                return settings.CoinCount;
            }
        }

        public int OfferwallCreditsCount
        {
            get
            {
                var settings = GetSettings();
                return settings.OfferwallCreditsCount;
            }
            set
            {
                // Stores the new credit count through UpdateSettings, so SettingsChanged fires.
                var settings = GetSettings().SetOfferwallCreditsCount(value);
                UpdateSettings(settings);
            }
        }

        public int StarChestCount
        {
            get
            {
                var settings = GetSettings();
                return settings.StarCount;
            }
        }

        public bool IsStarChestFull
        {
            get
            {
                // The chest counts as full at 25 stars or more.
                return StarChestCount >= 25;
            }
        }

        public bool IsAdsRemovedPurchased
        {
            get 
            {
                // When the override in Settings has a value, it wins over the stored purchase flag
                // in both directions.
                if (Settings.Instance.IsAdvertisingDisabledOverride.HasValue)
                    return Settings.Instance.IsAdvertisingDisabledOverride.Value;

                var settings = GetSettings();
                return settings.IsRemoveAdsPurchased; 
            }
        }

        /// <summary>
        /// Undo has no stored count and reports -1. Any item other than the six listed throws
        /// NotSupportedException.
        /// </summary>
        public int GetItemCount(PowerUp item)
        {
            var settings = GetSettings();
            int count;

            if (item == PowerUp.Undo)
                count = -1;
            else if (item == PowerUp.Sink)
                count = settings.SinkItemCount;
            else if (item == PowerUp.Shuffle)
                count = settings.ShuffleItemCount;
            else if (item == PowerUp.Wild)
                count = settings.WildItemCount;
            else if (item == PowerUp.Collect)
                count = settings.CollectItemCount;
            else if (item == PowerUp.Hint)
                count = settings.HintItemCount;
            else
                throw new NotSupportedException();

            return count;
        }

        /// <summary>
        /// With withPurchase set, having enough coins is sufficient even with zero stock. For
        /// example, if Cost were 50, 60 coins would return true with no items held. Otherwise the
        /// stock must be above zero. Undo throws unless the coin check already passed.
        /// </summary>
        public bool CanUseItem(PowerUp item, bool withPurchase = false)
        {
            var settings = GetSettings();

            bool result;
            if (withPurchase && settings.CoinCount >= item.Cost)
                result = true;
            else if (item == PowerUp.Sink)
                result = settings.SinkItemCount > 0;
            else if (item == PowerUp.Shuffle)
                result = settings.ShuffleItemCount > 0;
            else if (item == PowerUp.Wild)
                result = settings.WildItemCount > 0;
            else if (item == PowerUp.Collect)
                result = settings.CollectItemCount > 0;
            else if (item == PowerUp.Hint)
                result = settings.HintItemCount > 0;
            else
                throw new NotSupportedException();

            return result;
        }

        public void UseItem(PowerUp item)
        {
            // Lowers the count by one without checking stock, so callers check CanUseItem first.
            // RepairHintCount resets a hint count that has gone negative.
            AddItemCount(item, -1);
        }

        public void UndoUseItem(PowerUp item)
        {
            AddItemCount(item, 1);
        }

        /// <summary>
        /// Applies a signed change to one item count under the lock. Undo and any unlisted item
        /// throw NotSupportedException.
        /// </summary>
        private void AddItemCount(PowerUp item, int count)
        {
            lock (_syncObject)
            {
                var settings = GetSettings();

                JourneySettings newSettings;
                if (item == PowerUp.Sink)
                    newSettings = settings.SetSinkItemCount(settings.SinkItemCount + count);
                else if (item == PowerUp.Shuffle)
                    newSettings = settings.SetShuffleItemCount(settings.ShuffleItemCount + count);
                else if (item == PowerUp.Wild)
                    newSettings = settings.SetWildItemCount(settings.WildItemCount + count);
                else if (item == PowerUp.Collect)
                    newSettings = settings.SetCollectItemCount(settings.CollectItemCount + count);
                else if (item == PowerUp.Hint)
                    newSettings = settings.SetHintItemCount(settings.HintItemCount + count);
                else
                    throw new NotSupportedException();

                UpdateSettings(newSettings);
            }
        }

        /// <summary>
        /// Adds item.Units and removes item.Cost in one stored update, so stock and coins always
        /// change together. For example, with Cost 30 and Units 3, 100 coins and 1 sink become 70
        /// coins and 4 sinks. With too few coins, nothing changes and nothing signals it.
        /// </summary>
        public void PurchaseItem(PowerUp item)
        {
            lock (_syncObject)
            {
                var settings = GetSettings();

                if (settings.CoinCount >= item.Cost)
                {
                    JourneySettings newSettings;
                    if (item == PowerUp.Sink)
                        newSettings = settings.SetSinkItemCount(settings.SinkItemCount + item.Units);
                    else if (item == PowerUp.Shuffle)
                        newSettings = settings.SetShuffleItemCount(settings.ShuffleItemCount + item.Units);
                    else if (item == PowerUp.Wild)
                        newSettings = settings.SetWildItemCount(settings.WildItemCount + item.Units);
                    else if (item == PowerUp.Collect)
                        newSettings = settings.SetCollectItemCount(settings.CollectItemCount + item.Units);
                    else if (item == PowerUp.Hint)
                        newSettings = settings.SetHintItemCount(settings.HintItemCount + item.Units);
                    else
                        throw new NotSupportedException();

                    newSettings = newSettings.SetCoinCount(settings.CoinCount - item.Cost);
                    UpdateSettings(newSettings);
                }
            }
        }

        /// <summary>
        /// Grants a store purchase. A null purchase or an unknown product ID is traced and ignored
        /// without granting anything.
        /// </summary>
        public void PurchaseItem(InAppPurchase purchase)
        {
            StoreProductInfo item;
            if (purchase == null || !StoreProductInfo.TryGetStoreItem(purchase.ProductId, out item))
            {
                Trace.Write(3824878271u);
                return;
            }

            lock (_syncObject)
            {
                var settings = GetSettings();
                // AddPurchasedItems applies the product's full bundle in one update inside the
                // lock.
                settings = settings.AddPurchasedItems(item);
                UpdateSettings(settings);
            }

            Settings.Instance.HasPurchased = true;

            #region Analytics

            // Sends one analytics event for each currency or power-up type the product granted in
            // a non-zero amount, tagged with the product ID.
            var analyticsManager = AnalyticsManager.Instance;
            if (item.CoinCount > 0)
            {
                analyticsManager.EarnVirtualCurrency(VirtualCurrencyName.Coins, item.CoinCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.SinkCount > 0)
            {
                analyticsManager.EarnPowerUp(PowerUp.Sink, item.SinkCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.ShuffleCount > 0)
            {
                analyticsManager.EarnPowerUp(PowerUp.Shuffle, item.ShuffleCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.WildCount > 0)
            {
                analyticsManager.EarnPowerUp(PowerUp.Wild, item.WildCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.CollectCount > 0)
            {
                analyticsManager.EarnPowerUp(PowerUp.Collect, item.CollectCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.HintCount > 0)
            {
                analyticsManager.EarnPowerUp(PowerUp.Hint, item.HintCount, SourceCategory.InAppPurchase, purchase.ProductId);
            }

            #endregion
        }

        public bool CanPurchaseEventTickets(int ticketCount)
        {
            int remainingCoinCount;
            return CanPurchaseEventTickets(ticketCount, out remainingCoinCount);
        }

        /// <summary>
        /// The remaining balance is coins minus 100 per ticket. For example, 250 coins and 2
        /// tickets leaves 50 and returns true, while 3 tickets leaves -50 and returns false.
        /// </summary>
        public bool CanPurchaseEventTickets(int ticketCount, out int remainingBalance)
        {
            var settings = GetSettings();
            remainingBalance = settings.CoinCount - ticketCount*EventTicketPrice;
            return remainingBalance >= 0;
        }

        /// <summary>
        /// Computes the balance after the deduction and saves it only if it is not negative;
        /// otherwise the coins stay as they were and false is returned.
        /// </summary>
        public bool PurchaseEventTickets(int ticketCount)
        {
            var settings = GetSettings();
            var newSettings = settings.SubtractCoinCount(ticketCount * EventTicketPrice);
            if (newSettings.CoinCount >= 0)
            {
                UpdateSettings(newSettings);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Spends the given number of coins with the same rule as PurchaseEventTickets: the
        /// deduction is saved only if the balance stays at zero or above.
        /// </summary>
        public bool PurchasePromoCode(int coins)
        {
            var settings = GetSettings();
            var newSettings = settings.SubtractCoinCount(coins);
            if (newSettings.CoinCount >= 0)
            {
                UpdateSettings(newSettings);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts stars one-for-one into a coin reward and resets the stars to zero under the
        /// same lock. For example, 25 stars become a 25-coin reward. The coins are not credited
        /// here; the caller passes the reward to CollectReward.
        /// </summary>
        public Reward CreateStarChestReward()
        {
            Reward reward;
            lock (_syncObject)
            {
                var settings = GetSettings();
                var coinCount = settings.StarCount;
                var newSettings = settings.SetStarCount(0);
                UpdateSettings(newSettings);
                reward = Reward.CreateCoinReward(coinCount, null, RewardSource.Unspecified);
            }
            return reward;
        }

        /// <summary>
        /// Credits a reward to the stored counts. Kinds other than coins, stars or power-ups throw
        /// NotImplementedException, and a power-up outside the five stocked ones throws
        /// NotSupportedException.
        /// </summary>
        public void CollectReward(Reward reward)
        {
            lock (_syncObject)
            {
                var settings = GetSettings();

                JourneySettings newSettings;
                if (reward.IsCoins)
                {
                    newSettings = settings.SetCoinCount(settings.CoinCount + reward.Count);
                }
                else if (reward.IsStars)
                {
                    newSettings = settings.SetStarCount(settings.StarCount + reward.Count);
                }
                else if (reward.IsPowerUp)
                {
                    if (reward.PowerUp == PowerUp.Sink)
                        newSettings = settings.SetSinkItemCount(settings.SinkItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Shuffle)
                        newSettings = settings.SetShuffleItemCount(settings.ShuffleItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Wild)
                        newSettings = settings.SetWildItemCount(settings.WildItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Collect)
                        newSettings = settings.SetCollectItemCount(settings.CollectItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Hint)
                        newSettings = settings.SetHintItemCount(settings.HintItemCount + reward.Count);
                    else
                        throw new NotSupportedException();
                }
                else
                {
                    throw new NotImplementedException();
                }

                UpdateSettings(newSettings);
            }
        }

        #region Reward Queue

        public void QueueRewardForDisplay(Reward reward)
        {
            _rewardQueue.Enqueue(reward);
        }

        public bool HasQueuedRewards
        {
            get { return _rewardQueue.Count > 0; }
        }

        /// <summary>
        /// Returns null when the queue is empty instead of throwing, so callers can loop on
        /// HasQueuedRewards or check for null.
        /// </summary>
        public Reward DequeueReward()
        {
            Reward reward = null;
            if (_rewardQueue.Count > 0)
                reward = _rewardQueue.Dequeue();

            return reward;
        }

        #endregion

        #region Level Management

        public int CurrentLevelIndex
        {
            get
            {
                var settings = GetSettings();
                return settings.CurrentLevelIndex;
            }
        }

        public void SetCurrentLevelIndex(int levelIndex)
        {
            lock (_syncObject)
            {
                var settings = GetSettings();
                var newSettings = settings.SetCurrentLevel(levelIndex);
                UpdateSettings(newSettings);
            }
        }

        /// <summary>
        /// Only moves progress forward, when the synced level is beyond the local furthest level.
        /// If the player is on their furthest level, the current level moves. For example, with
        /// current and furthest at 40 and a synced level of 55, the current level becomes 55. If
        /// the player is replaying level 12 instead, only the furthest level moves to 55 and the
        /// current level stays at 12.
        /// </summary>
        public void SyncLevelIndex()
        {
            var syncedLevel = Settings.Instance.SyncedLevelIndex;
            lock (_syncObject)
            {
                var settings = GetSettings();
                if (syncedLevel > settings.FurthestLevelIndex)
                {
                    if (settings.CurrentLevelIndex == settings.FurthestLevelIndex)
                        settings = settings.SetCurrentLevel(syncedLevel);
                    else
                        settings = settings.SetFurthestLevel(syncedLevel);

                    UpdateSettings(settings);
                    // Refreshes collectible unlock flags, because the furthest level may have
                    // crossed section or subsection ends.
                    UnlockCollectibles();
                }
            }
        }

        public const int FirstHintLevelIndex = 4;
        public const int FirstAutoPlayLevelIndex = 5;
        public const int FirstHelpLevelIndex = 6;
        public const int FirstCoinLevelIndex = 7;
        public const int FirstCharacterUnlockLevelIndex = 10;
        public const int FirstHalfDealLevelIndex = 11;
        public const int FirstClosedDealLevelIndex = 14;
        public const int FirstBlockerLevelIndex = 17;
        public const int LastFreeHintLevelIndex = 20;
        public const int CollectPowerUpLevelIndex = 21;
        public const int WildPowerUpLevelIndex = 22;
        public const int SinkPowerUpLevelIndex = 23;
        public const int FirstFullPowerUpLevelIndex = 24;
        /// <summary>
        /// The same level as FirstFullPowerUpLevelIndex.
        /// </summary>
        public const int FirstMultipleSuitLevelIndex = FirstFullPowerUpLevelIndex;
        public const int FirstPlanterLevelIndex = 37;
        public const int FirstJackpotLevel = 50;

        public int FurthestLevelIndex
        {
            get
            {
                var settings = GetSettings();
                return settings.FurthestLevelIndex;
            }
        }

        public static int FirstAdLevelIndex
        {
            // Read from remotely supplied settings rather than fixed in code.
            get { return Settings.Instance.RemoteFirstAdsLevel; }
        }

        public const int FirstDailyChallengeLevelIndex = 20;
        public const int FirstStatisticsLevel = 21;
        public const int TeamEventLevel = FirstJackpotLevel;

        /// <summary>
        /// Taken from the last section, which InitializeSections creates with no levels for the
        /// final trophy.
        /// </summary>
        public int FinalLevelIndex
        {
            get
            {
                var sections = Sections;
                var lastSection = sections[sections.Count - 1];
                return lastSection.EndLevelIndex;
            }
        }

        public int PerfectGamesCount
        {
            get
            {
                var settings = GetSettings();
                return settings.PerfectGamesCount;
            }
        }

        public int WorldRecordsCount
        {
            get
            {
                var settings = GetSettings();
                return settings.WorldRecordsCount;
            }
        }

        /// <summary>
        /// Takes the larger of the local and synced value for each statistic, so counts never go
        /// down. Settings are written once, and only when at least one count rose.
        /// </summary>
        internal void SyncUserStatistics(int perfectGamesCount, int worldRecordsCount)
        {
            lock (_syncObject)
            {
                var settings = GetSettings();
                var updated = false;

                if (perfectGamesCount > settings.PerfectGamesCount)
                {
                    settings = settings.SetPerfectGamesCount(perfectGamesCount);
                    updated = true;
                }

                if (worldRecordsCount > settings.WorldRecordsCount)
                {
                    settings = settings.SetWorldRecordsCount(worldRecordsCount);
                    updated = true;
                }

                if (updated)
                {
                    UpdateSettings(settings);
                }
            }
        }

        /// <summary>
        /// When the incoming version is newer, replaces the coin, hint, sink, wild and collect
        /// counts wholesale and stores that version. For example, a local version of 7 and an
        /// incoming 9 replaces them; an incoming 7 is ignored. The shuffle count is not part of
        /// this sync.
        /// </summary>
        internal void SyncDeviceStatistics(ulong syncVersion, int coinCount, int hintCount, int sinkCount, int wildCount, int collectCount)
        {
            var settings = GetSettings();
            if (settings.Version < syncVersion)
            {
                var newSettings = settings
                    .SetCoinCount(coinCount)
                    .SetHintItemCount(hintCount)
                    .SetSinkItemCount(sinkCount)
                    .SetWildItemCount(wildCount)
                    .SetCollectItemCount(collectCount)
                    .SetVersion(syncVersion);
                UpdateSettings(newSettings);
            }
        }

        public List<JourneySection> Sections
        {
            get
            {
                if (_journeySections == null)
                    InitializeSections();

                return _journeySections;
            }
        }

        /// <summary>
        /// Reads _journeySections directly rather than through Sections, so the sections must
        /// already be built.
        /// </summary>
        public bool TryGetSectionByIndex(int sectionIndex, out JourneySection journeySection)
        {
            if (sectionIndex < 0 || sectionIndex >= _journeySections.Count)
            {
                journeySection = null;
                return false;
            }

            journeySection = _journeySections[sectionIndex];
            return true;
        }

        public bool TryGetCurrentSection(out JourneySection journeySection)
        {
            return TryGetSection(CurrentLevelIndex, out journeySection);
        }

        /// <summary>
        /// Linear search over half-open ranges from StartLevelIndex up to StartLevelIndex plus
        /// LevelCount. The first section covers levels 1 to 10 and the second 11 to 25, so level 11
        /// maps to the second. The final trophy section has zero levels and never matches.
        /// </summary>
        public bool TryGetSection(int levelIndex, out JourneySection journeySection)
        {
            journeySection = null;
            foreach (var section in Sections)
            {
                if (levelIndex >= section.StartLevelIndex && levelIndex < section.StartLevelIndex + section.LevelCount)
                {
                    journeySection = section;
                    break;
                }
            }

            return journeySection != null;
        }

        /// <summary>
        /// Earns one star for each subsection and section whose end lies below the furthest level.
        /// Scanning stops at the first section not yet passed, but that section's finished
        /// subsections are still counted, because they are checked before the break.
        /// </summary>
        public int GetStarCount()
        {
            var count = 0;
            var furthestLevelIndex = FurthestLevelIndex;
            foreach (var section in Sections)
            {
                if (section.HasSubsections)
                {
                    foreach (var subsection in section.Subsections)
                    {
                        if (furthestLevelIndex > subsection.EndLevelIndex)
                            count += 1;
                    }
                }
                if (furthestLevelIndex > section.EndLevelIndex)
                    count += 1;
                else
                    break;
            }

            return count;
        }

        /// <summary>
        /// Records a finished level. Under the lock, it notes whether this was the furthest level
        /// and sets the current level to the next one. It then refreshes unlocks, updates the
        /// stored result and statistics, and reports to the game client.
        /// </summary>
        public void CompleteLevel(JourneyLevel level, CardGame game)
        {
            var advance = false;
            lock (_syncObject)
            {
                var settings = GetSettings();
                if (settings.FurthestLevelIndex == level.LevelIndex)
                    advance = true;
                settings = settings.SetCurrentLevel(level.LevelIndex + 1);
                UpdateSettings(settings);
            }

            UnlockCollectibles();

            // Without a game there are no moves to analyse, so only progress is synced.
            if (game == null)
            {
                GameClient.Instance.SyncProgressAsync();
                return;
            }

            var powerupCount = 0;
            var playerMoveCount = 0;
            var hintMoveCount = 0;
            GetCompletionStatistics(level, game, out powerupCount, out playerMoveCount, out hintMoveCount);

            var usedHint = game.HintLevel > 0;
            // The hint level minus one, never below zero. For example, a HintLevel of 3 gives
            // usedHint true and 2 hint moves.
            var hintMoves = game.HintLevel > 1 ? game.HintLevel - 1 : 0;

            string seed = null;
            var playerSolutionMoveCount = 0;
            byte[] playerSolutionBytes = null;
            var isPlayerSolutionNewWorldRecord = false;
            if (level.SolutionBytes != null)
            {
                // If the player won the game and their solution was shorter than the old one, save it and
                // send it back to the server,
                if (powerupCount == 0 && playerMoveCount < hintMoveCount)
                {
                    isPlayerSolutionNewWorldRecord = true;
                    // The seed is the parameter identifier followed by the game seed, formatted
                    // with the invariant culture so that it is the same across locales.
                    seed = FormattableString.Invariant(
                        $"{game.Parameters.ToString(CardGameParametersFormat.Identifier)}{game.Seed}");
                    playerSolutionBytes = SolutionEncoding.Default.ToBytes(game, game.GetMovesEnumerator());
                    playerSolutionMoveCount = playerMoveCount;
                }
            }

            // if this was the furthest level index, the player is clearing a new Journey level
            GameResult result;
            // A new level gets a fresh result. A replay reuses the stored result, which may be
            // null, in which case statistics and rewards are skipped.
            if (advance)
                result = new GameResult();
            else
                result = GameResultsManager.Instance.GetResult(level.LevelIndex);

            if (result != null)
            {
                lock (_syncObject)
                {
                    var settings = GetSettings();
                    var modified = false;
                    Reward reward = null;

                    // Update "perfect game" and "new world record" statistics if we are updating
                    // our furthest level index.
                    if (game.IsPerfect && advance)
                    {
                        result.IsPerfect = true;
                        settings = settings.SetPerfectGamesCount(settings.PerfectGamesCount + 1);
                        modified = true;
                    }

                    // A level adds to the world record count at most once, because its stored
                    // result keeps IsWorldRecord.
                    if (isPlayerSolutionNewWorldRecord && !result.IsWorldRecord)
                    {
                        result.IsWorldRecord = true;
                        settings = settings.SetWorldRecordsCount(settings.WorldRecordsCount + 1);
                        modified = true;

                        // The coin amount is the value of FirstCharacterUnlockLevelIndex,
                        // currently 10, matching the "+10" label.
                        reward = Reward.CreateCoinReward(FirstCharacterUnlockLevelIndex, "+10 " + LocalizableString.Localize("NEW WORLD RECORD!"), RewardSource.Unspecified);
                    }

                    GameResultsManager.Instance.SetResult(level.LevelIndex, result);

                    if (modified)
                    {
                        UpdateSettings(settings);
                    }

                    if (reward != null)
                    {
                        QueueRewardForDisplay(reward);
                        // CollectReward takes _syncObject again, which works because C# locks are
                        // re-entrant on the same thread. The reward is queued for display and
                        // credited right away.
                        CollectReward(reward);
                        if (reward.IsCoins)
                            EventManager.Instance.QueueTeamPoints(reward.Count);
                    }
                }
            }

            GameClient.Instance.CompleteLevelAsync(level.LevelIndex, powerupCount, usedHint, hintMoves,
                playerMoveCount, seed, playerSolutionMoveCount, playerSolutionBytes);
            return;
        }

        /// <summary>
        /// Counts every move that is not a Move, Match or Deal as a power-up use. playerMoveCount
        /// is the total of all moves, power-ups included. hintMoveCount is the length of the
        /// decoded stored solution, or 0 when the level has none.
        /// </summary>
        public void GetCompletionStatistics(JourneyLevel level, CardGame game, out int powerupCount, out int playerMoveCount, out int hintMoveCount)
        {
            if (level == null)
                throw new ArgumentNullException("level");
            if (game == null)
                throw new ArgumentNullException("game");

            var playerMoves = game.GetMoves();

            powerupCount = 0;
            foreach (var move in playerMoves)
            {
                if (move.MoveType != CardMoveType.Move && move.MoveType != CardMoveType.Match && move.MoveType != CardMoveType.Deal)
                    ++powerupCount;
            }

            playerMoveCount = playerMoves.Length;
            hintMoveCount = 0;

            if (level.SolutionBytes != null)
            {
                // If the level has solutions, update the hint count to reflect the lenth of the shortest solution
                var hintMoves = new List<CardMove>(SolutionEncoding.Default.FromBytes(game, level.SolutionBytes));
                hintMoveCount = hintMoves.Count;
            }
        }

        /// <summary>
        /// Keeps a one-entry cache. Asking again for the same index returns the same JourneyLevel
        /// object, while a different index reads from disk and replaces the cache.
        /// </summary>
        internal JourneyLevel GetLevel(int levelIndex)
        {
            if (_journeyLevelsCount == 0)
                InitializeSections();

            if (_cachedLevel?.LevelIndex != levelIndex)
                _cachedLevel = ReadLevel(levelIndex);

            return _cachedLevel;
        }

        private JourneyLevel _cachedLevel;

        /// <summary>
        /// Levels are stored 1000 to a file, with 1-based indexes. Level 1 is file 1, slot 0; level
        /// 1000 is file 1, slot 999; level 1001 is file 2, slot 0. A slot the reader cannot read
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private JourneyLevel ReadLevel(int levelIndex)
        {
            JourneyLevel level = null;
            var fileIndex = 1 + ((levelIndex - 1) / 1000);
            var levelPath = FormattableString.Invariant($"Content/Data/journey_{fileIndex}.pbon");
            var localIndex = (levelIndex - 1) % 1000;
            var journeyReader = new JourneyReaderWriter();
            JourneySection section;

            using (var stream = TitleContainer.OpenStream(levelPath))
            {
                JourneyLevelInfo journeyLevel;
                if (journeyReader.TryReadAt(stream, localIndex, out journeyLevel))
                {
                    level = new JourneyLevel(levelIndex, journeyLevel);
                }
            }

            if (level == null)
                throw new ArgumentOutOfRangeException("levelIndex");

            // Add a Character to the section at every collectible level
            if (TryGetSection(levelIndex, out section))
            {
                // Each section decides which collectible, if any, a level carries; None means the
                // level gets no character.
                var collectibleId = section.GetCollectibleIdForLevel(level);
                if (collectibleId != CollectibleId.None)
                {
                    level.CharacterCollectibleId = collectibleId;
                    level.AddCollectible(collectibleId);
                }
            }

            // Add coins for the game parameters
            if (level.IsJackpot)
            {
                // NOTE: # of coins =  match_size * deck count
                int totalCoins = level.GameParameters.MatchSize * level.GameParameters.DeckCount;
                level.AddCollectibles(CollectibleId.Coin, totalCoins);
            }
            else if (levelIndex >= FirstCoinLevelIndex)
            {
                var coinCount = GetCoinCountForGameParameters(level.GameParameters);
                level.AddCollectibles(CollectibleId.Coin, coinCount);
            }

            return level;
        }

        /// <summary>
        /// Builds the layout once. Sections are numbered back to back by counting levels. Because
        /// StartJourneySection, AddJourneySubsection and EndJourneySection share builder fields,
        /// each section's calls must stay grouped and in this order.
        /// </summary>
        private void InitializeSections()
        {
            if (_journeySections != null)
                return;

            _journeySections = new List<JourneySection>();

            var collectibleStore = CollectibleSelector.Instance;
            // The selector is cleared and then refilled as each subsection and section collectible
            // is registered, so it matches the layout built here.
            collectibleStore.Clear();

            var magicBear = Collectible.MagicBear;
            StartJourneySection(magicBear, PowerUpCollection.UndoOnly);
            // The first section's length is the value of FirstCharacterUnlockLevelIndex, so it
            // ends at level 10.
            AddJourneyGames(FirstCharacterUnlockLevelIndex);
            EndJourneySection();

            var tutuPig = Collectible.TutuPig;
            StartJourneySection(tutuPig, PowerUpCollection.All);
            AddJourneyGames(15);
            EndJourneySection();

            var unicycleHippo = Collectible.UnicycleHippo;
            StartJourneySection(unicycleHippo, PowerUpCollection.All);
            AddJourneyGames(25);
            EndJourneySection();

            var basketballGiraffe = Collectible.BasketballGiraffe;
            StartJourneySection(basketballGiraffe, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var partyPlatypus = Collectible.PartyPlatypus;
            StartJourneySection(partyPlatypus, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var soccerElephant = Collectible.SoccerElephant;
            StartJourneySection(soccerElephant, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var businessDeer = Collectible.BusinessDeer;
            StartJourneySection(businessDeer, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var skateboardDog = Collectible.SkateboardDog;
            StartJourneySection(skateboardDog, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var jugglingSloth = Collectible.JugglingSloth;
            StartJourneySection(jugglingSloth, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var karaokeChicken = Collectible.KaraokeChicken;
            StartJourneySection(karaokeChicken, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var penguin = Collectible.Penguin;
            StartJourneySection(penguin, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var pigeon = Collectible.Pigeon;
            StartJourneySection(pigeon, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            var goat = Collectible.Goat;
            StartJourneySection(goat, PowerUpCollection.All);
            AddJourneyGames(EventTicketPrice);
            EndJourneySection();

            var crane = Collectible.Crane;
            StartJourneySection(crane, PowerUpCollection.All);
            AddJourneyGames(EventTicketPrice);
            EndJourneySection();

            var camel = Collectible.Camel;
            StartJourneySection(camel, PowerUpCollection.All);
            AddJourneyGames(EventTicketPrice);
            EndJourneySection();

            var rhino = Collectible.Rhino;
            StartJourneySection(rhino, PowerUpCollection.All);
            AddJourneyGames(EventTicketPrice);
            EndJourneySection();

            var owl = Collectible.Owl;
            StartJourneySection(owl, PowerUpCollection.All);
            AddJourneyGames(EventTicketPrice);
            EndJourneySection();

            var rabbit = Collectible.Rabbit;
            StartJourneySection(rabbit, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var beaver = Collectible.Beaver;
            StartJourneySection(beaver, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var bison = Collectible.Bison;
            StartJourneySection(bison, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var lion = Collectible.Lion;
            StartJourneySection(lion, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var turtle = Collectible.Turtle;
            StartJourneySection(turtle, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var dragon = Collectible.Dragon;
            StartJourneySection(dragon, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var snail = Collectible.Snail;
            StartJourneySection(snail, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var dolphin = Collectible.Dolphin;
            StartJourneySection(dolphin, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var kangaroo = Collectible.Kangaroo;
            StartJourneySection(kangaroo, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var octopus = Collectible.Octopus;
            StartJourneySection(octopus, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var chameleon = Collectible.Chameleon;
            StartJourneySection(chameleon, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var orangutan = Collectible.Orangutan;
            StartJourneySection(orangutan, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var hedgehog = Collectible.Hedgehog;
            StartJourneySection(hedgehog, PowerUpCollection.All);
            AddJourneyGames(500);
            EndJourneySection();

            var husky = Collectible.Husky;
            StartJourneySection(husky, PowerUpCollection.All);
            AddJourneyGames(500);
            EndJourneySection();

            var otters = Collectible.Otters;
            StartJourneySection(otters, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            var nessie = Collectible.Nessie;
            var nessie1 = Collectible.Nessie1;
            var nessie2 = Collectible.Nessie2;
            var nessie3 = Collectible.Nessie3;
            // Three 250-level subsections followed by 250 more levels give this section 1000
            // levels in all, and each subsection's levels fall inside the section's range.
            StartJourneySection(nessie, PowerUpCollection.All);
            AddJourneySubsection(250, nessie1);
            AddJourneySubsection(250, nessie2);
            AddJourneySubsection(250, nessie3);
            AddJourneyGames(250);
            EndJourneySection();

            var dragon2 = Collectible.MythicDragon;
            var mythicDragon1 = Collectible.MythicDragon1;
            var mythicDragon2 = Collectible.MythicDragon2;
            var mythicDragon3 = Collectible.MythicDragon3;
            StartJourneySection(dragon2, PowerUpCollection.All);
            AddJourneySubsection(250, mythicDragon1);
            AddJourneySubsection(250, mythicDragon2);
            AddJourneySubsection(250, mythicDragon3);
            AddJourneyGames(250);
            EndJourneySection();

            var pegasus = Collectible.Pegasus;
            var pegasus1 = Collectible.Pegasus1;
            var pegasus2 = Collectible.Pegasus2;
            var pegasus3 = Collectible.Pegasus3;
            StartJourneySection(pegasus, PowerUpCollection.All);
            AddJourneySubsection(250, pegasus1);
            AddJourneySubsection(250, pegasus2);
            AddJourneySubsection(250, pegasus3);
            AddJourneyGames(250);
            EndJourneySection();

            var lloodle = Collectible.Lloodle;
            var lloodle1 = Collectible.Lloodle1;
            var lloodle2 = Collectible.Lloodle2;
            var lloodle3 = Collectible.Lloodle3;
            StartJourneySection(lloodle, PowerUpCollection.All);
            AddJourneySubsection(250, lloodle1);
            AddJourneySubsection(250, lloodle2);
            AddJourneySubsection(250, lloodle3);
            AddJourneyGames(250);
            EndJourneySection();

            var phoenix = Collectible.Phoenix;
            var phoenix1 = Collectible.Phoenix1;
            var phoenix2 = Collectible.Phoenix2;
            var phoenix3 = Collectible.Phoenix3;
            StartJourneySection(phoenix, PowerUpCollection.All);
            AddJourneySubsection(250, phoenix1);
            AddJourneySubsection(250, phoenix2);
            AddJourneySubsection(250, phoenix3);
            // This last playable section holds 750 subsection levels plus 15000 more.
            AddJourneyGames(15000);
            EndJourneySection();

            // Opens and closes a section with no games, giving the final trophy a section of zero
            // levels.
            StartJourneySection(Collectible.FinalTrophy, PowerUpCollection.All);
            EndJourneySection();
        }

        /// <summary>
        /// Builder state, valid only between StartJourneySection and the matching
        /// EndJourneySection.
        /// </summary>
        private string _sectionName;
        private Collectible _sectionCollectible;
        private PowerUp[] _sectionPowerUps;
        private int _sectionStartLevelIndex;

        /// <summary>
        /// The name comes from the theme registered for the collectible's ID. The section starts at
        /// the level after the current total, and subsections from the previous section are
        /// cleared.
        /// </summary>
        private void StartJourneySection(Collectible collectible, PowerUp[] powerUps)
        {
            _sectionName = ThemeManager.Instance.CollectibleThemes[collectible.Id].Name;
            _sectionCollectible = collectible;
            _sectionPowerUps = powerUps;
            _sectionStartLevelIndex = _journeyLevelsCount + 1;
            _subsections = null;
        }

        private List<JourneySubsection> _subsections;

        /// <summary>
        /// The subsection's levels are added to the running total, so they form part of the
        /// enclosing section's range rather than a separate section.
        /// </summary>
        private void AddJourneySubsection(int levelCount, Collectible collectible)
        {
            if (_subsections == null)
            {
                _subsections = new List<JourneySubsection>();
            }

            _subsections.Add(new JourneySubsection(levelCount, collectible));
            CollectibleSelector.Instance.Add(collectible);
            AddJourneyGames(levelCount);
        }

        /// <summary>
        /// The level count is worked out from the running total. For the second section: a total of
        /// 25 minus a start of 11, plus 1, gives 15. The previous section is then linked to this
        /// one through NextSection.
        /// </summary>
        private void EndJourneySection()
        {
            var levelCount = _journeyLevelsCount - _sectionStartLevelIndex + 1;
            var section = new JourneySection(_sectionName, _sectionStartLevelIndex, levelCount, _sectionCollectible, _sectionPowerUps);
            CollectibleSelector.Instance.Add(section.SectionCollectible);
            if (_journeySections.Count > 0)
            {
                _journeySections[_journeySections.Count - 1].NextSection = section;
            }
            if (_subsections != null)
            {
                section.Subsections = _subsections.ToArray();
            }
            _journeySections.Add(section);
        }

        private void AddJourneyGame()
        {
            ++_journeyLevelsCount;
        }

        /// <summary>
        /// Only advances the counter; no level data is read here.
        /// </summary>
        private void AddJourneyGames(int count)
        {
            for (int i = 0; i < count; i++)
                AddJourneyGame();
        }

        #endregion

        #region Settings

        /// <summary>
        /// Loaded from Settings once, on first use. All later writes go through UpdateSettings so
        /// that the cache and the store stay in step.
        /// </summary>
        private JourneySettings _settings;

        public event EventHandler SettingsChanged;

        private JourneySettings GetSettings()
        {
            if (_settings == null)
                _settings = Settings.Instance.GetJourneySettings(SaveName);

            return _settings;
        }

        internal void UpdateSettings(JourneySettings settings)
        {
            // Persists first and updates the cache second, then copies the event to a local
            // variable so that a handler removed at the same moment does not cause a null call.
            Settings.Instance.SetJourneySettings(SaveName, settings);
            _settings = settings;

            var handler = SettingsChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Repairs negative hint counts by resetting them to zero.
        /// </summary>
        internal void RepairHintCount()
        {
            var settings = GetSettings();
            if (settings.HintItemCount < 0)
            {
                var newSettings = settings.SetHintItemCount(0);
                UpdateSettings(newSettings);
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Packs value and then salt as 8 little-endian bytes, hashes them with SHA-256, and reads
        /// the first four hash bytes as a big-endian number. The same inputs always give the same
        /// result, and it is negative when the first hash byte has its top bit set.
        /// </summary>
        internal static int HashInt(int value, int salt)
        {
            // Generates random-looking, but deterministic, orderings for the custom leaderboards.

            var bytes = new byte[2*sizeof(int)];
            Array.Copy(GetBytes(value), 0, bytes, 0, sizeof(int));
            Array.Copy(GetBytes(salt), 0, bytes, sizeof(int), sizeof(int));

            byte[] hash;
            using (var hasher = System.Security.Cryptography.SHA256.Create())
            {
                hash = hasher.ComputeHash(bytes);
            }

            uint result = 0;
            result |= hash[0];
            result = (result << 8) | hash[1];
            result = (result << 8) | hash[2];
            result = (result << 8) | hash[3];
            return (int)result;
        }

        /// <summary>
        /// Builds the bytes by shifting, least significant first, so the order does not depend on
        /// the platform's byte order.
        /// </summary>
        private static byte[] GetBytes(int value)
        {
            return new byte[]
            {
                (byte) (value),
                (byte) (value >> 8),
                (byte) (value >> 16),
                (byte) (value >> 24),
            };
        }

        #endregion
    }
}
