/*
 * Shows the in-game pause menu as a blurred modal panel with Restart and Quit, dark-mode and sound
 * toggles, and Skip and Solve buttons that appear only in developer mode. Show stores the game,
 * refreshes the toggle icons from Settings and takes the scene's modal slot; Hide gives the slot
 * back. Every menu choice is reported through ButtonPressed. Restart, Skip and Solve hide the menu
 * before the event is raised, while Quit and the toggles leave it open. A press that starts
 * outside the panel closes it, and the menu consumes every unhandled press so nothing underneath
 * reacts while it is open.
 */
using System;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchSolitaire.View
{
    public sealed class JourneyGameMenu : Control
    {
        private MenuButton _restartButton;
        private MenuButton _quitButton;
        private RoundButton _darkModeButton;
        private RoundButton _muteButton;
        private TextButton _skipButton;
        private TextButton _solveButton;
        private CardGame _game;
        private string _gameName;
        /// <summary>
        /// Set back to false on each Show and flipped by a Hint press.
        /// </summary>
        private bool _showDetailedName;

        /// <summary>
        /// Raised after the menu's own handling, so for Restart, Skip and Solve the menu is already
        /// hidden when subscribers run.
        /// </summary>
        public event EventHandler<GameMenuButton> ButtonPressed;

        public JourneyGameMenu()
        {
            HitTestVisible = true;
            BackgroundColor = Color.Black;
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            _restartButton = new MenuButton()
            {
                IconTexture = Theme.RestartGameIconTexture,
                MainText = "RESTART",
                SubText = "NO PENALTY",
                Origin = Origin.Center,
                TappedAction = () => OnButtonPressed(GameMenuButton.Restart)
            };
            AddChild(_restartButton);

            _quitButton = new MenuButton()
            {
                IconTexture = Theme.QuitGameIconTexture,
                MainText = "QUIT",
                SubText = "GAME WILL BE SAVED",
                Origin = Origin.Center,
                TappedAction = () => OnButtonPressed(GameMenuButton.Quit)
            };
            AddChild(_quitButton);

            _darkModeButton = new RoundButton()
            {
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TappedAction = DarkModeButton_Pressed
            };
            AddChild(_darkModeButton);

            _muteButton = new RoundButton()
            {
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TappedAction = MuteButton_Pressed
            };
            AddChild(_muteButton);

            _skipButton = new TextButton()
            {
                Font = Theme.NormalFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = () => OnButtonPressed(GameMenuButton.SkipGame),
                Visible = false,
            };
            AddChild(_skipButton);

            _solveButton = new TextButton()
            {
                Font = Theme.NormalFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = () => OnButtonPressed(GameMenuButton.Solve),
                Visible = false,
            };
            AddChild(_solveButton);
        }

        public override void Measure()
        {
            base.Measure();

            var buttonSize = new Size(300, 90);
            // The round toggles get 40; every other button shares the 300 by 90 menu size.
            var actionButtonSize = new Size(40);
            _restartButton.Size = buttonSize;
            _quitButton.Size = buttonSize;
            _darkModeButton.Size = actionButtonSize;
            _muteButton.Size = actionButtonSize;
            _skipButton.Size = buttonSize;
            _solveButton.Size = buttonSize;
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center;
            const int top = 60;
            // Spacing is based on the restart button's measured height, so Measure must run before
            // Arrange.
            var buttonHeight = _restartButton.Size.Height;

            // Worked layout for a 90-tall button: Restart at y 60, Quit at 150, toggles at 230
            // (240 minus 10), 60 pixels either side of center, Skip at 300 and Solve at 360.
            var y = top;
            _restartButton.Position = new Vector2(center.X, y);

            y += (int)buttonHeight;
            _quitButton.Position = new Vector2(center.X, y);

            y += (int)buttonHeight;

            // Buttons

            y -= 10;
            _darkModeButton.Position = new Vector2(center.X - 60, y);
            _muteButton.Position = new Vector2(center.X + 60, y);

            y += 70;
            _skipButton.Position = new Vector2(center.X, y);

            y += 60;
            _solveButton.Position = new Vector2(center.X, y);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // Drawn after the base so the accent outline sits on top of the black background.
            context.DrawRectangleOutline(RenderBounds, Theme.AccentColor, 1);
        }

        internal void ApplyThemeMode()
        {
            _restartButton.ForegroundColor = Theme.ImageTintColor;
            _quitButton.ForegroundColor = Theme.ImageTintColor;
            _darkModeButton.ForegroundColor = Theme.ImageTintColor;
            _muteButton.ForegroundColor = Theme.ImageTintColor;
            _skipButton.ForegroundColor = Theme.ImageTintColor;
            _solveButton.ForegroundColor = Theme.ImageTintColor;
        }

        private void UpdateState()
        {
            // Icons show the current setting, so they must be refreshed after every toggle and on
            // each Show.
            _darkModeButton.Image = Settings.Instance.DarkMode ? Theme.DarkModeButtonTexture : Theme.LightModeButtonTexture;
            _muteButton.Image = Settings.Instance.SoundEnabled ? Theme.SoundOnButtonTexture : Theme.SoundOffButtonTexture;

            _skipButton.Text = "SKIP";
            _solveButton.Text = "SOLVE";
        }

        public void Show(CardGame game, string gameName)
        {
            // A null game throws; gameName is stored as given, even if it is null.
            if (game == null) { throw new ArgumentNullException("game"); }

            _game = game;
            _gameName = gameName;
            _showDetailedName = false;
            UpdateState();

            Visible = true;
            Scene.IsModalBlurEnabled = true;
            Scene.ModalControl = this;

            // Restart is enabled only once the journey's level index is above 3; at index 3 or
            // lower it stays disabled.
            _restartButton.Enabled = Journey.Main.CurrentLevelIndex > 3;
            // Skip and Solve visibility follows the developer-mode setting and is rechecked on
            // each Show.
            _skipButton.Visible = Settings.Instance.IsDeveloperModeEnabled;
            _solveButton.Visible = Settings.Instance.IsDeveloperModeEnabled;
        }

        public void Hide()
        {
            Visible = false;
            // Only releases the modal slot and hides the menu; no ButtonPressed event is raised
            // for a dismissal.
            Scene.ModalControl = null;
        }

        private void OnButtonPressed(GameMenuButton button)
        {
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
                // Hint does not hide the menu; it only flips the detailed-name flag.
                _showDetailedName = !_showDetailedName;
            }

            if (ButtonPressed != null) ButtonPressed(this, button);
        }

        private void DarkModeButton_Pressed()
        {
            // The setting is flipped directly, and UpdateState swaps the icon to match the new
            // value.
            Settings.Instance.DarkMode = !Settings.Instance.DarkMode;
            UpdateState();
        }

        private void MuteButton_Pressed()
        {
            Settings.Instance.SoundEnabled = !Settings.Instance.SoundEnabled;
            UpdateState();
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);

            // Only presses that no child handled are considered, and only when they begin; a press
            // outside the panel hides it.
            if (!handled && (e.State == PointerEventState.Began))
            {
                var position = e.GetPosition(this);
                if (!RenderBounds.Contains(position))
                {
                    Hide();
                }

                // Marked handled whether inside or outside, so the press never reaches controls
                // beneath the modal.
                handled = true;
            }

            return handled;
        }
    }
}
