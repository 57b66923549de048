/*
 * Provides a modal popover panel that slides in when shown and slides down when closed. A close
 * button and a back button share its top-right corner. Show makes the panel the scene's modal
 * control and Close clears that. The slide is an offset added to Position and advanced in each
 * Update. Load creates the buttons, so Enabled, Show and EnableBackButton need Load to have run
 * first. Pressing outside the panel dismisses it, and the back action comes from the back button
 * or the hardware back key.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public abstract class PopoverControlBase : Control
    {
        /// <summary>
        /// Offset added to the resting position; Show animates it to zero and Close animates it
        /// away.
        /// </summary>
        private Vector2Animation _animation = new Vector2Animation(null);
        private Button _closeButton;
        private Button _backButton;
        /// <summary>
        /// Set by an outside press and cleared only by Show, so until the next Show every pointer
        /// release reaching this control is consumed here.
        /// </summary>
        private bool _isLightDismissInvoked;
        private bool _canNavigateBack;

        public PopoverControlBase() 
        {
            HitTestVisible = true;
            Visible = false;
            IsLightDismissEnabled = true;
        }

        public override Vector2 Position
        {
            // Reading Position includes the current slide offset, while setting it stores only the
            // resting position.
            get { return base.Position + _animation.Value; }
            set { base.Position = value; }
        }

        protected bool IsLightDismissEnabled { get; set; }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set 
            { 
                base.Enabled = value;
                // Needs Load to have created the buttons.
                _backButton.Enabled = value;
                _closeButton.Enabled = value;
            }
        }

        public virtual bool CanNavigateBack
        {
            // Back navigation is offered only while the flag set by EnableBackButton is on and the
            // popover is enabled.
            get { return _canNavigateBack && Enabled; }
            private set { _canNavigateBack = value; }
        }

        public virtual bool CanClose
        {
            get { return this.Enabled; }
        }

        public event EventHandler Opened;

        public event EventHandler Closed;

        public virtual void Show()
        {
            _isLightDismissInvoked = false;

            // Becomes the modal control before OnShow runs and before it turns visible; Opened
            // fires last.
            this.Scene.ModalControl = this;

            OnShow();

            Visible = true;
            _animation.EasingFunction = new CubicEase(EasingMode.EaseOut) { EasingMode = EasingMode.EaseOut };
            // Starts offset upward by Bounds.Bottom and eases to zero offset over 250 ms.
            _animation.Start(new Vector2(0f, -Bounds.Bottom), Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250.0));

            _closeButton.Enabled = true;
            _backButton.Enabled = true;

            if (Opened != null)
                Opened(this, EventArgs.Empty);
        }

        public void Close()
        {
            // Modal status is dropped at once and Closed fires just after the slide starts;
            // Visible becomes false in the callback given to Start.
            this.Scene.ModalControl = null;

            // The initializer replaces the constructor's mode, so the slide-out eases in.
            _animation.EasingFunction = new CubicEase(EasingMode.EaseOut) { EasingMode = EasingMode.EaseIn };
            _animation.Start(
                _animation.Value,
                new Vector2(0f, (float)this.Scene.Height - Bounds.Top),
                TimeSpan.Zero,
                TimeSpan.FromMilliseconds(250.0),
                () =>
                {
                    Visible = false;
                });

            OnClose();

            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        protected void EnableBackButton(bool enable)
        {
            if (enable)
            {
                _closeButton.Visible = false;
                _backButton.Invalidate();
                _backButton.Visible = true;
                // The back button appears over the close button with a 150 ms fade-in. Hiding it
                // fades over 250 ms and clears its visibility in the fade's callback.
                _backButton.FadeTo(1f, TimeSpan.FromMilliseconds(0.0), TimeSpan.FromMilliseconds(150.0), null, null, new CubicEase(EasingMode.EaseIn));
            }
            else
            {
                _closeButton.Invalidate();
                _closeButton.Visible = true;
                _backButton.FadeTo(0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250.0), null, () => _backButton.Visible = false);
            }

            CanNavigateBack = enable;
        }

        #region Control

        public override void AddChild(Control control)
        {
            // Every child, including the two buttons, goes to the front of the child list, so
            // later additions come before earlier ones.
            PrependChild(control);
        }

        protected abstract Size ButtonSize {get;}
        protected abstract TextureAsset CloseButtonImage{get;}
        protected abstract TextureAsset BackButtonImage { get; }
        protected abstract SoundEffectAsset ButtonClickedSound { get; }
        protected abstract Rectangle ContentBounds { get; }

        public override void Load()
        {
            base.Load();

            _closeButton = new Button
            {
                Origin = Origin.Center,
                ImageSource = CloseButtonImage,
                ButtonDownSoundEffect = ButtonClickedSound,
                AutoDisable = false
            };

            _closeButton.Clicked += CloseButton_Clicked;
            AddChild(_closeButton);

            _backButton = new Button
            {
                Origin = Origin.Center,
                ImageSource = BackButtonImage,
                ButtonDownSoundEffect = ButtonClickedSound,
                AutoDisable = false,
                Visible = false,
            };

            _backButton.Clicked += BackButton_Clicked;
            AddChild(_backButton);
        }

        public override void Measure()
        {
            base.Measure();

            _closeButton.Size = ButtonSize;
            _backButton.Size = ButtonSize;

            foreach (var control in Children)
            {
                if (control != _closeButton && control != _backButton)
                {
                    // Every child other than the buttons is sized to ContentBounds here and placed
                    // at its location in Arrange.
                    control.Size = (Size)ContentBounds.Size;
                }
            }
        }

        public override void Arrange()
        {
            base.Arrange();

            // Because the origin is centred, this puts the close button's corner flush with the
            // panel's top-right corner; the back button takes the same spot.
            _closeButton.Position = new Vector2(this.Size.Width - (_closeButton.Size.Width / 2), _closeButton.Size.Height / 2);
            _backButton.Position = _closeButton.Position;

            foreach (var control in Children)
            {
                if (control != _closeButton && control != _backButton)
                {
                    control.Position = ContentBounds.Location.ToVector2();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_animation.IsRunning)
                _animation.Update(gameTime);
        }

        #endregion Control

        internal void HardwareBackButtonPressed()
        {
            // The click sound plays even when neither going back nor closing is possible.
            SoundService.Instance.Play(ButtonClickedSound);

            if (CanNavigateBack)
            {
                OnBack();
            }
            else
            {
                if (CanClose)
                    Close();
            }
        }

        void BackButton_Clicked(object sender, EventArgs e)
        {
            OnBack();
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            OnCancel();
            // OnCancel runs before Close, so a subclass sees the cancellation while the popover is
            // still modal.
            Close();
        }

        void LightDismiss()
        {
            SoundService.Instance.Play(ButtonClickedSound);

            // Light dismiss runs OnLightDismiss, then the cancel path, then Close.
            OnLightDismiss();
            OnCancel();
            Close();
        }

        protected virtual void OnShow() { }

        protected virtual void OnLightDismiss() { }

        protected virtual void OnBack() { }

        protected virtual void OnCancel() { }

        protected virtual void OnClose() { }

        #region PointerEvents

        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            // A press outside the panel, while it is enabled and light dismiss is on, captures the
            // pointer and closes the panel; the press is reported as handled so it goes no
            // further.
            if (this.Enabled && IsLightDismissEnabled && !HitTest(e))
            {
                _isLightDismissInvoked = true;
                CapturePointer(e.PointerId);

                LightDismiss();
                return true;
            }
            else
                return base.HandlePointerPressed(e);
        }

        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            if (_isLightDismissInvoked)
            {
                // Releases the pointer captured by the dismissing press.
                ReleasePointer(e.PointerId);
                return true;
            }
            else
                return base.HandlePointerReleased(e);
        }

        #endregion PointerEvents
    }
}
