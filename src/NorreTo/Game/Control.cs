using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Input.Touch;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace NorreTo.Game
{
	/// <summary>
	/// Base class for a user interface element.
	/// </summary>
	public abstract class Control
	{
		private Scene _scene;
		private Control _parent;
		private ControlContainer _children;
		private Size _size;
		private bool _visible;
		private bool _enabled;
		private bool _isLayoutInvalid;

		private Vector2 _position;
		private Vector2 _scale;
		private Angle _rotation;
		private float _opacity;

		private Vector2Animation _translateAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		private Vector2Animation _scaleAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		private FloatAnimation _rotationAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
		private FloatAnimation _opacityAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
		private ColorAnimation _colorAnimation = new ColorAnimation(new CubicEase(EasingMode.EaseOut));

		private Vector2Animation _translationTransformAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private Vector2Animation _scaleTransformAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		private FloatAnimation _rotationTransformAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));

		private CompositeTransform _transform;

		private FrameGrabContext _framegrabContext;

		/// <summary>
		/// Initializes an instance of Control class.
		/// </summary>
		protected Control()
		{
			// Initialize default properties.
			_visible = true;
			_enabled = true;
			// No layout runs until InvalidateLayout is called, and pointer hits are off until
			// HitTestVisible is set.
			HitTestVisible = false;
			Origin = Origin.TopLeft;
			_position = Vector2.Zero;
			_scale = Vector2.One;
			_rotation = Angle.Zero;
			_opacity = 1;
			_transform = new CompositeTransform();
			BackgroundColor = Color.Transparent;
			_isLayoutInvalid = false;

			// Create content container
			_children = new ControlContainer(this);
		}

		// CONTAINER PROPERTIES

		/// <summary>
		/// Gets a scene object that this control belongs to.
		/// </summary>
		public Scene Scene
		{
			get { return _scene; }
			internal set
			{
				// This control instance can belong to only one Scene object.
				if (_scene != null)
					throw new InvalidOperationException("A control cannot be added to more than one scene.");
				// Children get the scene before this control stores it. If a child rejects the
				// assignment, this control stays without a scene.
				_children.Scene = value;
				_scene = value;
			}
		}

		/// <summary>
		/// Gets a parent control containing this control.
		/// </summary>
		public Control Parent
		{
			get { return _parent; }
			internal set
			{
				// Control can have its parent set only once.
				if (_parent != null)
					throw new InvalidOperationException("Parent property can be set only once.");
				_parent = value;
			}
		}

		internal ControlContainer ChildControlContainer
		{
			get { return _children; }
		}

		// VISIBILITY

		/// <summary>
		/// Gets or sets a value indicating whether to show the control.
		/// </summary>
		public virtual bool Visible
		{
			get { return _visible; }
			set
			{
				// OnVisibleChanged fires only on a real change.
				if (value != _visible)
				{
					_visible = value;
					OnVisibleChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether drawn in the front dirall other non-forced-foreground controls.
		/// </summary>
		public virtual bool IsTopmost
		{
			get;
			set;
		}

		/// <summary>
		/// Called when visibility of the control has changed.
		/// </summary>
		protected virtual void OnVisibleChanged()
		{
		}

		// ENABLED STATE

		/// <summary>
		/// Gets or sets a value determining if the control can take user interaction.
		/// </summary>
		public virtual bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		// CLIPPING STATE

		/// <summary>
		/// Gets or sets a value indicating whether clip drawing within the control's size rectangle.
		/// </summary>
		public bool Clip
		{
            get;
            set;
		}

		// POSITION AND SIZE

		/// <summary>
		/// Gets or sets the position of the control relative to its parent.
		/// </summary>
		public virtual Vector2 Position
		{
			get { return _position; }
			set { _position = value; }
		}

		/// <summary>
		/// Gets or sets the size of the control.
		/// </summary>
		public Size Size
		{
			get { return _size; }
			set
			{
				// A control that has a render target keeps a fixed size.
				if (RenderTarget != null)
					throw new NotSupportedException("A control that is enabled for transforms cannot be resized.");
				_size = value;
				// Children are notified even when the new size equals the old one.
				OnSizeChanged();
			}
		}

		/// <summary>
		/// Gets the transform applied to the control.
		/// </summary>
		public CompositeTransform Transform
		{
			get { return _transform; }
		}

		// PROJECTIONS

		/// <summary>
		/// Gets or creates a matrix used to project positions relative to this control to the screen position.
		/// </summary>
		internal Matrix ProjectToViewportMatrix
		{
			get
			{
				// Calculate control matrix relative to its parent.
				var controlScale = _scale * _transform.Scale;
				var controlPosition = _position + _transform.Translation;
				var controlRotation = _rotation + _transform.Rotation;

				// Builds the local-to-parent matrix as scale, then optional rotation, then
				// translation (XNA multiplies row vectors left to right). The translation
				// subtracts the scaled origin offset so the origin point lands on Position. With
				// Position (100, 50), Size 40x20, Scale (2, 2) and an origin of (0.5, 0.5), the
				// offset is (100 - 2*20, 50 - 2*10) = (60, 30), and the local centre (20, 10) maps
				// to (100, 50).
				var absolute = Matrix.CreateTranslation(
					controlPosition.X - controlScale.X * (Origin.X * Size.Width),
					controlPosition.Y - controlScale.Y * (Origin.Y * Size.Height), 0);
				var matrix = Matrix.CreateScale(controlScale.X, controlScale.Y, 1);
				// At zero radians the rotation block would be an identity product, so it is
				// skipped.
				if (controlRotation.Radians != 0)
				{
					// Moves the scaled origin point to zero, rotates, then moves it back, so the
					// control pivots about its origin rather than its top-left corner.
					var rotation =
						Matrix.CreateTranslation(
							-controlScale.X*(Origin.X*Size.Width),
							-controlScale.Y*(Origin.Y*Size.Height), 0)
						*Matrix.CreateRotationZ(controlRotation.Radians)
						*Matrix.CreateTranslation(
							controlScale.X*(Origin.X*Size.Width),
							controlScale.Y*(Origin.Y*Size.Height), 0);
					matrix = matrix*rotation*absolute;
				}
				else
				{
					matrix = matrix*absolute;
				}

				// Connect to the parent matrix if has parent, or connect to the scene matrix.
				var parent = Parent;
				if (parent == null)
				{
					var scene = Scene;
					if (scene != null)
						matrix *= scene.ProjectToViewportMatrix;
				}
				else
				{
					matrix *= parent.ProjectToViewportMatrix;
				}

				return matrix;
			}
		}

		internal Matrix UnprojectFromScreenMatrix
		{
			get
			{
				return Matrix.Invert(ProjectToViewportMatrix);
			}
		}

		internal Vector2 UnprojectFromScreen(Vector2 screenPoint)
		{
			return Vector2.Transform(screenPoint, UnprojectFromScreenMatrix);
		}

        internal Matrix TransformToRenderTargetMatrix
        {
            get
			{
				return Matrix.Identity;
			}
        }

		// CONTROL CONTENTS

		/// <summary>
		/// Gets the bounds of the control, relative to its origin and parent.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return new Rectangle(
					(int) (_position.X - Size.Width * Origin.X),
					(int) (_position.Y - Size.Height * Origin.Y),
					(int) Size.Width,
					(int) Size.Height);
			}
		}

		/// <summary>
		/// Gets the render bounds of the control, relative to itself.
		/// </summary>
		public Rectangle RenderBounds
		{
			get
			{
				return new Rectangle(0, 0, (int) Size.Width, (int) Size.Height);
			}
		}

		/// <summary>
		/// Performs the hit test with the specified pointer event args.
		/// </summary>
		/// <param name="e"></param>
		/// <returns>Hit test result.</returns>
		public bool HitTest(PointerEventArgs e)
		{
			return InternalHitTest(e.ScreenPosition);
		}

		internal bool InternalHitTest(Vector2 screenPosition)
		{
			// A control is hit only while it is visible, enabled and opted in. HitTestVisible
			// starts false, so controls ignore pointers until it is set.
			if (!Visible || !HitTestVisible || !Enabled)
				return false;

			// Maps the screen point into the control's own unscaled, unrotated space, where
			// RenderBounds starts at (0, 0).
			var position = UnprojectFromScreen(screenPosition);
			return HitTest(position);
		}

		/// <summary>
		/// Performs the hit test with the specified point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns>Hit test result.</returns>
		public virtual bool HitTest(Vector2 point)
		{
			// Rectangle.Contains includes the left and top edges and excludes the right and bottom
			// edges.
			return RenderBounds.Contains(point);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to handle pointer events hitting on this control.
		/// </summary>
		public bool HitTestVisible { get; set; }

		public Vector2 ToViewportPosition(Vector2 position)
		{
			var matrix = ProjectToViewportMatrix;
			return Vector2.Transform(position, matrix);
		}

		public Vector2 FromViewportPosition(Vector2 position)
		{
			return Vector2.Transform(position, UnprojectFromScreenMatrix);
		}

		/// <summary>
		/// Captures future pointer event of the specified pointer to this control.
		/// </summary>
		/// <param name="pointerId"></param>
		protected internal void CapturePointer(int pointerId)
		{
			var scene = Scene;
			// Without a scene, no capture happens.
			if (scene != null)
				scene.CapturePointer(this, pointerId);
		}

		/// <summary>
		/// Releases pointer capture of the specified pointer from this control.
		/// </summary>
		/// <param name="pointerId"></param>
		/// <returns></returns>
		protected internal bool ReleasePointer(int pointerId)
		{
			var result = false;
			var scene = Scene;
			// Without a scene, this returns false.
			if (scene != null)
				result = scene.ReleasePointer(this, pointerId);
			return result;
		}

		/// <summary>
		/// Gets or sets the background color of the control.
		/// </summary>
		public Color BackgroundColor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the foreground color of the control.
		/// </summary>
		public virtual Color ForegroundColor
		{
			get;
			set;
		}

		/// <summary>
		/// Appends the specified control to this control.
		/// </summary>
		/// <param name="control"></param>
		public virtual void AddChild(Control control)
		{
			_children.Append(control);
		}

		/// <summary>
		/// Appends the specified control to this control.
		/// </summary>
		/// <param name="control"></param>
		protected void AppendChild(Control control)
		{
			_children.Append(control);
		}

		/// <summary>
		/// Prepends the specified control to this control.
		/// </summary>
		/// <param name="control"></param>
		protected void PrependChild(Control control)
		{
			_children.Prepend(control);
		}

		/// <summary>
		/// Gets the child controls of this panel control.
		/// </summary>
		protected IList<Control> Children
		{
			// Callers get a read-only view. Children change only through the append and prepend
			// methods.
			get { return _children.AsReadOnly; }
		}

		/// <summary>
		/// Finds the first child control by the type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected Control FindChildByType(Type type)
		{
			return _children.FindChildByType(type);
		}

		/// <summary>
		/// Loads the content. Initializes all resources in this method.
		/// </summary>
		public virtual void Load()
		{
		}

		/// <summary>
		/// Unloads the content. Releases all resources in this method.
		/// </summary>
		public virtual void Unload()
		{
		}

		/// <summary>
		/// Performs measurement process on the control.
		/// </summary>
		public virtual void Measure()
		{
			_isLayoutInvalid = false;
		}

		/// <summary>
		/// Performs arrangement process of the parent control.
		/// </summary>
		public virtual void Arrange()
		{
		}

		public virtual void Invalidate()
		{
		}

        /// <summary>
        /// Invalidates the layout of the control.
        /// </summary>
        public virtual void InvalidateLayout()
        {
            _isLayoutInvalid = true;
        }

		/// <summary>
		/// Updates measurements and arrangements of the control.
		/// </summary>
		private void UpdateLayout()
		{
			// The flag is cleared before measuring. If InvalidateLayout is called during Measure
			// or Arrange, it sets the flag again, and layout runs once more on the next Update.
			_isLayoutInvalid = false;
			// Order matters: this control measures before its children, and all measuring finishes
			// before any arranging.
			Measure();
			_children.Measure();
			Arrange();
			_children.Arrange();
		}

		/// <summary>
		/// Updates the state of the control. Animations are updated every frame run-loop.
		/// </summary>
		/// <param name="gameTime"></param>
		public virtual void Update(GameTime gameTime)
		{
			// Update animations
			if (_translateAnimation.IsRunning)
			{
				// Animated values go through the virtual setters (Position, Scale, Opacity,
				// Rotation, ForegroundColor), so overrides see every frame. The transform
				// animations write straight into the composite transform.
				_translateAnimation.Update(gameTime);
				Position = _translateAnimation.Value;
			}
			if (_translationTransformAnimation.IsRunning)
			{
				_translationTransformAnimation.Update(gameTime);
				_transform.Translation = _translationTransformAnimation.Value;
			}
			
			if (_scaleAnimation.IsRunning)
			{
				_scaleAnimation.Update(gameTime);
				Scale = _scaleAnimation.Value;
			}
			if (_scaleTransformAnimation.IsRunning)
			{
				_scaleTransformAnimation.Update(gameTime);
				_transform.Scale = _scaleTransformAnimation.Value;
			}

			if (_opacityAnimation.IsRunning)
			{
				_opacityAnimation.Update(gameTime);
				Opacity = _opacityAnimation.Value;
			}
			if (_rotationAnimation.IsRunning)
			{
				_rotationAnimation.Update(gameTime);
				Rotation = Angle.FromRadians(_rotationAnimation.Value);
			}
			if (_rotationTransformAnimation.IsRunning)
			{
				_rotationTransformAnimation.Update(gameTime);
				_transform.Rotation = Angle.FromRadians(_rotationTransformAnimation.Value);
			}
			if (_colorAnimation.IsRunning)
			{
				_colorAnimation.Update(gameTime);
				ForegroundColor = _colorAnimation.Value;
			}

			// If the layout is synchronously invalidated, update layout state immediately.
			if (_isLayoutInvalid)
			{
				UpdateLayout();
			}
		}

		/// <summary>
		/// Draws the content of the control.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="gameTime"></param>
		public virtual void Draw(DrawContext context, GameTime gameTime)
		{
			// Draw border rectangle
			if (BackgroundColor != Color.Transparent)
			{
				context.DrawRectangle(RenderBounds, BackgroundColor);
			}
		}

		public virtual void DrawForeground(DrawContext context, GameTime gameTime)
		{
		}

		/// <summary>
		/// Called when size of the control has changed.
		/// </summary>
		protected internal virtual void OnSizeChanged()
		{
			_children.OnSizeChanged();
		}

		/// <summary>
		/// Handles the touch gesture in this parent control and propagates the event to descendant controls.
		/// </summary>
		/// <param name="gesture"></param>
		public virtual bool HandleTouchGesture(GestureSample gesture)
		{
			return _children.HandleTouchGesture(gesture);
		}

		/// <summary>
		/// Handles the pointer event in this parent control and propagates the event to descendant controls.
		/// </summary>
		/// <param name="e"></param>
		public virtual bool HandlePointerEvent(PointerEventArgs e)
		{
			var handled = false;
			// Pointer states other than Began, Moved and Ended are reported as not handled.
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
		/// Handles the pointer pressed event in this parent control and propagates the event to descendant controls.
		/// </summary>
		/// <param name="e"></param>
		public virtual bool HandlePointerPressed(PointerEventArgs e)
		{
			return _children.HandlePointerEvent(e);
		}

		/// <summary>
		/// Handles the pointer moved event in this parent control and propagates the event to descendant controls.
		/// </summary>
		/// <param name="e"></param>
		public virtual bool HandlePointerMoved(PointerEventArgs e)
		{
			return _children.HandlePointerEvent(e);
		}

		/// <summary>
		/// Handles the pointer released event in this parent control and propagates the event to descendant controls.
		/// </summary>
		/// <param name="e"></param>
		public virtual bool HandlePointerReleased(PointerEventArgs e)
		{
			return _children.HandlePointerEvent(e);
		}

		/// <summary>
		/// When this control takes pointer capture, its children are told they lost the pointer.
		/// </summary>
		internal void HandlePointerCaptured()
		{
			_children.HandlePointerLost();
		}

		/// <summary>
		/// Handles the pointer lost event.
		/// </summary>
		public virtual void HandlePointerLost()
		{
			_children.HandlePointerLost();
		}

		/// <summary>
		/// Handles the pointer lost event.
		/// </summary>
		public virtual void HandlePointerCaptureLost(int pointerId)
		{
		}

		/// <summary>
		/// Cache rendering result of this control and its descendant controls.
		/// </summary>
		public bool EnableCache { get; set; }

		/// <summary>
		/// Gets or sets the origin of the control. This property determines the position of the control in its parent.
		/// </summary>
		public Origin Origin { get; set; }

		/// <summary>
		/// Gets or sets the transformation applied to the control.
		/// </summary>
		public virtual Vector2 Translation
		{
			get { return _transform.Translation; }
			set { _transform.Translation = value; }
		}

		/// <summary>
		/// Gets or sets the absolute rotation applied to the control. This property keeps the computed value regardless of any data binding set to the RotateTransform element.
		/// </summary>
		public virtual Angle Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}

		/// <summary>
		/// Gets or sets the absolute scale applied to the control. This property keeps the computed value regardless of any data binding set to the ScaleTransform element.
		/// </summary>
		public virtual Vector2 Scale
		{
			get { return _scale; }
			set { _scale = value; }
		}

		/// <summary>
		/// Gets or sets the opacity of the control. This property does not affect thinggs related to transializatin (such as hit-test visibility).
		/// </summary>
		public virtual float Opacity
		{
			get { return _opacity; }
			set { _opacity = value; }
		}

		internal RenderTarget2D RenderTarget { get; set; }

		/// <summary>
		/// Create an frame capture context. This object should be separated from normal draw context.
		/// </summary>
		/// <param name="scale"></param>
		/// <returns></returns>
		public FrameGrabContext CreateFrameGrabContext(float scale = 1)
		{
			// Needs a scene whose game has a graphics device. The caller owns the returned context
			// and must dispose it.
			var device = Scene?.Game?.GraphicsDevice;
			if (device == null)
				throw new InvalidOperationException();
			// The frame size truncates toward zero. A 101x51 control at scale 0.5 gives a 50x25
			// target.
			var frameSize = new Size((int)(Size.Width * scale), (int)(Size.Height * scale));
			var renderTarget = new RenderTarget2D(device, frameSize.Width, frameSize.Height, false, SurfaceFormat.Color, DepthFormat.None);
			var drawContext = new DrawContext(device);
			drawContext.LoadContent();
			var context = new FrameGrabContext(renderTarget, drawContext, scale);
			return context;
		}

		/// <summary>
		/// Grabs a frame on the next drawing cycle. Actual drawing process will be executed within Game.Draw timing.
		/// This should only be used on main UI thread--plugin layers don't support this method.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="frameBuffer"></param>
		public async Task GrabFrameAsync(FrameGrabContext context, byte[] frameBuffer)
		{
			if (_framegrabContext != null)
				throw new NotSupportedException();

			// Only one grab can be pending per control. The returned task completes when
			// OnBeforeDraw next runs for this control and performs the grab.
			context.AsyncTaskCompletion = new TaskCompletionSource<bool>();
			context.AsyncBuffer = frameBuffer;
			_framegrabContext = context;
			await context.AsyncTaskCompletion.Task;
		}

		internal void OnBeforeDraw()
		{
			var context = _framegrabContext;
			if (context != null)
			{
				var buffer = context.AsyncBuffer;
				var task = context.AsyncTaskCompletion;
				// The pending state is cleared before the grab and before the task completes.
				// Continuations may then queue another GrabFrameAsync without hitting the
				// NotSupportedException, even when they run inline during SetResult.
				_framegrabContext = null;
				context.AsyncTaskCompletion = null;
				context.AsyncBuffer = null;
				try
				{
					GrabFrame(context, buffer);
				}
				catch (Exception ex)
				{
					task.SetException(ex);
					return;
				}
				// SetResult sits outside the try, so a failed grab completes the task exactly
				// once, through SetException.
				task.SetResult(true);
			}
		}

		/// <summary>
		/// Grabs the frame in immediate. Be careful -- this method must be invoked inside Game.Draw call.
		/// Usually you should use GrabFrameAsync method for the general usage.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="frameBuffer"></param>
		public void GrabFrame(FrameGrabContext context, byte[] frameBuffer)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (frameBuffer == null)
				throw new ArgumentNullException("frameBuffer");

			var renderSize = context.FrameSize;
			// The buffer must hold exactly four bytes per pixel, matching SurfaceFormat.Color. A
			// 200x100 frame needs 80,000 bytes; any other length throws.
			var size = renderSize.Width * renderSize.Height * 4;
			if (frameBuffer.Length != size)
				throw new ArgumentOutOfRangeException("frameBuffer");

			var game = Scene.Game;
			var drawContext = context.DrawContext;
			var gameTime = new GameTime();
			// Drawing is redirected into the context's render target and read back before the
			// previous target is restored. This is why the call has to happen inside the game's
			// draw cycle.
			game.SetRenderTarget(context.RenderTarget);
			drawContext.BeginDraw(context.TransformMatrix, 1);
			Draw(drawContext, gameTime);
			drawContext.EndDraw();
			context.RenderTarget.GetData(frameBuffer);
			game.RestoreRenderTarget();
		}

		/// <summary>
		/// Grabs a frame as a PNG image.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public virtual void SnapshotTo(Stream stream, float scale = 1)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			// Each snapshot creates its own render target and draw context and disposes them at
			// the end of the block.
			using (var context = CreateFrameGrabContext(scale))
			{
				var renderSize = context.FrameSize;
				var game = Scene.Game;
				var drawContext = context.DrawContext;
				var gameTime = new GameTime();
				game.SetRenderTarget(context.RenderTarget);
				drawContext.BeginDraw(context.TransformMatrix, 1);
				Draw(drawContext, gameTime);
				drawContext.EndDraw();
				context.RenderTarget.SaveAsPng(stream, renderSize.Width, renderSize.Height);
				game.RestoreRenderTarget();
			}
		}

		/// <summary>
		/// Move the control from the specified position.
		/// </summary>
		/// <param name="translateFrom"></param>
		/// <param name="translateTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="ease"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="loop"></param>
		public void TranslateFrom(Vector2 translateFrom, Vector2 translateTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			// A null ease installs a new cubic ease-out. Each call replaces the easing and loop
			// settings left by an earlier call on the same animation.
			_translateAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translateAnimation.Loop = loop;
			// Start takes the end action before the start action, the reverse of this method's
			// parameter order.
			_translateAnimation.Start(translateFrom, translateTo, delay, duration, endAction, startAction);
		}
		
		/// <summary>
		/// Move the control to the specified position.
		/// </summary>
		/// <param name="positionTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="ease"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="loop"></param>
		public void TranslateTo(Vector2 positionTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_translateAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translateAnimation.Loop = loop;
			// Starts from the current value read through the virtual getter. The other "To"
			// variants behave the same way.
			_translateAnimation.Start(Position, positionTo, delay, duration, endAction, startAction);
		}

		public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_translationTransformAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translationTransformAnimation.Loop = loop;
			_translationTransformAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// The delta animations move the composite transform and leave Position, Scale and Rotation
		/// unchanged.
		/// </summary>
		public void TranslateToDelta(Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
            _translationTransformAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translationTransformAnimation.Loop = loop;
			_translationTransformAnimation.Start(_transform.Translation, toDelta, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Scales from the specified scale.
		/// </summary>
		/// <param name="scaleFrom"></param>
		/// <param name="scaleTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void ScaleFrom(Vector2 scaleFrom, Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_scaleAnimation.Loop = loop;
			_scaleAnimation.Start(scaleFrom, scaleTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Scales to the specified scale.
		/// </summary>
		/// <param name="scaleTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void ScaleTo(Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_scaleAnimation.Loop = loop;
			_scaleAnimation.Start(Scale, scaleTo, delay, duration, endAction, startAction);
		}

		public void ScaleFromDelta(Vector2 scaleFrom, Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_scaleTransformAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_scaleTransformAnimation.Loop = loop;
			_scaleTransformAnimation.Start(scaleFrom, scaleTo, delay, duration, endAction, startAction);
		}

		public void ScaleToDelta(Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_scaleTransformAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_scaleTransformAnimation.Loop = loop;
			_scaleTransformAnimation.Start(_transform.Scale, scaleTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Changes the opacity of the control from the specified value.
		/// </summary>
		/// <param name="fadeFrom"></param>
		/// <param name="fadeTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="ease"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="loop"></param>
		public void FadeFrom(float fadeFrom, float fadeTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_opacityAnimation.Loop = loop;
			_opacityAnimation.Start(fadeFrom, fadeTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Changes the opacity of the control to the specified value.
		/// </summary>
		/// <param name="fadeTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void FadeTo(float fadeTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_opacityAnimation.Loop = loop;
			// Opacity is not clamped, so values outside 0 to 1 pass straight through.
			_opacityAnimation.Start(Opacity, fadeTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Rotates the control from the specified angle.
		/// </summary>
		/// <param name="rotateFrom"></param>
		/// <param name="rotateTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void RotateFrom(Angle rotateFrom, Angle rotateTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_rotationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_rotationAnimation.Loop = loop;
			_rotationAnimation.Start(rotateFrom.Radians, rotateTo.Radians, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Rotates the control to the specified angle.
		/// </summary>
		/// <param name="rotateTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void RotateTo(Angle rotateTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_rotationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_rotationAnimation.Loop = loop;
			_rotationAnimation.Start(Rotation.Radians, rotateTo.Radians, delay, duration, endAction, startAction);
		}

		public void RotateFromDelta(Angle rotateFromDelta, Angle rotateToDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_rotationTransformAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_rotationTransformAnimation.Loop = loop;
			_rotationTransformAnimation.Start(rotateFromDelta.Radians, rotateToDelta.Radians, delay, duration, endAction, startAction);
		}

		public void RotateToDelta(Angle rotateToDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_rotationTransformAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_rotationTransformAnimation.Loop = loop;
			_rotationTransformAnimation.Start(_transform.Rotation.Radians, rotateToDelta.Radians, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Fade from the specified color.
		/// </summary>
		/// <param name="colorFrom"></param>
		/// <param name="colorTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void ColorFrom(Color colorFrom, Color colorTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_colorAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_colorAnimation.Loop = loop;
			_colorAnimation.Start(colorFrom, colorTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Fade to the specified color.
		/// </summary>
		/// <param name="colorTo"></param>
		/// <param name="delay"></param>
		/// <param name="duration"></param>
		/// <param name="startAction"></param>
		/// <param name="endAction"></param>
		/// <param name="ease"></param>
		/// <param name="loop"></param>
		public void ColorTo(Color colorTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_colorAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_colorAnimation.Loop = loop;
			// The color animations drive ForegroundColor only; BackgroundColor is never animated.
			_colorAnimation.Start(ForegroundColor, colorTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Stop the current animation if the control is performing to do so.
		/// </summary>
		public virtual void StopAnimation()
		{
			// Update writes values only while an animation is running, so stopped properties keep
			// the last value written.
			_translateAnimation.Stop();
			_translationTransformAnimation.Stop();
			_scaleAnimation.Stop();
			_scaleTransformAnimation.Stop();
			_opacityAnimation.Stop();
			_rotationAnimation.Stop();
			_rotationTransformAnimation.Stop();
			_colorAnimation.Stop();
		}

		/// <summary>
		/// Represents a transform for the control.
		/// </summary>
		public sealed class CompositeTransform
		{
			/// <summary>
			/// Applied translation.
			/// </summary>
			public Vector2 Translation = Vector2.Zero;
			/// <summary>
			/// Applied rotation.
			/// </summary>
			public Angle Rotation = Angle.Zero;
			/// <summary>
			/// Applied scale
			/// </summary>
			public Vector2 Scale = Vector2.One;
		}

		public sealed class FrameGrabContext : IDisposable
		{
			internal FrameGrabContext(RenderTarget2D renderTarget, DrawContext drawContext, float scale)
			{
				if (renderTarget == null)
					throw new ArgumentNullException("renderTarget");
				if (drawContext == null)
					throw new ArgumentNullException("drawContext");

				RenderTarget = renderTarget;
				DrawContext = drawContext;
				FrameSize = new Size(renderTarget.Width, renderTarget.Height);
				// Scales control coordinates into the smaller or larger render target, so drawing
				// code can keep using unscaled sizes.
				TransformMatrix = Matrix.CreateScale(scale);
			}

			public Size FrameSize { get; }

			internal Matrix TransformMatrix { get; }

			internal RenderTarget2D RenderTarget { get; private set; }

			internal DrawContext DrawContext { get; private set; }

			internal TaskCompletionSource<bool> AsyncTaskCompletion { get; set; }
			
			internal byte[] AsyncBuffer { get; set; }

			/// <summary>
			/// Unloads the draw context and releases the render target. The context cannot be used
			/// afterwards.
			/// </summary>
			public void Dispose()
			{
				DrawContext?.UnloadContent();
				DrawContext = null;
				RenderTarget.Dispose();
				RenderTarget = null;
			}
		}
	}
}
