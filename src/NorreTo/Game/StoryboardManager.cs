using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Storyboard manager is class to control and update the storyboard.<br/>
    /// StoryboardManager обеспечивает отображение анимации от начального состояния в другое, при вызове функции обратной связи старта/конца/прогрессирования интерполяции.<br/>
    /// 该类是管理和更新的故事情节。
    ///
    /// Consumers can also simply provide a callback function and any appropriate animation structures.
    /// </summary>
    public static class StoryboardManager
    {
        /// <summary>
        /// How many active storyboards are currently allowed.
        /// 每帧更新故事情节最大池化数量。
        /// </summary>
        private const int AssertThreshold = 2000;

        /// <summary>
        /// Initial number of Storyboards we'll reserve space for.
        /// 故事情节更新容量值池化最大值。<br/>
        /// 或称预期的 StoryboardManager 大小。预先设置了存储，保障存储变化时容量仍足够保持流畅。
        /// </summary>
        private const int InitialExpectedStoryboards = 1000;

        /// <summary>
        /// Rough estimate of the number of vector storyboards we expect to be actively running at any given instance.
        /// 数量等于故事情节更新容量值池化最大值的2%。
        /// </summary>
        private const int ExpectedVectorStoryboardCount = 20;

        /// <summary>
        /// Rough estimate of the number of float storyboards we expect to be actively running at any given instance.
        /// 数量等于故事情节更新容量值池化最大值的15%。
        /// </summary>
        private const int ExpectedFloatStoryboardCount = 150;

        /// <summary>
        /// Rough estimate of the number of color storyboards we expect to be actively running at any given instance.
        /// 数量等于故事情节更新容量值池化最大值的2%。
        /// </summary>
        private const int ExpectedColorStoryboardCount = 20;

        /// <summary>
        /// Rough estimate of the number of storyboards we expect to be actively running at any given instance.
        /// </summary>
        private const int ExpectedStoryboardCount = (ExpectedVectorStoryboardCount + ExpectedFloatStoryboardCount + ExpectedColorStoryboardCount);


        /// <summary>
        /// Turns the current active frames per second in milliseconds before rounding.
        /// 最小帧化时间间隔（毫秒为单位）以计算故事情节更新帧范围。
        /// </summary>
        public static int ExpectedFrameTimeInMilliseconds = 0;


        /// <summary>
        /// The current window of time we're updating.
        /// </summary>
        public static ulong CurrentTickCount = 0;

        // List of active animations for certain callbacks.
        // master storyboard for batch use
        private static List<IStoryboard> activeStoryboards = new List<IStoryboard>(ExpectedStoryboardCount);

        // Array used for caching while calling Update
        private static IStoryboard[] storyboardUpdateCache = new IStoryboard[InitialExpectedStoryboards];

        // Storyboard pools.
        private static TrackingObjectPool<VectorStoryboard> vectorStoryboardPool = new TrackingObjectPool<VectorStoryboard>(ExpectedVectorStoryboardCount, allow_reallocation: true);     // 对象
        private static TrackingObjectPool<FloatStoryboard> floatStoryboardPool = new TrackingObjectPool<FloatStoryboard>(ExpectedFloatStoryboardCount, allow_reallocation: true);        // 数值
        private static TrackingObjectPool<ColorStoryboard> colorStoryboardPool = new TrackingObjectPool<ColorStoryboard>(ExpectedColorStoryboardCount, allow_reallocation: true);        // 颜色

        // Storyboard stored by unqiue IDs.
        private static Dictionary<string, IStoryboard> storyboardNameMap = new Dictionary<string, IStoryboard>();

        // Used for a 'lock' syncOj, as we need to delete and update from different threads.
        private static readonly object syncObject = new object();


        /// <summary>
        /// Plays the storyboard with the given animations and provides the results to the given callback.<br/>
        /// 播放故事板，并按指定动画流程进行，回调更新数据<br/>
        /// If an another story with the same name is currently playing a new storyboard, it will try to replace the currently running stop.<br/>
        /// it first with the new one, replacing all of the same animations with new ones.
        /// </summary>
        /// <param name="unique_id">Unique string id used to identify the animation callback and its animations.</param>
        /// <param name="callback_function">A callback function to be called upon updating. The float paramater of the function will be depend on the function callback.</param>
        /// <param name="on_complete_action">Action to be called when the callback animations completes.</param>
        /// <param name="state_object">User-defined state object to be passed to the callbacks.</param>
        /// <param name="delay">How long until we start running the given items.</param>
        /// <param name="on_begin_action">Action to be called immediate before START CALLBACK ANIMATIONS (Command FUNCTION / CHANGE STATE).<br/>
        /// 即将开始执行回调的动画前的动作（执行函数、改变状态等）</param>
        /// <param name="animations">Any float animation structures.</param>
        public static void Play(string unique_id, Action<float, Object> callback_function, Action<Object> on_complete_action, Object state_object, TimeSpan delay, Action<Object> on_begin_action, params FloatAnimations[] animations)
        {
            // Allocation, setup and registration happen under one lock, so Update never sees a
            // half-initialised storyboard.
            lock (syncObject)
            {
                // reset callback storyboard
                FloatStoryboard storyboard = floatStoryboardPool.Allocate();
                // repeat_forever is false, so the storyboard ends on its last tick and fires
                // on_complete_action once.
                storyboard.Initialize(unique_id, callback_function, false, on_complete_action, state_object, animations);
                storyboard.OnBeginFunction = on_begin_action;
                // Begin lays out the segment ticks before Add exposes the storyboard to Update.
                storyboard.Begin(delay);
                // Add first stops any storyboard already playing under the same id, firing its
                // complete action.
                Add(storyboard);
            }
        }

        /// <summary>
        /// Plays the storyboard with the given animations and provides the results to the given callback.<br/>
        /// 播放故事板，并按指定动画流程进行，回调更新数据<br/>
        /// If an another story with the same name is currently playing a new storyboard, it will try to replace the currently running stop.<br/>
        /// it first with the new one, replacing all of the same animations with new ones.
        /// </summary>
        /// <param name="unique_id">Unique string id used to identify the animation callback and its animations.</param>
        /// <param name="callback_function">A callback function to be called upon updating. The Color color paramater of the function will be depend on the function callback.</param>
        /// <param name="on_complete_action">Action to be called when the callback animations completes.</param>
        /// <param name="state_object">User-defined state object to be passed to the callbacks.</param>
        /// <param name="delay">How long until we start running the given items.</param>
        /// <param name="on_begin_action">Action to be called immediate before START CALLBACK ANIMATIONS (Command FUNCTION / CHANGE STATE).<br/>
        /// 即将开始执行回调的动画前的动作（执行函数、改变状态等）</param>
        /// <param name="animations">Any color animation structures.</param>
        public static void Play(string unique_id, Action<Color, Object> callback_function, Action<Object> on_complete_action, Object state_object, TimeSpan delay, Action<Object> on_begin_action, params ColorAnimations[] animations)
        {
            lock (syncObject)
            {
                // reset callback storyboard
                ColorStoryboard storyboard = colorStoryboardPool.Allocate();
                storyboard.Initialize(unique_id, callback_function, false, on_complete_action, state_object, animations);
                storyboard.OnBeginFunction = on_begin_action;
                storyboard.Begin(delay);
                Add(storyboard);
            }
        }

        /// <summary>
        /// Plays the storyboard with the given animations and provides the results to the given callback.<br/>
        /// 播放故事板，并按指定动画流程进行，回调更新数据<br/>
        /// If an another story with the same name is currently playing a new storyboard, it will try to replace the currently running stop.<br/>
        /// it first with the new one, replacing all of the same animations with new ones.
        /// </summary>
        /// <param name="unique_id">Unique string id used to identify the animation callback and its animations.</param>
        /// <param name="callback_function">A callback function to be called upon updating. The Vector2 vector paramater of the function will be depend on the function callback.</param>
        /// <param name="on_complete_action">Action to be called when the callback animations completes.</param>
        /// <param name="state_object">User-defined state object to be passed to the callbacks.</param>
        /// <param name="delay">How long until we start running the given items.</param>
        /// <param name="on_begin_action">Action to be called immediate before START CALLBACK ANIMATIONS (Command FUNCTION / CHANGE STATE).<br/>
        /// 即将开始执行回调的动画前的动作（执行函数、改变状态等）</param>
        /// <param name="animations">Any vector animation structures.</param>
        public static void Play(string unique_id, Action<Vector2, Object> callback_function, Action<Object> on_complete_action, Object state_object, TimeSpan delay, Action<Object> on_begin_action, params VectorAnimations[] animations)
        {
            lock (syncObject)
            {
                // reset callback storyboard
                VectorStoryboard storyboard = vectorStoryboardPool.Allocate();
                storyboard.Initialize(unique_id, callback_function, false, on_complete_action, state_object, animations);
                storyboard.OnBeginFunction = on_begin_action;
                storyboard.Begin(delay);
                Add(storyboard);
            }
        }

        /// <summary>
        /// Plays forever the storyboard with the given animations and provides the results to the given callback.<br/>
        /// 永久播放故事板，并按指定动画流程进行，回调更新数据。
        /// </summary>
        /// <param name="unique_id">Unique string id used to identify the animation callback and its animations.</param>
        /// <param name="callback_function">A callback function to be called upon updating.</param>
        /// <param name="state_object">User-defined state object to be passed to the callbacks.</param>
        /// <param name="delay">How long until we start running the given items.</param>
        /// <param name="animations">Any float animation structures.</param>
        public static void PlayForever(string unique_id, Action<float, Object> callback_function, Object state_object, TimeSpan delay, params FloatAnimations[] animations)
        {
            lock (syncObject)
            {
                FloatStoryboard storyboard = floatStoryboardPool.Allocate();
                // Repeating, with no complete action, so it runs until Stop or ResetEverything.
                storyboard.Initialize(unique_id, callback_function, true, null, state_object, animations);
                storyboard.Begin(delay);
                Add(storyboard);
            }
        }

        /// <summary>
        /// Plays forever the storyboard with the given animations and provides the results to the given callback.<br/>
        /// 永久播放故事板，并按指定动画流程进行，回调更新数据。
        /// </summary>
        /// <param name="unique_id">Unique string id used to identify the animation callback and its animations.</param>
        /// <param name="callback_function">A callback function to be called upon updating.</param>
        /// <param name="state_object">User-defined state object to be passed to the callbacks.</param>
        /// <param name="delay">How long until we start running the given items.</param>
        /// <param name="animations">Any color animation structures.</param>
        public static void PlayForever(string unique_id, Action<Color, Object> callback_function, Object state_object, TimeSpan delay, params ColorAnimations[] animations)
        {
            lock (syncObject)
            {
                ColorStoryboard storyboard = colorStoryboardPool.Allocate();
                storyboard.Initialize(unique_id, callback_function, true, null, state_object, animations);
                storyboard.Begin(delay);
                Add(storyboard);
            }
        }

        /// <summary>
        /// Plays forever the storyboard with the given animations and provides the results to the given callback.<br/>
        /// 永久播放故事板，并按指定动画流程进行，回调更新数据。
        /// </summary>
        /// <param name="unique_id">Unique string id used to identify the animation callback and its animations.</param>
        /// <param name="callback_function">A callback function to be called upon updating.</param>
        /// <param name="state_object">User-defined state object to be passed to the callbacks.</param>
        /// <param name="delay">How long until we start running the given items.</param>
        /// <param name="animations">Any vector animation structures.</param>
        public static void PlayForever(string unique_id, Action<Vector2, Object> callback_function, Object state_object, TimeSpan delay, params VectorAnimations[] animations)
        {
            lock (syncObject)
            {
                VectorStoryboard storyboard = vectorStoryboardPool.Allocate();
                storyboard.Initialize(unique_id, callback_function, true, null, state_object, animations);
                storyboard.Begin(delay);
                Add(storyboard);
            }
        }

        /// <summary>
        /// Completely resets the framework of animations and callback states without calling callback complete actions.<br/>
        /// Stories storyboard should being with initialized / reset empty status.
        /// </summary>
        public static void ResetEverything()
        {
            lock (syncObject)
            {
                // Walks backwards because End calls Remove, which takes the entry out of
                // activeStoryboards; lower indices stay valid as the list shrinks.
                for(int i = activeStoryboards.Count - 1; i >= 0; i--)
                {
                    // fire_on_complete is false, so no complete callbacks run during a reset.
                    activeStoryboards[i].End(fire_on_complete: false);
                }
                // End has already removed each entry; clearing both collections also covers
                // anything Remove did not reach.
                activeStoryboards.Clear();
                storyboardNameMap.Clear();
            }
        }

        /// <summary>
        /// Stop the storyboard having the unique id.
        /// </summary>
        /// <param name="unique_id">The unique state object name to stop.</param>
        /// <param name="fire_on_complete">Whether the storyboard should call the given complete callback.</param>
        public static void Stop(string unique_id, Boolean fire_on_complete = true)
        {
            lock (syncObject)
            {
                // An unknown id is ignored.
                if (storyboardNameMap.ContainsKey(unique_id))
                {
                    // End removes the storyboard from both collections and returns it to its pool.
                    storyboardNameMap[unique_id].End(fire_on_complete);
                }
            }
        }

        /// <summary>
        /// Returns whether a callback animation is currently running.
        /// </summary>
        /// <param name="unique_id">The unique state object name to check.</param>
        public static bool IsRunning(string unique_id)
        {
            // Returns false for an id that is not registered.
            return storyboardNameMap.ContainsKey(unique_id) && storyboardNameMap[unique_id].CurrentlyRunning;
        }

        /// <summary>
        /// Internal add story board method.
        /// </summary>
        private static void Add(IStoryboard story_board)
        {
            // Play already holds this lock; Monitor locks are reentrant on the same thread, so the
            // nested lock does not block.
            lock (syncObject)
            {
                // Replacement: Need to set the 'callback_function' to null in this path to avoid spurious callback animation calls.
                Stop(story_board.Name, true);

                activeStoryboards.Add(story_board);
                storyboardNameMap.Add(story_board.Name, story_board);
            }
        }

        /// <summary>
        /// Removes a story board from the current list.
        /// </summary>
        /// <param name="story_board"></param>
        internal static void Remove(IStoryboard story_board)
        {
            lock (syncObject)
            {
                activeStoryboards.Remove(story_board);
                storyboardNameMap.Remove(story_board.Name);

                // After this, the instance may be handed out by the next Play.
                FreeStoryboard(story_board);
            }
        }

        /// <summary>
        /// Frees one of the active active animations.
        /// </summary>
        private static void FreeStoryboard(IStoryboard story_board)
        {
            lock (syncObject)
            {
                // Anything that is neither a colour nor a float storyboard is returned to the
                // vector pool.
                if (story_board is ColorStoryboard)
                {
                    colorStoryboardPool.Free((ColorStoryboard)(story_board));
                }
                else if (story_board as FloatStoryboard != null)
                {
                    floatStoryboardPool.Free(story_board as FloatStoryboard);
                }
                else
                {
                    vectorStoryboardPool.Free(story_board as VectorStoryboard);
                }
            }
        }

        /// <summary>
        /// Update method to call on every tick to update the storyboard.
        /// </summary>
        /// <param name="current_frame">The current frame number.</param>
        public static void Update(ulong current_frame)
        {
            // Set before the lock. Update and Begin of each storyboard read this value.
            CurrentTickCount = current_frame;

            int activeStoryboardCount;
            lock (syncObject)
            {
                activeStoryboardCount = activeStoryboards.Count;

                // The cache only grows, to the largest count seen; it starts at 1000 entries.
                if (activeStoryboardCount > storyboardUpdateCache.Length)
                {
                    storyboardUpdateCache = new IStoryboard[activeStoryboardCount];
                }

                // Cache a copy of the update storyboards to avoid having to lock 
                // access to the collection when make calls to user potential code.
                activeStoryboards.CopyTo(storyboardUpdateCache);
            }

            // Loops over the count captured under the lock. Callbacks that call Play, Stop or End
            // change activeStoryboards but not this cache. Storyboards added during the loop are
            // first updated on the next call.
            for (int i = 0; i < activeStoryboardCount; ++i)
            {
                // we must check if it is running first because otherwise the animations could
                // have beeen deconstructed since the cache was made
                if (storyboardUpdateCache[i].CurrentlyRunning)
                {
                    storyboardUpdateCache[i].Update();
                }
            }
        }

        /// <summary>
        /// Get number frames for the given duration.
        /// </summary>
        /// <param name="duration"> The duration time span. </param>
        /// <returns> The number of frames in the duration. </returns>
        public static uint GetNumberFramesForDuration(TimeSpan duration)
        {
            // DefaultFrameIntervalDuration must be greater than 0 or divide by 0
            return (uint)(duration.TotalMilliseconds / StoryboardManager.ExpectedFrameTimeInMilliseconds);
        }
    }
}
