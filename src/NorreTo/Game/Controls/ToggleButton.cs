using Microsoft.Xna.Framework;
using System;
using System.Globalization;
using System.Threading;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a two-state <see cref="Control"/> that can be toggled on or off.
    /// </summary>
    public class ToggleButton : Control
    {
        /// <summary>
        /// Represents an identifier for the underlying storyboard.
        /// </summary>
        private static int InstanceCount;

        private bool _isOn;
        private string _onOffStoryboardName;
        private Vector2 _capturePosition;
        private bool _toggled;

        /// <summary>
        /// Occurs when the button is toggled between on and off.
        /// </summary>
        public event EventHandler Toggled;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleButton"/> class.
        /// </summary>
        public ToggleButton()
        {
            // Each instance gets its own storyboard name, such as ToggleButton3. Interlocked keeps
            // the numbers distinct even when buttons are created on different threads.
            int id = Interlocked.Increment(ref InstanceCount);
            _onOffStoryboardName = "ToggleButton" + id.ToString(CultureInfo.InvariantCulture);

            this.ToggleOnBackgroundImageColor = Color.White;
            this.ToggleOffBackgroundImageColor = Color.White;

            this.HitTestVisible = true;
        }

        /// <summary>
        /// Gets or sets whether the button is toggled on.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return _isOn;
            }
            set
            {
                // Assigning the current value plays no sound, starts no animation and raises no
                // event, so repeated drag updates in the same direction do nothing.
                if (value == _isOn)
                {
                    return;
                }

                if (value)
                {
                    SoundEffectAsset toggledOnSound = ToggledOnSound;
                    if (toggledOnSound != null)
                    {
                        // Sounds are played through this.Scene, so setting IsOn while a sound is
                        // assigned needs the button to be in a scene.
                        this.Scene.Sound.Play(toggledOnSound, 1.0f, false);
                    }
                }
                else
                {
                    SoundEffectAsset toggledOffSound = ToggledOffSound;
                    if (toggledOffSound != null)
                    {
                        this.Scene.Sound.Play(toggledOffSound, 1.0f, false);
                    }
                }

                // ButtonOrigin.X runs from 0 (off, knob at the left) to 1 (on, knob at the right),
                // and Draw uses it to place the knob.
                Vector2 newOrigin;
                if (value)
                {
                    newOrigin = new Vector2(1.0f, 0.0f);
                }
                else
                {
                    newOrigin = new Vector2(0.0f, 0.0f);
                }

                // The animation starts from the current ButtonOrigin, so reversing mid-slide
                // continues from where the knob is. It runs for 100 ms with a cubic ease-out.
                StoryboardManager.Play(
                    _onOffStoryboardName,
                    (newValue, ignore) => { this.ButtonOrigin = newValue; },
                    null,
                    null,
                    TimeSpan.Zero,
                    null,
                    new VectorAnimations(this.ButtonOrigin, newOrigin, TimeSpan.FromMilliseconds(100.0), new CubicEase(EasingMode.EaseOut)));


                // The field is set before the event is raised so that Toggled handlers read the
                // new value. The event passes null as its args.
                _isOn = value;

                // Invoke the event.
                if (Toggled != null)
                {
                    Toggled(this, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the button background image.
        /// </summary>
        public Scale9TextureAsset BackgroundImage { get; set; }

        /// <summary>
        /// Gets or sets the background image color when the slide button toggles on.
        /// </summary>
        public Color ToggleOnBackgroundImageColor { get; set; }

        /// <summary>
        /// Gets or sets the background image color when the slide button toggles off.
        /// </summary>
        public Color ToggleOffBackgroundImageColor { get; set; }

        /// <summary>
        /// Gets or sets the image used to display the button's face.
        /// </summary>
        public Scale9TextureAsset ButtonImage { get; set; }

        /// <summary>
        /// Gets or sets the sound to be played when the button toggles on.
        /// </summary>
        public SoundEffectAsset ToggledOnSound { get; set; }

        /// <summary>
        /// Gets or sets the sound to be played when the button toggles off.
        /// </summary>
        public SoundEffectAsset ToggledOffSound { get; set; }

        private Vector2 ButtonOrigin { get; set; }

        /// <summary>
        /// Draws the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="gameTime">The game time information.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            Scale9TextureAsset backgroundImage = this.BackgroundImage;
            if (backgroundImage != null)
            {
                // The background color follows _isOn immediately, while the knob may still be
                // animating.
                Color backgroundColor = _isOn ? this.ToggleOnBackgroundImageColor : this.ToggleOffBackgroundImageColor;
                context.DrawTexture(backgroundImage, this.RenderBounds, backgroundColor);
            }

            Scale9TextureAsset buttonImage = this.ButtonImage;
            if (buttonImage != null)
            {
                // The knob is half the width minus 4, inset 2 pixels. For a width of 100, the knob
                // is 46 wide and its X runs from RenderBounds.X + 2 at origin 0 to RenderBounds.X
                // + 52 at origin 1.
                Size buttonSize = new Size(this.RenderBounds.Width / 2 - 4, this.RenderBounds.Height - 4);
                Vector2 buttonPosition = new Vector2(RenderBounds.X + 2 + ButtonOrigin.X * (RenderBounds.Width - buttonSize.Width - 4), 2);

                context.DrawTexture(
                    buttonImage, 
                    new Rectangle((int)buttonPosition.X, (int)buttonPosition.Y, buttonSize.Width, buttonSize.Height),
                    Color.White);
            }
        }

        /// <summary>
        /// Called when <see cref="Control.PointerPressedEvent" /> occurs.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="e" /> has been handled; otherwise, <c>false</c>.
        /// </returns>
        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            // Records where the press started, and moves and release are measured from that point.
            // _toggled resets so each press toggles either by drag or by release, not both.
            this.CapturePointer(e.PointerId);

            _capturePosition = e.ScreenPosition;
            _toggled = false;

            return true;
        }

        /// <summary>
        /// Called when <see cref="Control.PointerMovedEvent" /> occurs.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="e" /> has been handled; otherwise, <c>false</c>.
        /// </returns>
        public override bool HandlePointerMoved(PointerEventArgs e)
        {
            if (e.IsHovering)
            {
                return base.HandlePointerMoved(e);
            }

            float diff = e.ScreenPosition.X - _capturePosition.X;
            // A horizontal drag of more than 50 pixels sets the state by direction: right turns it
            // on, left turns it off.
            if (Math.Abs(diff) > 50.0f)
            {
                // Toggle slide button.
                IsOn = (diff > 0.0f);
                // Marks the press as already toggled by the drag, so the release does not toggle
                // again.
                _toggled = true;
            }

            return true;
        }

        /// <summary>
        /// Called when <see cref="Control.PointerReleasedEvent" /> occurs.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="e" /> has been handled; otherwise, <c>false</c>.
        /// </returns>
        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            this.ReleasePointer(e.PointerId);

            if (!_toggled)
            {
                // Applies only when no 50-pixel drag occurred. Ending more than 10 pixels right
                // turns it on, more than 10 left turns it off, and anything within 10 flips it. A
                // release 30 pixels right gives on, while one 5 pixels right flips.
                if (e.ScreenPosition.X > _capturePosition.X + 10)
                {
                    IsOn = true;
                }
                else if (e.ScreenPosition.X < _capturePosition.X - 10)
                {
                    IsOn = false;
                }
                else
                {
                    IsOn = !IsOn;
                }
            }

            return true;
        }
    }
}
