/*
 * PlayView is the main game board control: Load builds its child controls (buttons, overlays,
 * sprite batches), Measure gives them sizes, and Arrange positions them from the current render
 * and window bounds, laying out the top bar last. The public Start methods each pick one play mode
 * (daily series, generated level, free play or journey). Each one sets that mode's fields and
 * nulls the fields of the other modes, then hands a game, a collectible theme and a power-up set
 * to StartInternal. Load must run before Measure, Arrange or any Start call, because those use the
 * child fields it creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.PlatformServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Trace = NorreTo.Diagnostics.Trace;

// ReSharper disable StringLiteralTypo
// ReSharper disable InconsistentNaming
namespace MatchSolitaire.View
{
	public sealed partial class PlayView : NorreTo.Game.Control
	{
		/// <summary>
		/// Created in the constructor rather than in Load, so it exists even before Load runs.
		/// </summary>
		private readonly NorreTo.Game.SpriteBatch<Sprite> _layoutSpriteBatch;
		private SpriteBatchControl<CardView> _cardSpriteBatch;
		private SpriteBatchControl<Sprite> _collectibleSpriteBatch;
		private SpriteBatchControl<Sprite> _tutorialSpriteBatch;
		private SoundEffectAsset _gameIntroSound;

		private CardGame _game;
		private RandomSequenceGenerator _random;
		private FastRandom _fastRandom;
		private CardStackView _stockStackView;
		private CardStackView _completedStackView;
		private CardStackView[] _playStackViews;
		private CardStackView[] _freeCellViews;
		private CardStackView[] _activeStackViews;
		private TextureSprite[] _moveIndicatorViews;
		private Scale9Image _seedBackground;
		private TextButton _seedView;
		private RoundButton _undoButton;
		private RoundButton _undoAltButton;
		private PowerUpButton _powerUp1Button;
		private PowerUpButton _powerUp2Button;
		private PowerUpButton _powerUp3Button;
		private PowerUpButton _powerUp4Button;
		private RoundButton _menuButton;
		private PowerUpButton _hintButton;
		private CutSceneView _cutSceneView;
		private GameOverView _gameOverView;
		private RewardView _rewardView;
		private InstructionsView _instructionsView;
		private GoalView _goalView;
		private PowerUpButton _helpButton;
		private GameMenu _gameMenu;
		private CardFallView _cardFallView;
		private NotificationOverlayView _notificationMessage;
		private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;

		private PowerUpButton _activePowerUpButton;
		private PowerUp _activePowerUp;
		private CardView _highlighterCardView;

		private CardStackView _dropTargetStackView;
		private CardView _dropTargetCardView;
		private Size _cardSize;
		private RoundedBoxView _roundedBox;
		private Rectangle _dragBoundary;
		private Rectangle _freeCellBounds;

		/// <summary>
		/// Pixel margin used in layout: it insets the menu button from the left edge and extends
		/// the seed background this far past the left end of the seed text.
		/// </summary>
		private const int TouchJitter = 15;

		private CardParticleEmitter _cardParticleEmitter;
		private GameSeries _gameSeries;
		private GameSeriesLevelInfo _levelInfo;

		private bool _isInTutorial;
		private bool _isStarting;
		private CollectibleTheme _levelTheme;
		private LevelGenerator _levelGenerator;
		private JourneySection _journeySection;
		private JourneyLevel _journeyLevel;
		private bool _isFreePlay;
		private SeedStatus _seedStatus;
		private bool _disableDrag;
		private bool _disableLongPress;
		private bool _disableFreeCells;
		private CardValue? _enabledCardValue;
		private int? _enabledCardIndex;
		private bool _disableCoveredCards;
		private bool _hasDisabledCards;

		private bool _hasMovesAvailable;
		private CardMove _availableMatchMove;
		private int? _tapOnStackIndex;
		private int? _dragFromStackIndex;
		private int? _dragToStackIndex;

		private Control _pointAtControl;
		private Sprite _pointAtSprite;
		private Vector2 _pointAtHeadOffset;
		private Vector2 _pointAtTailOffset;

		private RoundedBoxState _roundedBoxState;

		private FingerSprite _fingerSprite;
		private ArrowSprite _arrowSprite;

		private bool _hintHighlightingEnabled;

		public float PercentComplete = 0f;

		private Rectangle WindowBounds;

		private const int NoPointerId = -1;

		private readonly GameTimer _gameTimer = new GameTimer();
		private TimeSpan _animationEndTime = TimeSpan.Zero;
		private readonly List<CardStackView> _selectedStackViews = new List<CardStackView>();
		private readonly SelectionInfo _selectionInfo = new SelectionInfo();
		/// <summary>
		/// Fixed pool of 32 collectible sprites. Load creates them hidden and adds them to
		/// _collectibleSpriteBatch once, so no sprites are allocated during play.
		/// </summary>
		private readonly CollectibleSprite[] _collectibleSprites = new CollectibleSprite[32];
		private List<PowerUp> _enabledPowerUps = new List<PowerUp>();
		private Animation _availableMovesAnimation;
		private CardView _animatedCardView;
		private readonly List<CardStackView> _expandedStackViews = new List<CardStackView>(4);
		private int _nextCollectibleSpriteIndex;
		private bool _showObjectiveOnDeal;
		private bool _isShowingHint;
		private bool _isShowingHelp;
		private int _stuckCount;
		private bool _didShowStuckHint;
		private HintGenerator _hintGenerator = new HintGenerator();
		private TimeSpan _hintClearTime;
		private ClearHintCondition _clearHintCondition;
		private bool _showDetailedSeedView;

		/// <summary>
		/// The control can be hit-tested but starts disabled. Its child controls are only created
		/// later, in Load.
		/// </summary>
		public PlayView()
		{
			HitTestVisible = true;
			Enabled = false;
			_layoutSpriteBatch = new SpriteBatch<Sprite>();
		}

		/// <summary>
		/// True only after StartJourney or NextJourneyLevel has set a journey level. Every other
		/// Start method clears _journeyLevel.
		/// </summary>
		private bool IsJourney
		{
			get { return _journeyLevel != null; }
		}

		/// <summary>
		/// True when the active power-up set has at least one entry. AdvancedPowerupsEnabled below
		/// needs two or more.
		/// </summary>
		private bool EnablePowerups
		{
			get { return _enabledPowerUps.Count != 0; }
		}

		private bool AdvancedPowerupsEnabled
		{
			get { return _enabledPowerUps.Count > 1; }
		}

		private bool IsPowerUpEnabled(PowerUp powerUp)
		{
			return _enabledPowerUps.Contains(powerUp);
		}

		/// <summary>
		/// Ignores its argument and decides only by journey progress. A journey level with index 23
		/// gets free power-ups, index 24 does not, and outside a journey the result is always
		/// false.
		/// </summary>
		private bool IsPowerUpFree(PowerUp powerUp)
		{
			bool result = false;

			// Power ups are free in the early journey levels
			if (_journeyLevel != null && _journeyLevel.LevelIndex < 24)
				result = true;

			return result;
		}

		/// <summary>
		/// Only Sink, Wildcard, Collect and Hint count as power-up collectibles. Every other id
		/// returns false.
		/// </summary>
		private bool IsPowerUp(CollectibleId collectibleId)
		{
			return collectibleId == CollectibleId.Sink || collectibleId == CollectibleId.Wildcard ||
				collectibleId == CollectibleId.Collect || collectibleId == CollectibleId.Hint;
		}

		private LevelName LevelName { get; set; }

		private ThemeManager Theme => ThemeManager.Instance;

		private MatchSolitaire.View.PlayScene PlayScene => SceneManager.PlayScene;

		public override void Load()
		{
			base.Load();

			// Both generators are created only when null, so a second Load keeps the existing
			// sequences. The tick-count seed makes each run produce different free-play seeds.
			if (_random == null)
			{
				_random = new RandomSequenceGenerator(Environment.TickCount, false);
			}

			if (_fastRandom == null)
			{
				_fastRandom = new FastRandom();
			}

			_seedBackground = new Scale9Image()
			{
				Origin = Origin.MiddleRight,
				Source = Theme.TitleBackgroundTexture
			};
			AddChild(_seedBackground);

			_seedView = new TextButton()
			{
				Font = Theme.NormalFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = SeedView_Tapped
			};
			AddChild(_seedView);

			_goalView = new GoalView()
			{
				Origin = Origin.TopCenter,
				Visible = true,
				TappedAction = GoalView_Tapped
			};
			AddChild(_goalView);

			_cardSpriteBatch = new SpriteBatchControl<CardView>();
			AddChild(_cardSpriteBatch);

			_collectibleSpriteBatch = new SpriteBatchControl<Sprite>();
			AddChild(_collectibleSpriteBatch);

			// The UndoButton setting decides which undo button shows. Secondary hides this one and
			// Primary hides the alternate one. Any other value leaves both at full opacity.
			_undoButton = new RoundButton()
			{
				Image = Theme.UndoButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => UndoButton_Pressed(UndoButton.Primary),
				Opacity = Settings.Instance.UndoButton == UndoButton.Secondary ? 0 : 1
			};
			AddChild(_undoButton);

			_undoAltButton = new RoundButton()
			{
				Image = Theme.UndoButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => UndoButton_Pressed(UndoButton.Secondary),
				Opacity = Settings.Instance.UndoButton == UndoButton.Primary ? 0 : 1
			};
			AddChild(_undoAltButton);

			_powerUp2Button = new PowerUpButton()
			{
				Image = Theme.SinkPowerUpButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => { PowerUpButton_Pressed(PowerUp.Sink); },
			};
			AddChild(_powerUp2Button);

			_powerUp3Button = new PowerUpButton()
			{
				Image = Theme.WildPowerUpButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => { PowerUpButton_Pressed(PowerUp.Wild); },
			};
			AddChild(_powerUp3Button);

			_powerUp4Button = new PowerUpButton()
			{
				Image = Theme.CollectPowerUpButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => { PowerUpButton_Pressed(PowerUp.Collect); },
			};
			AddChild(_powerUp4Button);

			// The undo power-up button also carries a redo image, and its secondary tap and long
			// press go to the redo handlers.
			_powerUp1Button = new PowerUpButton()
			{
				Image = Theme.UndoButtonTexture,
				SecondaryImage = Theme.RedoButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => { PowerUpButton_Pressed(PowerUp.Undo); },
				LongPressAction = () => { PowerUpButton_LongPressed(PowerUp.Undo); },
				SecondaryTappedAction = RedoButton_Pressed,
				SecondaryLongPressAction = RedoButton_LongPressed
			};
			AddChild(_powerUp1Button);

			// Starts hidden. Its secondary tap starts hint playback, and its hit area is scaled
			// 1.5 times the drawn size.
			_hintButton = new PowerUpButton()
			{
				Origin = Origin.Center,
				TappedAction = () => { PowerUpButton_Pressed(PowerUp.Hint); },
				SecondaryTappedAction = HintPlayback,
				HitTestScale = 1.5f,
				Visible = false
			};
			AddChild(_hintButton);

			_menuButton = new RoundButton()
			{
				Image = Theme.MenuButtonTexture,
				Origin = Origin.Center,
				TappedAction = MenuButton_Pressed,
				LongPressAction = MenuButton_Pressed,
				HitTestShapeIsRound = false
			};
			AddChild(_menuButton);

			_helpButton = new PowerUpButton()
			{
				Image = Theme.HelpButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => { HelpButton_Pressed(false); },
				LongPressAction = () => { HelpButton_Pressed(true); },
				HitTestScale = 1.5f,
				Visible = false
			};
			AddChild(_helpButton);

			_cutSceneView = new CutSceneView()
			{
				Origin = Origin.Center,
				Visible = false
			};
			AddChild(_cutSceneView);

			_gameOverView = new GameOverView()
			{
				Origin = Origin.Center,
				Visible = false
			};
			AddChild(_gameOverView);

			_rewardView = new RewardView()
			{
				Origin = Origin.Center,
				Visible = false
			};
			AddChild(_rewardView);

			_notificationMessage = new NotificationOverlayView()
			{
				Origin = Origin.BottomCenter,
				Visible = false,
				TappedAction = Notification_Tapped,
			};

			AddChild(_notificationMessage);

			_instructionsView = new InstructionsView()
			{
				Origin = Origin.Center,
				Visible = false,
			};
			AddChild(_instructionsView);

			// Fills every slot of the fixed array, so code that indexes _collectibleSprites can
			// rely on no entry being null after Load.
			for (var i = 0; i < _collectibleSprites.Length; i++)
			{
				_collectibleSprites[i] = new CollectibleSprite()
				{
					IsVisible = false,
					Origin = Origin.Center
				};
				_collectibleSpriteBatch.Add(_collectibleSprites[i]);
			}

			_cardParticleEmitter = new CardParticleEmitter(1000);
			AddChild(_cardParticleEmitter);

			_roundedBox = new RoundedBoxView()
			{
				Visible = false,
			};
			
			AddChild(_roundedBox);

			_tutorialSpriteBatch = new SpriteBatchControl<Sprite>();
			AddChild(_tutorialSpriteBatch);

			_fingerSprite = new FingerSprite()
			{
				IsVisible = false
			};

			_tutorialSpriteBatch.Add(_fingerSprite);

			_arrowSprite = new ArrowSprite()
			{
				IsVisible = false
			};
			_tutorialSpriteBatch.Add(_arrowSprite);

			_gameMenu = new GameMenu()
			{
				Origin = Origin.Center,
				Visible = false
			};
			AddChild(_gameMenu);

			_cardFallView = new CardFallView();

			_gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>()
			{
				Origin = Origin.Center,
				Enabled = false,
				Visible = false
			};
			AddChild(_gleamOverlaySpriteBatch);
			// Eight hidden gleam sprites are added before Snapshot is called, so the snapshot
			// includes all of them.
			for (int i = 0; i < 8; i++)
			{
				var gleam = new GleamSprite()
				{
					Origin = Origin.Center,
					IsVisible = false
				};
				_gleamOverlaySpriteBatch.Add(gleam);
			}
			_gleamOverlaySpriteBatch.Snapshot();

			ApplyDeveloperMode();

			// These subscriptions are removed again in Unload. A Load must be matched by an Unload
			// before the next Load.
			Settings.Instance.PropertyChanged += Settings_PropertyChanged;
			_gameMenu.ButtonPressed += GameMenu_OnButtonPressed;
		}

		public override void Unload()
		{
			base.Unload();
			Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
			_gameMenu.ButtonPressed -= GameMenu_OnButtonPressed;
		}

		public override void Measure()
		{
			base.Measure();

			// All power-up, hint and help buttons share this 68 by 64 size. The undo and menu
			// buttons are 40 square.
			var buttonSize = new Size(68, 64);
			_undoButton.Size = new Size(40);
			_undoAltButton.Size = new Size(40);
			_powerUp1Button.Size = buttonSize;
			_powerUp2Button.Size = buttonSize;
			_powerUp3Button.Size = buttonSize;
			_powerUp4Button.Size = buttonSize;
			_menuButton.Size = new Size(40);
			_hintButton.Size = buttonSize;

			_goalView.Size = new Size(80, 80);
			// These overlays cover the whole control, so Arrange places them at its center.
			_cutSceneView.Size = Size;
			_gameOverView.Size = Size;
			_rewardView.Size = Size;
			// Only the width is fixed at 320. The height stays whatever the instructions view
			// already has.
			_instructionsView.Size = new Size(320, _instructionsView.Size.Height);

			_helpButton.Size = buttonSize;

			// The gleam overlay matches the active power-up button's size, and Arrange moves it
			// onto that button's position.
			if (_activePowerUpButton != null)
			{
				_gleamOverlaySpriteBatch.Size = _activePowerUpButton.Size;
			}
		}

		/// <summary>
		/// Fits the seed text between the menu or hint button on the left and the goal view on the
		/// right, capped at 120 pixels and pushed against the right limit. Example: menu right 70
		/// with the hint hidden gives left 90; goal left 320 gives width 230, so it is capped to
		/// 120 with left 200. The text is then centered at x 260 and y top+30. Button positions
		/// must already be set, which is why Arrange calls this last.
		/// </summary>
		private void ArrangeTopBar()
		{
			var bounds = RenderBounds;
			var center = bounds.Center;

			// Width is a fixed size, we only extend from the left to the first obstacle (menu / hint button, or text)
			const int textWidth = 120;

			// Left limit
			int barLeft = _menuButton.Bounds.Right;
			if (_hintButton.Visible)
			{
				barLeft = _hintButton.Bounds.Right;
				// An expanded hint button reaches 47 pixels further right than its bounds, so the
				// bar starts after that extra width.
				if (_hintButton.IsExpanded)
				{
					barLeft += 47;
				}
			}

			// Right limit
			int barRight = _goalView.Bounds.Left;
			
			barLeft += 20;
			int barWidth = barRight - barLeft;

			if (barWidth > textWidth)
			{
				barWidth = textWidth;
				barLeft = barRight - textWidth;
			}

			_seedView.Size = new Size(barWidth, 30);

			Vector2 barPosition = new Vector2(barLeft + barWidth / 2, bounds.Top + 30);
			_seedView.Position = barPosition;

			// The background uses a middle-right origin at the window's right edge. It spans from
			// 15 pixels left of the text to that edge: with left 200 and window right 360, its
			// width is 175.
			int barBackgroundLeft = barLeft - TouchJitter;

			_seedBackground.Size = new Size(WindowBounds.Right - barBackgroundLeft, 50);
			_seedBackground.Position = new Vector2(
				WindowBounds.Right,
				barPosition.Y
			);
		}

		public override void Arrange()
		{
			base.Arrange();

			// Refreshed first on every Arrange, because the notification and the top-bar
			// background below are sized from it.
			WindowBounds = GetWindowBounds();

			var bounds = RenderBounds;
			var center = bounds.Center.ToVector2();

			_cutSceneView.Position = center;
			_gameOverView.Position = center;
			_rewardView.Position = center;

			var renderBounds = RenderBounds;
			// A 55-pixel strip for the bottom power-up row, inset 5 pixels on each side and
			// sitting 8 above the bottom. With bottom 800 its top is 737 and its center y is 764.
			Rectangle barBounds = new Rectangle(
				RenderBounds.Left + 5,
				RenderBounds.Bottom - 55 - 8,
				RenderBounds.Width - 10,
				55);
			
			_menuButton.Position = new Vector2(
				renderBounds.Left + _menuButton.Size.Width / 2 + TouchJitter,
				renderBounds.Top + _menuButton.Size.Height / 2 + 10);

			// Windows wider than 420 get more spacing. The second and third power-ups sit 105
			// pixels in from the bar edges instead of 95, and the hint button sits 75 right of the
			// menu button instead of 65. The outer power-ups are 30 pixels in from the bar edges
			// either way.
			if (WindowBounds.Width > 420)
			{
				_hintButton.Position = new Vector2(_menuButton.Position.X + 75, _menuButton.Position.Y);
				
				_powerUp1Button.Position = new Vector2(barBounds.Left + 35 - 5,
					barBounds.Center.Y);
				
				_powerUp2Button.Position = new Vector2(barBounds.Left + 110 - 5,
					barBounds.Center.Y);
				
				_powerUp3Button.Position = new Vector2(barBounds.Right - 100 - 5,
					barBounds.Center.Y);
				
				_powerUp4Button.Position = new Vector2(barBounds.Right - 25 - 5,
					barBounds.Center.Y);
			}
			else
			{
				_hintButton.Position = new Vector2(_menuButton.Position.X + 65, _menuButton.Position.Y);
	
				_powerUp1Button.Position = new Vector2(barBounds.Left + 35 - 5,
					barBounds.Center.Y);
				
				_powerUp2Button.Position = new Vector2(barBounds.Left + 100 - 5,
					barBounds.Center.Y);
				
				_powerUp3Button.Position = new Vector2(barBounds.Right - 90 - 5,
					barBounds.Center.Y);
				
				_powerUp4Button.Position = new Vector2(barBounds.Right - 25 - 5,
					barBounds.Center.Y);
			}

			// The undo buttons overlap the first and fourth power-up slots. Their opacity, taken
			// from the settings, decides which one is seen.
			_undoButton.Position = _powerUp1Button.Position;
			_undoAltButton.Position = _powerUp4Button.Position;

			// Anchored top-center, 5 pixels in from the right edge and 5 down from the top.
			// ArrangeTopBar uses its left bound as the seed bar's right limit.
			_goalView.Position = new Vector2(
				renderBounds.Right - _goalView.Size.Width / 2 - 5,
				renderBounds.Top + 5);

			_helpButton.Position = new Vector2(
				center.X,
				_powerUp4Button.Position.Y);

			_gameMenu.Position = new Vector2(
				center.X,
				center.Y);
			
			// Two pixels wider than the window and placed one pixel above its top, so the
			// notification overhangs the window edges by a pixel. Its height is the content height
			// minus the window's top offset.
			_notificationMessage.Size = new Size(WindowBounds.Width + 2, _notificationMessage.ContentHeight - WindowBounds.Top);
			_notificationMessage.Position = new Vector2(center.X, WindowBounds.Top - 1);
			_notificationMessage.InvalidateLayout();

			if (_activePowerUpButton != null)
			{
				_gleamOverlaySpriteBatch.Position = _activePowerUpButton.Position;
			}

			ArrangeStacks();
			ArrangeTopBar();
		}

		/// <summary>
		/// Throws on a null series. A completed series clears the board, shows the completion scene
		/// and drops the series. Otherwise it needs level info (throwing when there is none), uses
		/// the series' game unless one is passed in, and allows the user's deck theme only when the
		/// series permits it, else deck theme 0.
		/// </summary>
		public void StartSeries(GameSeries series, CardGame game = null)
		{
			Trace.Write(2102769709u, "StartSeries");
			if (series == null)
				throw new ArgumentNullException(nameof(series));

			_gameSeries = series;
			_levelGenerator = null;
			_levelInfo = null;
			_journeySection = null;
			_journeyLevel = null;
			_isFreePlay = false;

			if (series.IsComplete)
			{
				Clear();
				this.PlayScene.ChangeBackground("Backgrounds/background_daily.png");
				ShowSeriesCompleteScene();
				_gameSeries = null;
			}
			else
			{
				var levelInfo = series.GetLevelInfo();
				if (levelInfo == null)
					throw new InvalidOperationException("Level not found");

				_levelInfo = levelInfo;

				if (game == null)
					game = series.GetGame();

				CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				// When the chosen id has no theme, TryGetValue leaves collectibleTheme at its
				// default value, and that is what reaches StartInternal.
				Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme);

				if (series.AllowCustomDeckTheme)
				{
					Theme.SetDeckTheme(Settings.Instance.DeckTheme);
				}
				else
				{
					Theme.SetDeckTheme(0);
				}

				StartInternal(game, collectibleTheme, series.PowerUps);

				AnalyticsManager.Instance.NavigateTo("DailyGame");
			}
		}

		/// <summary>
		/// Resumes the given game only when it exists and is unfinished. A null or completed game
		/// makes NextLevel generate a fresh one.
		/// </summary>
		public void StartLevel(LevelGenerator levelGenerator, CardGame game = null)
		{
			Trace.Write(2795512245u, "StartLevel");
			_levelGenerator = levelGenerator;
			_gameSeries = null;
			_levelInfo = null;
			_journeySection = null;
			_journeyLevel = null;
			_isFreePlay = false;

			Theme.SetDeckTheme(Settings.Instance.DeckTheme);

			if (game == null || game.IsComplete)
			{
				NextLevel();
			}
			else
			{
				CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme);

				StartInternal(game, collectibleTheme, levelGenerator.PowerUps);
			}

			AnalyticsManager.Instance.NavigateTo("LevelsGame");
		}

		/// <summary>
		/// Throws when no generator is set. Otherwise it generates a new game and starts it with
		/// the generator's power-ups.
		/// </summary>
		private void NextLevel()
		{
			Trace.Write(494950799u, "NextLevel");
			if (_levelGenerator == null)
				throw new InvalidOperationException("Missing required level generator.");

			CardGame game = _levelGenerator.GenerateGame();

			CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme);

			StartInternal(game, collectibleTheme, _levelGenerator.PowerUps);
		}

		public void StartFreePlay(CardGameParameters cardGameParameters, int seed = 0)
		{
			Trace.Write(3706081449u, "StartFreePlay");
			// Any seed of zero or below, including the default, is replaced until SeedGenerator
			// yields a positive value. A caller seed of 42 is used as is.
			while (seed <= 0)
			{
				seed = SeedGenerator.Instance.NextSeed(_random, cardGameParameters);
			}

			var game = CardGame.Create(cardGameParameters);
			game.Generate(seed, null);

			StartFreePlay(game);
		}

		/// <summary>
		/// Free play always uses the user's deck theme and only the undo power-up.
		/// </summary>
		public void StartFreePlay(CardGame game)
		{
			Trace.Write(3102597362u, "StartFreePlay");
			_gameSeries = null;
			_levelInfo = null;
			_levelGenerator = null;
			_journeySection = null;
			_journeyLevel = null;
			_isFreePlay = true;

			Theme.SetDeckTheme(Settings.Instance.DeckTheme);

			CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme);

			StartInternal(game, collectibleTheme, PowerUpCollection.UndoOnly);

			AnalyticsManager.Instance.NavigateTo("ClassicGame");
		}

		/// <summary>
		/// Has three paths. An unfinished passed-in game is resumed. Otherwise a given section and
		/// level generate a new game. Otherwise NextJourneyLevel takes the current section and
		/// level from Journey.Main. In the first two paths the section's own collectible theme is
		/// the fallback when the selected id has none.
		/// </summary>
		public void StartJourney(JourneySection journeySection, JourneyLevel journeyLevel, CardGame game = null)
		{
			Trace.Write(1211817264u, "StartJourney");
			_journeySection = journeySection;
			_journeyLevel = journeyLevel;
			_gameSeries = null;
			_levelGenerator = null;
			_levelInfo = null;
			_isFreePlay = false;

			Theme.SetDeckTheme(Settings.Instance.DeckTheme);

			if (game != null && !game.IsComplete)
			{
				CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				if (!Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme))
				{
					collectibleTheme = Theme.CollectibleThemes[journeySection.CollectibleId];
				}

				StartInternal(game, collectibleTheme, journeySection.GetPowerUps());
			}
			else if (journeySection != null && journeyLevel != null)
			{
				CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				if (!Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme))
				{
					collectibleTheme = Theme.CollectibleThemes[journeySection.CollectibleId];
				}

				game = journeyLevel.GenerateGame();
				StartInternal(game, collectibleTheme, journeySection.GetPowerUps());
			}
			else
			{
				NextJourneyLevel();
			}

			// Runs on every path, including when NextJourneyLevel found no section and called
			// OnJourneyComplete without starting a game.
			AnalyticsManager.Instance.NavigateTo("JourneyGame");
		}

		/// <summary>
		/// With no current journey section, it calls OnJourneyComplete and starts no game. A
		/// section without a current level throws.
		/// </summary>
		private void NextJourneyLevel()
		{
			Trace.Write(3443375147u, "NextJourneyLevel");
			Journey.Main.TryGetCurrentSection(out _journeySection);

			if (_journeySection == null)
			{
				OnJourneyComplete();
				return;
			}

			if (!_journeySection.TryGetCurrentLevel(out _journeyLevel))
				throw new InvalidOperationException("Invalid journey level");

			CollectibleId collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			if (!Theme.CollectibleThemes.TryGetValue(collectibleId, out CollectibleTheme collectibleTheme))
			{
				collectibleTheme = Theme.CollectibleThemes[_journeySection.CollectibleId];
			}

			CardGame game = _journeyLevel.GenerateGame();
			StartInternal(game, collectibleTheme, _journeySection.GetPowerUps());
		}
	}
}
