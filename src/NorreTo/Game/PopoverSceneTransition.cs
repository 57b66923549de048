using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace NorreTo.Game
{
	/// <summary>
	/// Completes at once on Start, with no animation.
	/// </summary>
	public class PopoverSceneTransition : SceneTransition
	{
		/// <summary>
		/// Initializes a new PopoverSceneTransition.
		/// </summary>
		public PopoverSceneTransition()
		{
		}

		/// <summary>
		/// Starts the SceneTransition and signals completion of the
		/// transition.
		/// </summary>
		public override void Start()
		{
			OnComplete();
		}

		/// <summary>
		/// Stops the transition.
		/// </summary>
		public override void Stop()
		{
			// Nothing we can do here.
		}

		/// <summary>
		/// Update per fram the transition.
		/// </summary>
		/// <param name="gameTime">The game time information.</param>
		protected override void Update(GameTime gameTime)
		{
			/* Immediate popover requires no logic during update. */
		}

		protected override void OnComplete()
		{
			// Runs after the base so the visibility set below is the one that stands.
			base.OnComplete();

			if (this.SceneOut != null)
			{
				// Only forward transitions keep the outgoing scene visible, so the new scene
				// appears over it.
				if (this.TransitionMode == SceneTransitionMode.Forward)
				{
					// Keep the underlying scene visible.
					this.SceneOut.Visible = true;
				}
			}
		}
	}
}
