using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.ComponentModel;

namespace MatchSolitaire.View
{
    public sealed class TitleFlipViewItem : FlipViewItem
    {
        private Image _titleImage;
        /// <summary>
        /// A label with no text; its size, position and scale define the main developer gesture
        /// region.
        /// </summary>
        private Label _developerModeGestureControl;
        private static readonly FeedbackManager Feedback = FeedbackManager.Instance;
        /// <summary>
        /// The main region takes multi-finger or mouse-button gestures. The alt region is a strip
        /// across the logo where the tap position selects the input.
        /// </summary>
        private Rectangle _developerModeGestureBounds;
        private Rectangle _developerModeAltGestureBounds;

        private StackLayout _buttonsLayout;
        private TextButton _aboutButton;
        private TextButton _contactButton;
        private TextButton _settingsButton;

        private StackLayout _copyrightLayout;
        private Label _versionLabel;
        private Label _copyrightLabel;
        private Label _rightsLabel;

        private TapSequenceGestureRecognizer _developerModeGestureRecognizer;

        public TitleFlipViewItem()
        {
            HitTestVisible = true;
            // In the alt strip, inputs 1, 2 and 3 are its left, middle and right thirds (3
            // resets). By touch they are one, two or three fingers.
            _developerModeGestureRecognizer = new TapSequenceGestureRecognizer(2, 2, 1, 1, 2, 2);
            _developerModeGestureRecognizer.OnSequenceComplete = EnableDeveloperMode;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            var appVersion = GetAppVersion();

            _titleImage = new Image
            {
                Origin = Origin.TopCenter,
                Source = Theme.TitleLogoTexture
            };
            AddChild(_titleImage);

            _developerModeGestureControl = new Label
            {
                Origin = Origin.TopCenter,
            };
            AddChild(_developerModeGestureControl);

            _buttonsLayout = new StackLayout(this)
            {
                HitTestVisible = true,
                Origin = Origin.Center
            };
            AddChild(_buttonsLayout);

            // Top margin of 10 for the second and third buttons; the first button has none.
            var buttonMargin = new Thickness(0, 10, 0, 0);

            _contactButton = new TextButton
            {
                Font = Theme.NormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize(@"COMMUNITY"),
                Icon = Theme.CommunityIconTexture,
                TappedAction = ShowContact
            };
            _buttonsLayout.AddChild(_contactButton);

            _settingsButton = new TextButton
            {
                Font = Theme.NormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize(@"SETTINGS"),
                Icon = Theme.SettingsIconTexture,
                TappedAction = ShowSettings
            };
            _buttonsLayout.AddChild(_settingsButton, buttonMargin);

            _aboutButton = new TextButton
            {
                Font = Theme.NormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize(@"ABOUT"),
                Icon = Theme.HelpIconTexture,
                TappedAction = ShowAbout
            };
            _buttonsLayout.AddChild(_aboutButton, buttonMargin);

            _copyrightLayout = new StackLayout(this)
            {
                Origin = Origin.BottomCenter,
            };
            AddChild(_copyrightLayout);

            _versionLabel = new Label
            {
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, LocalizableString.Localize(@"VERSION {0}.{1}.{2}.{3}"), appVersion.Major, appVersion.Minor, appVersion.Build, appVersion.Revision)
            };
            _copyrightLayout.AddChild(_versionLabel);

            _copyrightLabel = new Label
            {
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = @"© 2020, SAMPLE GAMES STUDIO"
            };
            _copyrightLayout.AddChild(_copyrightLabel);

            _rightsLabel = new Label
            {
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize(@"ALL RIGHTS RESERVED.")
            };
            _copyrightLayout.AddChild(_rightsLabel);

            var settings = Settings.Instance;
            // Unsubscribed in Unload. ApplyThemeMode runs once here so the initial colours match
            // the current mode.
            settings.PropertyChanged += Settings_PropertyChanged;

            ApplyThemeMode();
        }

        public override void Unload()
        {
            base.Unload();

            var settings = Settings.Instance;
            settings.PropertyChanged -= Settings_PropertyChanged;
        }

