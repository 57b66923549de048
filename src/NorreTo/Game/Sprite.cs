/*
 * Base type for 2D elements that carry position, extra translation, scale, rotation, opacity, tint
 * and a draw order, and that animate five of those values through their own eased animation
 * instances. The Translate, Scale, Fade and Rotate methods only configure and start an animation.
 * The properties themselves change later, when SpriteBatch calls InternalUpdate once per frame and
 * each running animation's Value is copied back. After the animations, the overridable Update hook
 * runs, and drawing goes through InternalDraw to the derived Draw. Load and Unload are empty hooks
 * that SpriteBatch calls when a sprite is added and removed.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Defines a 2D sprite.<br/>
    /// 定义一个二维通用视觉元素，支持位置、缩放、旋转、透明度等属性，并利用动画系统实现属性过渡动画。
    /// </summary>
    public abstract class Sprite
    {
        #region private fields
        // 平移动画实例
        private Vector2Animation _translateAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        // 缩放动画实例
        private Vector2Animation _scaleAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        // 透明度动画实例
        private FloatAnimation _opacityAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        // 旋转动画实例
        private FloatAnimation _rotationAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        // 位移偏移动画实例
        private readonly Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));

        #endregion

        #region constructor

        /// <summary>
        /// Sets the values that differ from type defaults: white tint, unit scale, full opacity and
        /// visible. Position, Translation, Rotation, Size and SortOrder keep their defaults, so a
        /// new sprite sits at (0,0) with SortOrder 0. These properties are virtual, so a derived
        /// override of one of these setters runs here before the derived constructor body.
        /// </summary>
        protected Sprite() : base()
        {
            Color = Color.White;
            Scale = Vector2.One;
            Opacity = 1.0f;
            IsVisible = true;
        }
        #endregion
        #region public properties
        /// <summary>
        /// 是否可见。绘制前自动检查，优化剔除。
        /// </summary>
        public virtual bool IsVisible { get; set; }

        /// <summary>
        /// 是否处于动画中，只要有一个属性在动画即为true。
        /// </summary>
        public virtual bool IsAnimating => _translateAnimation.IsRunning || _scaleAnimation.IsRunning || _opacityAnimation.IsRunning || _rotationAnimation.IsRunning || _translateDeltaAnimation.IsRunning;

        /// <summary>
        /// 尺寸。
        /// </summary>
        public virtual Size Size { get; set; }

        /// <summary>
        /// 主位置（位移、平移基准）。
        /// </summary>
        public virtual Vector2 Position { get; set; }

        /// <summary>
        /// 附加位移，叠加到Position。
        /// </summary>
        public virtual Vector2 Translation { get; set; }  // additional optional translation (added to current Position)

        /// <summary>
        /// 缩放。
        /// </summary>
        public virtual Vector2 Scale { get; set; }

        /// <summary>
        /// 旋转（弧度）。
        /// </summary>
        public virtual Angle Rotation { get; set; }

        /// <summary>
        /// 旋转/缩放基准点（锚点）。
        /// </summary>
        public virtual Origin Origin { get; set; }

        /// <summary>
        /// 颜色（叠加色/渐变色）。
        /// </summary>
        public virtual Color Color { get; set; }

        /// <summary>
        /// 透明度（0~1）。
        /// </summary>
        public virtual float Opacity { get; set; }

        /// <summary>
        /// 排序依据（影响多个重叠素材的绘制前后顺序）。
        /// </summary>
        public virtual int SortOrder { get; set; }

        #endregion

        #region public method

        /// <summary>
        /// 加载资源（可重写，用于异步加载图片等资源）。
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// 卸载资源（可重写，用于清理资源）。
        /// </summary>
        public virtual void Unload()
        {
        }

        #region 属性动画接口定义
        /// <summary>
        /// 从指定位置(translateFrom)平移到目标（translateTo），支持延迟、时长、缓动、回调、循环。
        /// </summary>
        /// <param name="translateFrom">起始位置。</param>
        /// <param name="translateTo">目标位置。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void TranslateFrom(Vector2 translateFrom, Vector2 translateTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            // A null ease is replaced by a new CubicEase in EaseOut mode, the curve the field
            // started with, so a custom ease from an earlier call does not carry over. TranslateTo
            // drives the same animation instance, so whichever starter is called last sets the
            // easing, loop flag and endpoints of the Position animation.
            _translateAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateAnimation.Loop = loop;
            // Start receives endAction ahead of startAction, the reverse of this method's
            // parameter order, and every starter in this class passes them that way. Position
            // itself is not touched here and only changes when InternalUpdate copies the
            // animation's Value.
            _translateAnimation.Start(translateFrom, translateTo, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 从当前位置(Position)平移到目标（positionTo），支持延迟、时长、缓动、回调、循环。
        /// </summary>
        /// <param name="positionTo">目标位置。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void TranslateTo(Vector2 positionTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _translateAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateAnimation.Loop = loop;
            // The start point is Position read at call time. If a translation is already running,
            // that is wherever the last InternalUpdate left the sprite, so retargeting mid-move
            // continues from the current spot rather than jumping back.
            _translateAnimation.Start(Position, positionTo, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 对Translation属性做动画（叠加到Position）。
        /// </summary>
        /// <param name="fromDelta">起始位移。</param>
        /// <param name="toDelta">目标位移。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            // This is the only starter that writes its start value straight into the property, so
            // the offset applies at once, even while the delay is pending. Translation has its own
            // animation instance, separate from the Position one, so a delta animation and a
            // TranslateTo can run at the same time.
            Translation = fromDelta;
            _translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateDeltaAnimation.Loop = loop;
            _translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 缩放动画，从指定初始值到目标。
        /// </summary>
        /// <param name="scaleFrom">起始缩放。</param>
        /// <param name="scaleTo">目标缩放。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void ScaleFrom(Vector2 scaleFrom, Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _scaleAnimation.Loop = loop;
            // ScaleFrom and ScaleTo share one animation instance, so starting either replaces the
            // other's settings. Scale keeps its current value until the next InternalUpdate writes
            // the animation's Value.
            _scaleAnimation.Start(scaleFrom, scaleTo, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 缩放动画，从当前缩放到目标缩放。
        /// </summary>
        /// <param name="scaleTo">目标缩放。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void ScaleTo(Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _scaleAnimation.Loop = loop;
            // Starts from the current Scale, which the constructor set to Vector2.One; with
            // scaleTo (2, 2) and no earlier scale animation, the run goes from (1, 1) to (2, 2).
            _scaleAnimation.Start(Scale, scaleTo, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 渐隐/渐显动画，从指定透明度到目标。
        /// </summary>
        /// <param name="fadeFrom">起始透明度。</param>
        /// <param name="fadeTo">目标透明度。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void FadeFrom(float fadeFrom, float fadeTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _opacityAnimation.Loop = loop;
            _opacityAnimation.Start(fadeFrom, fadeTo, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 渐隐/渐显动画，从当前透明度到目标。
        /// </summary>
        /// <param name="fadeTo">目标透明度。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void FadeTo(float fadeTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _opacityAnimation.Loop = loop;
            // Starts from the current Opacity, which is 1 after construction, so FadeTo(0, ...) on
            // a new sprite fades it out from fully opaque. Nothing here keeps fadeTo inside the
            // 0..1 range noted on Opacity.
            _opacityAnimation.Start(Opacity, fadeTo, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 旋转动画，从指定弧度到目标。
        /// </summary>
        /// <param name="rotateFrom">起始弧度。</param>
        /// <param name="rotateTo">目标弧度。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void RotateFrom(Angle rotateFrom, Angle rotateTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _rotationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _rotationAnimation.Loop = loop;
            // The rotation animation holds a plain float, so both angles go in as radians.
            // InternalUpdate turns the animated value back into an Angle with Angle.FromRadians
            // before assigning Rotation.
            _rotationAnimation.Start(rotateFrom.Radians, rotateTo.Radians, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 旋转动画，从当前弧度到目标。
        /// </summary>
        /// <param name="rotateTo">目标弧度。</param>
        /// <param name="delay">动画延迟。</param>
        /// <param name="duration">动画时长。</param>
        /// <param name="startAction">动画开始回调。</param>
        /// <param name="endAction">动画结束回调。</param>
        /// <param name="ease">缓动函数。</param>
        /// <param name="loop">是否循环。</param>
        public void RotateTo(Angle rotateTo, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _rotationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _rotationAnimation.Loop = loop;
            // Reads Rotation.Radians at call time, so a rotation already in progress continues
            // from its latest written angle.
            _rotationAnimation.Start(Rotation.Radians, rotateTo.Radians, delay, duration, endAction, startAction);
        }

        /// <summary>
        /// 停止所有属性动画。
        /// </summary>
        public virtual void StopAnimation()
        {
            // Stops all five animations, including the Translation one; there is no call here that
            // stops a single property. InternalUpdate writes a property only while its animation
            // reports IsRunning, so once stopped each property keeps the last value written into
            // it.
            _translateAnimation.Stop();
            _scaleAnimation.Stop();
            _opacityAnimation.Stop();
            _rotationAnimation.Stop();
            _translateDeltaAnimation.Stop();
        }
        #endregion

        #endregion

        #region private/internal methods
        /// <summary>
        /// 内部更新入口，每帧调用。包括所有属性动画及用户自定义更新逻辑。
        /// </summary>
        /// <param name="gameTime">游戏时间。</param>
        internal void InternalUpdate(GameTime gameTime)
        {
            // IsRunning is checked before Update, so on the frame in which an animation finishes,
            // Update still runs and its Value from that step is copied into the property. The five
            // blocks are independent; their order only decides which setter runs first.
            if (_translateAnimation.IsRunning)
            {
                _translateAnimation.Update(gameTime);
                Position = _translateAnimation.Value;
            }
            if (_scaleAnimation.IsRunning)
            {
                _scaleAnimation.Update(gameTime);
                Scale = _scaleAnimation.Value;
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
            if (_translateDeltaAnimation.IsRunning)
            {
                _translateDeltaAnimation.Update(gameTime);
                Translation = _translateDeltaAnimation.Value;
            }

            // Runs after every animated value has been written, so an override sees this frame's
            // Position, Scale, Opacity, Rotation and Translation. Anything it assigns to those
            // properties stays until a running animation overwrites it on the next frame.
            Update(gameTime);
        }

        /// <summary>
        /// 绘制入口，由 SpriteBatch 层级调用（末端绘制），可重写，实现具体渲染效果。
        /// </summary>
        /// <param name="context">绘图上下文。</param>
        /// <param name="gameTime">游戏时间。</param>
        protected abstract void Draw(DrawContext context, GameTime gameTime);

        /// <summary>
        /// SpriteBatch.Draw calls this only for sprites whose IsVisible is true, in ascending
        /// SortOrder, and it forwards unchanged to the derived Draw.
        /// </summary>
        internal void InternalDraw(DrawContext context, GameTime gameTime)
        {
            Draw(context, gameTime);
        }
        #endregion

        #region protected methods
        /// <summary>
        /// 自定义更新方法，可重写以实现每帧动态逻辑。
        /// </summary>
        /// <param name="gameTime">游戏时间。</param>
        protected virtual void Update(GameTime gameTime)
        {
        }
        #endregion
    }
}
