using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Plays up to 50 segments back to back on the frame ticks of StoryboardManager, passing the
    /// interpolated U to the callback. Every T used here is a struct, so segments are read and
    /// written back by copy.
    /// </summary>
    internal abstract class Storyboard<T, U> : IStoryboard where T : IStoryboardAnimation
    {
        // Total stories animations for an storyboard.
        private const int MaximumAnimations = 50;

        // The true object for 'lock' command use, for memory control.
        private object lockObject = new object();
        // animation segments of the storyboard.
        protected T[] currentAnimations = new T[50];
        // whether the animation has begun (the on-begin action was fired).
        private bool animating;
        // called at every transition.
        protected Action<U, Object> callbackFunction;
        // the number of frames required for the animation
        protected uint frameCount;
        // current tick count (base for play animation)
        protected ulong baseTickCount;
        // random frame offset for play animation
        protected uint randomPlayOffset;
        // local random for generate runtime random
        private static Random localRandom = new Random();
        // the count of Known animations
        protected int currentAnimationsCount;

        #region private properties
        /// <summary>
        /// Defines the random number generator.
        /// </summary>
        public static Random Random
        {
            // A static field of a generic class, so each closed Storyboard<T, U> type has its own
            // Random instance.
            get { return Storyboard<T, U>.localRandom; }
        }

        // User defined state object to pass around to all actions.
        public object StateObject { get; set; }
        #endregion

        #region public properties
        // Whether an animation is currently running.
        public bool CurrentlyRunning { get; protected set; }
        // Action to be called when the current animation is complete.
        public Action<Object> OnCompleteFunction { get; set; }
        // Action to be called when the current animation is begins.
        public Action<Object> OnBeginFunction { get; set; }
        // The name of the current storyboard.
        public string Name { get; private set; }
        // Whether the storyboard should loop once it completes.
        public bool RepeatForever { get; set; }
        // Whether the storyboard is currently allocated for use or sitting in the available pool.
        public bool CurrentlyAllocated { get; set; }
        #endregion

        #region public methods
        /// <summary>
        /// Initialize the storyboard to a new ready state.
        /// </summary>
        /// <param name="unique_name">An unique reference name for the storyboard.</param>
        /// <param name="callback_function">The function to be called with updates each the animation runs.</param>
        /// <param name="repeat_forever">Whether the animation will repeat infinitely.</param>
        /// <param name="on_complete_action">The function to be called when the object completes. (only called once when repeating forever)</param>
        /// <param name="state_object">Custom user state object that will be passed to all callbacks.</param>
        /// <param name="animations"> Array of animation structures.
        /// Each struct must have the same type as the callback function outcome.</param>
        public void Initialize(string unique_name, Action<U, Object> callback_function, bool repeat_forever, Action<Object> on_complete_action, Object state_object, params T[] animations)
        {
            this.Name = unique_name;
            this.OnCompleteFunction = on_complete_action;
            this.StateObject = state_object;
            this.RepeatForever = repeat_forever;

            callbackFunction = callback_function;
            // The storyboard is marked running here, before Begin has laid out any ticks.
            CurrentlyRunning = true;
            animating = false;
            // More than 50 animations makes CopyTo throw ArgumentException. Slots past the new
            // count keep entries from an earlier pooled use; the loops ignore them because they
            // stop at currentAnimationsCount.
            animations.CopyTo(currentAnimations, 0);
            currentAnimationsCount = animations.Length;
        }

        /// <summary>
        /// Update the storyboard.
        /// </summary>
        public virtual void Update()
        {
            ulong current_tick_count;
            // Repeating storyboards wrap the tick into one cycle. For base 100, frameCount 30,
            // current 145 and offset 0: (45 % 30) + 100 = 115. frameCount must be nonzero here, or
            // the modulo throws DivideByZeroException. During the delay, before base, the else
            // branch is used.
            if (this.RepeatForever && StoryboardManager.CurrentTickCount >= baseTickCount)
            {
                // We have to do modulous now to repeat the animation.
                current_tick_count = ((StoryboardManager.CurrentTickCount - baseTickCount + randomPlayOffset) % this.frameCount) + baseTickCount;
            }
            else
            {
                // Otherwise, we add the random offset for animation.
                current_tick_count = StoryboardManager.CurrentTickCount + randomPlayOffset;
            }

            // Shares a lock with ResetAnimations, so segment ticks are not rewritten during this
            // scan.
            lock(lockObject)
            {
                for (int i = 0; i < currentAnimationsCount; ++i)
                {
                    T current_animation = currentAnimations[i];

                    // Check if we're within the animation time interval.
                    if (current_tick_count >= current_animation.StartTick && current_tick_count <= current_animation.EndTick)
                    {
                        // Execute the 'on_begin_action' command.
                        if (!animating)
                        {
                            // OnBegin fires once per Begin, on the first tick that falls inside
                            // any segment. Ticks during the delay match no segment and fire no
                            // callbacks at all.
                            animating = true;
                            if (OnBeginFunction != null)
                            {
                                OnBeginFunction(StateObject);
                            }
                        }
                        // Compute ratio.
                        float ratio = current_animation.NumberTicks > 1 ? (float)(current_tick_count - current_animation.StartTick) / (float)(current_animation.NumberTicks - 1) : 1f;

                        callbackFunction(Interpolate(current_animation, ratio), StateObject);

                        // Check complete.
                        if (current_tick_count - baseTickCount == this.frameCount - 1 && !RepeatForever)
                        {
                            End();
                        }

                        // Segments are laid end to end by ResetAnimations, so at most one can
                        // contain the tick.
                        break;  // normally, current tic occurs in only one segment animation. 
                    }
                }
            }
        }

        /// <summary>
        /// Begins the storyboard for the animation.
        /// </summary>
        public void Begin(TimeSpan delay)
        {
            CurrentlyRunning = true;
            // The delay becomes whole frames. At 16 ms per frame, a 160 ms delay adds 10 frames.
            baseTickCount = StoryboardManager.CurrentTickCount + StoryboardManager.GetNumberFramesForDuration(delay);
            ResetAnimations(baseTickCount);
            // Zeroed on each Begin, so a reused pooled instance does not keep an earlier offset.
            randomPlayOffset = 0;
        }

        /// <summary>
        /// End the current storyboard animation.
        /// </summary>
        /// <param name="fire_on_complete">Whether the complete action should run.</param>
        public void End(bool fire_on_complete = true)
        {
            // Cleared first, so the manager's update loop skips this storyboard even though it is
            // still in that loop's cached array.
            CurrentlyRunning = false;

            if (fire_on_complete && OnCompleteFunction != null)
            {
                OnCompleteFunction(StateObject);
            }

            // After End, the instance has no callback until Initialize sets a new one.
            callbackFunction = null;

            // This returns the instance to its pool; the next Play may hand it out again, so no
            // reference to it should be used after End.
            StoryboardManager.Remove(this);
        }

        /// <summary>
        /// Resets all the animation structs to have the proper start and end tick times based on the given base tick.
        /// </summary>
        /// <param name="base_tick_count"></param>
        protected virtual void ResetAnimations(ulong base_tick_count)
        {
            // frameCount is the sum of all segment lengths. Segments of 10 and 20 ticks with base
            // 100 give 100–109, 110–129 and frameCount 30.
            this.frameCount = 0;
            ulong current_offset_from_base = base_tick_count;

            lock(lockObject)
            {
                // initialize the animating flag before updated __OnBegin__ first time
                animating = false;
                for (int i = 0; i < currentAnimationsCount; ++i)
                {
                    T current_animation_struct = currentAnimations[i];
                    this.frameCount += current_animation_struct.NumberTicks;

                    current_animation_struct.StartTick = current_offset_from_base;
                    current_animation_struct.EndTick = current_offset_from_base + current_animation_struct.NumberTicks - 1;
                    current_offset_from_base += current_animation_struct.NumberTicks;

                    // The write-back is needed because the local is a struct copy; without it the
                    // new ticks would be lost.
                    this.currentAnimations[i] = current_animation_struct;
                }
            }
        }
        #endregion

        #region abstract method
        /// <summary>
        /// Interpolate the animations to get the appropriate value at the given point in the story board.
        /// </summary>
        /// <param name="t">Information about the animation to be interpolated. Struct must implement IStoryboardAnimation.</param>
        /// <param name="amount">Amount between 0 and 1.</param>
        /// <returns>A value computed from the given effects.</returns>
        public abstract U Interpolate(T t, float amount);
        #endregion
    }

    internal class VectorStoryboard : Storyboard<VectorAnimations, Vector2>, ITrackingPoolable<VectorStoryboard>
    {
        /// <summary>
        /// The easing reshapes the 0–1 ratio before Lerp. A null easing gives linear motion.
        /// </summary>
        public override Vector2 Interpolate(VectorAnimations animation, float amount)
        {
            // call this for each easing function
            if (animation.EasingFunction != null)
            {
                amount = (float)(animation.EasingFunction.Ease(amount));
            }
            return Vector2.Lerp(animation.StartValue, animation.EndValue, amount);
        }

        #region private properties
        /// <summary>
        /// The pool's flag is stored in CurrentlyAllocated on the base class.
        /// </summary>
        public bool IsAllocatedFromPool
        {
            get => CurrentlyAllocated;
            set => CurrentlyAllocated = value;
        }
        #endregion
    }

    /// <summary>
    /// 向量动画结构体，定义起止向量时间以及计算方法
    /// </summary>
    public struct VectorAnimations : IStoryboardAnimation
    {
        /// <summary>
        /// Value at the start of the animation.
        /// </summary>
        public Vector2 StartValue;
        /// <summary>
        /// Value at the end of animation.
        /// </summary>
        public Vector2 EndValue;

        public uint NumberTicks { get; set; } // Required by IStoryboardAnimation 
        public ulong StartTick { get; set; } // Required by IStoryboardAnimation
        public ulong EndTick { get; set; } // Required by IStoryboardAnimation


        /// <summary>
        /// Constructor for a Vector2Interpolatable object.
        /// </summary>
        public VectorAnimations(Vector2 start_value, Vector2 end_value, TimeSpan duration, EasingFunctionBase easing_function = null)
        {
            // Assigning default first lets the constructor set auto-properties without a
            // definite-assignment error.
            this = default(VectorAnimations);
            StartValue = start_value;
            EndValue = end_value;
            // Read from ExpectedFrameTimeInMilliseconds when the struct is built, and truncated.
            // 100 ms at 16 ms per frame gives 6 frames, not 6.25.
            NumberTicks = StoryboardManager.GetNumberFramesForDuration(duration);// Tick is frame in this engine.
            StartTick = 0;
            EndTick = 0;
            EasingFunction = easing_function;
        }
        /// <summary>
        /// A function to compute between the start and end values.
        /// </summary>
        public EasingFunctionBase EasingFunction { get; set; }
    }

    /// <summary>
    /// Internal storyboard float animation implementation.
    /// </summary>
    internal class FloatStoryboard : Storyboard<FloatAnimations, float>, ITrackingPoolable<FloatStoryboard>
    {
        #region private properties
        /// <summary>
        /// Returns whether this is currently allocated from the pool or not.
        /// </summary>
        public bool IsAllocatedFromPool
        {
            get => CurrentlyAllocated;
            set => CurrentlyAllocated = value;
        }
        #endregion

        #region public method
        /// <summary>
        /// Same rule as the vector case: easing is applied to the ratio, and null means linear.
        /// </summary>
        public override float Interpolate(FloatAnimations animation, float amount)
        {
            // call this for each easing function
            if (animation.EasingFunction != null)
            {
                amount = (float)(animation.EasingFunction.Ease(amount));
            }
            return MathHelper.Lerp(animation.StartValue, animation.EndValue, amount);
        }
        #endregion
    }

    /// <summary>
    /// 浮点动画结构体，定义起止浮点值时间以及计算方法
    /// </summary>
    public struct FloatAnimations : IStoryboardAnimation
    {
        /// <summary>
        /// Value at the start of the animation.
        /// </summary>
        public float StartValue;
        /// <summary>
        /// Value at the end of animation.
        /// </summary>
        public float EndValue;

        public uint NumberTicks { get; set; } // Required by IStoryboardAnimation 
        public ulong StartTick { get; set; } // Required by IStoryboardAnimation
        public ulong EndTick { get; set; } // Required by IStoryboardAnimation

        /// <summary>
        /// Storyboard number is use to manage number type interpolate.
        /// </summary>
        public FloatAnimations(float start_value, float end_value, TimeSpan duration, EasingFunctionBase easing_function = null)
        {
            // Same construction rule as VectorAnimations, including frame truncation.
            this = default(FloatAnimations);
            StartValue = start_value;
            EndValue = end_value;
            NumberTicks = StoryboardManager.GetNumberFramesForDuration(duration);// Tick is frame in this engine.
            StartTick = 0;
            EndTick = 0;
            EasingFunction = easing_function;
        }
        /// <summary>
        /// A function to compute between the start and end values.
        /// </summary>
        public EasingFunctionBase EasingFunction { get; set; }
    }

    /// <summary>
    /// Internal storyboard color animation implementation.
    /// </summary>
    internal class ColorStoryboard : Storyboard<ColorAnimations, Color>, ITrackingPoolable<ColorStoryboard>
    {
        /// <summary>
        /// EasingFunction is ignored here, so colour always changes linearly.
        /// </summary>
        public override Color Interpolate(ColorAnimations animation, float amount)
        {
            return Color.Lerp(animation.StartValue, animation.EndValue, amount);        // do not use complex ease (only simple linear)
        }

        #region private properties
        /// <summary>
        /// Returns whether this is currently allocated from the pool or not.
        /// </summary>
        public bool IsAllocatedFromPool
        {
            get => CurrentlyAllocated;
            set => CurrentlyAllocated = value;
        }
        #endregion
    }

    /// <summary>
    /// 颜色动画结构体，定义起止颜色值时间以及计算方法
    /// </summary>
    public struct ColorAnimations : IStoryboardAnimation
    {
        /// <summary>
        /// Value at the start of the animation.
        /// </summary>
        public Color StartValue;
        /// <summary>
        /// Value at the end of animation.
        /// </summary>
        public Color EndValue;

        public uint NumberTicks { get; set; } // Required by IStoryboardAnimation 
        public ulong StartTick { get; set; } // Required by IStoryboardAnimation
        public ulong EndTick { get; set; } // Required by IStoryboardAnimation

        /// <summary>
        /// ColorAnimation color is use to manage master color interpolate.
        /// </summary>
        public ColorAnimations(Color start_value, Color end_value, TimeSpan duration, EasingFunctionBase easing_function = null)
        {
            // EasingFunction is stored but has no effect, because ColorStoryboard interpolates
            // linearly.
            this = default(ColorAnimations);
            StartValue = start_value;
            EndValue = end_value;
            NumberTicks = StoryboardManager.GetNumberFramesForDuration(duration);// Tick is frame in this engine.
            StartTick = 0;
            EndTick = 0;
            EasingFunction = easing_function;
        }
        /// <summary>
        /// A function to compute between the start and end values.
        /// </summary>
        public EasingFunctionBase EasingFunction { get; set; }
    }
}
