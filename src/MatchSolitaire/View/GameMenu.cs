/*
 * Shows a modal menu of stacked text buttons for restart, new game, solve and exit, above a row of
 * two round toggles for dark mode and sound. Show works out the panel size from which optional
 * rows are enabled, refreshes button state and makes the panel modal; Arrange then stacks the
 * visible rows inside it. Text buttons raise ButtonPressed, and the toggles flip a setting while
 * the menu stays open. A press that begins outside every button closes the menu.
 */
using System;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class GameMenu : Control
	{
		public event EventHandler<GameMenuButton> ButtonPressed;

		public GameMenu()
		{
			// Modal controls need this to begin gestures.
			this.HitTestVisible = true;
		}

		private ThemeManager Theme { get { return ThemeManager.Instance; } }

		/// <summary>
		/// This must run before Measure, Arrange, ApplyThemeMode or Show, because those use the
		/// button fields created here.
		/// </summary>
		public override void Load()
		{
			base.Load();

			// Restart button.
			_restartButton = new TextButton
			{
				Font = Theme.LargeFont,
				Icon = Theme.RestartGameIconTexture,
				Text = LocalizableString.Localize("RESTART"),
				Caption = LocalizableString.Localize("NO PENALTY"),
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = () => this.OnButtonPressed(GameMenuButton.Restart)
			};
			this.AddChild(_restartButton);

			// Skip button.
			_skipButton = new TextButton
			{
				Font = Theme.LargeFont,
				Icon = Theme.SkipGameIconTexture,
				Text = LocalizableString.Localize("NEW"),
				Caption = LocalizableString.Localize("START A NEW GAME"),
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = () => OnButtonPressed(GameMenuButton.SkipGame)
			};
			this.AddChild(_skipButton);

			// Solve button.
			_solveButton = new TextButton
			{
				Font = Theme.LargeFont,
				Text = "SOLVE",
				Caption = "RUN THE SOLVER",
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = () => OnButtonPressed(GameMenuButton.Solve)
			};
			this.AddChild(_solveButton);

			// Quit button.
			_quitButton = new TextButton
			{
				Font = Theme.LargeFont,
				Icon = Theme.QuitGameIconTexture,
				Text = LocalizableString.Localize("EXIT"),
				Caption = LocalizableString.Localize("GAME WILL BE SAVED"),
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = () => OnButtonPressed(GameMenuButton.Quit)
			};
			this.AddChild(_quitButton);

			// Dark mode button.
			_darkModeButton = new RoundButton
			{
				ForegroundColor = Theme.NormalTextColor,
				Origin = Origin.Center,
				TappedAction = DarkModeButton_Pressed
			};
			this.AddChild(_darkModeButton);

			// Mute button.
			_muteButton = new RoundButton
			{
				ForegroundColor = Theme.NormalTextColor,
				Origin = Origin.Center,
				TappedAction = MuteButton_Pressed
			};
			this.AddChild(_muteButton);
		}

        private readonly NorreTo.Game.Size ImageButtonSize = new NorreTo.Game.Size(280, 70);
        private readonly NorreTo.Game.Size RoundButtonSize = new NorreTo.Game.Size(40, 40);

		/// <summary>
		/// Each shown text row takes 80 (70 plus the 10 gutter), and the round-button row adds 40
		/// plus 20. With skip enabled and solve disabled, 3 rows give 3 × 80 + 60 = 300, at a fixed
		/// width of 320.
		/// </summary>
		private NorreTo.Game.Size GetContentSize()
		{
            // Counts the optional rows that are switched off, so 4 minus this is the number of
            // text rows shown.
            var height =
                (IsSolveEnabled ? 0 : 1) +
                (IsSkipEnabled ? 0 : 1);

			var buttonHeight = (4 - height) * (ImageButtonSize.Height + ButtonGutterHeight) + RoundButtonSize.Height + 20;

			return new NorreTo.Game.Size(320, buttonHeight);
		}

		public override void Measure()
		{
			base.Measure();

			// Resize all the buttons.
			_restartButton.Size = ImageButtonSize;
			_skipButton.Size = ImageButtonSize;
			_solveButton.Size = ImageButtonSize;
			_quitButton.Size = ImageButtonSize;
			_darkModeButton.Size = RoundButtonSize;
			_muteButton.Size = RoundButtonSize;

        }

		/// <summary>
		/// Show makes the panel 50 taller than its content, so top is 25. In the three-row case the
		/// rows center at 60, 140 and 220, and the round buttons sit one button width left and
		/// right of center at 300.
		/// </summary>
		public override void Arrange()
		{
			base.Arrange();

            // Arrange all the buttons
            var contentSize = GetContentSize();
            var center = this.RenderBounds.Center;

            int top = (Size.Height - contentSize.Height) / 2;
			int stride = ImageButtonSize.Height + ButtonGutterHeight;

            var currentY = top + ImageButtonSize.Height / 2;
            _restartButton.Position = new Microsoft.Xna.Framework.Vector2(center.X, currentY);
            currentY += stride;
			// A row that is turned off adds no stride, so the rows below it move up to close the
			// gap.
			if (IsSkipEnabled)
			{
				_skipButton.Position = new Microsoft.Xna.Framework.Vector2(center.X, currentY);
				currentY += stride;
			}
			if (IsSolveEnabled)
			{
				_solveButton.Position = new Microsoft.Xna.Framework.Vector2(center.X, currentY);
				currentY += stride;
			}
			_quitButton.Position = new Microsoft.Xna.Framework.Vector2(center.X, currentY);
			currentY += stride;
            _darkModeButton.Position = new Microsoft.Xna.Framework.Vector2(center.X - RoundButtonSize.Width, currentY);
            _muteButton.Position = new Microsoft.Xna.Framework.Vector2(center.X + RoundButtonSize.Width, currentY);
		}

		/// <summary>
		/// Copies the current theme colors onto all six buttons and gives each text button a border
		/// width of 1.
		/// </summary>
		internal void ApplyThemeMode()
		{
			_restartButton.ForegroundColor = Theme.NormalTextColor;
			_restartButton.BorderWidth = 1;
			_skipButton.ForegroundColor = Theme.NormalTextColor;
			_skipButton.BorderWidth = 1;
			_solveButton.ForegroundColor = Theme.NormalTextColor;
			_solveButton.BorderWidth = 1;
			_quitButton.ForegroundColor = Theme.NormalTextColor;
			_quitButton.BorderWidth = 1;
               _darkModeButton.ForegroundColor =  Theme.AccentColor2;
               _muteButton.ForegroundColor = Theme.AccentColor2;
		}

		private const int ButtonGutterHeight = 10; // Vertical space between adjacent buttons.

        /// <summary>
        /// UpdateState, GetContentSize and Arrange all read these flags. Set them before Show so
        /// that the panel size matches the rows.
        /// </summary>
        internal bool IsSolveEnabled;
        internal bool IsSkipEnabled = true;

		/// <summary>
		/// Restart is enabled only when the journey's current level index is above 3. The toggle
		/// images follow the current dark mode and sound settings.
		/// </summary>
		private void UpdateState()
		{
			_restartButton.Enabled = Journey.Main.CurrentLevelIndex > (3);

			_skipButton.Visible = IsSkipEnabled;
			_solveButton.Visible = IsSolveEnabled;
			_darkModeButton.Image = Settings.Instance.DarkMode ? Theme.DarkModeButtonTexture : Theme.LightModeButtonTexture;
			_muteButton.Image = Settings.Instance.SoundEnabled ? Theme.SoundOnButtonTexture : Theme.SoundOffButtonTexture;
		}

		/// <summary>
		/// Throws if game is null. The size is set here rather than in Measure, and it adds 50 to
		/// the content height to leave 25 above and below the rows.
		/// </summary>
		public void Show(CardGame game, string gameName)
		{
			if (game == null) throw new ArgumentNullException("game");

			_game = game;
			_gameName = gameName;

			UpdateState();

			var contentSize = GetContentSize();
			this.Size = new NorreTo.Game.Size(contentSize.Width, contentSize.Height + 50);
			this.InvalidateLayout();

			// Show the panel.
			this.Visible = true;
			this.Scene.SetModalControl(this, true, Theme.ControlBackgroundColor);
		}

		public void Hide()
		{
			this.Visible = false;
			this.Scene.ModalControl = null;
		}

		/// <summary>
		/// Restart, SkipGame, Solve and Hint hide the menu before the event is raised. Quit leaves
		/// the menu visible while its handlers run.
		/// </summary>
		private void OnButtonPressed(MatchSolitaire.View.GameMenuButton button)
		{
			// Hide the control.
			if (button == GameMenuButton.Restart)
			{
				Hide();
			}
			else if (button == GameMenuButton.SkipGame)
			{
				Hide();
			}
			else if (button == GameMenuButton.Solve)
			{
				Hide();
			}
			else if (button == GameMenuButton.Hint)
			{
				Hide();
			}

			if (ButtonPressed != null)
			{
				ButtonPressed(this, button);
			}
		}

		private void DarkModeButton_Pressed()
		{
			Settings.Instance.DarkMode = !Settings.Instance.DarkMode;
			UpdateState();
		}

		private void MuteButton_Pressed()
		{
			Settings.Instance.SoundEnabled = !Settings.Instance.SoundEnabled;
			UpdateState();
		}

		/// <summary>
		/// Child buttons see the event first through the base call. An unhandled press that begins
		/// on the panel closes it, and other unhandled states are returned as unhandled.
		/// </summary>
		public override bool HandlePointerEvent(PointerEventArgs e) 
		{
		    var handled = base.HandlePointerEvent(e);

		    // If not handled, it means the player clicked on the boundary of the modal control.
		    if (!handled)
		    {
		        if (e.State == PointerEventState.Began)
		        {
		            this.Hide();
		            handled = true;
		        }
		    }
		    return handled;
		}

		private TextButton _restartButton;
		private TextButton _skipButton;
		private TextButton _solveButton;
		private TextButton _quitButton;
		private RoundButton _darkModeButton;
		private RoundButton _muteButton;

		private CardGame _game;
		private string _gameName;
	}
}
