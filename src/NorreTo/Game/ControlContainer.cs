/*
 * Holds the ordered child controls of a scene or of a parent control, and runs their lifecycle
 * depth-first: each pass (Measure, Arrange, Invalidate, Update, Unload) handles a child and then
 * that child's own container. A container needs its Scene set before any child is inserted.
 * Insertion gives the child the scene and parent, then loads the child and its container. Loading
 * creates the draw context and, for cached owners, a render target. Drawing walks children in
 * z-order, can lay a blur backdrop just before the modal control, and renders cached controls
 * off-screen before compositing them. Input goes to children from last to first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace NorreTo.Game
{
	/// <summary>
	/// Represents a container that holds the control collection of a scene or a control.
	/// </summary>
	sealed class ControlContainer
	{
		/// <summary>
		/// Assigned once through the Scene setter; OrderedChildren and Draw read ModalControl from
		/// it, so it must be set before drawing.
		/// </summary>
		Scene _scene;
		/// <summary>
		/// Created on the first Load and set back to null by Unload; DrawScene draws nothing while
		/// it is null.
		/// </summary>
		DrawContext _drawContext;
		List<Control> _children;
		/// <summary>
		/// Read-only view over the same list, so controls inserted later show through AsReadOnly
		/// without rebuilding it.
		/// </summary>
		ReadOnlyCollection<Control> _readOnlyChildren;

		/// <summary>
		/// Initializes a new instance of the <see cref="ControlContainer"/> class
		/// that belongs to a scene.
		/// </summary>
		/// <param name="scene">Scene.</param>
		internal ControlContainer(Scene scene)
			: this()
		{
			if (scene == null)
				throw new ArgumentNullException(nameof(scene));
			Scene = scene;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ControlContainer"/> class
		/// owned by a control.
		/// </summary>
		/// <param name="ownerControl">
		/// Owner control.
		/// </param>
		internal ControlContainer(Control ownerControl)
			: this()
		{
			if (ownerControl == null)
				throw new ArgumentNullException(nameof(ownerControl));
			OwnerControl = ownerControl;
		}

		/// <summary>
		/// Shared by both public constructors; exactly one of Scene or OwnerControl is set
		/// afterwards.
		/// </summary>
		ControlContainer()
		{
			_children = new List<Control>();
			_readOnlyChildren = new ReadOnlyCollection<Control>(_children);
		}

		internal Scene Scene
		{
			get { return _scene; }
			// Throws on any second assignment, even of the same scene. Existing children take the
			// new scene before it is stored.
			set
			{
				if (_scene != null)
					throw new InvalidOperationException("Control container already belongs to a scene.");
				foreach (var child in _children)
					child.Scene = value;
				_scene = value;
			}
		}

		Control OwnerControl
		{
			get;
			set;
		}

		#region drawing order

		/// <summary>
		/// Yields in three passes: normal controls in list order, then topmost controls in list
		/// order, then the modal control last. For example [A, T(topmost), B, M(modal)] yields A,
		/// B, T, M. The modal test runs first, so a modal control that is also topmost is yielded
		/// only once, at the end. hasTopmost only lets the second pass be skipped.
		/// </summary>
		IEnumerable<Control> OrderedChildren
		{
			get
			{
				Control modalChild = null;
				var hasTopmost = false;

				//enumerates unordered children
				foreach (var control in _children)
				{
					if (control == _scene.ModalControl)
					{
						modalChild = control;
						continue;
					}

					if (control.IsTopmost)
					{
						if (!hasTopmost)
							hasTopmost = true;
						//topmost controls are ordered in a later iteration
						continue;
					}
					yield return control;
				}

				//orders topmost controls
				if (hasTopmost)
				{
					foreach (var control in _children)
					{
						if (control.IsTopmost && control != modalChild)
							yield return control;
					}
				}

				if (modalChild != null)
					yield return modalChild;
			}
		}

		#endregion

		#region adding controls

		/// <summary>
		/// Appends a control to a ControlCollection.
		/// </summary>
		/// <param name="control">
		/// Control.
		/// </param>
		public void Append(Control control)
		{
			Insert(_children.Count, control);
		}

		/// <summary>
		/// Adds a control to the beginning of a ControlCollection.
		/// </summary>
		/// <param name="control">
		/// Control.
		/// </param>
		public void Prepend(Control control)
		{
			Insert(0, control);
		}

		/// <summary>
		/// Scene and Parent are assigned before Load runs, so loading can reach the scene's
		/// graphics device. For a scene-level container OwnerControl is null, so Parent becomes
		/// null.
		/// </summary>
		void Insert(int index, Control control)
		{
			if (control == null)
				throw new ArgumentNullException(nameof(control));
			if (Scene == null)
				throw new InvalidOperationException("Control container must be added to a scene before adding child controls.");

			control.Scene = Scene;
			control.Parent = OwnerControl;
			_children.Insert(index, control);

			//LoadContent of the control
			control.Load();
			//LoadContent of children controls
			control.ChildControlContainer.Load();
		}

		internal IList<Control> AsReadOnly
		{
			get { return _readOnlyChildren; }
		}

		#endregion

		#region collection helpers

		/// <summary>
		/// Matches the exact runtime type only, so subclasses are not found. Returns the first
		/// direct child that matches, or null when none does.
		/// </summary>
		internal Control FindChildByType(Type type)
		{
			Control control = null;
			foreach (var c in _children)
			{
				if (c.GetType() == type)
				{
					control = c;
					break;
				}
			}
			return control;
		}

		#endregion

		#region lifecycle and control states

		/// <summary>
		/// The draw context is built once and reused by later Load calls. A cached owner gets a
		/// render target of its own Size, and the call throws if one already exists.
		/// </summary>
		internal void Load()
		{
			if (_drawContext == null)
			{
				_drawContext = new DrawContext(Scene.Game.GraphicsDevice);
				_drawContext.BlendState = BlendState.AlphaBlend;
				_drawContext.RasterizerState = Scene.RasterizerState;
				_drawContext.LoadContent();
			}

			var owner = OwnerControl;
			if (owner != null && owner.EnableCache)
			{
				if (owner.RenderTarget != null)
					throw new InvalidOperationException("Control render target is already created.");
				owner.RenderTarget = new RenderTarget2D(
					Scene.Game.GraphicsDevice, owner.Size.Width, owner.Size.Height,
					false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
			}
		}

		/// <summary>
		/// Each child's container is unloaded before the child, then the child's render target is
		/// disposed. Afterwards the list is empty but Scene stays set.
		/// </summary>
		public void Unload()
		{
			foreach (var child in _children)
			{
				child.ChildControlContainer.Unload();
				child.Unload();

				var renderTarget2D = child.RenderTarget;
				if (renderTarget2D != null)
					renderTarget2D.Dispose();
			}
			_children.Clear();

			var drawContext = _drawContext;
			if (drawContext != null)
			{
				drawContext.UnloadContent();
				_drawContext = null;
			}
		}

		/// <summary>
		/// Parents are measured before their descendants; Arrange, Invalidate and Update below
		/// follow the same order.
		/// </summary>
		public void Measure()
		{
			foreach (var control in _children)
			{
				control.Measure();
				control.ChildControlContainer.Measure();
			}
		}

		public void Arrange()
		{
			foreach (var control in _children)
			{
				control.Arrange();
				control.ChildControlContainer.Arrange();
			}
		}

		public void Invalidate()
		{
			foreach (var control in _children)
			{
				control.Invalidate();
				control.ChildControlContainer.Invalidate();
			}
		}

		public void Update(GameTime gameTime)
		{
			foreach (var control in _children)
			{
				control.Update(gameTime);
				control.ChildControlContainer.Update(gameTime);
			}
		}

		/// <summary>
		/// Entry point for drawing. Nothing is drawn while the scene or owner is hidden, or before
		/// Load. With blur enabled, drawing starts in blur mode and stays in it until the modal
		/// control is reached.
		/// </summary>
		public void DrawScene(GameTime gameTime)
		{
			//do not draw if scene is not visible
			if (!Scene.Visible)
				return;
			//do not draw if control container's owner control is not visible
			if (OwnerControl != null && !OwnerControl.Visible)
				return;

			var drawContext = _drawContext;
			if (drawContext == null)
				return;

			bool isInBlur = false;
			if (Scene.IsBlurEnabled)
			{
				OnBeginBlur(drawContext);
				isInBlur = true;
			}
			Draw(gameTime, drawContext, isInBlur);
		}

		/// <summary>
		/// Child containers are drawn with the drawContext passed in here, not with their own.
		/// </summary>
		void Draw(GameTime gameTime, DrawContext drawContext, bool isInBlur)
		{
			if (drawContext == null)
				return;

			// Captured once so every clipped control can restore it afterwards, and so nested
			// clips are intersected with it.
			var initialScissorRectangle = Scene.Game.GraphicsDevice.ScissorRectangle;

			//draws the control in z-order (normal -> topmost -> modal)
			//children of a control is drawn on top of the control (bottommost)
			foreach (var control in OrderedChildren)
			{
				//draws blur backdrop before drawing the modal control
				if (isInBlur && _scene.ModalControl != null &&
				    control == _scene.ModalControl)
				{
					OnEndBlur(drawContext);
					isInBlur = false;
				}

				if (!control.Visible)
					continue;

				control.OnBeforeDraw();

				Matrix transform;
				var controlRenderTarget = control.RenderTarget;
				// A cached control draws into its own target, which is first cleared to
				// transparent. Its layer opacity is 1, so opacity is applied once, at compositing
				// time.
				if (controlRenderTarget != null)
				{
					transform = control.TransformToRenderTargetMatrix;
					Scene.SetRenderTarget(controlRenderTarget);
					Scene.Game.GraphicsDevice.Clear(Color.Transparent);
				}
				else
				{
					transform = control.ProjectToViewportMatrix;
					//clips the control if control's clip property is set
					if (control.Clip)
					{
						// Projects the control's corners to screen space. For example, a 100x50
						// control under a pure translation of (10,20) gives the bounds
						// (10,20,100,50), which are then intersected with the initial scissor.
						var matrix = transform * Scene.Game.ProjectViewportToScreenMatrix;

						var topLeftCorner = Vector2.Transform(Vector2.Zero, matrix);
						var bottomRightCorner = Vector2.Transform(
							                     new Vector2(control.Size.Width, control.Size.Height),
							                     matrix);
						var bounds = new Rectangle((int)topLeftCorner.X, (int)topLeftCorner.Y,
						                            (int)(bottomRightCorner.X - topLeftCorner.X), (int)(bottomRightCorner.Y - topLeftCorner.Y));
						var scissorRectangle = Rectangle.Intersect(initialScissorRectangle, bounds);
						Scene.Game.GraphicsDevice.ScissorRectangle = scissorRectangle;
					}
				}

				//draws the background layer
				var layerOpacity = controlRenderTarget != null ? 1f : control.Opacity * Scene.Opacity;
				// Order per control: background, then child controls, then foreground, so children
				// sit between the two layers.
				drawContext.BeginDraw(transform, layerOpacity);
				control.Draw(drawContext, gameTime);
				drawContext.EndDraw();

				//draws its child controls
				control.ChildControlContainer.Draw(gameTime, drawContext, isInBlur);

				//draws the foreground layer
				drawContext.BeginDraw(transform, layerOpacity);
				control.DrawForeground(drawContext, gameTime);
				drawContext.EndDraw();

				// Returns to the previous target and draws the finished texture at the control's
				// viewport position with control opacity times scene opacity.
				if (controlRenderTarget != null)
				{
					Scene.RestoreRenderTarget();
					drawContext.BeginDraw(control.ProjectToViewportMatrix, control.Opacity * Scene.Opacity);
					drawContext.DrawTexture(controlRenderTarget, Vector2.Zero, null, Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None);
					drawContext.EndDraw();
				}

				//resets the scissor rectangle to the initial state
				if (control.Clip)
					Scene.Game.GraphicsDevice.ScissorRectangle = initialScissorRectangle;
			}
		}

		void OnBeginBlur(DrawContext drawContext)
		{
		}

		/// <summary>
		/// Covers the whole window with BlurTint at BlurValue opacity, over everything drawn so far
		/// and under the modal control.
		/// </summary>
		void OnEndBlur(DrawContext drawContext)
		{
			drawContext.BeginDraw(Scene.ProjectToViewportMatrix, Scene.BlurValue);
			drawContext.DrawRectangle(Scene.WindowBounds, Scene.BlurTint);
			drawContext.EndDraw();
		}

		/// <summary>
		/// Notifies only direct children; unlike the passes above, it does not recurse into child
		/// containers.
		/// </summary>
		public void OnSizeChanged()
		{
			foreach (var control in _children)
			{
				control.OnSizeChanged();
			}
		}

		#endregion

		/// <summary>
		/// Walks from the last child to the first. The first control that hit-tests true and
		/// handles the gesture stops the walk. Returns false when no child handles it, including
		/// when the list is empty.
		/// </summary>
		public bool HandleTouchGesture(GestureSample gesture)
		{
			bool result = false;
			for (int i=_children.Count - 1; i>=0; i--)
			{
				var control = _children[i];
				if (control != null && control.InternalHitTest(gesture.Position))
				{
					if (control.HandleTouchGesture(gesture))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

        /// <summary>
        /// Same last-to-first routing as touch gestures, using the event's screen position.
        /// </summary>
        public bool HandlePointerEvent(PointerEventArgs e)
        {
            bool result = false;
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                var control = _children[i];
                if (control != null && control.InternalHitTest(e.ScreenPosition))
                {
                    if (control.HandlePointerEvent(e))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Every direct child is told, with no hit test.
        /// </summary>
        internal void HandlePointerLost()
        {
            foreach (var control in _children)
                control.HandlePointerLost();
        }
    }
}
