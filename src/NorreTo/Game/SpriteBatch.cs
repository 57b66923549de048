/*
 * Holds a list of one sprite type, updates every sprite each frame and draws them grouped by
 * ascending SortOrder. Add, Remove, Clear, RemoveAll, Find and StopAnimation work on the list
 * under one lock, and the changing ones mark it dirty. Update, Draw and enumeration instead read
 * an array snapshot that Snapshot rebuilds from the list while dirty, so list changes reach them
 * after the next Update or Snapshot call. The batch-level Visible and Enabled flags gate Draw and
 * Update without touching each sprite's own IsVisible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// 精灵批量管理器（SpriteBatch）<br/>
    /// 泛型 强类型集合，直接操作指定类型Sprite。
    /// </summary>
    /// <typeparam name="TSprite">Sprite</typeparam>
    public sealed class SpriteBatch<TSprite> : IEnumerable<TSprite> where TSprite : Sprite
    {
        #region private fields
        /// <summary>
        /// 主精灵列表（存储对象）。
        /// </summary>
        private List<TSprite> _sprites;

        /// <summary>
        /// Sprite快照，均保证存在的精灵都能被正确更新与绘制。
        /// </summary>
        private IEnumerable<TSprite> _snapshot;

        /// <summary>
        /// 是否要刷新快照（如添加/删除后需要刷新）。
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// 批量对象线程安全锁。
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// 单组批渲染是否可见。
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// 单组批渲染是否可用（工作）。
        /// </summary>
        private bool _isEnabled;
        #endregion

        #region constructor
        /// <summary>
        /// 初始化SpriteBatch实例。
        /// </summary>
        /// <param name="capacity">精灵初始存储容量（默认0）。</param>
        public SpriteBatch(int capacity = 0)
        {
            if (capacity == 0)
            {
                _sprites = new List<TSprite>();
            }
            else
            {
                _sprites = new List<TSprite>(capacity);
            }
            // An empty array lets Update, Draw and enumeration run before the first Snapshot
            // without a null check.
            _snapshot = new TSprite[0];

            // 初始组默认可见且可用
            _isVisible = true;
            _isEnabled = true;
        }
        #endregion

        #region public properties

        /// <summary>
        /// 可见性控制（用于获取批量对象的可见性及设置，与内部Sparite元素属性无关）。
        /// </summary>
        public bool Visible    // redefine the sprite visibility at current batch level
        {
            get => _isVisible;
            set => _isVisible = value;
        }

        /// <summary>
        /// 可用状态控制（用于获取批量对象的可用性及设置，与内部Sparite元素属性无关）。
        /// </summary>
        public bool Enabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        /// <summary>
        /// 特效（可选），为批量对象设置特效。
        /// </summary>
        public EffectInstance Effect { get; set; }

        #endregion

        #region public methods
        /// <summary>
        /// 添加精灵（线程安全）。<br/>
        /// </summary>
        /// <param name="sprite">精灵实例</param>
        public void Add(TSprite sprite)
        {
            // Null is rejected before taking the lock. There is no duplicate check, so the same
            // sprite can be added twice and then gets two InternalUpdate calls and is drawn twice
            // per frame. Load runs inside the lock before the list changes, so a throwing Load
            // leaves the list as it was.
            if (sprite == null) throw new ArgumentNullException(nameof(sprite));

            lock (_syncObject)
            {
                sprite.Load();
                _sprites.Add(sprite);
                _isDirty = true;
            }
        }

        /// <summary>
        /// 移除指定精灵（线程安全）。<br/>
        /// </summary>
        /// <param name="sprite">精灵实例</param>
        public bool Remove(TSprite sprite)
        {
            bool removed;
            lock (_syncObject)
            {
                // List.Remove takes out only the first occurrence, so a sprite added twice stays
                // in once. Since Add rejects null, a null argument finds nothing and returns false
                // without calling Unload.
                removed = _sprites.Remove(sprite);
                if (removed)
                {
                    sprite.Unload();
                    // The sprite stays in the current snapshot until the next rebuild, so an
                    // Update or Draw already holding the old array can still reach it after
                    // Unload.
                    _isDirty = true;
                }
            }
            return removed;
        }

        /// <summary>
        /// 清空所有精灵（线程安全）。
        /// </summary>
        public void Clear()
        {
            lock (_syncObject)
            {
                foreach (var sprite in _sprites)
                {
                    sprite.Unload();
                }
                _sprites.Clear();
                _isDirty = true;
            }
        }

        /// <summary>
        /// 按条件批量移除精灵（线程安全）。
        /// </summary>
        /// <param name="match">条件委托</param>
        /// <returns>被移除的数量</returns>
        public int RemoveAll(Predicate<TSprite> match)
        {
            int removedCount = 0;
            lock (_syncObject)
            {
                foreach (var sprite in _sprites)
                {
                    // match runs twice per sprite: once here to count and unload, and again inside
                    // List.RemoveAll below. It must give the same answer both times; otherwise the
                    // two counts differ and an Exception is thrown after this pass has already
                    // unloaded its matches.
                    if (match(sprite))
                    {
                        removedCount++;
                        sprite.Unload();
                    }
                }
                if (removedCount != _sprites.RemoveAll(match))
                {
                    throw new Exception("Unexpected sprite count");
                }
                _isDirty = true;
            }
            return removedCount;
        }

        /// <summary>
        /// 按条件查找第一个精灵（线程安全）。
        /// </summary>
        /// <param name="match">条件委托</param>
        /// <returns>符合条件的第一个精灵</returns>
        public TSprite Find(Predicate<TSprite> match)
        {
            lock (_syncObject)
            {
                // Searches the list rather than the snapshot, so it sees sprites added since the
                // last rebuild; with no match it returns the type default, null.
                return _sprites.Find(match);
            }
        }
        #endregion

        #region private/internal methods
        /// <summary>
        /// 当主数组除于 '_dirty' 状态时，对当前主数组创建快照（线程安全）。
        /// </summary>
        public void Snapshot()
        { 
            // The unlocked check skips the lock on frames with no changes. The check inside the
            // lock repeats it because another thread may have rebuilt the snapshot in between.
            // ToArray makes a new array, so later list changes never alter one already handed out.
            if (_isDirty)
            {
                lock (_syncObject)
                {
                    if (_isDirty)
                    {
                        _snapshot = _sprites.ToArray();
                        _isDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// 停止所有精灵的动画（线程安全）。
        /// </summary>
        internal void StopAnimation()
        {
            lock (_syncObject)
            {
                foreach (var sprite in _sprites)
                {
                    sprite.StopAnimation();
                }
            }
        }

        /// <summary>
        /// 更新所有精灵的状态（如动画、位置等）。
        /// </summary>
        /// <param name="gameTime">游戏时间</param>
        public void Update(GameTime gameTime)
        {
            if(_isDirty)    // 当队列除于脏状态时
            { 
                Snapshot(); // 更新快照
            }   // 因为锁状态：执行Update同时也等待Snapshot更新完成再执行（脏状态判断排除快照压力）
            // The snapshot is refreshed before this check, so adds and removes still reach Draw
            // and enumeration while the batch is disabled.
            if (!_isEnabled) return;    // 若是深度更新渲染，需要判定设置不可用时退出，即到此为止
            foreach (var sprite in _snapshot)
            {
                sprite.InternalUpdate(gameTime);
            }
        }

        /// <summary>
        /// 绘制所有精灵。
        /// </summary>
        /// <param name="context">绘图上下文</param>
        /// <param name="gameTime">游戏时间</param>
        public void Draw(DrawContext context, GameTime gameTime)
        {
            if (!_isVisible) return;    // 若没有可绘制的显示则长期不执行
            // Apply specific effect to current sprite batch render
            EffectInstance effect = Effect;
            // Effect is read once into a local, so BeginEffect and the matching EndEffect below
            // follow the same value even if Effect is set during drawing.
            if(effect != null)
            {
                // Tell SpriteBatch will render in current set effect (default or none).
                context.BeginEffect(effect);
            }
            // sort sprites
            int order, minOrder, i = 0;
            // Copied to a local so every pass walks the same array even if Snapshot replaces the
            // field meanwhile.
            var snapshot = _snapshot;
            do
            {
                // Each pass draws the visible sprites whose SortOrder equals order, in snapshot
                // order, and leaves in i the smallest SortOrder above order; if none exists, i
                // stays equal to order and the loop ends. Passes start at 0, so only SortOrder 0
                // or above is reached. Example with A=3, B=0, C=3, D=1: pass 0 draws B, pass 1
                // draws D, pass 3 draws A then C.
                order = i;
                foreach(var sprite in snapshot)
                {
                    if (!sprite.IsVisible) continue;
                    if (sprite.SortOrder == order)
                    {
                        sprite.InternalDraw(context, gameTime);
                    }
                    else if (sprite.SortOrder > order)
                    {
                        if(i == order || sprite.SortOrder < i)
                        {
                            // this is how we find the next order;
                            i = sprite.SortOrder;
                        }
                    }
                }
            } while (i > order);
            if (effect != null)
            {
                // Tell SpriteBatch will end render in current set effect (default or none).
                context.EndEffect();
            }
        }

        /// <summary>
        /// 返回线程安全的枚举器，遍历当前保证有效的快照。
        /// </summary>
        public IEnumerator<TSprite> GetEnumerator()
        {
            // 返回绘制用的只读快照副本，保证线程安全
            return _snapshot.GetEnumerator();
        }

        /// <summary>
        /// 非泛型枚举器实现，遍历当前保证有效的快照。
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // 返回绘制用的只读快照副本，保证线程安全
            return _snapshot.GetEnumerator();
        }
        #endregion
    }
}
