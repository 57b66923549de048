using System;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// The exception that is thrown when an attempt to show the virtual keyboard panel is blocked because the text input control is already opened for edit.
    /// </summary>
    public class TextInputAlreadyVisibleException : Exception
    {
        /// <summary>
        /// Both constructors use this fixed message. No constructor takes a custom message, so
        /// callers can only add an inner exception.
        /// </summary>
        private const string DefaultMessage = "The text input control is already visible.";

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInputAlreadyVisibleException"/> class.
        /// </summary>
        public TextInputAlreadyVisibleException() :
            base(DefaultMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInputAlreadyVisibleException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a <c>catch</c> block that handles the inner exception.</param>
        public TextInputAlreadyVisibleException(Exception innerException) :
            base(DefaultMessage, innerException)
        {
        }
    }
}
