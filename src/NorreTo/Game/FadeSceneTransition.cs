/*
 * Fades the opacity of one scene with an eased 300 ms animation. Forward navigation fades the
 * incoming scene from 0 to 1, and back navigation fades the outgoing scene from 1 to 0. Update
 * copies the animation value into that scene each frame, and both completion and Stop put the
 * scene back at full opacity.
 */
using Microsoft.Xna.Framework;
using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Fades the incoming scene in over the outgoing one, or the outgoing scene out when navigating back.
    /// </summary>
    public class FadeSceneTransition : SceneTransition
    {
        private static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(300);

        private readonly FloatAnimation _animation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));

        private Scene FadingScene
        {
            get { return TransitionMode == SceneTransitionMode.Back ? SceneOut : SceneIn; }
        }

        public override void Start()
        {
            OnStart();
            // With no outgoing scene there is nothing to fade over, so the transition completes at
            // once.
            if (SceneOut == null)
            {
                OnComplete();
                return;
            }

            var back = TransitionMode == SceneTransitionMode.Back;
            // The starting opacity is set here, so it is already in place before the first Update.
            FadingScene.Opacity = back ? 1 : 0;
            _animation.Start(back ? 1 : 0, back ? 0 : 1, TimeSpan.Zero, Duration, OnComplete);
        }

        public override void Stop()
        {
            _animation.Stop();
            if (FadingScene != null)
                FadingScene.Opacity = 1;
        }

        protected override void Update(GameTime gameTime)
        {
            if (_animation.IsRunning)
            {
                _animation.Update(gameTime);
                FadingScene.Opacity = _animation.Value;
            }
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            // This also restores the outgoing scene after a back fade, which leaves it at 0.
            if (FadingScene != null)
                FadingScene.Opacity = 1;
        }
    }
}
