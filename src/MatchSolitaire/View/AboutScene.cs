/*
 * Shows a small menu of four tappable rows: help, email support, credits and more games. Load
 * builds a centered container holding a vertical stack layout, and each row is a TextButton
 * appended to that stack with an action run on tap. Measure fixes the container's size and Arrange
 * centers it in the scene's bounds. Each time the scene is navigated to, the rows are re-enabled
 * and restyled, and any press that no child handles navigates back.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class AboutScene : MenuScene
    {
        public AboutScene(GameBase game)
            : base(game)
        {
        }
        
        #region Lifecycle Methods
        
        public override void Load()
        {
            base.Load();
            
            // _view is the centered container that Arrange places at the scene's center; _layout
            // is the only child added to it.
            _view = new View();
            _view.Origin = Origin.Center;
            _view.HitTestVisible = true;
            AddChild(_view);
            
            _layout = new StackLayout(_view);
            _layout.Origin = Origin.TopLeft;
            _layout.HitTestVisible = true;
            _view.AddChild(_layout);
            
            // Rows appear top to bottom in the order of these calls, since each one appends to
            // _layout.
            AddHyperlink(
                text: LocalizableString.Localize("HELP"),
                caption: LocalizableString.Localize("RULES AND TIPS"),
                icon: Theme.HelpIconTexture,
                action: delegate
                {
                    UriNavigator.NavigateToUrl(LocalizableString.Localize("https://help.example/en/"));
                });
            
            AddHyperlink(
                text: LocalizableString.Localize("SUPPORT"),
                caption: LocalizableString.Localize("EMAIL SUPPORT"),
                icon: Theme.EmailIconTexture,
                action: delegate
                {
                    FeedbackManager.Instance.SendEmail("Feedback", null);
                });
            
            AddHyperlink(
                text: LocalizableString.Localize("CREDITS"),
                caption: LocalizableString.Localize("VIEW CREDITS"),
                icon: Theme.CreditsIconTexture,
                action: delegate
                {
                    ShowCredits();
                },
                closeView: false);
            
            // The returned button is kept so its icon tint can be set after creation; the other
            // rows discard theirs.
            var gamesButton = AddHyperlink(
                text: LocalizableString.Localize("GAMES"),
                caption: LocalizableString.Localize("MORE GAMES BY JANE DOE"),
                icon: Theme.GamesIconTexture,
                action: delegate
                {
                    UriNavigator.NavigateToUrl(LocalizableString.Localize("https://games.example/"));
                });
            gamesButton.IconTint = Color.White;
        }
        
        /// <summary>
        /// Builds one 280 by 70 row with left-aligned text and appends it to the stack with padding
        /// as its top margin; with the default 5, four rows take 4 × (70 + 5) = 300 of the 305-unit
        /// height.
        /// </summary>
        private TextButton AddHyperlink(
            string text,
            string caption,
            TextureAsset icon,
            System.Action action,
            int padding = 5,
            bool closeView = true)
        {
            var font = Theme.LargeFont;
            
            var hyperlink = new TextButton()
            {
                Size = new Size(280, 70),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.MiddleLeft,
                Text = text,
                Caption = caption,
                Icon = icon,
                TappedAction = action,
            };
            
            _layout.AddChild(hyperlink, new Thickness(0, padding, 0, 0));
            return hyperlink;
        }
        
        public override void Measure()
        {
            base.Measure();
            
            // Sizes are fixed rather than measured from content, and the layout gets the same size
            // so the stack fills the container.
            _view.Size = new Size(300, 305);
            _layout.Size = _view.Size;
        }
        
        public override void Arrange()
        {
            base.Arrange();
            
            // With the container's origin at its center, placing it at the middle of RenderBounds
            // centers it; the layout sits at zero inside it.
            var center = RenderBounds.Center.ToVector2();
            _view.Position = center;
            _layout.Position = Vector2.Zero;
        }
        
        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Buttons are re-enabled on every arrival, so a row disabled during an earlier visit
            // is usable again.
            foreach (Control child in _layout.Children)
            {
                var button = child as TextButton;
                if (button != null)
                {
                    button.Enabled = true;
                }
            }

            // Theme colors are reapplied on each arrival rather than once in Load, so the rows
            // pick up the theme current at that time.
            ApplyTheme();
        }
        
        private void ApplyTheme()
        {
            foreach (Control child in _layout.Children)
            {
                var button = child as TextButton;
                if (button != null)
                {
                    button.ForegroundColor = Theme.NormalTextColor;
                    button.BorderWidth = 1f;
                }
            }
        }
        
        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);
            // Only a press that has just begun and that no child handled counts as outside the
            // container.
            if (!handled && e.State == PointerEventState.Began)
            {
                // Tapping outside the view closes the About scene.
                Navigation.NavigateBack();
                handled = true;
            }
            return handled;
        }
        
        private void ShowCredits()
        {
            // A new credits scene is built on every tap and marked not cached, then shown over
            // this one with a popover transition.
            var creditsScene = new CreditsScene(Game);
            creditsScene.IsCached = false;
            Navigation.NavigateTo(creditsScene, new PopoverSceneTransition());
        }
        
        #endregion
        
        #region Private Types
        
        private sealed class View : Control
        {
        }
        
        #endregion
        
        #region Private Fields

        private View _view;
        private StackLayout _layout;
        
        #endregion
    }
}
