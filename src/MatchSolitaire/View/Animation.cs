using System;
using System.Collections.Generic;
using NorreTo.Game;
using MatchSolitaire.Model;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Animation tracks a sequence of "AnimationActions".
    /// </summary>
    public sealed class Animation
    {
        /// <summary>
        /// There is always at least one sequence: the constructor adds the first, and Add and Start
        /// index into this list without checking for empty.
        /// </summary>
        private List<AnimationSequence> _sequences;
        private int _executingSequenceIndex;
        private bool _loop;
        private bool _isRunning;
        private Action _completionAction;

        /// <summary>
        /// Creates a new animation.
        /// </summary>
        public Animation()
        {
            // Create the first sequence of animation steps.
            _sequences = new List<AnimationSequence>(10);
            // Add appends to the last sequence and Start begins at index 0, so this first sequence
            // must exist before any step is added.
            _sequences.Add(new AnimationSequence(this));
        }

        /// <summary>
        /// Gets whether this animation is currently playing.
        /// </summary>
        public bool IsRunning { get { return _isRunning; } }

        /// <summary>
        /// Performs a simple fire-and-forget operation as part of the animation. The animation will immediately move to the next step of the sequence.
        /// </summary>
        /// <param name="action">A delegate that implements the fire-and-forget event.</param>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation FireAndForget(Action action)
        {
            if (action == null) throw new ArgumentNullException("action");
            return Add(new AnimationAction((completionAction) =>
            {
                action();
                completionAction();
            }));
        }

        /// <summary>
        /// Performs a simple fire-and-forget operation as part of the animation. The animation will immediately move to the next step of the sequence.
        /// </summary>
        /// <param name="action">A delegate that implements the fire-and-forget event.</param>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation FireAndForget(AnimationAction action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return Add(new AnimationAction((completionAction) =>
            {
                // The wrapped action gets an empty completion callback, so when it finishes is
                // ignored and this step completes as soon as the action has been called.
                action(() => { });
                completionAction();
            }));
        }

        /// <summary>
        /// Starts a sub-animation as part of the animation without waiting for it to complete.
        /// </summary>
        /// <param name="animation">The sub-animation.</param>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation FireAndForget(Animation animation)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            return Add(new AnimationAction((completionAction) =>
            {
                // The sub-animation's completion action is not set here, so its end is never
                // reported back to this animation.
                animation.Start();
                completionAction();
            }));
        }

        /// <summary>
        /// Adds a new step to the current sequence of an animation.
        /// </summary>
        /// <param name="action">The action to perform as step of the animation.</param>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation Add(AnimationAction action)
        {
            if (action == null) throw new ArgumentNullException("action");
            // Steps go into the sequence opened by the most recent AndThen, so all steps added
            // between two AndThen calls run at the same time.
            _sequences[_sequences.Count - 1].Add(action);
            return this;
        }

        /// <summary>
        /// Adds a new step in a sub-animation which will start and run to completion before the parent animation completes.
        /// </summary>
        /// <remarks>
        /// Sub-animations allow for more complex animation based on other animation primitives.
        /// </remarks>
        /// <param name="animation">The sub-animation.</param>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation Add(Animation animation)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            var action = new AnimationAction((completionAction) =>
            {
                // The completion action is set before Start because the sub-animation can finish
                // synchronously inside Start, for example when all of its steps are
                // fire-and-forget. Set afterwards, the parent step would never complete.
                animation._completionAction = completionAction;
                animation.Start();
            });
            _sequences[_sequences.Count - 1].Add(action);
            return this;
        }


        /// <summary>
        /// Starts a new sequence of actions for this animation. All steps in the new sequence will not execute until steps in the previous sequence
        /// have all been completed.
        /// </summary>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation AndThen()
        {
            _sequences.Add(new AnimationSequence(this));
            return this;
        }
        /// <summary>
        /// Loops an animation.
        /// </summary>
        /// <param name="loop">Whether or not the animation loops.</param>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation Loop(bool loop)
        {
            _loop = loop;
            return this;
        }

        /// <summary>
        /// Starts the animation. If the animation is looping, it will loop back to the beginning until Stop is called.
        /// </summary>
        /// <returns>Returns the animation for fluent method chaining.</returns>
        public Animation Start()
        {
            _isRunning = true;
            _executingSequenceIndex = 0;
            _sequences[0].Start();
            return this;
        }

        /// <summary>
        /// Stops an animation which is in the progress of executing.
        /// </summary>
        public void Stop()
        {
            // Stop only clears the flag. Steps already started keep running, but once their
            // completions arrive no further sequence starts and the completion action is not
            // invoked.
            _isRunning = false;
        }
        #region Internal Methods

        internal void OnSequenceComplete()
        {
            // A stopped animation never reports completion, so a parent step that added it with
            // Add does not complete either.
            if (!_isRunning)
                return;

            _executingSequenceIndex++;
            if (_executingSequenceIndex < _sequences.Count)
            {
                _sequences[_executingSequenceIndex].Start();
            }
            else if (_loop)
            {
                // A looping animation never reaches the branch that invokes the completion action,
                // so it never completes a parent step that added it with Add.
                _executingSequenceIndex = 0;
                _sequences[0].Start();
            }
            else
            {
                // The flag is cleared before the completion action runs, so a handler that calls
                // Start again is not undone afterwards.
                _isRunning = false;
                _completionAction?.Invoke();
            }
        }
        #endregion
    }

    #region Animation.Sequencer
    /// <summary>
    /// Coordinates elements of an animation sequence. 
    /// </summary>
    /// <remarks>
    /// Animations consist of a sequence of AnimationSequence objects. Each object in a sequence my have any number of AnimationActions attached. 
    /// All actions in a sequence are presented simulataneously; when all the actions complete, the animation moves to the next sequence in the animation.
    /// </remarks>
    internal sealed class AnimationSequence
    {
        private List<AnimationAction> _actions;
        private int _completionCount;
        private Animation _animation;


        internal AnimationSequence(Animation animation)
        {
            _animation = animation;
            _actions = new List<AnimationAction>(10);
        }

        /// <summary>
        /// Adds an animation step to the sequence.
        /// </summary>
        /// <param name="action">The action to add.</param>
        public AnimationSequence Add(AnimationAction action)
        {
            _completionCount++;
            _actions.Add(action);
            return this;
        }

        /// <summary>
        /// Starts the animation sequence.
        /// </summary>
        public void Start()
        {
            // The count is reset from the action list on every start, which lets a looping
            // animation run the same sequence again.
            _completionCount = _actions.Count;
            // An empty sequence, such as one opened by AndThen with no steps added, completes at
            // once and moves straight to the next sequence.
            if (_completionCount == 0)
            {
                _animation.OnSequenceComplete();
                return;
            }
            foreach (var action in _actions)
            {
                if (action != null)
                    action(OnActionComplete);
            }
        }

        /// <summary>
        /// Each action must call its completion exactly once. A missing call leaves the sequence
        /// unfinished; an extra call can end the sequence before its other actions have completed.
        /// </summary>
        private void OnActionComplete()
        {
            _completionCount--;
            if (_completionCount == 0)
            {
                _animation.OnSequenceComplete();
            }
        }
    }
    #endregion


    /// <summary>
    /// Stores presentation metadata about a collectible.
    /// </summary>
    public sealed class CollectibleTheme
    {
        private Collectible _collectible;

        public bool IsMythical;
        public string Name;
        public string Quote;
        public TextureAsset PrimaryTexture;
        public TextureAsset UnlockTexture;
        public SoundEffectAsset UnlockSound;
        public SoundEffectAsset WinSound;
        public SoundEffectAsset IntroSound;
        public SoundEffectAsset LoopSound;
        public string BackgroundResourceId;
        public SpriteSheetAnimation AnimationSpriteSheet;
        public string[] Quotes;


        public float Scale = 0.5f;
        public List<SoundEffectAsset> ExtraSounds = new List<SoundEffectAsset>();
        public bool IsLoopedAudio = true;
        public bool AnimateCutScene = true;
        public Color AccentColor = Color.White;
        private int _quoteIndex;
        private int _soundIndex;
        private List<SoundEffectAsset> _sounds;

        private NorreTo.PlatformServices.RandomSequenceGenerator _random;
        private SoundEffectAsset _lastSound;
        /// <summary>
        /// Shared placeholder theme, built from Collectible.None when the type is initialized; the
        /// constructor rejects null.
        /// </summary>
        public static readonly CollectibleTheme None = new CollectibleTheme(Collectible.None);

        public CollectibleTheme(Collectible collectible)
        {
            if (collectible == null) throw new ArgumentNullException();
            _collectible = collectible;
        }

        public Collectible Collectible { get { return _collectible; } }
        public CollectibleId CollectibleId { get { return _collectible.Id; } }

        public TextureAsset CutSceneTexture
        {
            get
            {
                return AnimateCutScene ? UnlockTexture : PrimaryTexture;
            }
        }



        public bool IsUnlocked
        {
            get { return _collectible.IsUnlocked; }
            set { _collectible.IsUnlocked = value; }
        }



        /// <summary>
        /// Returns quotes in a fixed rotation. Returns null when there are no quotes or the current
        /// translation is not the default one, and in those cases the rotation does not advance.
        /// </summary>
        public string GetNextQuote()
        {
            if (Quotes == null || Quotes.Length == 0)
                return null;


            // The index wraps before it is read rather than after the increment, so it stays in
            // range even if Quotes is replaced with a shorter array.
            if (_quoteIndex >= Quotes.Length)
                _quoteIndex = 0;

            // Only localize the default quote. At this time, we don't have a good/certified translation of every single quote in our
            // repertoire. Instead, fallback to English (which is the current locale anyway).
            if (MatchSolitaire.Localization.Translation.Current != MatchSolitaire.Localization.Translation.Default)
                return null;

            var result = Quotes[_quoteIndex];
            _quoteIndex++;
            return result;
        }


        /// <summary>
        /// Mirrors the null rules of GetNextQuote; the two must change together.
        /// </summary>
        public bool HasQuotes
        {
            get
            {
                if (Quotes == null || Quotes.Length == 0)
                    return false;

                // Only localize the default quote. At this time, we don't have a good/certified translation of every single quote in our
                // repertoire. Instead, fallback to English (which is the current locale anyway).
                if (MatchSolitaire.Localization.Translation.Current != MatchSolitaire.Localization.Translation.Default)
                    return false;

                return true;
            }
        }


        public bool HasExtraSounds
        {
            get
            {
                return ExtraSounds != null && ExtraSounds.Count > 0;
            }
        }

        public SoundEffectAsset GetNextSound()
        {
            // The sound list is built once, in the order unlock, extras, win. Changes to these
            // fields after the first call are not picked up.
            if (_sounds == null)
            {
                _sounds = new List<SoundEffectAsset>();
                if (UnlockSound != null)
                    _sounds.Add(UnlockSound);

                if (ExtraSounds != null)
                    _sounds.AddRange(ExtraSounds);

                if (WinSound != null)
                    _sounds.Add(WinSound);
            }

            if (_sounds.Count == 0)
                return null;

            // While the previous sound is still playing this returns null and leaves the rotation
            // where it is.
            var lastSound = _lastSound;
            // Prevent the same sound from being played over-and-over in quick succesion which would be bad.
            if (lastSound != null && lastSound.IsPlaying)
                return null;

            // Both -1 and 0 fall into the reshuffle below. The index starts at 0, so the first
            // call also shuffles.
            if (_soundIndex >= _sounds.Count)
                _soundIndex = -1;

            // Shuffle the sounds to always be randomish
            if (_soundIndex <= 0)
            {
                if (_random == null)
                {
                    _random = new NorreTo.PlatformServices.RandomSequenceGenerator(Environment.TickCount, false);
                }

                // With one or two sounds there is no shuffle and they play in list order; two
                // sounds simply alternate.
                if (_sounds.Count > 2)
                {
                    _random.Shuffle(_sounds);
                    // Keeps the sound that ended the last pass from leading the next pass by
                    // swapping it with a later slot.
                    if (_sounds[0] == _lastSound)
                    {
                        var swap = _random.Next(1, _sounds.Count);
                        var tmp = _sounds[0];
                        _sounds[0] = _sounds[swap];
                        _sounds[swap] = tmp;
                    }
                }

                _soundIndex = 0;

            }

            var sound = _sounds[_soundIndex];
            _lastSound = sound;
            _soundIndex++;
            return sound;
        }

        /// <summary>
        /// Marks the win sound as the last one played so the next pass will not start with it, and
        /// forces a reshuffle on the next call. While the win sound is playing, GetNextSound
        /// returns null.
        /// </summary>
        public void SkipWinSound()
        {
            _lastSound = WinSound;
            _soundIndex = -1;
        }

        public TimeSpan GetMusicIntroDelay(SoundEffectAsset soundEffect)
        {
            // If it's mythical, there's a certain amount of reverb at the end of the collectible sound, so we'll overlap it with the music which has its own nice reverb.
            if (IsMythical)
            {
                // Example: a 900 ms sound gives 150 + 600 = 750 ms here, against 1050 ms for a
                // non-mythical collectible. soundEffect must not be null.
                return TimeSpan.FromMilliseconds(150 + (soundEffect.Duration.TotalMilliseconds * 2 / 3));
            }
            return soundEffect.Duration + TimeSpan.FromMilliseconds(150);
        }
    }
}
