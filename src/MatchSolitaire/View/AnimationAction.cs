/*
 * Delegate that runs an animation and receives the action to invoke once it completes.
 */
using System;

namespace MatchSolitaire.View
{
    public delegate void AnimationAction(Action completionAction);
}
