/*
 * A modal panel with a scrolling, fixed-height list of credit labels, stacked in the order they
 * are added: small subtle section headings, normal-font names and small-font entries. Show resets
 * the scroll view, reapplies theme colours and registers the panel as the scene's blurred modal
 * control; Hide clears that registration. A press that no child handles closes the panel if it
 * lands outside its bounds, and every such press is reported as handled so it does not reach
 * controls behind the panel.
 */
using System;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MatchSolitaire.View
{
    public sealed class CreditsView : Control
    {
        ScrollView _scrollView;
        StackLayout _creditsLayout;

        public CreditsView()
        {
            // Must be hit-testable so that presses no child takes still reach HandlePointerEvent
            // and can close the panel.
            HitTestVisible = true;
        }

        ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _scrollView = new ScrollView
            {
                Origin = Origin.TopCenter,
                SmallIncrement = Theme.SmallScrollIncrement,
                ShowTouchScrollbars = false,
                HitTestVisible = true,
            };
            AddChild(_scrollView);

            // The labels are not hit-testable, so touches go to the scroll view for dragging.
            _creditsLayout = new StackLayout(this)
            {
                Origin = Origin.TopCenter,
                HitTestVisible = false,
            };
            _scrollView.Content.AddChild(_creditsLayout);

            AddCreditsSection("DESIGN & DEVELOPMENT");
            AddCreditsMajor("SAM RIVERA");
            AddCreditsSection("ART");
            AddCreditsMajor("JORDAN BLAKE");
            AddCreditsSection("MUSIC");
            AddCreditsMajor("MORGAN ELLIS");
            AddCreditsSection("VOICEOVERS");
            AddCreditsMajor("RILEY QUINN");
            AddCreditsMajor("CASEY BROOKS");
            AddCreditsMajor("JAMIE FOSTER");
            AddCreditsSection("SPECIAL THANKS");
            AddCreditsMinor("MOM, DAD, PRIYA");
            AddCreditsMinor("OLIVER, GRACE, HELEN");
        }

        /// <summary>
        /// Headings use a fixed 20-pixel height and, by default, 10 pixels of space above them to
        /// separate sections.
        /// </summary>
        void AddCreditsSection(string heading, int padding = 10)
        {
            _creditsLayout.AddChild(new Label
            {
                Size = new Size(-1, 20),
                Origin = Origin.TopCenter,
                Font = Theme.SmallFont,
                ForegroundColor = Theme.SubtleTextColor,
                TextOrigin = Origin.Center,
                Text = heading,
            }, new Thickness
            {
                Top = padding,
            });
        }

        /// <summary>
        /// Names are sized to the measured height of their text in the normal font and pulled up 2
        /// pixels toward the line above.
        /// </summary>
        void AddCreditsMajor(string content)
        {
            _creditsLayout.AddChild(new Label
            {
                Size = new Size(-1, (int)Theme.NormalFont.MeasureString(content).Y),
                Origin = Origin.TopCenter,
                Font = Theme.NormalFont,
                ForegroundColor = Theme.NormalTextColor,
                TextOrigin = Origin.Center,
                Text = content,
            }, new Thickness
            {
                Top = -2
            });
        }

        /// <summary>
        /// Minor entries use the small font's text height with no extra spacing.
        /// </summary>
        void AddCreditsMinor(string content)
        {
            _creditsLayout.AddChild(new Label
            {
                Size = new Size(-1, (int)Theme.SmallFont.MeasureString(content).Y),
                Origin = Origin.TopCenter,
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                TextOrigin = Origin.Center,
                Text = content,
            }, new Thickness
            {
                Top = 0,
            });
        }

        public override void Measure()
        {
            base.Measure();

            // Always fill the layout space
            _scrollView.Size = Size;
            // The list height is fixed at 340, and the scroll content matches it rather than
            // growing with the number of labels.
            _creditsLayout.Size = new Size(Size.Width, 340);
            _scrollView.Content.Size = _creditsLayout.Size;
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center;

            // Always fill the layout space
            _scrollView.Position = new Vector2(center.X, 0);

            _creditsLayout.Position = new Vector2(center.X, 0);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // The outline is drawn after the base so it sits above the background.
            context.DrawRectangleOutline(RenderBounds, Theme.AccentColor, 1);
        }

        public void Show()
        {
            _scrollView.Reset();
            // Colours are reapplied on every Show, so a theme change since the last opening is
            // picked up.
            ApplyTheme();
            Visible = true;
            Scene.IsModalBlurEnabled = true;
            Scene.ModalControl = this;
        }

        public void Hide()
        {
            Visible = false;
            Scene.ModalControl = null;
        }

        void ApplyTheme()
        {
            BackgroundColor = Theme.ControlBackgroundColor;

            // The loop casts every child to Label, and every child added in Load is a Label.
            foreach (Label label in _creditsLayout.Children)
            {
                if (label != null)
                {
                    // Headings are told apart by their current colour's alpha. Alpha below 255 is
                    // treated as a heading and gets the subtle colour; anything else gets the
                    // normal colour. This holds only while the subtle colour stays translucent.
                    if (label.ForegroundColor.A < 255) // Bit of a hack
                    {
                        label.ForegroundColor = Theme.SubtleTextColor;
                    }
                    else
                    {
                        label.ForegroundColor = Theme.NormalTextColor;
                    }
                }
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Children get the event first, and only presses they leave unhandled are considered
            // for closing.
            var handled = base.HandlePointerEvent(e);

            if (!handled && e.State == PointerEventState.Began)
            {
                var position = e.GetPosition(this);
                if (!RenderBounds.Contains(position))
                {
                    Hide();
                }

                // Presses inside the bounds are also marked handled, so the modal panel absorbs
                // every unhandled press.
                handled = true;
            }

            return handled;
        }
    }
}
