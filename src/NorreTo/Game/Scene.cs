using NorreTo.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;

namespace NorreTo.Game
{
    /// <summary>
    /// Base class for a screen. It owns its child controls, its draw context and rasterizer state,
    /// its modal control and blur animation, and the pointer captures of its controls.
    /// </summary>
    public abstract class Scene
    {
        /// <summary>
        /// Default blur tint is black at 75% opacity. SetModalControl(control, bool) restores it.
        /// </summary>
        private static readonly Color DefaultBlurTint = Color.Black * 0.75f;

        private GameBase _game;
        private ControlContainer _children;

        private RasterizerState _rasterizerState;
        private DrawContext _drawContext;

        private Control _modalControl;

        private bool _isLayoutInvalid;
        private SceneTransition _transition;

        private FloatAnimation _blurAnimation;
        private float _blurValue;

        /// <summary>
        /// When set, SceneCollection.Remove leaves the scene loaded, so navigating back to it skips
        /// Load.
        /// </summary>
        public bool IsCached;
        internal float Opacity;
        internal Vector2 Translation;
        internal bool IsLoaded;

        public bool IsModalBlurEnabled = true;

        protected Scene(GameBase game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            _game = game;
            _children = new ControlContainer(this);

            BackgroundColor = Color.Transparent;
            Opacity = 1;

            _isLayoutInvalid = false;

            _transition = new FadeSceneTransition();

            _blurAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));

