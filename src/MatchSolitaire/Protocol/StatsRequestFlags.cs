/*
 * Bit flags for a stats request; Histogram asks for histogram data.
 */
using System;

namespace MatchSolitaire.Protocol
{
    [Flags]
    public enum StatsRequestFlags
    {
        None,

        Histogram = 1 << 0,
    }
}
