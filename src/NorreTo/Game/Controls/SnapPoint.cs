namespace NorreTo.Game.Controls
{
    /// <summary>
    /// A scroll position that a <see cref="ScrollView"/> settles on.
    /// </summary>
    public struct SnapPoint
    {
        public float X;

        public float Y;

        public SnapPoint(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
