/*
 * Builds a scrolling, centered column of credits when the scene loads and shows it as a popover.
 * Each Add helper appends a control to the stack layout, records it in a list so that ApplyTheme
 * can recolor it, and adds a fixed amount to a running height. Measure uses that height to size
 * the layout and to clamp the scroll viewport, and Arrange centers the viewport in the scene.
 * Presses that no child handles close the scene when they land outside a narrow central strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Displays the game credits.
    /// </summary>
    public sealed class CreditsScene : PopoverScene
    {
        private ScrollView _scrollView;
        private StackLayout _creditsLayout;
        /// <summary>
        /// Central strip 160 pixels wide and the full scene height, rebuilt in Measure; an
        /// unhandled press outside it navigates back.
        /// </summary>
        private Rectangle _hitTestBounds;

        /// <summary>
        /// Running content height, starting at a 10-pixel margin. Each section adds 30, each major
        /// name 24 and each minor name 20, so the credits built in Load total 10 + 9×30 + 15×24 +
        /// 2×20 = 680.
        /// </summary>
        private int _creditsHeight = 10;
        /// <summary>
        /// These lists let ApplyTheme recolor every credit control without walking the layout tree.
        /// </summary>
        private List<Label> _sectionHeaders = new List<Label>();
        private List<TextButton> _majorCredits = new List<TextButton>();
        private List<Label> _minorCredits = new List<Label>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CreditsScene"/> class.
        /// </summary>
        /// <param name="game">
        /// The <see cref="GameBase"/> instance.
        /// </param>
        public CreditsScene(GameBase game) : base(game)
        {
        }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            // Scrollbars are hidden in both pointer and touch modes; the size and position come
            // from Measure and Arrange.
            _scrollView = new ScrollView
            {
                Origin = Origin.TopCenter,
                SmallIncrement = Theme.SmallScrollIncrement,
                ShowScrollbars = false,
                ShowTouchScrollbars = false,
                HitTestVisible = true,
            };
            AddChild(_scrollView);

            // The stack layout lives inside the scroll view's content, so the Add calls below set
            // the on-screen order of the credits.
            _creditsLayout = new StackLayout(_scrollView.Content)
            {
                Origin = Origin.TopCenter,
                HitTestVisible = true,
            };
            _scrollView.Content.AddChild(_creditsLayout);

            // Section headings go through localization, while names are passed unchanged.
            AddCreditsSection(LocalizableString.Localize("DESIGN & DEVELOPMENT"), padding: 10);
            AddCreditsMajor("ALEX MORGAN", url: "https://studio.example/presskit/");

            AddCreditsSection(LocalizableString.Localize("ART"), padding: 10);
            AddCreditsMajor("JORDAN LEE", url: "https://artist.example/");

            AddCreditsSection(LocalizableString.Localize("MUSIC"), padding: 10);
            AddCreditsMajor("TUNEWORKS AUDIO", url: "https://composer.example/");

            AddCreditsSection(LocalizableString.Localize("VOICEOVERS"), padding: 10);
            AddCreditsMajor("RILEY PARKER", url: "https://voice1.example/");
            AddCreditsMajor("CASEY BROOKS", url: "https://voice2.example/");
            AddCreditsMajor("MORGAN ELLIS", url: "https://voice3.example/");
            AddCreditsMajor("JAMIE FOSTER", url: "https://voice4.example/");
            AddCreditsMajor("DREW HAYES", url: "https://voice5.example/");
            AddCreditsMajor("SKYLER GRANT", url: "https://voice6.example/");
            AddCreditsMajor("AVERY QUINN");

            AddCreditsSection(LocalizableString.Localize("SOUND EFFECTS"), padding: 10);
            AddCreditsMajor("ROWAN BLAKE", url: "https://sound.example/");

            AddCreditsSection(LocalizableString.Localize("MARKETING CONSULTANT"), padding: 10);
            AddCreditsMajor("KAI MORROW");

            AddCreditsSection(LocalizableString.Localize("IT CONSULTANT"), padding: 10);
            AddCreditsMajor("PAT CARTER");

            AddCreditsSection(LocalizableString.Localize("TRANSLATIONS"), padding: 10);
            AddCreditsMajor("КЕЙСИ БРУКС", url: "https://voice2.example/");
            AddCreditsMajor("LEE MARSH");

            AddCreditsSection(LocalizableString.Localize("SPECIAL THANKS"), padding: 10);
            AddCreditsMinor("MOM, DAD, SAM");
            AddCreditsMinor("ROBIN HALE");
        }

        /// <summary>
        /// Adds a 20-pixel heading with the given top padding. The 30 added to the counter matches
        /// 20 for the label plus the default padding of 10, and a different padding value does not
        /// change the counter.
        /// </summary>
        private void AddCreditsSection(string heading, int padding = 10)
        {
            var label = new Label
            {
                Size = new Size(-1, 20),
                Origin = Origin.TopCenter,
                Font = Theme.SmallFont,
                TextOrigin = Origin.Center,
                Text = heading,
            };
            _creditsLayout.AddChild(label, new Thickness(0, padding, 0, 0));
            _sectionHeaders.Add(label);

            _creditsHeight += 30;
        }

        /// <summary>
        /// With a url, the button is hit-testable and a tap opens that address through
        /// UriNavigator. Without one, it ignores pointers, has no action and displays as plain
        /// text.
        /// </summary>
        private void AddCreditsMajor(string content, string url = default)
        {
            var button = new TextButton
            {
                Origin = Origin.TopCenter,
                Font = Theme.NormalFont,
                TextOrigin = Origin.Center,
                Text = content,
                HitTestVisible = url != null,
                TappedAction = url == null ? default(Action) : () => UriNavigator.NavigateToUrl(url),
            };

            // The button is sized to its measured text, so the tappable area covers only the name
            // itself.
            var textBounds = button.Font.MeasureString(content);
            button.Size = new Size((int)textBounds.X, (int)textBounds.Y);

            // The negative margin tightens the gap between consecutive names. The counter still
            // adds a fixed 24, whatever the measured text height.
            _creditsLayout.AddChild(button, new Thickness(0, -2, 0, 0));
            _majorCredits.Add(button);

            _creditsHeight += 24;
        }

        /// <summary>
        /// Minor credits are small-font labels with no tap action; their height comes from the
        /// measured text.
        /// </summary>
        private void AddCreditsMinor(string content)
        {
            var label = new Label
            {
                Size = new Size(-1, (int)Theme.SmallFont.MeasureString(content).Y),
                Origin = Origin.TopCenter,
                Font = Theme.SmallFont,
                TextOrigin = Origin.Center,
                Text = content,
            };
            _creditsLayout.AddChild(label, new Thickness(0, 0, 0, 0));
            _minorCredits.Add(label);

            _creditsHeight += 20;
        }

        /// <inheritdoc/>
        public override void Measure()
        {
            base.Measure();

            // The viewport takes the full content height when it fits; otherwise it takes the
            // scene height less 60 and the rest scrolls. For example, with 680 of content and a
            // 600-pixel scene, the viewport is 540 high.
            var scrollHeight = Math.Min(_creditsHeight, Size.Height - 60);
            _scrollView.Size = new Size(240, scrollHeight);
            // The layout and the scroll content always get the full content height, so every
            // credit can be reached by scrolling.
            _creditsLayout.Size = new Size(_scrollView.Size.Width, _creditsHeight);
            _scrollView.Content.Size = _creditsLayout.Size;

            var centerX = Size.Width / 2;
            // The strip is narrower than the 240-wide viewport, so presses near the viewport's
            // sides also close the scene.
            _hitTestBounds = new Rectangle(centerX - 80, 0, 160, Size.Height);
        }

        /// <inheritdoc/>
        public override void Arrange()
        {
            base.Arrange();

            var renderCenter = RenderBounds.Center;
            // The TopCenter origin puts the viewport's top middle at the render center's X. The Y
            // value splits the leftover height evenly, so a 540 viewport in a 600 scene sits at
            // 30.
            _scrollView.Position = new Vector2(renderCenter.X, (Size.Height - _scrollView.Size.Height) / 2);
            // Half the viewport width centers the top-center-origin layout inside the content
            // area.
            _creditsLayout.Position = new Vector2(_scrollView.Size.Width / 2, 0);
        }

        /// <inheritdoc/>
        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Colors are reapplied on every visit rather than only in Load, so a theme change made
            // while the scene was away shows up.
            _scrollView.Reset();

            ApplyTheme();
        }

        private void ApplyTheme()
        {
            foreach (var header in _sectionHeaders)
            {
                header.ForegroundColor = Theme.AccentColor2;
            }

            foreach (var button in _majorCredits)
            {
                button.ForegroundColor = Theme.NormalTextColor;
            }

            foreach (var label in _minorCredits)
            {
                label.ForegroundColor = Theme.NormalTextColor;
            }
        }

        /// <inheritdoc/>
        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Children, such as the linked name buttons and the scroll view, get the event first
            // through the base handler.
            var handled = base.HandlePointerEvent(e);

            if (!handled)
            {
                // Only unhandled presses are acted on, and other pointer phases are returned
                // unhandled. A press outside the central strip goes back, and every press is
                // reported as handled, including presses inside the strip.
                if (e.State == PointerEventState.Began)
                {
                    var pos = e.GetPosition(this);
                    if (!_hitTestBounds.Contains(pos))
                    {
                        Navigation.NavigateBack();
                    }

                    handled = true;
                }
            }

            return handled;
        }
    }
}
