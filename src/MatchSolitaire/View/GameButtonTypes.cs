/*
 * Buttons of the in-game menu and of the game-over screen. GameOverButton defaults to None, while
 * GameMenuButton's default value 0 is SkipGame.
 */
using MatchSolitaire.Model;
using MatchSolitaire.Store;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.PlatformServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace MatchSolitaire.View
{
    public enum GameMenuButton
    {
        SkipGame,
        Restart,
        Quit,
        Solve,
        Hint,
    }

    public enum GameOverButton
    {
        None,
        Next,
        Quit,
        Replay,
        Reward
    }
}