        public override void Measure()
        {
            base.Measure();

            _titleImage.Size = new Size(300, 350);

            _developerModeGestureControl.Size = new Size(300, 230);

            var buttonSize = new Size(240, 50);
            // Height fits three 50-pixel buttons plus the two 10-pixel margins: 50 + 2 × 60 = 170.
            _buttonsLayout.Size = new Size(Size.Width - 50, 50 + 2 * (50 + 10));
            _aboutButton.Size = buttonSize;
            _contactButton.Size = buttonSize;
            _settingsButton.Size = buttonSize;

            // The footer holds three 20-pixel labels, 60 in total.
            _copyrightLayout.Size = new Size(Size.Width - 50, 60);
            _versionLabel.Size = new Size(Size.Width, 20);
            _copyrightLabel.Size = new Size(Size.Width, 20);
            _rightsLabel.Size = new Size(Size.Width, 20);
        }

        public override void Arrange()
        {
            base.Arrange();

            var viewportCenter = RenderBounds.Center.ToVector2();

            // Landscape shrinks the logo and buttons to 75% and the footer to 65%, and lets the
            // logo rise up to 20 pixels above the top.
            if (LayoutMetrics.Current.IsLandscape)
            {
                // Example for a 600-tall item whose bounds start at 0: (300 − 262.5) / 1.5 = 25.
                _titleImage.Position = new Vector2(viewportCenter.X, Math.Max(-20, (viewportCenter.Y - _titleImage.Size.Height * 0.75f) / 1.5f));
                _titleImage.Scale = new Vector2(0.75f);
                _buttonsLayout.Scale = new Vector2(0.75f);

                _copyrightLayout.Scale = new Vector2(0.65f);
                _copyrightLayout.Position = new Vector2(viewportCenter.X, RenderBounds.Bottom - 5);
            }
            else
            {
                // Portrait example for a 1000-tall item starting at 0: (500 − 315) / 1.5 ≈ 123.
                _titleImage.Position = new Vector2(viewportCenter.X, Math.Max(0, (viewportCenter.Y - _titleImage.Size.Height * 0.9f) / 1.5f));
                _titleImage.Scale = new Vector2(0.9f);
                _buttonsLayout.Scale = Vector2.One;

                _copyrightLayout.Scale = Vector2.One;
                _copyrightLayout.Position = new Vector2(viewportCenter.X, RenderBounds.Bottom - 10);
            }

            // Buttons are centred midway between 80% down the scaled logo and the top of the
            // scaled footer. In the portrait example, (375 + 930) / 2 ≈ 653.
            var titleImageBottom = _titleImage.Position.Y + _titleImage.Size.Height * 0.8f * _titleImage.Scale.Y;
            var copyrightLayoutTop = _copyrightLayout.Position.Y - _copyrightLayout.Size.Height * _copyrightLayout.Scale.Y;
            _buttonsLayout.Position = new Vector2(viewportCenter.X, (titleImageBottom + copyrightLayoutTop) / 2);

            _developerModeGestureControl.Position = _titleImage.Position;
            _developerModeGestureControl.Scale = _titleImage.Scale;

            // Subtracts the scaled size times Origin from the position. At scale 0.9, the 300 ×
            // 230 control covers 270 × 207.
            _developerModeGestureBounds = new Rectangle(
                (int)(_developerModeGestureControl.Position.X - _developerModeGestureControl.Size.Width * _developerModeGestureControl.Scale.X * _developerModeGestureControl.Origin.X),
                (int)(_developerModeGestureControl.Position.Y - _developerModeGestureControl.Size.Height * _developerModeGestureControl.Scale.Y * _developerModeGestureControl.Origin.Y),
                (int)(_developerModeGestureControl.Size.Width * _developerModeGestureControl.Scale.X),
                (int)(_developerModeGestureControl.Size.Height * _developerModeGestureControl.Scale.Y));

            // Clipping keeps the region inside the page, for example when the landscape logo sits
            // above the top edge.
            _developerModeGestureBounds = Rectangle.Intersect(_developerModeGestureBounds, RenderBounds);

            // The strip sits 168 scaled pixels below the logo top, is half the logo width and 50
            // scaled pixels high, and is centred horizontally. At scale 0.75 it is 112 × 37.
            var AltGestureY = (int)(_titleImage.Position.Y + 168 * _titleImage.Scale.Y);
            var AltGestureWidth = (int)(_titleImage.Size.Width * 0.5f * _titleImage.Scale.X);

            _developerModeAltGestureBounds = new Rectangle((int)(viewportCenter.X - (AltGestureWidth / 2)), AltGestureY, AltGestureWidth, (int)(50 * _titleImage.Scale.Y));
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            // A 1-pixel accent line as long as the item is tall, starting at the logo's anchor
            // point.
            context.DrawLine(_titleImage.Position + new Vector2(-0.5f, 0), -Angle.QuarterCircle, Size.Height, Theme.AccentColor, 1);
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            // Buttons are re-enabled every time the page is shown.
            UpdateState();

            HintFlags.HasShownTitlePage.Value = true;

            AnalyticsManager.Instance.NavigateTo("TitleScreen");
        }

