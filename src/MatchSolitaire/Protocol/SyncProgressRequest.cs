/*
 * Flags for progress synchronization. Request flags use bits 2 to 4 (values 4, 8 and 16); response
 * flags, which say what a reply includes, use bits 0 and 1.
 */
using System;

namespace MatchSolitaire.Protocol
{
    [Flags]
    public enum SyncProgressRequestFlags
    {
        None = 0,

        SyncDeviceStatistics = 1 << 2,

        GetEventStatistics = 1 << 3,

        UpdateEventStatistics = 1 << 4,
    }

    [Flags]
    public enum SyncProgressResponseFlags
    {
        None = 0,

        IncludesDeviceStatistics = 1 << 0,

        IncludesEventStatistics = 1 << 1,
    }
}
