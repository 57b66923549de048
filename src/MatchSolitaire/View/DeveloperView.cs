/*
 * A modal panel holding one centered button. Show makes it visible and the scene's modal control,
 * and tapping the button hides it and clears the modal control. Load must run before Measure and
 * Arrange, since both use the button it creates.
 */
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The panel shown once the developer gesture has turned developer mode on.
    /// </summary>
    public sealed class DeveloperView : Control
    {
        private TextButton _closeButton;

        public DeveloperView()
        {
            HitTestVisible = true;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _closeButton = new TextButton()
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "DEVELOPER MODE",
                TappedAction = Hide
            };
            AddChild(_closeButton);
        }

        public override void Measure()
        {
            base.Measure();

            // Leaves 20 on each side; a 480-wide panel gives a button 440 wide and 50 high.
            _closeButton.Size = new Size(Size.Width - 40, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            _closeButton.Position = RenderBounds.Center.ToVector2();
        }

        public void Show()
        {
            // The background is set on each Show, so it follows the theme's current color.
            BackgroundColor = Theme.ControlBackgroundColor;
            Visible = true;
            Scene.ModalControl = this;
        }

        private void Hide()
        {
            Scene.ModalControl = null;
            Visible = false;
        }
    }
}