        private static Version GetAppVersion()
        {
            return ServiceRegistry.Default.ApplicationIdentity.BuildVersion;
        }

        private void UpdateState()
        {
            _aboutButton.Enabled = true;
            _contactButton.Enabled = true;
            _settingsButton.Enabled = true;
        }

        private void ApplyThemeMode()
        {
            // Re-reads colours from Theme, so calling it again after a theme change repaints
            // without rebuilding controls.
            _titleImage.ForegroundColor = Theme.ImageTintColor;

            _aboutButton.BorderWidth = 1;
            _aboutButton.ForegroundColor = Theme.NormalTextColor;
            _aboutButton.IconTint = Theme.AccentColor2;

            _contactButton.BorderWidth = 1;
            _contactButton.ForegroundColor = Theme.NormalTextColor;
            _contactButton.IconTint = Theme.AccentColor2;

            _settingsButton.BorderWidth = 1;
            _settingsButton.ForegroundColor = Theme.NormalTextColor;
            _settingsButton.IconTint = Theme.AccentColor2;

            _versionLabel.ForegroundColor = Theme.NormalTextColor;
            _copyrightLabel.ForegroundColor = Theme.NormalTextColor;
            _rightsLabel.ForegroundColor = Theme.NormalTextColor;
        }

        private void ShowSettings()
        {
            ((JourneyStartScene)Scene).ShowSettingsView();
        }

        private void ShowAbout()
        {
            ((JourneyStartScene)Scene).ShowAboutView();
        }

        private void ShowContact()
        {
            ((JourneyStartScene)Scene).ShowCommunityView();
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = false;

            // Moves are ignored for gestures; only presses and releases reach the recognizer or
            // the strip.
            if (e.State != PointerEventState.Moved)
            {
                var position = e.GetPosition(this);
                // The strip is tested first, so it wins where it overlaps the main region. Presses
                // there are swallowed, and only the release produces an input.
                if (_developerModeAltGestureBounds.Contains(position))
                {
                    if (e.State == PointerEventState.Ended)
                    {
                        // The release's X within the strip picks a third. With width 112, offset
                        // 40 gives 40 × 3 / 112 = 1, which is input 2. Offset 80 gives 2, which is
                        // input 3 and resets the sequence.
                        int input = (((int)position.X - _developerModeAltGestureBounds.X) * 3 / _developerModeAltGestureBounds.Width) + 1;
                        _developerModeGestureRecognizer.HandleInput(input);
                    }
                    handled = true;
                }
                else if (_developerModeGestureBounds.Contains(position))
                {
                    handled = _developerModeGestureRecognizer.HandlePointerEvent(e);
                }
            }
            // Anything the gestures did not claim, including all moves, still reaches the base
            // handler, so the buttons keep working.
            if (!handled)
            {
                handled = base.HandlePointerEvent(e);
            }
            return handled;
        }

        private void EnableDeveloperMode()
        {
            // Mirrors the setting into Collectible's debug flag, shows touch point markers and
            // opens the developer view. Because the recognizer keeps firing after completion,
            // further gestures run this again.
            Settings.Instance.IsDeveloperModeEnabled = true;
            Collectible.IsDebugModeEnabled = Settings.Instance.IsDeveloperModeEnabled;
            Scene.Game.TouchPoints.Show(ThemeManager.Instance.TouchPointTexture);
            ((JourneyStartScene)Scene).ShowDeveloperView();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the DarkMode property triggers a repaint; other setting changes are ignored
            // here.
            if (e.PropertyName == "DarkMode")
            {
                ApplyThemeMode();
            }
        }

    }
}
