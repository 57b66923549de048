/*
 * Shows a modal statistics panel with a histogram and the player's rank, perfect games, world
 * records and level differences to the neighboring ranks. Load builds a stack of header and value
 * labels under the histogram. Show themes and scales the panel in and fills the local counts. It
 * then fetches stats from the game client at most once a minute and formats the cached results.
 * _nextUpdateTime carries the throttle between shows and is reset by Unload, so the next load
 * fetches again; Hide, or any press no child handles, clears the modal control.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.View
{
    public sealed class StatisticsView : Control
    {
        Label _rank, _nextRank, _previousRank, _perfectGames, _worldRecords;
        HistogramView _histogramView;
        /// <summary>
        /// Results of the last fetch, reused by Show until a later fetch replaces them.
        /// </summary>
        int _cachedRank, _cachedNextLevelId, _cachedPreviousLevelId, _cachedTopPercent;
        StackLayout _layout;
        List<Label> _headers;
        List<Label> _labels;
        /// <summary>
        /// MinValue means no successful fetch yet; Show then shows placeholder text and always
        /// fetches.
        /// </summary>
        DateTime _nextUpdateTime = DateTime.MinValue;

        public StatisticsView()
        {
            HitTestVisible = true;
        }

        ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            _headers = new List<Label>();
            _labels = new List<Label>();

            _layout = new StackLayout(this) { Origin = Origin.TopCenter };
            AddChild(_layout);

			// The histogram is a direct child, not part of the layout, so Arrange places it
			// separately above the labels.
			_histogramView = new HistogramView() { Origin = Origin.TopCenter };
			AddChild(_histogramView);

			AddHeader(LocalizableString.Localize("RANK"));
			_rank = AddLabel();
			AddHeader(LocalizableString.Localize("PERFECT GAMES"));
			_perfectGames = AddLabel();
			AddHeader(LocalizableString.Localize("WORLD RECORDS"));
			_worldRecords = AddLabel();
			AddHeader(LocalizableString.Localize("NEXT PLAYER LEVEL"));
			_nextRank = AddLabel();
			AddHeader(LocalizableString.Localize("PREVIOUS PLAYER LEVEL"));
			_previousRank = AddLabel();
        }

        public override void Unload()
        {
            base.Unload();
            _nextUpdateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Headers are 20 high with 10 pixels of top margin by default; they are kept in a list so
        /// ApplyTheme can color them apart from the values.
        /// </summary>
        void AddHeader(string heading, int padding = 10)
        {
            var label = new Label()
            {
                Size = new Size(-1, 20),
                Origin = Origin.TopCenter,
                Font = Theme.SmallFont,
                TextOrigin = Origin.Center,
                Text = heading,
            };

            _layout.AddChild(label, new Thickness(0, padding, 0, 0));
            _headers.Add(label);
        }

        Label AddLabel(string content = null)
        {
            var label = new Label()
            {
                Size = new Size(-1, 30),
                Origin = Origin.TopCenter,
                Font = Theme.NormalFont,
                TextOrigin = Origin.Center,
                Text = content,
            };

            // A negative top margin of 2 pulls each value up toward its header.
            _layout.AddChild(label, new Thickness(0, -2, 0, 0));
            _labels.Add(label);

            return label;
        }

        public override void Measure()
        {
            base.Measure();
            _histogramView.Size = new Size(260, 60);
            // Arrange puts the layout at y 100, so its height is the control height minus that
            // offset; the 60-high histogram placed at y 20 ends at y 80, above it.
            _layout.Size = new Size(260, Size.Height - 100);
        }

        public override void Arrange()
        {
            base.Arrange();

            var contentBoundsCenter = RenderBounds.Center;

            _histogramView.Position = new Vector2(contentBoundsCenter.X, 20);
            _layout.Position = new Vector2(contentBoundsCenter.X, 100);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            var renderBounds = RenderBounds;
            // Inflate grows the rectangle 10 pixels above and below, so the background is 20
            // taller than the render bounds.
            renderBounds.Inflate(0, 10);
            context.DrawTexture(Theme.DialogBackgroundTexture, renderBounds, BackgroundColor);
        }

        public async void Show()
        {
            ApplyTheme();

            // Registers as the scene's modal control with blur turned off; Hide clears it again.
            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;

            // Before the first successful fetch the rank shows an ellipsis and the level
            // differences are blanked; later shows keep the previous texts until new ones are
            // written.
            if (_nextUpdateTime == DateTime.MinValue)
            {
                _rank.Text = "...";
                _nextRank.Text = null;
                _previousRank.Text = null;
            }

            // These two counts come from the local journey on every show and need no fetch.
            _perfectGames.Text = string.Format("{0}", MatchSolitaire.ViewModel.Journey.Main.PerfectGamesCount);
            _worldRecords.Text = string.Format("{0}", MatchSolitaire.ViewModel.Journey.Main.WorldRecordsCount);

            // The scale-in is not awaited, so the fetch below starts right after it is begun;
            // Visible is set through the animation's callback.
            ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () =>
            {
                Visible = true;
            }, ease: new CubicEase(EasingMode.EaseOut));

            // Network Fetch once every 1 minute
            if (DateTime.UtcNow >= _nextUpdateTime)
            {
                // Only a successful result moves the next fetch a minute ahead, so after a failure
                // the next Show tries again.
                var result = await GameClient.Instance.TryGetStatsAsync(Journey.Main.FurthestLevelIndex, true);

                _cachedRank = result.Rank;
                _cachedTopPercent = result.TopPercent;
                _cachedNextLevelId = result.NextLevelId;
                _cachedPreviousLevelId = result.PreviousLevelId;

                // The histogram keeps its previous series when no histogram data comes back.
                if (result.HistogramData != null)
                {
                    var values = HistogramEncoding.Decode(result.HistogramData);
                    _histogramView.SetSeries(values);
                }

                if (result.Success)
                {
                    _nextUpdateTime = DateTime.UtcNow.AddMinutes(1);
                }
            }

            var currentLevelId = Journey.Main.FurthestLevelIndex;
            // Differences are measured from the player's furthest level; for example, next level
            // id 45 with current 40 gives +5, and previous id 38 gives -2.
            var diffNextLevelId = _cachedNextLevelId - currentLevelId;
            var diffPreviousLevelId = _cachedPreviousLevelId - currentLevelId;

            _rank.Text = string.Format("#{0}", _cachedRank);
            // The next-level difference is written only for a positive next level id and a rank
            // above 1; otherwise the label keeps its earlier text.
            if (_cachedNextLevelId > 0 && _cachedRank > 1)
            {
                // The format gives positive values a plus sign, negative values a minus sign, and
                // shows zero as plain 0.
                _nextRank.Text = string.Format("{0:+0;-0;0}", diffNextLevelId);
            }
            if (_cachedPreviousLevelId > 0)
            {
                var delta = diffPreviousLevelId;
                if (delta == 0)
                {
                    // A previous level equal to the current one shows the localized TIED text
                    // instead of 0.
                    _previousRank.Text = LocalizableString.Localize("TIED");
                }
                else
                {
                    _previousRank.Text = string.Format("{0:+0;-0;0}", delta);                
                }
            }

            // Marks the player's current level in the histogram.
            _histogramView.SetHighlightValue(currentLevelId);
        }

        public void Hide()
        {
            Visible = false;
            Scene.ModalControl = null;
        }

        void ApplyTheme()
        {
            BackgroundColor = Theme.ControlBackgroundColor;

            var textColor = Theme.NormalTextColor;
            _histogramView.ForegroundColor = textColor;

            foreach (var label in _headers)
            {
                label.ForegroundColor = Theme.AccentColor2;
            }

            foreach (var label in _labels)
            {
                label.ForegroundColor = textColor;
            }
        }

        /// <summary>
        /// Children get the event first; an unhandled press that begins anywhere hides the panel
        /// and is consumed.
        /// </summary>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var result = base.HandlePointerEvent(e);

            if (result)
                return true;

            if (e.State == PointerEventState.Began)
            {
                Hide();
                return true;
            }

            return false;
        }
    }
}