            BlurTint = DefaultBlurTint;
        }

        protected internal GameBase Game
        {
            get { return _game; }
        }

        internal ControlContainer ChildControlContainer
        {
            get { return _children; }
        }

        /// <summary>
        /// Gets a <see cref="ContentManager"/> which can load content used by the scene
        /// </summary>
        internal ContentManager Content
        {
            get { return Game.Content; }
        }

        internal RasterizerState RasterizerState
        {
            get { return _rasterizerState; }
        }
        #region Coordinate Spaces

        /// <summary>
        /// Projects a point from the game coordinate space to the viewport coordinate space.
        /// </summary>
        /// <param name="point">Point in game coordinate space.</param>
        public Vector2 ProjectToViewport(Vector2 point)
        {
            return Vector2.Transform(point, ProjectToViewportMatrix);
        }

        internal Matrix ProjectToViewportMatrix
        {
            get
            {
                // Apply the scene translation after the ProjectToScreenMatrix
                Vector2 translation = Translation;
                // With XNA's row-vector convention the translation is applied first, in scene
                // units, and the game projection second.
                return Matrix.CreateTranslation(new Vector3(translation.X, translation.Y, 0)) *
                    Game.ProjectToViewportMatrix;
            }
        }

        /// <summary>
        /// Unprojects a point from the viewport coordinate space to the scene's coordinate space.
        /// </summary>
        /// <param name="screenPoint">Point in device coordinate space.</param>
        public Vector2 UnprojectFromViewport(Vector2 screenPoint)
        {
            // Only the game's inverse projection is used, so the scene's Translation is not
            // removed from the result.
            return Vector2.Transform(screenPoint, UnprojectFromScreenMatrix);
        }

        internal Matrix UnprojectFromScreenMatrix
        {
            get { return Game.UnprojectFromScreenMatrix; }
        }

        internal Vector2 UnprojectFromScreen(Vector2 screenPoint)
        {
            return Vector2.Transform(screenPoint, UnprojectFromScreenMatrix);
        }


        #endregion Coordinate Spaces

        internal void SetRenderTarget(RenderTarget2D renderTarget)
        {
            Game.SetRenderTarget(renderTarget);
        }

        internal void RestoreRenderTarget()
        {
            Game.RestoreRenderTarget();
        }
        #region Properties

        private struct PointerCapture : IEquatable<PointerCapture>
        {
            /// <summary>
            /// Lookups that find no entry fall back to this value, so they return a null control.
            /// </summary>
            public static readonly PointerCapture None = new PointerCapture(-1, null);

            public int PointerId;
            public Control Control;

            public PointerCapture(int pointerId, Control control)
            {
                PointerId = pointerId;
                Control = control;
            }

            public bool Equals(PointerCapture other)
            {
                return (PointerId == other.PointerId) && (Control == other.Control);
            }
        }

        /// <summary>
        /// Gets or sets the background color of this scene.
        /// </summary>
        public Color BackgroundColor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the scene's size.
        /// </summary>
        public Size Size
        {
            get { return Game.SceneSize; }
        }

        public int Width
        {
            get { return Size.Width; }
        }

        public int Height
        {
            get { return Size.Height; }
        }

        /// <summary>
        /// Gets the render bounds of this scene.
        /// </summary>
        public Rectangle RenderBounds
        {
            get { return new Rectangle(0, 0, Size.Width, Size.Height); }
        }

        /// <summary>
        /// Gets the window bounds of this scene.
        /// </summary>
        public Rectangle WindowBounds
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the safe area bounds of this scene.
        /// </summary>
        public Rectangle SafeAreaBounds
        {
            get;
            private set;
        }
        /// <summary>
        /// Modal control
        /// </summary>
        public Control ModalControl
        {
            get
            {
                return _modalControl;
            }
            set
            {
                // Setting null while the blur is still animating is processed even if no control
                // was ever assigned, so a pending fade-in is cancelled.
                if (value != _modalControl || (value == null && _blurAnimation.IsRunning))
                {
                    if (value == null)
                    {
                        _blurAnimation.Stop();
                        _blurValue = 0;
                        _modalControl = null;
                    }
                    else
                    {
                        if (IsModalBlurEnabled)
                        {
                            _blurAnimation.Stop();
                            _blurAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                            // The fade-in starts from the current blur value, so an interrupted
                            // fade continues smoothly. The control is only assigned when the 300
                            // ms animation completes; until then pointer events take the normal
                            // path.
                            _blurAnimation.Start(_blurValue, 1.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(300),
                                null, 
                                () => {
                                    _modalControl = value;
                                });
                        }
                        else
                        {
                            _blurAnimation.Stop();
                            _blurValue = 0; 
                            _modalControl = value;
                        }
                    }

                    // Called immediately with the requested value, even when the assignment waits
                    // for the blur animation.
                    OnModalControlChanged(value);
                }
            }
        }

        /// <summary>
        /// Sets the modal control
        /// </summary>
        public void SetModalControl(Control control, bool isBlurEnabled = true)
        {
            IsModalBlurEnabled = isBlurEnabled;
            BlurTint = DefaultBlurTint;
            ModalControl = control;
        }

        /// <summary>
        /// Sets the modal control
        /// </summary>
        public void SetModalControl(Control control, bool isBlurEnabled, Color blurTint, bool animateBlur = true)
        {
            // When animateBlur is false the setter takes the immediate path, which zeroes the
            // blur. The flag is then restored and the blur is set fully on without animating.
            IsModalBlurEnabled = isBlurEnabled && animateBlur;
            BlurTint = blurTint;
            ModalControl = control;
            if (!animateBlur)
            {
                IsModalBlurEnabled = isBlurEnabled;
                _blurValue = 1.0f;
            }
        }

        protected virtual void OnModalControlChanged(Control control)
        {
        }

        internal bool IsBlurEnabled
        {
            get
            {
                // Also true while the blur is still animating in.
                return _blurValue != 0;
            }
        }

        internal float BlurValue
        {
            get
            {
                return _blurValue;
            }
        }

        internal Color BlurTint
        {
            get;
            set;
        }
        #endregion Properties

        #region Lifetime

        /// <summary>
        /// Resources should be created and loaded here
        /// </summary>
        public virtual void Load()
        {
            // Scissor testing is enabled so clip rectangles take effect. The state is recreated if
            // Unload disposed it.
            if (_rasterizerState == null || _rasterizerState.IsDisposed)
            {
                _rasterizerState = new RasterizerState() { ScissorTestEnable = true };
            }

            // Created once per load. It takes RasterizerState, so the rasterizer must be created
            // first.
            if (_drawContext == null)
            {
                _drawContext = new DrawContext(Game.GraphicsDevice);
                _drawContext.BlendState = BlendState.AlphaBlend;
                _drawContext.RasterizerState = RasterizerState;

                _drawContext.LoadContent();
            }

            // Window and safe-area bounds depend on the game's current projection, so they are
            // refreshed on every load.
            UpdateWindowBounds();

            IsLoaded = true;
        }

        /// <summary>
        /// Resources should be freed here
        /// </summary>
        public virtual void Unload()
        {
            // Cleared directly: OnModalControlChanged is not raised and the blur value is left as
            // it was.
            _modalControl = null;

            DrawContext drawContext = _drawContext;
            if (drawContext != null)
            {
                drawContext.UnloadContent();
                _drawContext = null;
            }

            RasterizerState rasterizerState = _rasterizerState;
            if (rasterizerState != null)
            {
                rasterizerState.Dispose();
                _rasterizerState = null;
            }

            IsLoaded = false;
        }

        /// <summary>
        /// Perform layout
        /// </summary>
        public virtual void Measure()
        {
            _isLayoutInvalid = false;
        }

        public virtual void Arrange()
        {
        }

        public virtual void InvalidateLayout()
        {
            _isLayoutInvalid = true;
        }

        /// <summary>
        /// The flag is cleared first, so an InvalidateLayout raised during this pass schedules
        /// another pass on the next update. The scene measures and arranges before its children.
        /// </summary>
        internal void UpdateLayout()
        {
            _isLayoutInvalid = false;

            Measure();
            _children.Measure();
            Arrange();
            _children.Arrange();
        }

        internal void UpdateWindowBounds()
        {
            // Converts the viewport into scene units. The origin is floored and the size ceiled so
            // partial pixels are covered. Example: a left edge of -12.5 becomes -13, and a width
            // of 100.2 becomes 101.
            Vector2 topLeft = UnprojectFromViewport(Vector2.Zero);
            Vector2 bottomRight = UnprojectFromViewport(new Vector2(Game.WindowBounds.Right,
                Game.WindowBounds.Bottom));

            Rectangle windowBounds = new Rectangle(
                (int)Math.Floor(topLeft.X),
                (int)Math.Floor(topLeft.Y),
                (int)Math.Ceiling(bottomRight.X - topLeft.X),
                (int)Math.Ceiling(bottomRight.Y - topLeft.Y));
            WindowBounds = windowBounds;

            // Same conversion for the window inset by the game's margins, which are given in
            // viewport units.
            topLeft = UnprojectFromViewport(new Vector2(Game.Margin.Left, Game.Margin.Top));
            bottomRight = UnprojectFromViewport(new Vector2(Game.WindowBounds.Right - Game.Margin.Right,
                Game.WindowBounds.Bottom - Game.Margin.Bottom));

            Rectangle safeBounds = new Rectangle(
                (int)Math.Floor(topLeft.X),
                (int)Math.Floor(topLeft.Y),
                (int)Math.Ceiling(bottomRight.X - topLeft.X),
                (int)Math.Ceiling(bottomRight.Y - topLeft.Y));
            SafeAreaBounds = safeBounds;
        }

        internal void OnWindowSizeChangedInternal()
        {
            UpdateWindowBounds();
            OnWindowSizeChanged(WindowBounds);

            // With vertical stretch, no relayout is requested after a resize.
            if (Game.SceneStretch != Stretch.Vertical)
                InvalidateLayout();
        }

        protected virtual void OnWindowSizeChanged(Rectangle windowBounds)
        {
        }

        /// <summary>
        /// Adds a control to the scene.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to be added.</param>
        public void AddChild(Control control)
        {
            _children.Append(control);
        }

        internal void UpdateInternal(GameTime gameTime)
        {
            // The blur keeps animating even when the scene is unloaded or hidden.
            if (_blurAnimation.IsRunning)
            {
                _blurAnimation.Update(gameTime);
                _blurValue = _blurAnimation.Value;
            }

            if (IsLoaded)
            {
                // Scene and children update only while visible, but a pending layout still runs
                // when hidden.
                if (Visible)
                {
                    Update(gameTime);
                    _children.Update(gameTime);
                }
                if (_isLayoutInvalid)
                    UpdateLayout();
            }
        }

        internal void DrawInternal(GameTime gameTime)
        {
            // If there is no draw context (the scene is not loaded), the scene's own background
            // and foreground are skipped, but the children are still drawn.
            var drawContext = _drawContext;
            if (drawContext != null)
            {
                drawContext.BeginDraw(ProjectToViewportMatrix, Opacity);
                Draw(drawContext, gameTime);
                drawContext.EndDraw();
            }

            // Draw the children
            _children.DrawScene(gameTime);

            // Draw the foreground last so it will be drawn above all children.
            if (drawContext != null)
            {
                // A separate batch is opened after the children so the foreground covers them.
                drawContext.BeginDraw(ProjectToViewportMatrix, Opacity);
                DrawForeground(drawContext, gameTime);
                drawContext.EndDraw();
            }
        }

        /// <summary>
        /// Updates the scene.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Draws the scene.
        /// </summary>
        public virtual void Draw(DrawContext context, GameTime gameTime)
        {
            // A fully transparent background costs no draw call.
            if (BackgroundColor.A != 0)
            {
                context.DrawRectangle(RenderBounds, BackgroundColor);
            }
        }

        /// <summary>
        /// Draws the foreground of the scene.
        /// </summary>
        public virtual void DrawForeground(DrawContext context, GameTime gameTime)
        {
        }

        public bool Enabled
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }
        #endregion Lifetime

        #region Input

        /// <summary>
        /// Gets whether or not this scene has input focus. This is false when a new scene
        /// has navigated in on top of this scene.
        /// </summary>
        public bool HasFocus
        {
            get;
            private set;
        }
        #endregion Input
        internal SceneTransition Transition
        {
            get { return _transition; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                _transition = value;
            }
        }

        /// <summary>
        /// Gets the resource manager to load pre-extracted assets from the mgcb
        /// </summary>
        public AssetManager Assets
        {
            get { return _game.Assets; }
        }

        /// <summary>
        /// Gets the game's <see cref="NavigationService"/> for managing scene navigation.
        /// </summary>
        public NavigationService Navigation
        {
            get { return _game.Navigation; }
        }

        public SoundService Sound
        {
            get { return _game.Sound; }
        }

        protected virtual void OnBackPressed()
        {
            // navigate back
            Navigation.NavigateBack();
        }
        #region Input

        internal void DispatchPointerEvent(PointerEventArgs e)
        {
            // Priority: a control that captured this pointer, then the modal control, then
            // preview, then children, then the scene itself.
            Control pointerCapture = GetPointerCapture(e.PointerId);
            if (pointerCapture != null)
            {
                e.IsPointerCaptured = true;
                pointerCapture.HandlePointerEvent(e);
            }
            else if (_modalControl != null)
            {
                // The modal control receives every uncaptured event. Preview, children and scene
                // handlers are bypassed.
                _modalControl.HandlePointerEvent(e);
            }
            else
            {
                // preview the event
                bool handled = PreviewPointerEvent(e);

                if (!handled)
                    handled = _children.HandlePointerEvent(e);

                if (!handled)
                    HandlePointerEvent(e);
            }
        }

        protected virtual bool PreviewPointerEvent(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// HandlePointerEvent is called when a PointerEventArg is sent to this scene.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> that triggered the event.</param>
        protected virtual bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = false;

            if (e.State == PointerEventState.Began)
            {
                handled = HandlePointerPressed(e);
            }
            else if (e.State == PointerEventState.Moved)
            {
                handled = HandlePointerMoved(e);
            }
            else if (e.State == PointerEventState.Ended)
            {
                handled = HandlePointerReleased(e);
            }

            return handled;
        }

        /// <summary>
        /// Called when a pointer pressed event is dispatched to this scene.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> with the pressed event data.</param>
        /// <returns>Should return true if the event was handled, otherwise false.</returns>
        protected virtual bool HandlePointerPressed(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Called when a pointer moved event is dispatched to this scene.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> with the moved event data.</param>
        /// <returns>Should return true if the event was handled, otherwise false.</returns>
        protected virtual bool HandlePointerMoved(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Called when an pointer released event is dispatched to this scene.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> with the released event data.</param>
        /// <returns>Should return true if the event was handled, otherwise false.</returns>
        protected virtual bool HandlePointerReleased(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// At most ten captures are kept, evicted oldest first.
        /// </summary>
        private List<PointerCapture> _pointerCaptures = new List<PointerCapture>(10);

        /// <summary>
        /// Keeps at most one capture per pointer id. Repeating the same control and id does
        /// nothing. A different holder is told it lost the capture before being replaced. control
        /// must not be null, because it is called after being stored.
        /// </summary>
        internal void CapturePointer(Control control, int pointerId)
        {
            int captureIndex = -1;
            for (int i = 0; i < _pointerCaptures.Count; ++i)
            {
                if (_pointerCaptures[i].PointerId == pointerId)
                {
                    captureIndex = i;
                    break;
                }
            }

            if (captureIndex >= 0)
            {
                PointerCapture capture = _pointerCaptures[captureIndex];
                if (capture.PointerId == pointerId && capture.Control == control)
                {
                    return;
                }
                else
                {
                    if (capture.Control != null)
                    {
                        Trace.Write(783351247u, "CaptureLost (Control: {0} PointerId: {1})",
                            control, pointerId);
                        capture.Control.HandlePointerCaptureLost(capture.PointerId);
                    }

                    _pointerCaptures.RemoveAt(captureIndex);
                }
            }

            // New entries are appended, so index 0 is the oldest capture and is the one evicted.
            if (_pointerCaptures.Count >= 10)
            {
                PointerCapture capture = _pointerCaptures[0];

                if (capture.Control != null)
                {
                    Trace.Write(1421329351u, "CaptureLost (Control: {0} PointerId: {1})",
                        control, pointerId);
                    capture.Control.HandlePointerCaptureLost(capture.PointerId);
                }

                _pointerCaptures.RemoveAt(0);
            }

            _pointerCaptures.Add(new PointerCapture(pointerId, control));
            control.HandlePointerCaptured();
        }

        /// <summary>
        /// Removes the capture for pointerId whichever control holds it, with no capture-lost
        /// callback. Returns false when none exists.
        /// </summary>
        internal bool ReleasePointer(Control control, int pointerId)
        {
            int captureIndex = -1;
            for (int i = 0; i < _pointerCaptures.Count; ++i)
            {
                if (_pointerCaptures[i].PointerId == pointerId)
                {
                    captureIndex = i;
                    break;
                }
            }
            if (captureIndex >= 0)
                _pointerCaptures.RemoveAt(captureIndex);

            return captureIndex >= 0;
        }

        private Control GetPointerCapture(int pointerId)
        {
            PointerCapture capture = PointerCapture.None;
            foreach (var pointerCapture in _pointerCaptures)
            {
                if (pointerCapture.PointerId == pointerId)
                {
                    capture = pointerCapture;
                    break;
                }
            }
            return capture.Control;
        }
        #endregion Input

        /// <summary>
        /// Called on when this scene is being navigated to, prior to it being currently visible.
        /// </summary>
        public virtual void OnNavigatingTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called when this scene is about to lose focus when a navigation is triggered (e.g. a
        /// new scene is about to become visible / have focus.
        /// </summary>
        /// <returns>Returns true if the navigation should proceed, or false to cancel navigation.</returns>
        public virtual bool OnNavigatingFrom(NavigationEventArgs e)
        {
            return true;
        }

        internal void OnNavigatedToInternal(NavigationEventArgs e)
        {
            Trace.Write(1404201511u);
            HasFocus = true;
            // Children are invalidated each time the scene gains focus.
            _children.Invalidate();

            // Disable the touch panel gestures by default.
            TouchPanel.EnabledGestures = GestureType.None;
            TouchPanel.EnableMouseGestures = false;
            TouchPanel.EnableMouseTouchPoint = false;

            // Runs after the touch reset, so overrides can re-enable the gestures they need.
            OnNavigatedTo(e);
            Trace.Write(115024994u);
        }

        /// <summary>
        /// Called when this scene has been navigated to and is visible.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void OnNavigatedFromInternal(NavigationEventArgs e)
        {
            Trace.Write(2703225281u);
            HasFocus = false;

            OnNavigatedFrom(e);
            Trace.Write(2034566173u);
        }

        /// <summary>
        /// Called when this scene is no longer visible and no longer has focus. 
        /// </summary>
        public virtual void OnNavigatedFrom(NavigationEventArgs e)
        {}

        /// <summary>
        /// Called when the scene is made visible after the scene was hidden or the window is reactivated.
        /// </summary>
        public virtual void OnResume()
        {
        }
    }
}
