using System;
using System.Collections.Generic;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Detects a player dropping cards where they cannot go, again and again in a short time.
    /// </summary>
    public sealed class FrenzyDetector
    {
        public static readonly FrenzyDetector Instance = new FrenzyDetector();

        private const int FrenzyCount = 5;
        private static readonly TimeSpan FrenzyWindow = TimeSpan.FromSeconds(10);

        private readonly Queue<TimeSpan> _attemptTimes = new Queue<TimeSpan>();

        private FrenzyDetector()
        {
        }

        /// <summary>
        /// Records an invalid attempt; true when there were too many in the last few seconds.
        /// </summary>
        public bool IsFrenzy(TimeSpan totalGameTime)
        {
            _attemptTimes.Enqueue(totalGameTime);
            while (totalGameTime - _attemptTimes.Peek() > FrenzyWindow)
            {
                _attemptTimes.Dequeue();
            }

            return _attemptTimes.Count >= FrenzyCount;
        }

        public void Reset()
        {
            _attemptTimes.Clear();
        }
    }
}
