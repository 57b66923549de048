/*
 * Formats in which game parameters can be expressed: identifier, display or link.
 */
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    public enum CardGameParametersFormat
    {
        Identifier,

        Display,

        Link,
    }
}
