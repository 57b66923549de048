/*
 * Presents the settings menu with four stacked buttons: restore purchases, link a device
 * (LinkScene), redeem a gift code (GiftRedeemScene), and language, which shows a LanguageView
 * overlay. The layout matches the other menus: a centered stack inside a nested View that fills
 * the scene. UpdateState re-enables the buttons and sets the language button's caption to the
 * current language's native name. A press that no child handles navigates back.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Localization;
using MatchSolitaire.Store;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class SettingsScene : MenuScene
    {
        private View _view;
        private StackLayout _layout;
        private TextButton _localeButton;

        private LanguageView _languageView;

        public SettingsScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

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

            // The first button has no top padding, and each later one has 5 pixels.
            int padding = 0;
            AddButton(LocalizableString.Localize("RESTORE PURCHASES"), null, null, () => RestorePurchases(), padding);
            padding = 5;
            AddButton(LocalizableString.Localize("LINK"), LocalizableString.Localize("LINK A DEVICE"), Theme.LinkIconTexture, () => LinkButton_Tapped(), padding);
            padding = 5;
            AddButton(LocalizableString.Localize("REDEEM"), LocalizableString.Localize("ENTER A GIFT CODE"), Theme.RedeemIconTexture, () => RedeemButton_Tapped(), padding);
            // An empty caption is not null, so this button gets the 70-pixel caption height;
            // UpdateState fills in the language name.
            _localeButton = AddButton(LocalizableString.Localize("LANGUAGE"), "", Theme.LanguageIconTexture, LanguageButton_Tapped, padding);

            // The overlay starts hidden and is shown only through LanguageButton_Tapped.
            _languageView = new LanguageView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_languageView);
        }

        private TextButton AddButton(string text, string caption, TextureAsset icon, System.Action action, int padding)
        {
            BitmapFontAsset font = Theme.LargeFont;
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
            _layout.Size = _view.Size;
            // The language overlay is sized to cover the whole scene.
            _languageView.Size = Size;
        }

        public override void Arrange()
        {
            base.Arrange();
            Vector2 center = RenderBounds.Center.ToVector2();
            _view.Position = center;
            _layout.Position = center;
            _languageView.Position = center;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplyTheme();
            UpdateState();
        }

        #endregion

        private void LanguageButton_Tapped()
        {
            _languageView.Show();
        }

        private void RedeemButton_Tapped()
        {
            GiftRedeemScene scene = new GiftRedeemScene(Game);
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        private void LinkButton_Tapped()
        {
            LinkScene scene = new LinkScene(Game);
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        private async void RestorePurchases()
        {
            // Starts the store's purchase restore, then syncs progress with the server; the level
            // index is updated only when the sync reports success.
            InAppPurchaseManager.Instance.RestorePurchases();
            if (await GameClient.Instance.SyncProgressAsync())
            {
                Journey.Main.SyncLevelIndex();
            }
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

            // The caption always shows the native name of the language that is active now, so it
            // is refreshed on every visit.
            TranslationInfo current = TranslationInfo.FromCultureName(LocalizableString.CurrentCulture.Name);
            _localeButton.Caption = current.NativeName;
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
            // A press that began outside every button is consumed and pops the settings menu.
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
