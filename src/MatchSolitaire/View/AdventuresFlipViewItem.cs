/*
 * Shows the adventure tiles as a vertically scrolling column on a flip view page and starts a game
 * series when a tile is tapped. Load builds six tile views bound to singleton series models and
 * registers four of them, in a fixed order, in the layout lists that Measure and Arrange walk.
 * UpdateState copies completion, progress, rating and streak data from each model to its tile and
 * then runs Arrange again. It runs on every navigation to the page and on resume. Tap handlers
 * reset a series when the model calls for it and hand the series to the start scene that hosts the
 * page. The tile order can be written to settings as a small portable-binary object and read back.
 */
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Serialization.PortableBinary;
using IO = System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ViewModel = MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class AdventuresFlipViewItem : FlipViewItem
    {
        private ScrollView _scrollView;

        private AdventureTileView _tutorialTileView;
        private ViewModel.GameSeries _tutorialSeries;

        private AdventureTileView _dailyChallengeTileView;
        private ViewModel.DailyChallenge _dailyChallenge;

        private AdventureTileView _dailyBonusTileView;
        private ViewModel.DailyBonus _dailyBonus;

        private AdventureTileView _dailyTwosTileView;

        private AdventureTileView _dailyThreesTileView;

        private AdventureTileView _weeklyTileView;
        private ViewModel.WeeklyChallenge _weeklyChallenge;

        /// <summary>
        /// Tile views in the order they were registered. A tile's position in this list is the
        /// number stored for it in _tileViewIndexes.
        /// </summary>
        private List<AdventureTileView> _tileViews;
        /// <summary>
        /// Display order as a permutation of indexes into _tileViews: entry i names the tile placed
        /// in slot i from the top. AddTileView appends identity entries, so after Load it reads 0,
        /// 1, 2, 3 until RestoreTileViewIndexes reorders it.
        /// </summary>
        private List<int> _tileViewIndexes;

        /// <summary>
        /// Only binds the singleton models and creates the empty layout lists. The tile views and
        /// the scroll view are built in Load, so UpdateState and layout must not run before Load.
        /// </summary>
        public AdventuresFlipViewItem()
        {
            _tutorialSeries = ViewModel.TutorialSeries.Instance;
            _dailyChallenge = ViewModel.DailyChallenge.Instance;
            _dailyBonus = ViewModel.DailyBonus.Instance;
            _weeklyChallenge = ViewModel.WeeklyChallenge.Instance;
            _tileViews = new List<AdventureTileView>();
            _tileViewIndexes = new List<int>();
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            // The scroll view fills the page. Tiles are children of its Content so they scroll
            // together, and Measure sets the content height.
            _scrollView = new ScrollView
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = true,
                SmallIncrement = Theme.SmallScrollIncrement,
            };
            AddChild(_scrollView);
            Control content = _scrollView.Content;

            #region Tiles

            _tutorialTileView = new AdventureTileView("CLASSROOM")
            {
                Origin = Origin.Center,
                TappedAction = OnStartTutorial,
            };

            _dailyChallengeTileView = new AdventureTileView("DAILY CHALLENGE")
            {
                Image = Theme.DailyTileTexture,
                Origin = Origin.Center,
                TappedAction = OnPlayDailyChallenge,
            };
            content.AddChild(_dailyChallengeTileView);

            _dailyBonusTileView = new AdventureTileView("DAILY BONUS")
            {
                Image = Theme.DailyBonusTileTexture,
                Origin = Origin.Center,
                TappedAction = OnPlayDailyBonus,
            };
            content.AddChild(_dailyBonusTileView);
            
            _dailyTwosTileView = new AdventureTileView("DAILY SLOTH")
            {
                Image = Theme.DailyTwosTileTexture,
                Origin = Origin.Center,
                TappedAction = OnPlayDailyTwos,
            };
            content.AddChild(_dailyTwosTileView);

            _dailyThreesTileView = new AdventureTileView("DAILY TIGER")
            {
                Image = Theme.DailyThreesTileTexture,
                Origin = Origin.Center,
                TappedAction = OnPlayDailyThrees,
            };
            content.AddChild(_dailyThreesTileView);

            _weeklyTileView = new AdventureTileView("WEEKLY CHALLENGE")
            {
                Image = Theme.WeeklyTileTexture,
                Origin = Origin.Center,
                TappedAction = OnPlayWeeklyChallenge,
            };

            #endregion

            // Clearing first keeps the lists from growing if Load runs again. The calls below fix
            // the top-to-bottom order as twos, challenge, threes, bonus, mapped to indexes 0
            // through 3.
            ClearTileViews();
            AddTileView(_dailyTwosTileView);
            AddTileView(_dailyChallengeTileView);
            AddTileView(_dailyThreesTileView);
            AddTileView(_dailyBonusTileView);
        }

        public override void Measure()
        {
            base.Measure();
            // The content is one spacing per registered tile tall, independent of tile height. For
            // example, four tiles with a spacing of 250 give content 1000 high.
            _scrollView.Size = Size;
            _scrollView.Content.Size = new Size(Size.Width, LayoutMetrics.Current.TilesSpacing * _tileViews.Count);

            // Every registered tile gets the same size from the current layout metrics.
            Size tileSize = LayoutMetrics.Current.TileSize;

            foreach (AdventureTileView tileView in _tileViews)
            {
                tileView.Size = tileSize;
            }
        }

        public override void Arrange()
        {
            base.Arrange();
            // Tiles are centred horizontally on the page and stacked from TilesTop. Because tiles
            // use a centre origin, the first centre sits half a tile height below TilesTop.
            Vector2 center = RenderBounds.Center.ToVector2();
            int direction = LayoutMetrics.Current.TilesTop;
            int spacing = LayoutMetrics.Current.TilesSpacing;
            direction += LayoutMetrics.Current.TileSize.Height / 2;
            _scrollView.Position = Vector2.Zero;

            List<SnapPoint> snapPoints = new List<SnapPoint>();

            // Slot i gets the tile named by _tileViewIndexes[i], so reordering that list moves
            // tiles without touching _tileViews. Both lists must hold the same number of entries.
            // Example: TilesTop 100, tile height 200 and spacing 250 put the slot centres at y
            // 200, 450, 700 and 950.
            for (int i = 0; i < _tileViews.Count; i++)
            {
                _tileViews[_tileViewIndexes[i]].Position = new Vector2(center.X, direction);
                direction += spacing;
                snapPoints.Add(new SnapPoint(center.X, i * spacing));
            }
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);
            // State is refreshed before the one-time intro check, so the tiles are current
            // whenever the page appears.
            UpdateState();

            // The flag is set before DoIntro runs and DoIntro is not awaited, so a later
            // navigation does not start the intro again.
            if (!ViewModel.HintFlags.IsChallengesPageIntroComplete.Value)
            {
                ViewModel.HintFlags.IsChallengesPageIntroComplete.Value = true;
                DoIntro();
            }
        }

        public void OnResume()
        {
            UpdateState();
        }

        public void OnDeactivated()
        {
        }

        /// <summary>
        /// Callers do not wait for the instructions to finish. Nothing happens when the page is
        /// hosted by a scene other than StartScene.
        /// </summary>
        private async void DoIntro()
        {
            if (Scene is StartScene startScene)
            {
                await startScene.ShowInstructions(
                    "See how you measure up with daily and weekly challenges!",
                    VoiceOverKey.None);
            }
        }

        private void UpdateState()
        {
            #region Daily Challenge

            // A tile shows as complete only when its model is both complete and current. Otherwise
            // it falls back to whatever GetPercentComplete reports, and the same pattern repeats
            // for each series below.
            if (_dailyChallenge.IsComplete && _dailyChallenge.IsCurrent)
            {
                _dailyChallengeTileView.IsComplete = true;
                _dailyChallengeTileView.PercentComplete = 1.0f;
            }
            else
            {
                _dailyChallengeTileView.IsComplete = false;
                _dailyChallengeTileView.PercentComplete = _dailyChallenge.GetPercentComplete();
            }
            // Every tile is re-enabled on each refresh. Star rating, streak and completed count
            // come from the model's statistics.
            _dailyChallengeTileView.Enabled = true;

            ViewModel.GameSeriesStatistics statistics = _dailyChallenge.GetStatistics();
            _dailyChallengeTileView.StarRating = statistics.Rating;
            _dailyChallengeTileView.StreakCount = statistics.Streak;
            _dailyChallengeTileView.StreakRating = _dailyChallenge.GetStreakRating();
            _dailyChallengeTileView.CompletedCount = statistics.CompletedCount;

            #endregion

            #region Daily Bonus

            if (_dailyBonus.IsComplete && _dailyBonus.IsCurrent)
            {
                _dailyBonusTileView.IsComplete = true;
                _dailyBonusTileView.PercentComplete = 1.0f;
            }
            else
            {
                _dailyBonusTileView.IsComplete = false;
                _dailyBonusTileView.PercentComplete = _dailyBonus.GetPercentComplete();
            }
            _dailyBonusTileView.Enabled = true;

            ViewModel.GameSeriesStatistics statistics2 = _dailyBonus.GetStatistics();
            _dailyBonusTileView.StarRating = statistics2.Rating;
            _dailyBonusTileView.StreakCount = statistics2.Streak;
            _dailyBonusTileView.StreakRating = _dailyBonus.GetStreakRating();
            _dailyBonusTileView.CompletedCount = statistics2.CompletedCount;

            #endregion

            #region Daily Twos

            // Twos and threes read their singletons on each refresh instead of holding them in
            // fields like the other models.
            ViewModel.DailyTwos dailyTwos = ViewModel.DailyTwos.Instance;
            AdventureTileView tileView = _dailyTwosTileView;
            ViewModel.GameSeriesStatistics statistics3 = dailyTwos.GetStatistics();

            if (dailyTwos.IsComplete && dailyTwos.IsCurrent)
            {
                tileView.IsComplete = true;
                tileView.PercentComplete = 1.0f;
            }
            else
            {
                tileView.IsComplete = false;
                tileView.PercentComplete = dailyTwos.GetPercentComplete();
            }
            tileView.Enabled = true;

            tileView.StarRating = statistics3.Rating;
            tileView.StreakCount = statistics3.Streak;
            tileView.StreakRating = dailyTwos.GetStreakRating();
            tileView.CompletedCount = statistics3.CompletedCount;

            #endregion

            #region Daily Threes

            ViewModel.DailyThrees dailyThrees = ViewModel.DailyThrees.Instance;
            AdventureTileView tileView2 = _dailyThreesTileView;
            ViewModel.GameSeriesStatistics statistics4 = dailyThrees.GetStatistics();

            if (dailyThrees.IsComplete && dailyThrees.IsCurrent)
            {
                tileView2.IsComplete = true;
                tileView2.PercentComplete = 1.0f;
            }
            else
            {
                tileView2.IsComplete = false;
                tileView2.PercentComplete = dailyThrees.GetPercentComplete();
            }
            tileView2.Enabled = true;

            tileView2.StarRating = statistics4.Rating;
            tileView2.StreakCount = statistics4.Streak;
            tileView2.StreakRating = dailyThrees.GetStreakRating();
            tileView2.CompletedCount = statistics4.CompletedCount;

            #endregion

            #region Weekly Challenge

            if (_weeklyChallenge.IsComplete && _weeklyChallenge.IsCurrent)
            {
                _weeklyTileView.IsComplete = true;
                _weeklyTileView.PercentComplete = 1.0f;
            }
            else
            {
                _weeklyTileView.IsComplete = false;
                _weeklyTileView.PercentComplete = _weeklyChallenge.GetPercentComplete();
            }
            _weeklyTileView.Enabled = true;

            ViewModel.GameSeriesStatistics statistics5 = _weeklyChallenge.GetStatistics();
            _weeklyTileView.StarRating = statistics5.Rating;
            _weeklyTileView.StreakCount = statistics5.Streak;
            _weeklyTileView.StreakRating = _weeklyChallenge.GetStreakRating();
            _weeklyTileView.CompletedCount = statistics5.CompletedCount;
            #endregion

            #region Tutorial
            // The tutorial has no currency check. Its tile mirrors IsComplete directly and gets no
            // rating or streak.
            _tutorialTileView.IsComplete = _tutorialSeries.IsComplete;
            _tutorialTileView.PercentComplete = _tutorialSeries.GetPercentComplete();
            _tutorialTileView.Enabled = true;
            #endregion

            // Arrange runs last so that tile positions reflect the current order after the
            // refresh.
            Arrange();
        }

        #region Event Handlers

        private void OnStartTutorial()
        {
            ViewModel.GameSeries tutorialSeries = _tutorialSeries;

            // A finished tutorial is reset so that tapping replays it from the start. An
            // unfinished one resumes as it is.
            if (tutorialSeries.IsComplete)
            {
                tutorialSeries.Reset();
            }

            StartSeries(_tutorialSeries);
            MoveToTop(_tutorialTileView);
        }

        private void OnPlayDailyChallenge()
        {
            ViewModel.DailyChallenge dailyChallenge = _dailyChallenge;

            // A series that is no longer current is reset before starting. A current one, complete
            // or not, starts without a reset; the other daily and weekly handlers follow the same
            // rule.
            if (!dailyChallenge.IsCurrent)
            {
                dailyChallenge.Reset();
            }

            StartSeries(dailyChallenge);
            MoveToTop(_dailyChallengeTileView);
        }

        private void OnPlayDailyBonus()
        {
            ViewModel.DailyBonus dailyBonus = _dailyBonus;

            if (!dailyBonus.IsCurrent)
            {
                dailyBonus.Reset();
            }

            StartSeries(dailyBonus);
            MoveToTop(_dailyBonusTileView);
        }

        private void OnPlayDailyTwos()
        {
            ViewModel.DailyTwos dailyTwos = ViewModel.DailyTwos.Instance;

            if (!dailyTwos.IsCurrent)
            {
                dailyTwos.Reset();
            }

            StartSeries(dailyTwos);
            MoveToTop(_dailyTwosTileView);
        }

        private void OnPlayDailyThrees()
        {
            ViewModel.DailyThrees dailyThrees = ViewModel.DailyThrees.Instance;

            if (!dailyThrees.IsCurrent)
            {
                dailyThrees.Reset();
            }

            StartSeries(dailyThrees);
            MoveToTop(_dailyThreesTileView);
        }

        private void OnPlayWeeklyChallenge()
        {
            ViewModel.WeeklyChallenge weeklyChallenge = _weeklyChallenge;

            if (!weeklyChallenge.IsCurrent)
            {
                weeklyChallenge.Reset();
            }

            StartSeries(weeklyChallenge);
            MoveToTop(_weeklyTileView);
        }

        private void StartSeries(ViewModel.GameSeries series)
        {
            // Both scene types are checked independently. If the page sits in neither, the tap
            // starts nothing.
            if (Scene is StartScene startScene)
            {
                startScene.StartSeries(series);
            }

            if (Scene is JourneyStartScene journeyStartScene)
            {
                journeyStartScene.StartSeries(series);
            }
        }

        #endregion

        #region Layout Logic

        private void ClearTileViews()
        {
            _tileViews.Clear();
            _tileViewIndexes.Clear();
        }

        /// <summary>
        /// The new index equals the tile's list position, so _tileViewIndexes stays an identity
        /// mapping until it is restored.
        /// </summary>
        private void AddTileView(AdventureTileView tileView)
        {
            int index = _tileViews.Count;
            _tileViews.Add(tileView);
            _tileViewIndexes.Add(index);
        }

        private void MoveToTop(AdventureTileView tileView)
        {
        }

        /// <summary>
        /// Reorders _tileViewIndexes from settings. A null or empty blob leaves the current order.
        /// </summary>
        private void RestoreTileViewIndexes()
        {
            byte[] tileIndexes = ViewModel.Settings.Instance.TileIndexes;

            if (tileIndexes == null || tileIndexes.Length == 0)
            {
                return;
            }

            List<int> layoutIndexes = new List<int>();

            using (IO.MemoryStream memoryStream = new IO.MemoryStream(tileIndexes))
            {
                PortableBinaryObjectReader reader = new PortableBinaryObjectReader(memoryStream);

                // Only member key 1 is read, as an array of 32-bit indexes collected in stored
                // order.
                if (reader.ReadStartObject())
                {
                    while (reader.ReadNextMemberKey())
                    {
                        if (reader.MemberKey == 1 && reader.ReadStartArray())
                        {
                            while (reader.MoveToNextArrayValue())
                            {
                                int value = reader.ReadValueAsInt32();
                                layoutIndexes.Add(value);
                            }
                            reader.ReadEndArray();
                        }
                    }
                    reader.ReadEndObject();
                }
            }

            // Each stored index that exists in the list is moved to the end, so stored indexes end
            // up last in stored order and the others keep their relative order at the front.
            // Stored values not in the list are ignored. Example: current order 0,1,2,3 and stored
            // 2,0 give 1,3,2,0.
            foreach (int layoutIndex in layoutIndexes)
            {
                if (_tileViewIndexes.Remove(layoutIndex))
                {
                    _tileViewIndexes.Add(layoutIndex);
                }
            }
        }

        /// <summary>
        /// Writes the display order in the shape RestoreTileViewIndexes reads: one object whose
        /// member 1 is an array of the indexes.
        /// </summary>
        private void SaveTileViewIndexes()
        {
            using (IO.MemoryStream memStream = new IO.MemoryStream())
            {
                PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(memStream);
                writer.WriteStartObject();
                writer.WriteStartMember(1);
                writer.WriteStartArray();
                foreach (int layoutIndex in _tileViewIndexes)
                {
                    writer.WriteValue(layoutIndex);
                }
                writer.WriteEndArray();
                writer.WriteEndMember();
                writer.WriteEndObject();
                // Flush comes before ToArray so that anything the writer still holds reaches the
                // stream before its bytes are copied into settings.
                writer.Flush();

                byte[] data = memStream.ToArray();
                ViewModel.Settings.Instance.TileIndexes = data;
            }
        }

        #endregion
    }
}
