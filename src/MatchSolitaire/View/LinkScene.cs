/*
 * Presents a menu with two device-linking choices: OLD DEVICE opens LinkViewCodeScene and NEW
 * DEVICE opens LinkEnterCodeScene, each as a popover. The buttons sit in a centered stack inside a
 * nested View that fills the scene. Each visit re-themes and re-enables the buttons, and a press
 * that no child handles navigates back.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class LinkScene : MenuScene
    {
        private View _view;
        private StackLayout _layout;

        public LinkScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // A plain container that is sized to the whole scene and holds the button stack.
            _view = new View
            {
                Origin = Origin.Center,
                HitTestVisible = true,
            };
            AddChild(_view);

            _layout = new StackLayout(_view)
            {
                Origin = Origin.Center,
                HitTestVisible = true,
                AutoSize = true,
            };
            _view.AddChild(_layout);

            int padding = 5;

            // The first button gets no top padding and the second gets 5 pixels.
            AddButton(LocalizableString.Localize("OLD DEVICE"), LocalizableString.Localize("THIS IS MY OLD DEVICE"), null, () => GetLinkCode_Tapped(), 0);
            AddButton(LocalizableString.Localize("NEW DEVICE"), LocalizableString.Localize("THIS IS MY NEW DEVICE"), null, () => EnterLinkCodeButton_Tapped(), padding);
        }

        private TextButton AddButton(string text, string caption, TextureAsset icon, System.Action action, int padding)
        {
            BitmapFontAsset font = Theme.LargeFont;
            // A button with a caption is 70 pixels tall, and one without a caption is 55.
            TextButton button = new TextButton
            {
                Size = caption == null ? new Size(280, 55) : new Size(280, 70),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = text,
                Caption = caption,
                Icon = icon,
                TappedAction = action,
            };
            _layout.AddChild(button, new Thickness(0, padding, 0, 0));
            return button;
        }

        #region PopoverScene

        public override void Measure()
        {
            base.Measure();
            _view.Size = Size;
            // The stack is given the full scene size and is centered on the same point as the
            // view.
            _layout.Size = _view.Size;
        }

        public override void Arrange()
        {
            base.Arrange();
            Vector2 center = RenderBounds.Center.ToVector2();
            _view.Position = center;
            _layout.Position = center;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Runs on every visit, so theme changes and re-enabled buttons take effect each time
            // the menu is shown.
            ApplyTheme();
            UpdateState();
        }

        #endregion

        private void GetLinkCode_Tapped()
        {
            LinkViewCodeScene scene = new LinkViewCodeScene(Game);
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        private void EnterLinkCodeButton_Tapped()
        {
            LinkEnterCodeScene scene = new LinkEnterCodeScene(Game);
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        private void UpdateState()
        {
            foreach (var child in _layout.Children)
            {
                if (child is TextButton button)
                {
                    button.Enabled = true;
                }
            }
        }

        private void ApplyTheme()
        {
            foreach (var child in _layout.Children)
            {
                if (child is TextButton button)
                {
                    button.ForegroundColor = Theme.NormalTextColor;
                    button.BorderWidth = 1;
                }
            }
        }

        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            // A press that began outside every button is consumed and pops this menu.
            bool result = base.HandlePointerEvent(e);
            if (!result && e.State == PointerEventState.Began)
            {
                Navigation.NavigateBack();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// An empty Control subclass used only as the container for the stack.
        /// </summary>
        private sealed class View : Control
        {
            public View()
            {
            }
        }
    }
}
