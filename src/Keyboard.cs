/*
 * Keeps the two latest XNA keyboard snapshots so callers can ask whether a key is held or was
 * pressed this frame. Update must run each frame before the queries.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public static class Keyboard
{
    private static TimeSpan _totalGameTime;
    private static KeyboardState _currentKeyState;
    private static KeyboardState _previousKeyState;

    public static void Update(GameTime gameTime)
    {
        // A second Update within the same game time is ignored, so it cannot overwrite the
        // previous snapshot and erase the press edge.
        if (gameTime.TotalGameTime != _totalGameTime)
        {
            _totalGameTime = gameTime.TotalGameTime;
            _previousKeyState = _currentKeyState;
            _currentKeyState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
        }
    }

    public static bool IsKeyDown(Keys key)
    {
        return _currentKeyState.IsKeyDown(key);
    }

    public static bool WasKeyPressed(Keys key)
    {
        // True only on the first frame the key is down, because the earlier snapshot must show it
        // up.
        return _currentKeyState.IsKeyDown(key) && !_previousKeyState.IsKeyDown(key);
    }
}
