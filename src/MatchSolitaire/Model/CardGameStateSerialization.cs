/*
 * Two-byte member key tokens for serialization, one static class per serialized type: game
 * parameters, game state, card stack and card move. Each field is a static readonly array, so all
 * uses share the same array instance.
 */
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Keys for the members of serialized game parameters: a version and the content.
    /// </summary>
    internal static class CardGameParametersTokens
    {
        internal static readonly byte[] VersionMemberKeyToken = new byte[] { 0xAA, 0x58 };
        internal static readonly byte[] ContentMemberKeyToken = new byte[] { 0xAA, 0x59 };
    }

    /// <summary>
    /// Keys for a serialized game state: version, card stacks, moves, seed, and the game, deck and
    /// suit types.
    /// </summary>
    internal static class CardGameStateTokens
    {
        internal static readonly byte[] VersionMemberKeyToken = new byte[] { 0xAA, 0x59 };
        internal static readonly byte[] CardStacksMemberKeyToken = new byte[] { 0xAA, 0x60 };
        internal static readonly byte[] MovesMemberKeyToken = new byte[] { 0xAA, 0x70 };
        internal static readonly byte[] SeedMemberKeyToken = new byte[] { 0xAA, 0x82 };
        internal static readonly byte[] GameTypeMemberKeyToken = new byte[] { 0xAA, 0x84 };
        internal static readonly byte[] DeckTypeMemberKeyToken = new byte[] { 0xAA, 0x85 };
        internal static readonly byte[] SuitTypeMemberKeyToken = new byte[] { 0xAA, 0x86 };
    }

    /// <summary>
    /// Keys for one card stack: its stack type and its cards.
    /// </summary>
    internal static class CardStackTokens
    {
        internal static readonly byte[] StackTypeMemberKeyToken = new byte[] { 0xAA, 0x10 };

        internal static readonly byte[] CardsMemberKeyToken = new byte[] { 0xAA, 0x20 };
    }

    /// <summary>
    /// Keys for one card move: its move type, source and target stack indexes, number of cards,
    /// score and a card stack type.
    /// </summary>
    internal static class CardMoveTokens
    {

        internal static readonly byte[] TypeMemberKeyToken = new byte[] { 0xAA, 0x30 };
        internal static readonly byte[] SourceStackIndexMemberKeyToken = new byte[] { 0xAA, 0x31 };
        internal static readonly byte[] TargetStackIndexMemberKeyToken = new byte[] { 0xAA, 0x32 };
        internal static readonly byte[] NumberOfCardsMemberKeyToken = new byte[] { 0xAA, 0x33 };
        internal static readonly byte[] ScoreMemberKeyToken = new byte[] { 0xAA, 0x34 };
        internal static readonly byte[] CardStackTypeMemberKeyToken = new byte[] { 0xAA, 0x35 };
    }
}
