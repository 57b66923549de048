/*
 * Pairs a success flag with a value, so async methods can report failure without out parameters;
 * Failed carries the type's default value.
 */
namespace MatchSolitaire.ViewModel
{
    public struct AsyncResult<T>
    {
        public static readonly AsyncResult<T> Failed = new AsyncResult<T>(false, default(T));

        public static AsyncResult<T> Succeeded(T result)
        {
            return new AsyncResult<T>(true, result);
        }

        private AsyncResult(bool success, T value)
        {
            this.Success = success;
            this.Value = value;
        }

        public bool Success { get; }
        public T Value { get; }
    }
}
