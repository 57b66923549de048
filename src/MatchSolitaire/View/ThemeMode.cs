/*
 * Light or dark colour theme; Light is the default value.
 */
using NorreTo;

namespace MatchSolitaire.View
{
    public enum ThemeMode
    {
        Light,

        Dark,
    }
}
