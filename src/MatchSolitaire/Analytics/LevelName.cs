/*
 * Wraps a level's name so analytics calls take a typed value; it converts implicitly to string,
 * and a null LevelName gives null.
 */
namespace MatchSolitaire.Analytics
{
    public sealed class LevelName
    {
        private readonly string _name;

        public LevelName(string name)
        {
            _name = name;
        }

        public static implicit operator string(LevelName levelName)
        {
            return levelName?._name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
