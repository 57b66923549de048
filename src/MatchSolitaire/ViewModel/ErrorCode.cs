using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Generic error codes used as a common return value.
    /// </summary>
    public struct ErrorCode
    {
        /// <summary>Represents an undefined error code.</summary>
        public static readonly ErrorCode Undefined = int.MinValue;

        /// <summary>Represents a success code.</summary>
        public static readonly ErrorCode Success = 0;

        /// <summary>The request could not reach the server or its answer could not be read.</summary>
        public static readonly ErrorCode CommunicationError = -1;

        /// <summary>The server requires a newer version of the game.</summary>
        public static readonly ErrorCode UpgradeRequired = 1;

        /// <summary>The link code was made on this device: it must be entered on the other one.</summary>
        public static readonly ErrorCode LinkingLimitExceeded = 2;

        /// <summary>
        /// False in default(ErrorCode), which lets a default value read as int.MinValue (Undefined)
        /// rather than 0 (Success).
        /// </summary>
        private readonly bool IsDefined;
        private readonly int Value;

        private ErrorCode(int value)
        {
            this.Value = value;
            this.IsDefined = true;
        }

        public static implicit operator ErrorCode(int value)
        {
            // int.MinValue maps to the default value, so Undefined and default(ErrorCode) are the
            // same, and both convert back to int.MinValue.
            if (value == int.MinValue)
                return default(ErrorCode);
            return new ErrorCode(value);
        }

        public static implicit operator int(ErrorCode result)
        {
            if (!result.IsDefined)
                return int.MinValue;
            return result.Value;
        }
    }
}
