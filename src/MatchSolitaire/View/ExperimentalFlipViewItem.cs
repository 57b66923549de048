/*
 * Builds a flip-view page with two menu buttons for ramp levels, laid out as a centered column
 * under the tile area. Load creates the buttons, Measure sizes them and Arrange places them, so
 * Load has to run before the other two. A tap passes a numeric id to OnButtonPressed, which asks
 * the hosting start scene to start a level.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;

namespace MatchSolitaire.View
{
    public sealed class ExperimentalFlipViewItem : FlipViewItem
    {
        private MenuButton _ramp1Button;
        private MenuButton _ramp2Button;

        public ExperimentalFlipViewItem()
        {
        }

        /// <summary>
        /// Hard cast: the hosting Scene must be a JourneyStartScene, or the first tap that reaches
        /// StartLevel throws InvalidCastException.
        /// </summary>
        private JourneyStartScene StartScene { get { return (JourneyStartScene)Scene; } }

        public override void Load()
        {
            base.Load();

            _ramp1Button = new MenuButton()
            {
                IconTexture = Theme.SkipGameIconTexture,
                MainText = "MY FIRST RAMP",
                SubText = "UP YOU GO!",
                Origin = Origin.Center,
                TappedAction = () => OnButtonPressed(1)
            };
            AddChild(_ramp1Button);

            _ramp2Button = new MenuButton()
            {
                IconTexture = Theme.SkipGameIconTexture,
                MainText = "RAMPING UP",
                SubText = "UP UP AND AWAY!",
                Origin = Origin.Center,
                TappedAction = () => OnButtonPressed(2)
            };
        }

        public override void Measure()
        {
            base.Measure();

            var buttonSize = new Size(300, 90);
            _ramp1Button.Size = buttonSize;
            _ramp2Button.Size = buttonSize;
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center;
            // Buttons are center-origin and 90 tall, so a center at TilesTop + 45 puts the first
            // button's top edge on TilesTop, and the next center 90 lower stacks the second
            // directly beneath it.
            var top = LayoutMetrics.Current.TilesTop;

            top += 45;
            _ramp1Button.Position = new Microsoft.Xna.Framework.Vector2(center.X, top);

            top += 90;
            _ramp2Button.Position = new Microsoft.Xna.Framework.Vector2(center.X, top);
        }

        private void OnButtonPressed(int buttonId)
        {
            if (buttonId == 1)
            {
                StartScene.StartLevel(MatchSolitaire.ViewModel.LevelGenerator.Ramp1);
            }
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }
    }
}
