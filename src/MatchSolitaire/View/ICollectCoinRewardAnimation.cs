/*
 * Plays a coin reward animation for a Reward and returns a TimeSpan.
 */
using System;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public interface ICollectCoinRewardAnimation
    {
        TimeSpan DoCollectCoinRewardAnimation(Reward reward);
    }
}
