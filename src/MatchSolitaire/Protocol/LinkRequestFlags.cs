/*
 * Bit flags for device-link requests: getting a nonce, creating a link code, linking a device.
 */
using System;

namespace MatchSolitaire.Protocol
{
    [Flags]
    public enum LinkRequestFlags
    {
        None,

        GetNonce = 1 << 0,

        CreateLinkCode = 1 << 1,

        LinkDevice = 1 << 2,
    }
}
