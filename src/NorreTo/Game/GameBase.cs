/*
 * Runs a MonoGame loop that fits a fixed virtual design size into the window, drives a collection
 * of scenes, and feeds them touch, mouse and back-button input as pointer events. Window resize
 * and orientation handlers only set dirty flags. The next Update consumes them, raises the
 * orientation and size events, recomputes the scale and the projection matrices in
 * UpdateWorldTransforms, and tells every scene that the window changed. Each Update also runs at
 * most one queued update action and drains continuations posted to the game synchronization
 * context. It then advances a tick counter, which storyboards use and which lets the input helpers
 * read device state once per tick, and updates scenes before the shared services. Draw clears to
 * the letterbox color, paints an optional letterbox image, draws visible scenes and overlays touch
 * points, while nested render targets go through a push/pop stack.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace NorreTo.Game
{
    /// <summary>
    /// Subclasses set VirtualSize and override the OnInitialize, OnStart, OnPause, OnResume,
    /// OnSizeChanged and OnOrientationChanged hooks, which this base loop calls at the points shown
    /// below.
    /// </summary>
    public abstract class GameBase : Microsoft.Xna.Framework.Game
    {
        #region Private Members

        private GraphicsDeviceManager _graphics;
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Design resolution the scenes are laid out in; its aspect ratio decides how the scene is
        /// fitted into the window and where letterbox bars appear.
        /// </summary>
        private Size _virtualSize;
        private Thickness _margin;
        /// <summary>
        /// Uniform factor from virtual units to window pixels, the same on both axes; it is also
        /// passed to the touch point overlay so its markers match the scene scale.
        /// </summary>
        private Vector2 _scale;
        private TextureAsset _letterboxImage;
        private Vector2 _letterboxImagePosition;
        private Vector2 _letterboxImageOrigin;
        private float _letterboxImageScale;
        /// <summary>
        /// Incremented once per Update before the scene loop; the input helpers compare against it
        /// so that device state is read once per tick even though they run once per enabled scene.
        /// </summary>
        private ulong _currentTick;
        private SceneCollection _scenes;
        private bool _isInitialized;
        /// <summary>
        /// When false, every scene's UpdateLayout runs in the next scene loop, after which the flag
        /// returns to true.
        /// </summary>
        private bool _isLayoutValid;
        /// <summary>
        /// Set by window resizes, VirtualSize, Margin and InvalidateSize, and cleared at the start
        /// of the size block in Update.
        /// </summary>
        public bool _sizeChanged;
        /// <summary>
        /// Starts true so that the first Update notifies the scenes already present; it is set
        /// again after each size pass and cleared only after every scene has seen it.
        /// </summary>
        public bool _windowSizeChanged;
        public bool _orientationChanged;
        /// <summary>
        /// Last orientation taken from the client aspect ratio: portrait only when taller than
        /// wide.
        /// </summary>
        private Orientation _orientation;
        /// <summary>
        /// Filled by RunUpdateActionAsync under _syncObject from any thread, and drained one action
        /// per Update.
        /// </summary>
        private Queue<UpdateAction> _updateActionQueue;
        private Stack<RenderTarget2D> _renderTargetStack;
        private TouchPoints _touchPoints;
        private GameSynchronizationContext _synchronizationContext;
        /// <summary>
        /// Button and position state from the previous mouse reading, compared against the new
        /// reading to detect presses, releases and moves.
        /// </summary>
        private bool _mouseLeftButtonDown;
        private bool _mouseRightButtonDown;
        private Vector2 _mousePosition;
        /// <summary>
        /// True from the first tick with a horizontal wheel change until the first tick without
        /// one, which then emits one extra Moved event.
        /// </summary>
        private bool _isHorizontalScrollWheelGestureInProgress;

        #endregion

        #region Public Members

        public event EventHandler OrientationChanged;
        public event EventHandler<SizeChangingEventArgs> SizeChanging;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;
        /// <summary>
        /// When not Size.Empty, UpdateWorldTransforms keeps the fitted scene clear of this inset at
        /// the window edges whenever the scene plus an inset on each side would not fit.
        /// </summary>
        public Size CornerInsetsSize;

        /// <summary>
        /// Shared instance passed to every OrientationChanged handler, so raising the event
        /// allocates nothing.
        /// </summary>
        internal static readonly EventArgs EmptyEventArgs = new EventArgs();

        #endregion

        public GameBase()
        {
            _graphics = new GraphicsDeviceManager(this);
            // HiDef is requested only when the default adapter reports support for it; otherwise
            // the manager keeps its default profile.
            if (GraphicsAdapter.DefaultAdapter.IsProfileSupported(GraphicsProfile.HiDef))
            {
                _graphics.GraphicsProfile = GraphicsProfile.HiDef;
            }

            // The handler makes the back buffer keep its contents, so switching render targets
            // through SetRenderTarget and RestoreRenderTarget does not discard what was already
            // drawn.
            _graphics.PreparingDeviceSettings += Graphics_PreparingDeviceSettings;
            _graphics.SupportedOrientations = DisplayOrientation.Portrait | DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight | DisplayOrientation.PortraitDown;
            // IsFullScreen is virtual and read here in the base constructor, so an override runs
            // before the derived constructor body and must not rely on fields that body sets.
            _graphics.IsFullScreen = IsFullScreen;

            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += Window_ClientSizeChanged;
            Window.OrientationChanged += Window_OrientationChanged;
            Content.RootDirectory = "Content";

            _scenes = new SceneCollection();
            SceneStretch = Stretch.None;
            _isLayoutValid = true;
            _updateActionQueue = new Queue<UpdateAction>();
            _renderTargetStack = new Stack<RenderTarget2D>();
            _touchPoints = new TouchPoints();
            _windowSizeChanged = true;

            if (_synchronizationContext == null)
            {
                // Created once per game; Initialize, OnActivated and Update install it as the
                // current context of the calling thread.
                _synchronizationContext = new GameSynchronizationContext();
            }
        }

        public TouchPoints TouchPoints
        {
            get
            {
                return _touchPoints;
            }
        }

        /// <summary>
        /// Maps between game and XNA flags; setting Landscape enables both LandscapeLeft and
        /// LandscapeRight, and Portrait enables both Portrait and PortraitDown.
        /// </summary>
        public Orientation SupportedOrientations
        {
            get { return GameSupportedOrientationFromXnaOrientation(_graphics.SupportedOrientations); }
            set { _graphics.SupportedOrientations = XnaSupportedOrientationFromGameOrientation(value); }
        }

        /// <summary>
        /// None keeps the scene at VirtualSize; Vertical lets the scene grow taller to fill the
        /// available window height (see UpdateWorldTransforms).
        /// </summary>
        public Stretch SceneStretch
        {
            get;
            set;
        }

        protected virtual bool IsFullScreen
        {
            get { return true; }
        }

        private void Graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        private void Window_OrientationChanged(object sender, EventArgs e)
        {
            _orientationChanged = true;
        }

        /// <summary>
        /// Only flags are set here. The new orientation is stored and announced in the next Update,
        /// and a square window counts as landscape.
        /// </summary>
        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            Orientation newOrientation;
            var clientSize = (Point)Window.ClientBounds.Size;
            if (clientSize.Y > clientSize.X)
                newOrientation = Orientation.Portrait;
            else
                newOrientation = Orientation.Landscape;

            if (newOrientation != _orientation)
            {
                _orientationChanged = true;
            }

            _sizeChanged = true;
        }

        // Design Points

        public SceneCollection Scenes
        {
            get { return _scenes; }
        }

        /// <summary>
        /// UpdateWorldTransforms divides by this width and height. OnInitialize runs before the
        /// first transform pass, so a value set there is used from the start.
        /// </summary>
        public Size VirtualSize
        {
            get { return _virtualSize; }
            protected set
            {
                _virtualSize = value;
                _sizeChanged = true;
            }
        }

        /// <summary>
        /// Logical size that scenes lay out in: VirtualSize, or a taller size under vertical
        /// stretch.
        /// </summary>
        internal Size SceneSize
        {
            get;
            set;
        }

        /// <summary>
        /// Client area placed at the origin, ignoring Margin.
        /// </summary>
        public Rectangle WindowBounds
        {
            get { return new Rectangle(0, 0, Window.ClientBounds.Width, Window.ClientBounds.Height); }
        }

        public Thickness Margin
        {
            get { return _margin; }
            // Only a real change marks the size dirty, so assigning the same margin each frame
            // causes no relayout.
            set
            {
                if (value != _margin)
                {
                    _margin = value;
                    _sizeChanged = true;
                }
            }
        }

        /// <summary>
        /// ProjectToViewportMatrix scales scene coordinates and translates them to the scene's
        /// top-left in pixels. ProjectViewportToScreenMatrix is the identity.
        /// UnprojectFromScreenMatrix is the inverse of their product and maps window pixels back to
        /// scene coordinates.
        /// </summary>
        internal Matrix ProjectToViewportMatrix { get; private set; }
        internal Matrix ProjectViewportToScreenMatrix { get; private set; }
        internal Matrix UnprojectFromScreenMatrix { get; private set; }

        public Color LetterboxColor
        {
            get;
            set;
        }

        public TextureAsset LetterboxImage
        {
            get { return _letterboxImage; }
            // Assigning an image recomputes its placement at once, while assigning null only stops
            // Draw from painting it.
            set
            {
                _letterboxImage = value;
                if (value != null)
                {
                    UpdateLetterboxImage();
                }
            }
        }

        public Orientation Orientation
        {
            get { return _orientation; }
        }

        public AssetManager Assets
        {
            get;
            private set;
        }

        public NavigationService Navigation
        {
            get;
            private set;
        }

        public SoundService Sound
        {
            get { return SoundService.Instance; }
        }

        #region Overrides

        /// <summary>
        /// The context is installed before anything else so that awaits inside OnInitialize and
        /// OnStart resume on the game thread from Update. The guard makes later calls only
        /// reinstall the context.
        /// </summary>
        protected override void Initialize()
        {
            Diagnostics.Trace.Write(4245467546, nameof(Initialize));
            System.Threading.SynchronizationContext.SetSynchronizationContext(_synchronizationContext);

            if (!_isInitialized)
            {
                // Assets is created before base.Initialize, which in MonoGame calls LoadContent,
                // so LoadContent overrides can already use it.
                Assets = AssetManager.InternalCreate(this);
                base.Initialize();

                // Truncated to whole milliseconds; for example the default 1/60 s target gives 16.
                StoryboardManager.ExpectedFrameTimeInMilliseconds = (int)TargetElapsedTime.TotalMilliseconds;
                _orientation = GetWindowOrientation();
                Navigation = new NavigationService(this);
                OnInitialize();

                // Transforms are computed after OnInitialize so that the VirtualSize and Margin
                // set there apply. _isInitialized is set before OnStart runs.
                UpdateWorldTransforms();
                _isInitialized = true;
                OnStart();
            }
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            Diagnostics.Trace.Write(3606557246, nameof(OnActivated));
            if (System.Threading.SynchronizationContext.Current != _synchronizationContext)
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            }

            base.OnActivated(sender, args);
            // Activation can arrive before Initialize, so OnResume is called only once the game is
            // initialized.
            if (_isInitialized)
            {
                OnResume();
            }
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            Diagnostics.Trace.Write(1243832123, nameof(OnDeactivated));
            base.OnDeactivated(sender, args);

            // Unlike OnResume, OnPause is called whether or not Initialize has run.
            OnPause();
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
            // Navigation is null until Initialize, hence the null check. Overrides that skip base
            // leave navigation unresumed.
            Navigation?.Resume();
        }

        protected override void LoadContent()
        {
            Diagnostics.Trace.Write(3890689998, nameof(LoadContent));
            base.LoadContent();

            _spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load Services Managed Draw Resources
            DrawResources.Shared.LoadContent(GraphicsDevice);
        }

        /// <summary>
        /// The SpriteBatch and shared draw resources are released before base unloading, and the
        /// field is nulled so a repeated unload does nothing to it.
        /// </summary>
        protected override void UnloadContent()
        {
            Diagnostics.Trace.Write(2205190262, nameof(UnloadContent));
            if (_spriteBatch != null)
            {
                _spriteBatch.Dispose();
                _spriteBatch = null;
            }

            DrawResources.Shared.UnloadContent();

            base.UnloadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            ProcessBackButtonInput();
            // The context is reinstalled before base.Update so that awaits in game components post
            // their continuations here.
            if (System.Threading.SynchronizationContext.Current != _synchronizationContext)
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            }

            base.Update(gameTime);

            // The queued action runs before the drain. A game-thread caller awaiting
            // RunUpdateActionAsync therefore resumes within this same Update.
            RunOneUpdateAction();
            _synchronizationContext.ExecutePendingContinuations();

            if (_sizeChanged || _orientationChanged)
            {
                // The flags are cleared before the events are raised, so handlers that change
                // Margin or VirtualSize trigger another pass in the next Update.
                _sizeChanged = false;
                _orientationChanged = false;

                // A resize that keeps the same side longer does not raise OrientationChanged.
                var newOrientation = GetWindowOrientation();
                if (newOrientation != _orientation)
                {
                    _orientation = newOrientation;
                    OnOrientationChanged(newOrientation);
                    OrientationChanged?.Invoke(this, EmptyEventArgs);
                }

                var bounds = new Rectangle(Point.Zero, Window.ClientBounds.Size);
                // SizeChanging handlers still see the old Scale and matrices. OnSizeChanged then
                // recomputes them, and SizeChanged handlers see the new values.
                SizeChanging?.Invoke(this, new SizeChangingEventArgs(bounds));
                OnSizeChanged(bounds);
                SizeChanged?.Invoke(this, new SizeChangedEventArgs(bounds));
                _windowSizeChanged = true;
            }

            // The tick is incremented before the scene loop, so the first enabled scene triggers a
            // fresh read of touch and mouse state and the later scenes reuse it.
            _currentTick++;
            StoryboardManager.Update(_currentTick);

            // Every enabled scene receives the same pointer events in collection order, after its
            // window-size notification and any pending layout.
            foreach (Scene scene in _scenes)
            {
                if (_windowSizeChanged)
                {
                    scene.OnWindowSizeChangedInternal();
                }

                if (!_isLayoutValid)
                {
                    scene.UpdateLayout();
                }

                if (scene.Enabled)
                {
                    ProcessTouchInput(scene);
                    ProcessMouseInput(scene);
                }

                scene.UpdateInternal(gameTime);
            }

            Assets.Update(gameTime);
            MusicService.Instance.Update(gameTime);
            SceneTransitionService.Instance.Update(gameTime);

            // Both flags are cleared only after the loop, so every scene in the collection saw
            // them in this Update.
            if (_windowSizeChanged)
            {
                _windowSizeChanged = false;
            }

            if (!_isLayoutValid)
            {
                _isLayoutValid = true;
            }

            // The touch point overlay is updated last, after scenes have consumed this tick's
            // touches.
            _touchPoints.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Clearing to the letterbox color fills every pixel the scenes do not cover.
            GraphicsDevice.Clear(LetterboxColor);

            if (LetterboxImage != null && LetterboxImage.Texture2D != null)
            {
                _spriteBatch.Begin();
                // Drawn with default SpriteBatch state under the scenes, using the position and
                // scale from UpdateLetterboxImage.
                _spriteBatch.Draw(LetterboxImage.Texture2D, _letterboxImagePosition, null, Color.White, 0f, _letterboxImageOrigin, _letterboxImageScale, SpriteEffects.None, 0f);
                _spriteBatch.End();
            }

            // Scenes draw in collection order, so later scenes paint over earlier ones; the touch
            // overlay is drawn on top of them all.
            foreach (Scene scene in _scenes)
            {
                if (scene.Visible)
                {
                    scene.DrawInternal(gameTime);
                }
            }

            if (_touchPoints.Enabled && _touchPoints.Count > 0)
            {
                _spriteBatch.Begin();
                _touchPoints.Draw(_spriteBatch, _scale);
                _spriteBatch.End();
            }
        }

        public void Restart()
        {
            Scenes.Clear();
            Navigation.Restart();
            // The size invalidation is queued as an update action. RunOneUpdateAction runs it
            // before the size block of the next Update, so that same Update recomputes transforms
            // and notifies the new scenes.
            RunUpdateActionAsync(InvalidateSize);
        }

        private readonly object _syncObject = new object();
        /// <summary>
        /// int.MaxValue marks "no reading yet", so the first vertical wheel reading gives a zero
        /// delta instead of a jump from zero.
        /// </summary>
        private int _mouseScrollWheelPosition = int.MaxValue;
        private int _mouseHorizontalScrollWheelPosition = int.MaxValue;
        /// <summary>
        /// ulong.MaxValue never equals a tick value reached by counting up from zero, so the first
        /// call always reads fresh state.
        /// </summary>
        private ulong _mouseInputTick = ulong.MaxValue;
        /// <summary>
        /// Rebuilds the current tick's mouse event for each later scene; it is null when the tick
        /// produced no mouse event.
        /// </summary>
        private Func<PointerEventArgs> _mousePointerEventFactory;
        private ulong _touchInputTick = ulong.MaxValue;
        /// <summary>
        /// Touch state read once per tick and reused for every enabled scene.
        /// </summary>
        private TouchCollection _touchInputState;

        #region Update Helper Methods

        private void InvalidateLayout()
        {
            _isLayoutValid = false;
        }

        private void InvalidateSize()
        {
            _sizeChanged = true;
        }

        #endregion

        /// <summary>
        /// Overrides should call base, or Scale, the matrices and the letterbox image placement
        /// keep their old values.
        /// </summary>
        protected virtual void OnSizeChanged(Rectangle bounds)
        {
            UpdateWorldTransforms();
            UpdateLetterboxImage();
        }

        protected virtual void OnOrientationChanged(Orientation orientation)
        {
            // The scene loop comes after this call in the same Update, so every scene is laid out
            // again in that pass.
            InvalidateLayout();            
        }

        /// <summary>
        /// Resizes the back buffer and viewport to the client area, fits the virtual aspect ratio
        /// into the margin-reduced bounds, adjusts for corner insets and vertical stretch, centres
        /// the scene and builds the matrices. A change in scene size invalidates layout.
        /// </summary>
        private void UpdateWorldTransforms()
        {
            Rectangle clientBounds = Window.ClientBounds;
            Diagnostics.Trace.Write(1209733519, FormattableString.Invariant($"GameOrientation: {Orientation} WindowOrientation:{Window.CurrentOrientation} ClientSize:{clientBounds.Width}x{clientBounds.Height}"));
            #region resize backbuffer
            var newVirtualRect = new Rectangle(0, 0, clientBounds.Width, clientBounds.Height);
            var backBufferSize = Window.ClientBounds;
            if (_graphics != null)
            {
                // ApplyChanges runs only when the preferred size differs, so repeated passes at
                // the same size do not reset the device.
                if (_graphics.PreferredBackBufferWidth != backBufferSize.Width ||
                    _graphics.PreferredBackBufferHeight != backBufferSize.Height)
                {
                    _graphics.PreferredBackBufferWidth = backBufferSize.Width;
                    _graphics.PreferredBackBufferHeight = backBufferSize.Height;
                    _graphics.ApplyChanges();
                }
            }
            GraphicsDevice.Viewport = new Viewport(newVirtualRect);
            GraphicsDevice.ScissorRectangle = newVirtualRect;
            #endregion
            var windowBounds = new Rectangle(0, 0, clientBounds.Width, clientBounds.Height);

            windowBounds.X += (int)Margin.Left;
            windowBounds.Y += (int)Margin.Top;
            windowBounds.Width -= (int)(Margin.Left + Margin.Right);
            windowBounds.Height -= (int)(Margin.Top + Margin.Bottom);
            // Clamping keeps negative margins from moving the origin before zero, and gives
            // oversized margins a zero size instead of a negative one.
            if (windowBounds.X < 0)
                windowBounds.X = 0;
            if (windowBounds.Y < 0)
                windowBounds.Y = 0;
            if (windowBounds.Width < 0)
                windowBounds.Width = 0;
            if (windowBounds.Height < 0)
                windowBounds.Height = 0;

            // The width is fitted first, then the height if needed. With VirtualSize 1920x1080 and
            // bounds 2000x1000, the height ceil(2000/1.778)=1125 exceeds 1000, so the height
            // becomes 1000 and the width ceil(1000*1.778)=1778.
            var virtualSizeRatio = (float)VirtualSize.Width / (float)VirtualSize.Height;
            int sceneWidth = windowBounds.Width;
            int sceneHeight = (int)MathF.Ceiling(sceneWidth / virtualSizeRatio);
            if (sceneHeight > windowBounds.Height)
            {
                sceneHeight = windowBounds.Height;
                sceneWidth = (int)MathF.Ceiling(sceneHeight * virtualSizeRatio);
            }

            if (CornerInsetsSize != Size.Empty)
            {
                // This applies only when the fitted scene plus an inset on each side is wider than
                // the bounds. With slack across, the horizontal bounds are re-derived from the
                // client area using the larger of inset and margin per side; otherwise the
                // vertical bounds are. The scene is then fitted again.
                if (windowBounds.Width < (sceneWidth + (2 * CornerInsetsSize.Width)))
                {
                    if ((windowBounds.Width - sceneWidth) > 0)
                    {
                        // For example, bounds 2000 wide, scene 1778 and inset width 150 with zero
                        // margins: 1778+300 exceeds 2000 and slack is 222. The width becomes 1700,
                        // and the refit gives 1700x957 for a 16:9 virtual size.
                        windowBounds.X = (int)(clientBounds.X + Math.Max(CornerInsetsSize.Width, Margin.Left));
                        windowBounds.Width = (int)(clientBounds.Width - Math.Max(CornerInsetsSize.Width, Margin.Left) - Math.Max(CornerInsetsSize.Width, Margin.Right));
                    }
                    else
                    {
                        windowBounds.Y = (int)(clientBounds.Y + Math.Max(CornerInsetsSize.Height, Margin.Top));
                        windowBounds.Height = (int)(clientBounds.Height - Math.Max(CornerInsetsSize.Height, Margin.Top) - Math.Max(CornerInsetsSize.Height, Margin.Bottom));
                    }

                    sceneWidth = windowBounds.Width;
                    sceneHeight = (int)MathF.Ceiling(sceneWidth / virtualSizeRatio);
                    if (sceneHeight > windowBounds.Height)
                    {
                        sceneHeight = windowBounds.Height;
                        sceneWidth = (int)MathF.Ceiling(sceneHeight * virtualSizeRatio);
                    }
                }
            }

            // Under vertical stretch the height grows to the bounds height while the width stays
            // fitted.
            if (SceneStretch == Stretch.Vertical)
            {
                if (sceneHeight < windowBounds.Height)
                {
                    sceneHeight = windowBounds.Height;
                }
            }
            
            // Centring uses floats, so an odd leftover gives a half-pixel offset.
            var sceneLeft = windowBounds.X + ((windowBounds.Width - sceneWidth) / 2.0f);
            var sceneTop = windowBounds.Y + ((windowBounds.Height - sceneHeight) / 2.0f);

            var scaleRatioX = (float)sceneWidth / VirtualSize.Width;
            var scaleRatioY = (float)sceneHeight / VirtualSize.Height;
            // The smaller ratio keeps the scale uniform. Under vertical stretch the extra height
            // becomes extra scene units: VirtualSize 1080x1920 in a 1080x2400 window gives scale 1
            // and SceneSize 1080x2400.
            var scale = new Vector2(Math.Min(scaleRatioX, scaleRatioY));
            _scale = scale;

            Size newSceneSize;
            if (SceneStretch == Stretch.Vertical)
            {
                newSceneSize = new Size((int)MathF.Ceiling(sceneWidth / scale.X), (int)MathF.Ceiling(sceneHeight / scale.Y));
            }
            else
            {
                newSceneSize = VirtualSize;
            }

            if (newSceneSize != SceneSize)
            {
                // Layout is invalidated only when the scene size actually changes, not on every
                // resize.
                InvalidateLayout();
            }

            SceneSize = newSceneSize;

            // XNA multiplies row vectors, so the scale applies first and the translation second,
            // and virtual (0,0) maps to (sceneLeft, sceneTop).
            ProjectToViewportMatrix = Matrix.CreateScale(scale.X, scale.Y, 1) *
                Matrix.CreateTranslation(sceneLeft, sceneTop, 0);
            ProjectViewportToScreenMatrix = Matrix.Identity;

            var projectToScreenMatrix = ProjectToViewportMatrix * ProjectViewportToScreenMatrix;
            UnprojectFromScreenMatrix = Matrix.Invert(projectToScreenMatrix);
        }

        public Vector2 Scale
        {
            get { return _scale; }
        }

        /// <summary>
        /// Anchors the image at the top-left of the margin-reduced bounds and scales it by the
        /// larger ratio so it covers both sides. Bounds 1000x800 with a 500x500 image give ratios
        /// 2.005 and 1.605, so the scale is 2.005 and the height overflows.
        /// </summary>
        private void UpdateLetterboxImage()
        {
            var image = _letterboxImage;
            if (image != null)
            {
                var clientBounds = new Rectangle(Point.Zero, Window.ClientBounds.Size);
                var bounds = clientBounds;
                bounds.X += (int)Margin.Left;
                bounds.Y += (int)Margin.Top;
                bounds.Width -= (int)(Margin.Left + Margin.Right);
                bounds.Height -= (int)(Margin.Top + Margin.Bottom);
                if (bounds.X < 0)
                    bounds.X = 0;
                if (bounds.Y < 0)
                    bounds.Y = 0;
                if (bounds.Width < 0)
                    bounds.Width = 0;
                if (bounds.Height < 0)
                    bounds.Height = 0;

                const float epsilon = 0.005f; // fix for some cases when a very narrow seam between image and window is present.
                var ratioX = (float)bounds.Width / image.Width + epsilon;
                var ratioY = (float)bounds.Height / image.Height + epsilon;
                _letterboxImageScale = Math.Max(ratioX, ratioY);
                _letterboxImageOrigin = Vector2.Zero;
                _letterboxImagePosition = new Vector2(bounds.X, bounds.Y);
            }
        }

        /// <summary>
        /// Uses the same strict taller-than-wide test as Window_ClientSizeChanged, so a square
        /// window is landscape.
        /// </summary>
        private Orientation GetWindowOrientation()
        {
            Orientation ret;
            var clientSize = (Point)Window.ClientBounds.Size;
            if (clientSize.Y > clientSize.X)
                ret = Orientation.Portrait;
            else
                ret = Orientation.Landscape;
            return ret;
        }

        private Orientation GameSupportedOrientationFromXnaOrientation(DisplayOrientation xnaOrientation)
        {
            // Either landscape variant yields Landscape and either portrait variant yields
            // Portrait; with neither, the result stays Default.
            var ret = Orientation.Default;
            if (DisplayOrientation.LandscapeLeft == (xnaOrientation & DisplayOrientation.LandscapeLeft) ||
                DisplayOrientation.LandscapeRight == (xnaOrientation & DisplayOrientation.LandscapeRight))
            {
                ret |= Orientation.Landscape;
            }

            if (DisplayOrientation.Portrait == (xnaOrientation & DisplayOrientation.Portrait) ||
                DisplayOrientation.PortraitDown == (xnaOrientation & DisplayOrientation.PortraitDown))
            {
                ret |= Orientation.Portrait;
            }

            return ret;
        }

        private DisplayOrientation XnaSupportedOrientationFromGameOrientation(Orientation gameOrientation)
        {
            var ret = DisplayOrientation.Default;

            if (Orientation.Landscape == (gameOrientation & Orientation.Landscape))
            {
                // The landscape branch assigns and the portrait branch ORs, so asking for both
                // gives the union of all four XNA orientations.
                ret = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            }

            if (Orientation.Portrait == (gameOrientation & Orientation.Portrait))
            {
                ret |= DisplayOrientation.Portrait | DisplayOrientation.PortraitDown;
            }

            return ret;
        }

        #endregion


        /// <summary>
        /// Pushes the target and makes it current; each call is paired with RestoreRenderTarget.
        /// Null is rejected because the back buffer is reached by popping the stack.
        /// </summary>
        internal void SetRenderTarget(RenderTarget2D renderTarget)
        {
            if (renderTarget == null)
                throw new ArgumentNullException(nameof(renderTarget));

            _renderTargetStack.Push(renderTarget);
            GraphicsDevice.SetRenderTarget(renderTarget);
        }

        /// <summary>
        /// Pops the current target and reselects the one beneath it, or the back buffer (null) once
        /// the stack is empty. A call on an empty stack just selects the back buffer.
        /// </summary>
        internal void RestoreRenderTarget()
        {
            RenderTarget2D renderTarget = null;
            if (_renderTargetStack.Count > 0)
            {
                _renderTargetStack.Pop();
                if (_renderTargetStack.Count > 0)
                {
                    renderTarget = _renderTargetStack.Peek();
                }
            }

            GraphicsDevice.SetRenderTarget(renderTarget);
        }

        #region Update

        /// <summary>
        /// Can be called from any thread. The task completes after the action has run in a later
        /// Update; if the action throws, the exception leaves Update and the task is not completed.
        /// </summary>
        public async Task RunUpdateActionAsync(Action action)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            lock (_syncObject)
            {
                _updateActionQueue.Enqueue(new UpdateAction(action, taskCompletionSource));
            }
            await taskCompletionSource.Task;
        }

        /// <summary>
        /// Runs at most one action per Update, so three queued actions take three Updates.
        /// Completion follows execution, so awaiters resume only after the action's effects exist.
        /// </summary>
        private void RunOneUpdateAction()
        {
            if (_updateActionQueue.Count == 0)
                return;

            UpdateAction action;
            lock (_syncObject)
            {
                action = _updateActionQueue.Dequeue();
            }
            action?.Execute();
            action?.Complete();
        }

        #endregion

        /// <summary>
        /// The completion source is set from the posted callback during Update's drain. Awaiting
        /// the task moves the rest of an async method to after that point in the game loop.
        /// </summary>
        public Task ContinueOnGameThreadAsync()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            _synchronizationContext.Post(_ =>
            {
                tcs.TrySetResult(true);
            },
            null);
            return tcs.Task;
        }

        /// <summary>
        /// Fire and forget: the callback runs in the next drain during Update, and nothing reports
        /// its completion.
        /// </summary>
        public void ExecuteOnGameThreadAsync(SendOrPostCallback action)
        {
            _synchronizationContext.Post(action, null);
        }

        public SynchronizationContext SynchronizationContext
        {
            get { return _synchronizationContext; }
        }

        public bool HandleBackPressed()
        {
            var result = Navigation.NavigateBack();
            return result;
        }

        /// <summary>
        /// Static, so this state is shared by every GameBase instance in the process.
        /// </summary>
        static bool _backButtonDown;

        /// <summary>
        /// Edge-triggered: one HandleBackPressed per press of the back button, with no repeat while
        /// it is held.
        /// </summary>
        private void ProcessBackButtonInput()
        {
            var gamepadState = GamePad.GetState(PlayerIndex.One);
            if (gamepadState.Buttons.Back == ButtonState.Pressed)
            {
                if (!_backButtonDown)
                {
                    _backButtonDown = true;
                    HandleBackPressed();
                }
            }
            else
            {
                if (_backButtonDown)
                {
                    _backButtonDown = false;
                }
            }
        }

        private void ProcessTouchInput(Scene scene)
        {
            // Only the first call in a tick reads the panel and updates the touch point overlay;
            // later scenes in the same tick get the same events without touching the overlay.
            bool isNewState = _touchInputTick != _currentTick;
            if (isNewState)
            {
                _touchInputState = TouchPanel.GetState();
                _touchInputTick = _currentTick;
            }
            var touchState = _touchInputState;
            int touchIndex = 0;
            foreach (var touchLocation in touchState)
            {
                // Invalid locations are skipped and do not advance touchIndex, though the count
                // passed with each event is the full collection count.
                if (touchLocation.State != TouchLocationState.Invalid)
                {
                    if (_touchPoints.Enabled && isNewState)
                    {
                        if (touchLocation.State == TouchLocationState.Pressed)
                        {
                            _touchPoints[touchLocation.Id] = new TouchPoint
                            {
                                Position = touchLocation.Position,
                            };
                        }
                        else if (touchLocation.State == TouchLocationState.Moved)
                        {
                            TouchPoint touchPoint;
                            // A Moved location with no known point creates one, so the overlay
                            // still tracks a touch whose Pressed state was not seen.
                            if (_touchPoints.TryGetValue(touchLocation.Id, out touchPoint))
                            {
                                touchPoint.Position = touchLocation.Position;
                            }
                            else
                            {
                                // touch location arrived out of order or missing Pressed state.
                                if (touchState.Count >= touchIndex)
                                {
                                    _touchPoints[touchLocation.Id] = new TouchPoint
                                    {
                                        Position = touchLocation.Position,
                                    };
                                }
                            }
                        }
                        else
                        {
                            // Released and any other remaining state remove the point from the
                            // overlay.
                            _touchPoints.Remove(touchLocation.Id);
                        }
                    }
                    var pointerEvent = new PointerEventArgs(touchLocation.State, touchLocation.Id, touchLocation.Position, false, 0.0f, touchState.Count, touchIndex);
                    scene.DispatchPointerEvent(pointerEvent);
                    ++touchIndex;
                }
            }
        }

        private void ProcessMouseInput(Scene scene)
        {
            // Later scenes in the same tick replay the event built for the first scene, or get
            // nothing when that tick produced none.
            if (_mouseInputTick == _currentTick)
            {
                if (_mousePointerEventFactory != null)
                    scene.DispatchPointerEvent(_mousePointerEventFactory());
                return;
            }
            _mouseInputTick = _currentTick;
            _mousePointerEventFactory = null;

            var mouseState = Mouse.GetState();

            Vector2 mousePosition = mouseState.Position.ToVector2(); // unscaled position within game window
            bool leftButton = mouseState.LeftButton == ButtonState.Pressed;
            bool rightButton = mouseState.RightButton == ButtonState.Pressed;
            bool isMouse = true;
            TouchLocationState touchState = TouchLocationState.Invalid;
            var button = PointerButton.None;
            // A left-button change wins over a right-button change. If both change in one tick,
            // the right edge is reported in the next tick because its stored state was not
            // updated.
            if (leftButton != _mouseLeftButtonDown)
            {
                if (leftButton)
                {
                    touchState = TouchLocationState.Pressed;
                }
                else
                {
                    touchState = TouchLocationState.Released;
                }
                button = PointerButton.Left;
                _mouseLeftButtonDown = leftButton;
            }
            else if (rightButton != _mouseRightButtonDown)
            {
                if (rightButton)
                {
                    touchState = TouchLocationState.Pressed;
                }
                else
                {
                    touchState = TouchLocationState.Released;
                }
                button = PointerButton.Right;
                _mouseRightButtonDown = rightButton;
            }
            else
            {
                // A move is reported only when no button edge occurred and the position differs
                // from the last emitted event's position.
                if (mousePosition != _mousePosition)
                {
                    touchState = TouchLocationState.Moved;
                }
                button = PointerButton.None;
            }

            var scrollWheelDelta = 0.0f;
            var scrollWheelPosition = mouseState.ScrollWheelValue;
            if (scrollWheelPosition != _mouseScrollWheelPosition)
            {
                // The delta is positive when the wheel value drops; going from 240 to 120 gives
                // (240-120)/120 = 1.
                if (_mouseScrollWheelPosition != int.MaxValue)
                {
                    // Note - 120 is a magic number recommended in the docs to convert the wheel offset from physical to logical scale.
                    scrollWheelDelta = (_mouseScrollWheelPosition - scrollWheelPosition) / 120.0f;
                }
                else
                {
                    scrollWheelDelta = 0.0f;
                }
                _mouseScrollWheelPosition = scrollWheelPosition;
            }
            if (scrollWheelDelta != 0.0f && touchState == TouchLocationState.Invalid)
            {
                touchState = TouchLocationState.Moved;
            }

            var horizontalScrollWheelDelta = 0.0f;
            var horizontalScrollWheelPosition = mouseState.HorizontalScrollWheelValue;
            if (horizontalScrollWheelPosition != _mouseHorizontalScrollWheelPosition)
            {
                if (_mouseHorizontalScrollWheelPosition == int.MaxValue)
                {
                    // Unlike the vertical wheel, the first horizontal reading uses the raw value
                    // as the delta, and horizontal deltas are not divided by 120.
                    horizontalScrollWheelDelta = horizontalScrollWheelPosition;
                }
                else
                {
                    horizontalScrollWheelDelta = _mouseHorizontalScrollWheelPosition - horizontalScrollWheelPosition;
                }
                if (!_isHorizontalScrollWheelGestureInProgress)
                {
                    // fake the start of a gesture.
                   _isHorizontalScrollWheelGestureInProgress = true;
                }
                if (touchState == TouchLocationState.Invalid)
                {
                    touchState = TouchLocationState.Moved;
                }
                _mouseHorizontalScrollWheelPosition = horizontalScrollWheelPosition;
            }
            else
            {
                // The first tick without a horizontal change after a gesture emits one Moved event
                // with zero horizontal delta, then clears the flag.
                if (_isHorizontalScrollWheelGestureInProgress)
                {
                    // fake the end of a horizontal scroll wheel gesture, just before the first mouse move event occurs.
                    if (touchState == TouchLocationState.Invalid)
                    {
                        touchState = TouchLocationState.Moved;
                    }
                    _isHorizontalScrollWheelGestureInProgress = false;
                }
            }

            // specifically treat invalid states until we consider that we need to move forward with something... 
            if (touchState != TouchLocationState.Invalid)
            {
                // Counts held buttons, giving 0 to 2; mouse events always use pointer id 1 and
                // index 0.
                var touchCount = 0;
                if (leftButton)
                    ++touchCount;
                if (rightButton)
                    ++touchCount;

                _mousePosition = mousePosition;
                // The lambda captures this call's locals, so replaying it for later scenes gives
                // the same values in a new PointerEventArgs each time.
                _mousePointerEventFactory = () => new PointerEventArgs(touchState, 1, mousePosition, isMouse, scrollWheelDelta, touchCount, 0, horizontalScrollWheelDelta, button);
                PointerEventArgs pointerEvent = _mousePointerEventFactory();
                scene.DispatchPointerEvent(pointerEvent);
            }
        }
    }

    /// <summary>
    /// Provides data for the SizeChanging event.
    /// </summary>
    public class SizeChangingEventArgs : EventArgs
    {
        public SizeChangingEventArgs(Rectangle bounds)
        {
            Bounds = bounds;
        }

        public Rectangle Bounds
        {
            get;
        }
    }

    /// <summary>
    /// Provides data for the SizeChanged event.
    /// </summary>
    public class SizeChangedEventArgs : EventArgs
    {
        public SizeChangedEventArgs(Rectangle bounds)
        {
            Bounds = bounds;
        }

        public Rectangle Bounds
        {
            get;
        }
    }

    /// <summary>
    /// Pairs a queued action with its completion source. RunOneUpdateAction calls Execute then
    /// Complete, and SetResult throws if the source is already completed, so each instance is
    /// completed once.
    /// </summary>
    internal sealed class UpdateAction
    {
        private readonly Action _action;
        private readonly TaskCompletionSource<bool> _taskCompletionSource;

        internal UpdateAction(Action action, TaskCompletionSource<bool> taskCompletionSource)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (taskCompletionSource == null)
                throw new ArgumentNullException(nameof(taskCompletionSource));

            _action = action;
            _taskCompletionSource = taskCompletionSource;
        }

        public void Execute()
        {
            _action();
        }

        public void Complete()
        {
            _taskCompletionSource.SetResult(true);
        }
    }
}
