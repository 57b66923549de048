/*
 * Provides a modal overlay with one button per supported language, stacked in a centered layout.
 * Show applies the theme, makes the overlay visible and sets it as the scene's modal control.
 * Tapping a language saves it in settings (or clears the setting when it matches the device
 * language and that translation supports auto selection), applies the locale and restarts the
 * game. A press that no button handles hides the overlay.
 */
using System.Globalization;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using System;
using MatchSolitaire.Localization;

namespace MatchSolitaire.View
{
    public sealed class LanguageView : Control
    {
        private StackLayout _layout;
        /// <summary>
        /// Only the first button gets no top padding; the flag is reset in Load before any buttons
        /// are added.
        /// </summary>
        private bool _isFirst;

        public LanguageView()
        {
            HitTestVisible = true;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        #region Control

        public override void Load()
        {
            base.Load();

            _isFirst = true;
            _layout = new StackLayout(this)
                {
                    AutoSize = true,
                    Origin = Origin.Center,
                    HitTestVisible = true,
                };
            AddChild(_layout);

            AddButton("de");
            AddButton("en");
            AddButton("es");
            AddButton("fr");
            AddButton("ru");
            AddButton("zh-Hans");
        }

        private TextButton AddButton(string cultureName, int padding = 5)
        {
            // Each button is labelled with the language's native name.
            TranslationInfo info = TranslationInfo.FromCultureName(cultureName);
            BitmapFontAsset font = Theme.LargeFont;
            TextButton button = new TextButton
            {
                Size = new Size(240, 55),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = info.NativeName,
                TappedAction = () => Button_OnTapped(
                    () => LocaleButton_Tapped(info.CultureInfo.Name)),
            };
            _layout.AddChild(button, new Thickness(0, _isFirst ? 0 : padding, 0, 0));
            _isFirst = false;
            return button;
        }

        public override void Measure()
        {
            base.Measure();
            // Only the width is set here, with a height of 0, on a stack that has AutoSize
            // enabled.
            _layout.Size = new Size(Size.Width, 0);
        }

        public override void Arrange()
        {
            base.Arrange();
            Vector2 center = RenderBounds.Center.ToVector2();
            _layout.Position = center;
        }

        #endregion

        #region Public

        public void Show()
        {
            ApplyTheme();
            Visible = true;
            // While modal, the overlay is drawn over the scene with the control background color.
            Scene.SetModalControl(this, true, Theme.ControlBackgroundColor);
            foreach (var child in _layout.Children)
            {
                if (child is TextButton button) 
                {
                    button.Enabled = true;
                }
            }
        }

        public void Hide()
        {
            Visible = false;
            // Clearing the scene's modal control returns input to the rest of the scene.
            Scene.ModalControl = null;
        }

        #endregion

        #region Private

        private void Button_OnTapped(Action action)
        {
            action();
            Hide();
        }

        private void LocaleButton_Tapped(string localeName)
        {
            // Picking the language already in use just hides the overlay, with no restart.
            if (LocalizableString.CurrentCulture.Name == localeName) 
            {
                Hide();
                return;
            }
            TranslationInfo requestedTranslation = TranslationInfo.FromCultureName(localeName);
            TranslationInfo deviceTranslation = TranslationInfo.FromCultureName(CultureInfo.CurrentUICulture.Name);
            // Choosing the device's own language, when that translation supports auto selection,
            // stores null so the locale follows the device; any other choice stores the explicit
            // culture name.
            if (requestedTranslation.CultureInfo.Name == deviceTranslation.CultureInfo.Name && deviceTranslation.SupportsAutoSelection)
            {
                Settings.Instance.Locale = null;
            }
            else
            {
                Settings.Instance.Locale = requestedTranslation.CultureInfo.Name;
            }
            UpdateState();
            // The new locale is applied only after the setting is saved, and then the game
            // restarts.
            GameMain.GameInstance.SetLocale();
            GameMain.GameInstance.Restart();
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

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool result = base.HandlePointerEvent(e);
            // A press that began outside every button is consumed and closes the overlay.
            if (!result && e.State == PointerEventState.Began)
            {
                Hide();
                result = true;
            }
            return result;
        }

        #endregion
    }
}
