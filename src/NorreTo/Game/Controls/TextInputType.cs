/*
 * Kind of input a text field takes: text, number or email.
 */
namespace NorreTo.Game.Controls
{
    public enum TextInputType
    {
        Text,
        Number,
        Email,
    }
}
