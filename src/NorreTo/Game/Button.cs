using System;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Represents a button that shows an image, shrinks while pressed and reports taps and long presses.
    /// </summary>
    public class Button : Control, ITapGestureDelegate
    {
        private readonly TapGestureRecognizer _tapRecognizer;

        public Button()
        {
            HitTestVisible = true;
            ForegroundColor = Color.White;
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250),
            };
            _tapRecognizer.LongPressed += (sender, e) => LongPressAction?.Invoke();
        }

        /// <summary>
        /// Gets or sets the image to display.
        /// </summary>
        public TextureAsset Image { get; set; }

        /// <summary>
        /// Gets or sets the image to display (the same as <see cref="Image"/>).
        /// </summary>
        public TextureAsset ImageSource
        {
            get => Image;
            set => Image = value;
        }

        /// <summary>
        /// Gets or sets the sound played when the button is pressed.
        /// </summary>
        public SoundEffectAsset ButtonDownSoundEffect { get; set; }

        /// <summary>
        /// Gets or sets whether the button disables itself when tapped, against double taps.
        /// </summary>
        public bool AutoDisable { get; set; }

        public Action TappedAction { get; set; }

        public Action LongPressAction { get; set; }

        public event EventHandler Clicked;

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _tapRecognizer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            var image = Image;
            if (image != null)
            {
                var bounds = RenderBounds;
                var scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
                context.DrawTexture(image, bounds.Center.ToVector2(), ForegroundColor * (Enabled ? 1 : 0.25f), Angle.Zero, Origin.Center, new Vector2(scale));
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            if (ButtonDownSoundEffect != null)
                SoundService.Instance.Play(ButtonDownSoundEffect);
            ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            if (AutoDisable)
                Enabled = false;
            TappedAction?.Invoke();
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
