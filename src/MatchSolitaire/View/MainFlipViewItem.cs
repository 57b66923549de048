/*
 * Runs the main journey page of a flip view. It shows one collectible view per journey section in
 * a vertically snapping scroll view, with a level button under it and round buttons for progress,
 * statistics, the daily challenge and the team event. Load builds the children and subscribes to
 * settings, scroll and sync events. Measure sizes them and Arrange positions them and rebuilds the
 * snap points. Each snap updates _selectedSection and calls UpdateState, which refreshes the
 * button texts, the progress ring and the tutorial hints. Reward animations are scheduled on
 * _gameTimer, which Update advances, and the tutorial arrow is re-aimed on every Arrange.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
	/// <summary>
	/// Page item that combines section browsing, level launching, coin reward effects and one-off
	/// tutorial hints.
	/// </summary>
	public sealed class MainFlipViewItem : FlipViewItem
	{
		private TextButton _levelButton;
		/// <summary>
		/// Section shown at the current snap point. It stays null until a snap event,
		/// ScrollToSelectedSection or ScrollToFurthestSection sets it, and GetCollectibleView
		/// returns null for null.
		/// </summary>
		private JourneySection _selectedSection;
		private ScrollView _scrollView;
		private List<CollectibleView> _collectibleViews;
		/// <summary>
		/// Keyed by the section instances from Journey.Main.Sections in Load, so a lookup only
		/// succeeds for those same instances.
		/// </summary>
		private Dictionary<JourneySection, CollectibleView> _sectionCollectibleViews;
		private Size _collectibleSize;
		private RoundLabelButton _progressButton;
		private RoundLabelButton _statsButton;
		private ChallengeButton _dailyButton;
		private EventButton _eventButton;
		/// <summary>
		/// Control the coin fountain starts from. Level and daily taps set it, and when it is null
		/// DoCollectCoinRewardAnimation falls back to the level button.
		/// </summary>
		private Control _rewardSourceControl;
		private NumberKeypad _numberKeypad;
		private Label _bonusView;
		private SpriteBatchControl<RewardSprite> _rewardSpriteBatch;
		private CardParticleEmitter _particleEmitter;
		private FastRandom _fastRandom;
		private GameTimer _gameTimer;
		/// <summary>
		/// -1 means no furthest section has been recorded yet, which makes the next
		/// ScrollToFurthestSection jump at once instead of animating.
		/// </summary>
		private int _furthestSectionIndex = -1;
        /// <summary>
        /// Compared in ScrollToFurthestSection to detect a newly unlocked collectible in a section
        /// whose index has not changed.
        /// </summary>
        private CollectibleId _furthestCollectibleId;
		/// <summary>
		/// Set when a snap came from the user or when a subsection was cycled by long press.
		/// LevelButton_Tapped reads it to queue the selected collectible, then clears it.
		/// </summary>
		private bool _didUserChangeSection = false;
		/// <summary>
		/// Code that scrolls programmatically sets this to false first.
		/// ScrollView_ScrolledToSnapPoint sets it back to true after every event, so the false
		/// value applies only to the next snap.
		/// </summary>
		private bool _isUserChangingSection = true;
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom. It gates the sync refresh and the
        /// tutorial hints.
        /// </summary>
        private bool HasFocus = false;

		// New tutorial mechanism
		private ArrowSprite _arrowSprite;
		/// <summary>
		/// Target of the tutorial arrow. ArrangeArrowPointer reads this and the fields below on
		/// every Arrange, so the arrow follows layout changes.
		/// </summary>
		private Control _pointAtControl;
        private Sprite _pointAtSprite;
		private Origin _pointAtOrigin;
        private Vector2 _pointAtHeadOffset;
		private Vector2 _pointAtTailOffset;
        private SpriteBatchControl<Sprite> _tutorialSpriteBatch;

		/// <summary>
		/// Only the collections are created here. Every child control is created in Load.
		/// </summary>
		public MainFlipViewItem()
		{
			_collectibleViews = new List<CollectibleView>();
			_sectionCollectibleViews = new Dictionary<JourneySection, CollectibleView>();
		}

		private ThemeManager Theme
		{
			get
			{
				return ThemeManager.Instance;
			}
		}

		/// <summary>
		/// Creates every child, hooks events and starts a progress sync. ApplyThemeMode has to run
		/// after all the buttons exist because it touches each one. The ProgressSynced handler is
		/// attached before SyncProgressAsync is called, so the result of this call is handled.
		/// </summary>
		public override void Load()
		{
			base.Load();

			_fastRandom = new FastRandom();
			_gameTimer = new GameTimer();

			// ScrollView
			_scrollView = new ScrollView()
			{
				ShowTouchScrollbars = false,
				ShowScrollbars = false,
				SmallIncrement = Theme.SmallScrollIncrement,
				Origin = Origin.BottomCenter
			};
			AddChild(_scrollView);

			Control scrollViewContent = _scrollView.Content;

			// Collectible Views.
			var sections = Journey.Main.Sections;
			int sectionIndex = 0;
			_collectibleViews.Clear();
			_sectionCollectibleViews.Clear();
			foreach (JourneySection section in sections)
			{
                CollectibleTheme theme = Theme.CollectibleThemes[section.CollectibleId];
                CollectibleView collectibleView = new CollectibleView(theme)
                {
                    Origin = Origin.BottomCenter
				};
                // Each lambda captures the loop-local collectibleView, so each handler receives
                // its own view.
                collectibleView.TappedAction = () =>
				{
					Collectible_Tapped(collectibleView);
				};
				collectibleView.LongPressAction = () =>
				{
					Collectible_LongPressed(collectibleView);
				};
				collectibleView.ShowQuoteAction = () =>
				{
					Collectible_ShowQuote(collectibleView);
				};
				_collectibleViews.Add(collectibleView);
				// Dictionary.Add throws if Sections yields the same section twice.
				_sectionCollectibleViews.Add(section, collectibleView);
				scrollViewContent.AddChild(collectibleView);
				sectionIndex++;
			}

			// Level button.
			_levelButton = new TextButton()
			{
				Font = Theme.LargeFont,
				BorderWidth = 1,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = LevelButton_Tapped,
				LongPressAction = NextButton_LongPressed,
				AutoDisable = true
			};
			AddChild(_levelButton);

			// Progress button
            _progressButton = new RoundLabelButton
            {
                Image = Theme.RoundButtonTexture,
                Origin = Origin.Center,
				HitTestScale = 1.3f,
                TappedAction = ProgressButton_Tapped
            };
			AddChild(_progressButton);

			// Statistics button
            _statsButton = new RoundLabelButton
            {
                Image = Theme.StatisticsButtonTexture,
                Origin = Origin.Center,
                TappedAction = StatsButton_Tapped,
                HitTestScale = 1.3f,
				Visible = false,
            };
			AddChild(_statsButton);

			// Daily challenge button
			_dailyButton = new ChallengeButton()
			{
                Origin = Origin.Center,
				TappedAction = DailyButton_Tapped,
                HitTestScale = 1.3f,
                Visible = false,
            };
			AddChild(_dailyButton);

			// Events button
			_eventButton = new EventButton()
			{
                Image = Theme.RoundButtonTexture,
                Origin = Origin.Center,
				TappedAction = EventButton_Tapped,
                HitTestScale = 1.3f,
				Visible = false,
			};
			AddChild(_eventButton);

			// Earned Stars.
			_rewardSpriteBatch = new SpriteBatchControl<RewardSprite>(0);
			AddChild(_rewardSpriteBatch);

			_bonusView = new Label
			{
				Font = Theme.TitleFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				Visible = false
			};
			AddChild(_bonusView);

			// Particles
			_particleEmitter = new CardParticleEmitter(500);
			AddChild(_particleEmitter);

			// Number keypad
			_numberKeypad = new NumberKeypad()
			{
				Origin = Origin.BottomCenter,
				Visible = false,
				Enabled = false,
				MaxLength = 5
			};
			// Updates the level button label live while digits are typed.
			_numberKeypad.TextChanged += NumberKeypad_TextChanged;
			AddChild(_numberKeypad);

			// Tutorial drawing components
			_tutorialSpriteBatch = new SpriteBatchControl<Sprite>(0);
			AddChild(_tutorialSpriteBatch);
			_arrowSprite = new ArrowSprite() { IsVisible = false };
			_tutorialSpriteBatch.Add(_arrowSprite);

			// Apply theme mode.
			ApplyThemeMode();

			// These two subscriptions are removed in Unload.
			Settings.Instance.PropertyChanged += Settings_PropertyChanged;
			_scrollView.ScrolledToSnapPoint += ScrollView_ScrolledToSnapPoint;

			// Sync progress
			GameClient.Instance.ProgressSynced += GameClient_ProgressSynced;
			// Not awaited. GameClient_ProgressSynced applies the result when the sync finishes.
			GameClient.Instance.SyncProgressAsync();
		}

		public override void Unload()
		{
			base.Unload();

			Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
			_scrollView.ScrolledToSnapPoint -= ScrollView_ScrolledToSnapPoint;
		}

		/// <summary>
		/// Sizes the children. Each section gets one viewport height plus 10 of content. For
		/// example, a page 1000 tall gives a scroll view 915 tall and a spacing of 925, so 10
		/// sections need content 9250 tall.
		/// </summary>
		public override void Measure()
		{
			base.Measure();

			_rewardSpriteBatch.Size = Size;

			_collectibleSize = new Size(256, 320);
			// With the BottomCenter origin placed at Height - 85 in Arrange, the scroll view spans
			// from the top of the page down to 85 above its bottom.
			_scrollView.Size = new Size(256, Size.Height - 85);
			float snapPointSpacing = _scrollView.Size.Height + 10;
			_scrollView.Content.Size = new Size(_scrollView.Size.Width, (int) (snapPointSpacing * _collectibleViews.Count));
			foreach (CollectibleView collectibleView in _collectibleViews)
			{
				collectibleView.Size = _collectibleSize;
			}

			_levelButton.Size = new Size(220, 50);

			// Progress button
			_progressButton.Size = new Size(80);

			// Stats button
			_statsButton.Size = new Size(80);

			// Daily button
			_dailyButton.Size = new Size(80);

			// Event button
			_eventButton.Size = new Size(80);

			_bonusView.Size = new Size(300, 60);

			_numberKeypad.Size = new Size(320, 340);
		}

		/// <summary>
		/// Positions the children and rebuilds the snap points on every arrange, so a resize keeps
		/// snapping aligned. Snap point i sits at spacing * i. Collectible i is placed with its
		/// bottom at scroll height + 19.5 + spacing * i, which for a height of 915 gives 934.5,
		/// 1859.5 and so on.
		/// </summary>
		public override void Arrange()
		{
			base.Arrange();

			Vector2 renderBoundsCenter = RenderBounds.Center.ToVector2();

			float snapPointSpacing = _scrollView.Size.Height + 10;
			_scrollView.Position = new Vector2(renderBoundsCenter.X, Size.Height - 85);
			float snapPointOffset = _scrollView.Size.Height + 19.5f;
			List<SnapPoint> snapPoints = new List<SnapPoint>();
			Vector2 scrollViewCenter = _scrollView.RenderBounds.Center.ToVector2();
			for (int i = 0; i < _collectibleViews.Count; i++)
			{
				_collectibleViews[i].Position = new Vector2(scrollViewCenter.X, snapPointOffset);
				snapPoints.Add(new SnapPoint(scrollViewCenter.X, snapPointSpacing * i));
				snapPointOffset += snapPointSpacing;
			}
			_scrollView.SnapPoints = snapPoints;

			// Level button.
			_levelButton.Position = new Vector2(renderBoundsCenter.X, Size.Height - 60);

			// The safe-area margin is converted to local units, so the side buttons stay 60 inside
			// the notch or rounded corners.
			var margin = GetSafeAreaMargin();
			float leftMargin = margin.Left + 60;
			float rightMargin = Size.Width - margin.Right - 60;

			// Progress button
			_progressButton.Position = new Vector2(rightMargin, 75);

			// Stats button
			_statsButton.Position = new Vector2(rightMargin, 190);

			// Daily button.
			_dailyButton.Position = new Vector2(leftMargin, 75);

			// Team Event button.
			_eventButton.Position = new Vector2(leftMargin, 190);

			// Sprites that are still flying are retargeted to the coin position after the layout
			// changes.
			foreach (RewardSprite star in _rewardSpriteBatch)
			{
				Vector2 coinViewFlyToPosition = StartScene.GetCoinFlyToPosition(_rewardSpriteBatch);
				star.Position = coinViewFlyToPosition;
			}

			_bonusView.Position = _levelButton.Position;
			// With its BottomCenter origin, the keypad's bottom edge sits 5 above the level
			// button.
			_numberKeypad.Position = new Vector2(renderBoundsCenter.X, _levelButton.Bounds.Top - 5);

			// Re-aims the tutorial arrow because its target may have moved.
			ArrangeArrowPointer();
		}

		/// <summary>
		/// Advances the timer that drives the delayed callbacks scheduled elsewhere in this class.
		/// It then sparkles around animating reward sprites and drops the ones that have finished.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
            base.Update(gameTime);

			_gameTimer.Update(gameTime);

			foreach (RewardSprite rewardSprite in _rewardSpriteBatch)
			{
				if (rewardSprite.IsAnimating)
				{
					// 30% chance of particle when rewardSprite is animating.
					if (_fastRandom.Next() <= (uint.MaxValue * 0.3))
					{
						_particleEmitter.EmitSparkle(rewardSprite.Position + new Vector2(_fastRandom.Next(-5, 6), _fastRandom.Next(-5, 6)), Theme.GoldStarColor);
					}
				}
				else
				{
					// A sprite that is no longer animating has reached the coin view, so it is
					// removed from the batch.
					_rewardSpriteBatch.Remove(rewardSprite);
				}
			}
		}

		/// <summary>
		/// Marks the page as focused, focuses the selected collectible, refreshes the buttons and
		/// hints, and logs the screen view.
		/// </summary>
		public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
		{
			base.OnNavigatedTo(navigationEventArgs);

            HasFocus = true;

			CollectibleView collectibleView = GetCollectibleView(_selectedSection);
			if (collectibleView != null)
			{
				collectibleView.Focus(true);
			}

			UpdateState();
			AnalyticsManager.Instance.NavigateTo("MainScreen");
        }

		/// <summary>
		/// Unfocuses the selected collectible and hides any instruction panel so a hint does not
		/// linger over another page.
		/// </summary>
		public override void OnNavigatedFrom()
		{
            base.OnNavigatedFrom();

            HasFocus = false;
			CollectibleView collectibleView = GetCollectibleView(_selectedSection);
			if (collectibleView != null)
			{
				collectibleView.Focus(false);
			}

            ClearTutorialState();
        }

		private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DarkMode")
			{
				ApplyThemeMode();
			}
		}

		/// <summary>
		/// Maps the snap index to a section. When the section changes, focus moves from the old
		/// view to the new one. The section counts as a user change only if no programmatic scroll
		/// was flagged. UpdateState runs for every valid index, even an unchanged one.
		/// </summary>
		private void ScrollView_ScrolledToSnapPoint(object sender, ScrolledToSnapPointEventArgs e)
		{
            JourneySection section;
            if (Journey.Main.TryGetSectionByIndex(e.SnapIndex, out section))
            {
                if (section != _selectedSection)
                {
                    CollectibleView oldCollectibleView = GetCollectibleView(_selectedSection);
                    if (oldCollectibleView != null)
                    {
                        oldCollectibleView.Focus(false);
                    }

					_selectedSection = section;
					if (_isUserChangingSection)
					{
						_didUserChangeSection = true;
					}

                    CollectibleView newCollectibleView = GetCollectibleView(section);
                    if (newCollectibleView != null)
                    {
                        newCollectibleView.Focus(true);
                    }
                }

                UpdateState();
			}
            _isUserChangingSection = true;
        }

		/// <summary>
		/// The first long press records the hint and hides it. After the keypad closes, an entry
		/// from 1 to FurthestLevelIndex becomes the current level, and other values are ignored.
		/// For example, with the furthest level at 40, 12 is applied but 55 and 0 are not.
		/// UpdateState then replaces the typed label.
		/// </summary>
		private async void NextButton_LongPressed()
		{
            if (!HintFlags.HasLongPressedLevelButton)
			{
				HintFlags.HasLongPressedLevelButton.Value = true;
                ClearTutorialState();
			}

            await _numberKeypad.ShowAsync();

			// Re-enabled here because NumberKeypad_TextChanged may have disabled it for an
			// out-of-range entry.
			_levelButton.Enabled = true;

			Journey journey = Journey.Main;

			int value = _numberKeypad.Value;
			if (value > 0 && value <= journey.FurthestLevelIndex)
			{
				journey.SetCurrentLevelIndex(value);
			}
			UpdateState();
		}

		// Keypad changed.
		private void NumberKeypad_TextChanged(object sender, string text)
		{
			// Update level button text.
			if (text.Length > 0)
			{
				_levelButton.Text = LocalizableString.Formattable($"LEVEL {text}");
			}
			else
			{
				_levelButton.Text = LocalizableString.Formattable($"LEVEL {'_'}");
			}

			int value = _numberKeypad.Value;
			_levelButton.Enabled = (value <= Journey.Main.FurthestLevelIndex);
		}

		// Levels button.
		private void LevelButton_Tapped()
		{
			Journey journey = Journey.Main;
			if (journey.CurrentLevelIndex > journey.FinalLevelIndex)
			{
				// Game completed, tapping does nothing just boosts star rating.
				StartScene.BoostStars();
				_levelButton.Enabled = true;
				return;
			}

			_rewardSourceControl = _levelButton;

			// Queue the selected collectible to play next.
			if (_didUserChangeSection)
			{
				CollectibleView collectibleView = GetCollectibleView(_selectedSection);
				if (collectibleView != null && collectibleView.Collectible.IsUnlocked)
				{
					CollectibleSelector.Instance.QueueNextCollectible(collectibleView.Collectible);
				}

				_didUserChangeSection = false;
			}

			StartScene.StartJourney();
			ScrollToFurthestSection();
			_levelButton.Enabled = false;
		}

        /// <summary>
        /// Marks the challenge as played, makes the daily button the coin fountain source and
        /// disables it until UpdateChallengeButtons re-enables it. The first tap shows two
        /// instruction panels, one after the other, before the series starts. A series that is not
        /// current is reset first.
        /// </summary>
        private async void DailyButton_Tapped()
        {
			if (!HintFlags.HasPlayedDailyChallenge)
			{
				HintFlags.HasPlayedDailyChallenge.Value = true;
			}

            _rewardSourceControl = _dailyButton;
            _dailyButton.Enabled = false;

			// Onetime hint for first time user.
            if (!HintFlags.HasShownDailyChallengeHint)
            {
                HintFlags.HasShownDailyChallengeHint.Value = true;
                await StartScene.ShowInstructions(LocalizableString.Localize("THE DAILY CHALLENGE STARTS OFF EASY ON MONDAY AND GETS HARDER THROUGHOUT THE WEEK!"), buttonText: LocalizableString.Localize("GOT IT"));
				await StartScene.ShowInstructions(LocalizableString.Localize("WIN MULTIPLE DAYS IN A ROW FOR A BIGGER BONUS!"), buttonText: LocalizableString.Localize("LET'S PLAY!"));
            }

            DailyChallenge series = _dailyButton.Series;
            if (!series.IsCurrent)
            {
                series.Reset();
            }

            StartScene.StartSeries(series);
        }

        /// <summary>
        /// When the selected section is locked, the view scrolls back to the furthest section over
        /// 0.5 s. When it is unlocked, the current level jumps to the furthest level, or, if it is
        /// already there, a message names the level that unlocks the next collectible. A false
        /// result from TryGetSectionInfo is treated as a completed game.
        /// </summary>
        private void ProgressButton_Tapped()
        {
            Journey journey = Journey.Main;
            if (TryGetSectionInfo(out var selectedSection, out var selectedSectionIndex, out var furthestSection, out var furthestSectionIndex))
            {
                if (selectedSection.IsLocked)
                {
                    // Scroll to the current section.
                    _isUserChangingSection = false;
                    // Flagged as programmatic so the resulting snap does not count as a user
                    // section change.
                    _scrollView.ScrollToSnapPoint(furthestSectionIndex, TimeSpan.FromSeconds(0.5));

					// Only dismiss the tutorial if we're not at the current level.
					if (!HintFlags.HasShownProgressButtonHint.Value)
					{
                        ClearTutorialState();
                    }
				}
                else
                {
					// Section is unlocked (including subsections).
                    if (journey.CurrentLevelIndex != journey.FurthestLevelIndex)
                    {
						// Standard behavior: Jump to current level.
                        journey.SetCurrentLevelIndex(journey.FurthestLevelIndex);
						ClearTutorialState();
						UpdateState();
                    }
                    else if (furthestSection.TryGetProgress(out var collectibleId, out var startLevelIndex, out var levelCount))
                    {
						// At current level: Show progress message.
						var collectibleTheme = Theme.CollectibleThemes[collectibleId];
                        // With startLevelIndex 41 and levelCount 10, the message names level 50.
                        // The call is not awaited.
                        StartScene.ShowInstructions(LocalizableString.Formattable($"COMPLETE LEVEL {startLevelIndex + levelCount - 1} TO UNLOCK {collectibleTheme.Name}!"), Vector2.Zero, VoiceOverKey.None, true);
                    }
                    else if (!HintFlags.HasShownProgressButtonHint.Value)
                    {
						// At current level: dismiss the tutorial.
						ClearTutorialState();
                    }
                }
            }
            else
            {
                // Game completed. Move to the final level.
                if (journey.FurthestLevelIndex > journey.FinalLevelIndex &&
                    journey.CurrentLevelIndex <= journey.FinalLevelIndex)
                {
                    // FinalLevelIndex + 1 is the index that UpdateState and LevelButton_Tapped
                    // treat as game completed.
                    journey.SetCurrentLevelIndex(journey.FinalLevelIndex + 1);
					ClearTutorialState();
					UpdateState();
                }
            }
        }

		private void StatsButton_Tapped()
		{
			StartScene.ShowStatisticsView();
		}

		/// <summary>
		/// Records the hint as seen, waits for the event view to close, then refreshes the event
		/// button.
		/// </summary>
		private async void EventButton_Tapped()
		{
			if (!HintFlags.HasShownTeamEventHint)
			{
				HintFlags.HasShownTeamEventHint.Value = true;
			}

            await StartScene.ShowEventView();

			// Update the button's visibility state.
            _eventButton.UpdateState();
			_eventButton.Enabled = true;
        }

		private void Collectible_Tapped(CollectibleView collectibleView)
		{
			// Boost stars when an unlocked collectible is tapped.
			if (collectibleView.IsUnlocked && !collectibleView.IsAnimating)
			{
				StartScene.BoostStars();				
			}
		}

		/// <summary>
		/// Cycles the view through the unlocked subsection collectibles of the selected section,
		/// and then the section's own collectible. The section comes from the current selection,
		/// not from the pressed view. If the shown theme matches no subsection, the index ends at
		/// Subsections.Length, which stands for the section collectible.
		/// </summary>
		private void Collectible_LongPressed(CollectibleView collectibleView)
		{
			// For now, find the next subsection.
			JourneySection section = _selectedSection;
			if (section != null && section.HasSubsections && section.Collectible.IsUnlocked)
			{
				int collectibleIndex = 0;
				foreach (JourneySubsection subsection in section.Subsections)
				{
					if (collectibleView.CollectibleTheme.CollectibleId == subsection.Collectible.Id)
					{
						break;
					}
					collectibleIndex++;
				}

                Collectible nextCollectible = null;
                // With 3 subsections and subsection 1 showing, index 2 is tried first, then 3 (the
                // section collectible), then 4 wraps to 0. At most Length candidates are tried, so
                // the one currently shown is not retried.
                for (int offset = 0; offset < section.Subsections.Length; offset++)
                {
                    // Going through unlocked subsections.
                    collectibleIndex++;
                    if (collectibleIndex == section.Subsections.Length)
                    {
                        // After the last subsection comes the parent section collectible.
                        nextCollectible = section.SectionCollectible;
                    }
                    else
                    {
                        if (collectibleIndex == section.Subsections.Length + 1)
                        {
                            collectibleIndex = 0;
                        }
                        nextCollectible = section.Subsections[collectibleIndex].Collectible;
                    }
                    if (nextCollectible.IsUnlocked)
                    {
						break;
                    }
                }

				if (nextCollectible != null && nextCollectible.IsUnlocked)
				{
					CollectibleTheme nextTheme = Theme.CollectibleThemes[nextCollectible.Id];
					collectibleView.CollectibleTheme = nextTheme;
					collectibleView.AutostartAnimation();

					// Randomize next collectibles when changing subsection this way.
					_didUserChangeSection = true;
				}
			}
		}

		/// <summary>
		/// A null quote means none is available. Otherwise the quote is shown and closes itself
		/// after 5 seconds.
		/// </summary>
		private async void Collectible_ShowQuote(CollectibleView collectibleView)
		{
			string nextQuote = collectibleView.CollectibleTheme.GetNextQuote();
			if (nextQuote != null)
			{
                await StartScene.ShowInstructions(nextQuote, Vector2.Zero, VoiceOverKey.None, true, closeAfter: TimeSpan.FromSeconds(5));
            }
		}

		/// <summary>
		/// Always syncs the level index, but refreshes the scroll and the buttons only while the
		/// page is focused. OnNavigatedTo calls UpdateState later otherwise.
		/// </summary>
		private void GameClient_ProgressSynced(object sender, EventArgs args)
		{
            Journey.Main.SyncLevelIndex();

			if (HasFocus)
			{
                ScrollToFurthestSection();
                UpdateState();
                UpdateChallengeButtons();
			}
		}

		/// <summary>
		/// Refreshes the buttons after the app returns to the foreground.
		/// </summary>
		public void OnResume()
		{
			UpdateState();
			UpdateChallengeButtons();
		}

        /// <summary>
        /// Recomputes the level button, the progress ring, the challenge and event buttons, the
        /// tutorial hints and the statistics button. The label shows the current level unless the
        /// selected section is not enabled. In that case it shows the level before that section, so
        /// a section starting at 61 shows LEVEL 60, enabled only if 60 does not exceed the furthest
        /// level.
        /// </summary>
        private void UpdateState()
        {
            Journey journey = Journey.Main;

			int displayLevelIndex;
			if (_selectedSection == null || _selectedSection.IsEnabled)
			{
				displayLevelIndex = journey.CurrentLevelIndex;
			}
			else
			{
				// The selected section is locked, show the first level before the section.
				displayLevelIndex = _selectedSection.StartLevelIndex - 1;
			}
				
			if (displayLevelIndex <= journey.FinalLevelIndex)
			{
				// Standard behavior.
				_levelButton.Text = LocalizableString.Formattable($"LEVEL {displayLevelIndex}");
				_levelButton.Enabled = (displayLevelIndex <= journey.FurthestLevelIndex);
			}
			else
			{
				// Game is completed.
				_levelButton.Text = LocalizableString.Localize("GAME OVER");
				_levelButton.Enabled = true; // So it can be used to show rating.
			}

			// Progress button
			if (journey.TryGetSection(journey.FurthestLevelIndex, out var furthestSection))
			{
                // The ring fraction is (furthest - start) / levelCount. For example, furthest 45,
                // start 41 and count 10 give 0.4.
                if (furthestSection.TryGetProgress(out var collectibleId,
												   out var startLevelIndex,
												   out var levelCount))
				{
					// Show trophy progress.
					CollectibleTheme collectibleTheme = ThemeManager.Instance.CollectibleThemes[collectibleId];

					_progressButton.OverlayImage = collectibleTheme.PrimaryTexture;
					int progressMax = levelCount;
					if (progressMax > 0)
					{
                        int progressValue = journey.FurthestLevelIndex - startLevelIndex;
						float percentProgressComplete = ((float) progressValue) / progressMax;
						_progressButton.PercentComplete = percentProgressComplete;
					}
					else
					{
						// No trophy progress to show.
						_progressButton.PercentComplete = 0;
					}

					_progressButton.Visible = true;
				}
				else
				{
					// No trophy progress to show.
					_progressButton.PercentComplete = 0;
					_progressButton.OverlayImage = Theme.TrophyTexture;
					_progressButton.Visible = true;
				}
			}
			else
			{
				// No trophy progress to show.
				_progressButton.PercentComplete = 0;
				// No section holds the furthest level, so the final trophy is shown.
				_progressButton.OverlayImage = Theme.CollectibleThemes[CollectibleId.FinalTrophy].PrimaryTexture;
				_progressButton.Visible = true;
			}

			// Daily Challenge button.
			_dailyButton.UpdateState();

			// Team Event button.
			_eventButton.UpdateState();

            // Wait until we're back to the current section.
            if (_selectedSection != null && !_selectedSection.ContainsLevel(Journey.Main.FurthestLevelIndex))
            {
				// First time assertion.
				if (!HintFlags.HasScrolledToCollectible)
				{
					// When the user completes a stage, clear the tutorial if necessary.
					HintFlags.HasScrolledToCollectible.Value = true;
					ClearTutorialState();
				}

				// When the user scrolls to a section after a stage completion, show progress help message.
				if (!HintFlags.HasShownProgressButtonHint)
				{
                    UpdateTutorialState();
				}
            }

			// Statistics button.
			if (journey.FurthestLevelIndex >= 21)
			{
				_statsButton.Show();
			}
			else
			{
				_statsButton.Hide();
			}
        }

		// Logic for updating tutorial state.
        public async void UpdateTutorialState()
        {
            if (!StartScene.IsInstructionsVisible && HasFocus)
            {
                int furthestLevelIndex = Journey.Main.FurthestLevelIndex;

                // Hint for team event button.
                if (!HintFlags.HasShownTeamEventHint && 
                    furthestLevelIndex > 20 &&
					EventManager.Instance.IsEnabled &&
                    _eventButton.Visible)
                {
                    PointAtControl(_eventButton, tailOffset: new Vector2(35));
                    // In portrait the message is offset 200 down.
                    var position = LayoutMetrics.Current.IsLandscape ? Vector2.Zero : new Vector2(0, 200);
					await StartScene.ShowInstructions(LocalizableString.Localize("PLAY THE TEAM EVENT FOR A CHANCE TO WIN THE JACKPOT!"), position);
					StopArrowPointer();
				}
                else if (!HintFlags.HasPlayedDailyChallenge && furthestLevelIndex > 20 && !DailyChallenge.Instance.IsComplete && _dailyButton.Visible)
                {
                    PointAtControl(_dailyButton, tailOffset: new Vector2(35));
					await StartScene.ShowInstructions(LocalizableString.Localize("PLAY THE DAILY CHALLENGE TO WIN EXTRA COINS!"), new Vector2(0, 70));
                    StopArrowPointer();
                }

                // Hint for swiping over to the title page.
                else if (!HintFlags.HasShownTitlePage && furthestLevelIndex > 21)
                {
                    // The origin (0, 0.55) picks the page's left edge at 55% of its height. The
                    // head is moved 15 further left and the tail sits 25 to the right of that
                    // point, so the arrow points off the left edge.
                    PointAtControl(this, tailOffset: new Vector2(25, 0), headOffset: new Vector2(-15, 0), origin: new Origin(0.0f, 0.55f));
                    await StartScene.ShowInstructions(LocalizableString.Localize("SWIPE OVER TO CONTACT ME OR JOIN THE COMMUNITY!") +
                                                                        "\r\n" + LocalizableString.Localize("I'D LOVE TO HEAR FROM YOU!"), new Vector2(0, 0));
                    StopArrowPointer();                    
                }

				// Hint for swiping over to the levels page.
				else if (!HintFlags.IsLevelsPageIntroComplete && furthestLevelIndex >= 25)
				{
                    // Mirror of the title page hint: the arrow points off the right edge.
                    PointAtControl(this, tailOffset: new Vector2(-25, 0), headOffset: new Vector2(15, 0), origin: new Origin(1.0f, 0.55f));
                    await StartScene.ShowInstructions(LocalizableString.Localize("YOU CAN SWIPE OVER TO CHOOSE YOUR OWN DIFFICULTY IF YOU PREFER! YOUR CHOICE!"), new Vector2(0, 0));
                    StopArrowPointer();
                }

				// Hint for swiping down.
                else if (!HintFlags.HasScrolledToCollectible && furthestLevelIndex > 40)
                {
                    // The head offset is zero, so the arrow sits 80 above the button centre and
                    // points down at it.
                    PointAtControl(_levelButton, tailOffset: new Vector2(0.0f, -80.0f), new Vector2(0, 0));
					await StartScene.ShowInstructions(LocalizableString.Localize("SWIPE DOWN TO VISIT YOUR UNLOCKED CHARACTERS!"), new Vector2(0, 25));
					StopArrowPointer();

					// So the progress button hint can show again.
                    HintFlags.HasShownProgressButtonHint.Value = false;
                }

				// Hint for clicking the progress button.
                else if (!HintFlags.HasShownProgressButtonHint && Journey.Main.CurrentLevelIndex != Journey.Main.FurthestLevelIndex)
                {
                    PointAtControl(_progressButton, tailOffset: new Vector2(-35, 35));
					await StartScene.ShowInstructions(LocalizableString.Localize("TAP THE PROGRESS BUTTON TO RETURN TO YOUR CURRENT LEVEL!"), new Vector2(0, 70));
					StopArrowPointer();

					// Don't show this hint again.
                    HintFlags.HasShownProgressButtonHint.Value = true;
                }

                // Hint to show in the middle of the game.
                else if (!HintFlags.HasShownStorePage && furthestLevelIndex >= 55)
                {
                    // The point is the top centre of the daily button, moved 7 right and 35 up,
                    // with the tail 5 right of and 25 below that point.
                    PointAtControl(_dailyButton, tailOffset: new Vector2(5, 25), headOffset: new Vector2(7, -35), origin: new Origin(0.5f, 0f));
					await StartScene.ShowInstructions(LocalizableString.Localize("TAP YOUR COINS TO SHOP FOR MORE!"), new Vector2(0, 50));
					StopArrowPointer();
				}
            }
        }

        /// <summary>
        /// Only hides the instruction panel. The arrow is handled separately by StopArrowPointer.
        /// </summary>
        private void ClearTutorialState()
        {
            StartScene.HideInstructions();
        }

		/// <summary>
		/// The daily button is shown from furthest level 20. If it is hidden while the arrow points
		/// at it with a zero head offset, the instructions are hidden too. That offset tells the
		/// daily challenge hint apart from the coin hint, which uses (7, -35). The event button
		/// also needs the event manager enabled. Both buttons are re-enabled, which undoes the
		/// disable in DailyButton_Tapped.
		/// </summary>
		public void UpdateChallengeButtons()
		{
            _dailyButton.UpdateState();

			// Daily Challenge button.
			var journey = Journey.Main;
			if (journey.FurthestLevelIndex >= 20)
			{
				// Show challenge to all users (new and existing).
				_dailyButton.Show();
			}
			else if (_dailyButton.Visible)
			{
				_dailyButton.Hide();
                if (_pointAtControl == _dailyButton)
                {
                    if (_pointAtHeadOffset == Vector2.Zero)
                    {
                        ClearTutorialState();
                    }
                }
            }
            _dailyButton.Enabled = true;

            _eventButton.UpdateState();
			_eventButton.Enabled = true;
			if (journey.FurthestLevelIndex >= 20 && EventManager.Instance.IsEnabled)
			{
				_eventButton.Show();
			}
			else
			{
				_eventButton.Hide();
			}
        }

		/// <summary>
		/// Returns null for a null section or a section that has no view.
		/// </summary>
		private CollectibleView GetCollectibleView(JourneySection section)
		{
			if (section == null)
			{
				return null;
			}
			CollectibleView collectibleView;
			if (!_sectionCollectibleViews.TryGetValue(section, out collectibleView))
			{
				collectibleView = null;
			}
			return collectibleView;
		}

		private JourneyStartScene StartScene
		{
			// The cast throws if the hosting scene is not a JourneyStartScene.
			get { return (JourneyStartScene)Scene; }
		}

		/// <summary>
		/// The snap index doubles as the section index because Arrange makes one snap point per
		/// section.
		/// </summary>
		public int GetSelectedSectionIndex()
		{
			return _scrollView.SnapPointIndex;
		}

		/// <summary>
		/// Restores the saved section index but never goes past the furthest section. For example,
		/// saved 2 with furthest 3 keeps 2, while saved 5 with furthest 3 selects 3. The snap index
		/// is set directly without animation. The furthest fields are updated so the next
		/// ScrollToFurthestSection does not replay the unlock animation.
		/// </summary>
		public void ScrollToSelectedSection()
		{
			Journey journey = Journey.Main;
			int selectedSectionIndex = Settings.Instance.SelectedSectionIndex;
			JourneySection selectedSection = null;

			int furthestSectionIndex = 0;

            JourneySection finalSection = null;
            foreach (JourneySection section in journey.Sections)
			{
                if (furthestSectionIndex == selectedSectionIndex)
                {
                    selectedSection = section;
                }

                finalSection = section;

                if (section.IsFurthest)
				{
                    if (selectedSection != null)
                    {
                        break;
                    }

                    selectedSection = section;
					selectedSectionIndex = furthestSectionIndex;
					break;
				}
				furthestSectionIndex++;
			}

			_isUserChangingSection = false;
			_scrollView.SnapPointIndex = selectedSectionIndex;
			_selectedSection = selectedSection;
			_furthestSectionIndex = furthestSectionIndex;
			_furthestCollectibleId = finalSection?.CollectibleId ?? CollectibleId.None;
        }

		/// <summary>
		/// Waits for the scroll started by ScrollToFurthestSection. A zero duration means no
		/// animated scroll was started.
		/// </summary>
		public async Task ScrollToFurthestSectionAsync()
		{
			var scrollDuration = ScrollToFurthestSection();
			if (scrollDuration != TimeSpan.Zero)
			{
				await _gameTimer.DelayAsync(scrollDuration);
			}
		}

		public TimeSpan ScrollToFurthestSection()
		{
            // Waits 250 ms, then scrolls over 2 seconds.
            return ScrollToFurthestSection(TimeSpan.FromMilliseconds(250), TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Finds the first furthest section and clamps to the last section when none is furthest.
        /// If the index changed, the first call jumps there instantly and returns zero. Later calls
        /// schedule an animated scroll after the delay and return requestedDuration, which does not
        /// include the delay. Either way the unlock animation plays. If the index is unchanged but
        /// the collectible differs, the theme is swapped and the animation plays.
        /// </summary>
        public TimeSpan ScrollToFurthestSection(TimeSpan delay, TimeSpan requestedDuration)
		{
			TimeSpan scrollDuration = TimeSpan.Zero;
			Journey journey = Journey.Main;
			journey.SyncLevelIndex();

			JourneySection furthestSection = null;
			int furthestSectionIndex = 0;
			CollectibleId furthestCollectibleId = CollectibleId.None;
			foreach (JourneySection section in journey.Sections)
			{
				if (section.IsFurthest)
				{
					furthestSection = section;
					furthestCollectibleId = section.CollectibleId;
					break;
				}
				furthestSectionIndex++;
			}

			// Scroll to the furthest section if it's changed.
			if (furthestSectionIndex >= journey.Sections.Count)
			{
				furthestSectionIndex = journey.Sections.Count - 1;
			}
			if (furthestSectionIndex != _furthestSectionIndex)
			{
				if (_furthestSectionIndex < 0)
				{
					_isUserChangingSection = false;
					_scrollView.SnapPointIndex = furthestSectionIndex;
				}
				else
				{
					_gameTimer.Delay(delay, () =>
					{
						_isUserChangingSection = false;
						_scrollView.ScrollToSnapPoint(furthestSectionIndex, requestedDuration);
					});
					scrollDuration = requestedDuration;
				}
				_selectedSection = furthestSection;

				// The index is valid for _collectibleViews because Load builds one view per entry
				// of the same Sections list.
				CollectibleView collectibleView = _collectibleViews[furthestSectionIndex];
				OnCollectibleViewUnlocked(collectibleView);
			}
			else if (furthestSection != null && furthestCollectibleId != _furthestCollectibleId)
			{
				// Same index but a new collectible was unlocked.
                CollectibleView collectibleView = _collectibleViews[furthestSectionIndex];
				collectibleView.CollectibleTheme = Theme.CollectibleThemes[furthestSection.CollectibleId];
                OnCollectibleViewUnlocked(collectibleView);
            }
			_furthestSectionIndex = furthestSectionIndex;
			_furthestCollectibleId = furthestCollectibleId;
			return scrollDuration;
		}

		private void OnCollectibleViewUnlocked(CollectibleView collectibleView)
		{
			collectibleView.AutostartAnimation();
		}

        /// <summary>
        /// Resolves the selected section from the snap index and the furthest section. There is no
        /// break, so the last section marked furthest wins. Returns false when either lookup fails.
        /// </summary>
        private bool TryGetSectionInfo(out JourneySection selectedSection, out int selectedSectionIndex,
                                       out JourneySection furthestSection, out int furthestSectionIndex)
        {
            Journey journey = Journey.Main;

            selectedSection = null;
            selectedSectionIndex = _scrollView.SnapPointIndex;
            furthestSection = null;
            furthestSectionIndex = 0;

            int sectionIndex = 0;
            foreach (JourneySection section in journey.Sections)
            {
                if (sectionIndex == selectedSectionIndex)
                {
                    selectedSection = section;
                }

                if (section.IsFurthest)
                {
					furthestSectionIndex = sectionIndex;
                    furthestSection = section;
                }

                sectionIndex++;
            }

            return (selectedSection != null && furthestSection != null);
        }

		/// <summary>
		/// Reapplies colours. It runs on load and whenever the DarkMode setting changes.
		/// </summary>
		private void ApplyThemeMode()
		{
			_levelButton.ForegroundColor = Theme.NormalTextColor;
			_progressButton.ApplyThemeMode();
			_statsButton.ApplyThemeMode();
			_dailyButton.ApplyThemeMode();
			_eventButton.ApplyThemeMode();
			_bonusView.ForegroundColor = Theme.NormalTextColor;
		}

		/// <summary>
		/// Pulses the source control, then launches reward sprites toward the coin view, each at
		/// its own time, and returns the time until the last coin sound. Count 10 gives 9 sprites
		/// worth 1 each. Counts above 101 cap at 100 sprites, each worth Count / 100.
		/// </summary>
		public TimeSpan DoCollectCoinRewardAnimation(Reward reward)
		{
			float speedMultiplier = 0.8f;

			// Star gesture on the source control.
			Control sourceControl = _rewardSourceControl ?? _levelButton;
			if (reward.Source == RewardSource.TeamEvent)
			{
				sourceControl = _eventButton;
			}
            Vector2 controlCenter = sourceControl.Position;
			// For the daily button, the fountain starts at the page centre instead of the button.
			if (sourceControl == _dailyButton)
			{
				controlCenter = RenderBounds.Center.ToVector2();
			}

			// The control shrinks to 0.8 over 400 ms, springs back over 80 ms and then sparkles.
			sourceControl.ScaleTo(new Vector2(0.8f), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, () =>
				sourceControl.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(100 * speedMultiplier), null, () =>
				{
					_particleEmitter.TriggerSparkleEffect(sourceControl.Bounds, Color.White);
				}, new CubicEase(EasingMode.EaseIn)),
				new CubicEase(EasingMode.EaseOut));

			// Fountain of star rewardSprites from star burst position.
			Vector2 coinViewFlyToPosition = StartScene.GetCoinFlyToPosition(_rewardSpriteBatch);
			int rewardSpriteCount = reward.Count - 1;
			double rewardValue = 1.0;
			if (rewardSpriteCount > 100)
			{
				rewardValue = reward.Count / 100.0;
				rewardSpriteCount = 100;
			}

			double countCompleted = 0.0;
			for (int i = rewardSpriteCount - 1; i >= 0; i--)
			{
				RewardSprite rewardSprite = new RewardSprite(reward)
				{
					Position = controlCenter + new Vector2(_fastRandom.Next(-40, 41), -20 - _fastRandom.Next(0, 21)),
					Origin = Origin.Center,
					Scale = new Vector2(0.5f),
				};

				// Sprite i launches 120 ms × i after the call, and its sound and counter tick
				// follow at (1000 + 150 i) × 0.8 ms.
				_gameTimer.Delay(TimeSpan.FromMilliseconds(150.0 * i * speedMultiplier), () =>
				{
					_rewardSpriteBatch.Add(rewardSprite);
					rewardSprite.FlyTo(coinViewFlyToPosition, speedMultiplier);
				});

				TimeSpan soundDelay = TimeSpan.FromMilliseconds((1000 + 150 * i) * speedMultiplier); // wait for last swoop.
				_gameTimer.Delay(soundDelay, () =>
				SoundService.Instance.Play(Theme.CollectCoinSound, 1.0f, false));

                // Truncation spreads fractional values across sprites. With a value of 2.5 the
                // increments run 2, 3, 2, 3, and so on, and 100 sprites add exactly 250.
                int displayIncrement = (int) (countCompleted + rewardValue) - (int) countCompleted;
                countCompleted += rewardValue;

                StartScene.CoinView.EnqueueDisplayIncrement(displayIncrement, soundDelay);
			}

			if (reward.Text != null)
			{
				ShowBonusNotification(reward.Text);
			}

			// For 100 sprites this is 12800 ms, just after the last sound at 12680 ms.
			return TimeSpan.FromMilliseconds((1000 + 150 * rewardSpriteCount) * speedMultiplier);
		}

		/// <summary>
		/// The text becomes visible and rises 250 over one second. After a 1250 ms delay it fades
		/// out over 500 ms and is hidden again.
		/// </summary>
		private void ShowBonusNotification(string text)
		{
			_bonusView.Text = text;
			_bonusView.TranslateFromDelta(Vector2.Zero, new Vector2(0, -250), TimeSpan.Zero, TimeSpan.FromMilliseconds(1000), () =>
				_bonusView.Visible = true,
				ease: new CubicEase(EasingMode.EaseOut));
			_bonusView.FadeFrom(1, 0, TimeSpan.FromMilliseconds(1250), TimeSpan.FromMilliseconds(500), null,
				() => _bonusView.Visible = false,
				new CubicEase(EasingMode.None));
		}

        // Begin tutorial functions.
        public void PointAtControl(Control control, Vector2 tailOffset = default(Vector2), Vector2 headOffset = default(Vector2), Origin? origin = null)
        {
            _pointAtControl = control;
            _pointAtSprite = null;
            _pointAtTailOffset = tailOffset;
			_pointAtHeadOffset = headOffset;
            if (origin == null)
			{
                _pointAtOrigin = Origin.Center;
            }
			else
			{
                _pointAtOrigin = origin.Value;
            }

            if (control == null)
            {
                StopArrowPointer();
                return;
            }

            ArrangeArrowPointer();
            _arrowSprite.IsVisible = true;
            _arrowSprite.StartPointAnimation();
        }

        /// <summary>
        /// The aim point is bounds.Left + origin.X × width, bounds.Top + origin.Y × height, plus
        /// the head offset, and the arrow sits at that point plus the tail offset. For example,
        /// bounds (100, 50, 80, 80) with a centre origin and tail (35, 35) aim at (140, 90) from
        /// (175, 125).
        /// </summary>
        public void ArrangeArrowPointer()
        {
            if (_pointAtControl != null)
            {
				Rectangle bounds;
				if (_pointAtControl == this)
				{
					// Prevent stack overflow when Control.Bounds invokes GetRenderBoundsClippedByParent()
					bounds = RenderBounds;
				}
				else
				{
                    bounds = _pointAtControl.Bounds;
				}

                var pointAt = new Vector2(bounds.Left + _pointAtOrigin.X * bounds.Width, 
                                          bounds.Top + _pointAtOrigin.Y * bounds.Height) + _pointAtHeadOffset;
                _arrowSprite.Position = pointAt + _pointAtTailOffset;
                _arrowSprite.PointAt(pointAt);
            }
            else if (_pointAtSprite != null)
            {
                // When the target is a sprite, the arrow aims at the sprite's centre.
                var pointAt = new Vector2(_pointAtSprite.Position.X + _pointAtSprite.Size.Width / 2,
                                          _pointAtSprite.Position.Y + _pointAtSprite.Size.Height / 2);
                _arrowSprite.Position = pointAt + _pointAtTailOffset;
                _arrowSprite.PointAt(pointAt);
            }
        }

        /// <summary>
        /// Hides the arrow and clears both targets so later arranges leave it alone.
        /// </summary>
        private void StopArrowPointer()
        {
            _arrowSprite.StopAnimation();
            _arrowSprite.IsVisible = false;
            _pointAtControl = null;
            _pointAtSprite = null;
        }

		/// <summary>
		/// Unprojects the screen origin and the margin corners, then subtracts the origin. This
		/// keeps only the margin lengths in local units and drops any translation.
		/// </summary>
		private Thickness GetSafeAreaMargin()
		{
			Thickness thickness = Scene.Game.Margin;

			// Convert the screen margin into local coordinates.
			Vector2 screenCenter = UnprojectFromScreen(Vector2.Zero);
			Vector2 thicknessLeftTop = UnprojectFromScreen(new Vector2(thickness.Left, thickness.Top));
			Vector2 thicknessRightBottom = UnprojectFromScreen(new Vector2(thickness.Right, thickness.Bottom));

            return new Thickness(thicknessLeftTop.X - screenCenter.X,
								 thicknessLeftTop.Y - screenCenter.Y,
								 thicknessRightBottom.X - screenCenter.X,
								 thicknessRightBottom.Y - screenCenter.Y);
		}
	}
}
