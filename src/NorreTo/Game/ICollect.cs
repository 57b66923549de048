namespace NorreTo.Game
{
    /// <summary>
    /// Marks a type that can be queued in a <see cref="ReusableQueue{T}"/>.
    /// </summary>
    public interface ICollect
    {
    }
}
