namespace NorreTo.Game
{
    public interface IObjectPool<T>
    {
        /// <summary>
        /// Allocates an object from the pool.
        /// </summary>
        T Allocate();

        /// <summary>
        /// Frees a previously allocated object.
        /// </summary>
        void Free(T obj);

        /// <summary>
        /// Gets the number of free objects in the pool.
        /// </summary>
        int FreeCount { get; }

        /// <summary>
        /// Gets the number of objects that have allocated and not yet
        /// been freed.
        /// </summary>
        int AllocatedCount { get; }

        /// <summary>
        /// Gets the number of objects allocated by the pool.
        /// </summary>
        int TotalCount { get; }
    }
}
