/*
 * Voice-over keys, mostly tutorial steps grouped by tutorial, with None at 0. Values follow
 * declaration order, so Tutorial3_BottomRows, declared last, is 17 rather than next to the other
 * Tutorial3 keys.
 */
namespace MatchSolitaire.View
{
    public enum VoiceOverKey
    {
        None,

        Tutorial1_Goal,

        Tutorial1_CollectFours,

        Tutorial1_SelectFours,

        Tutorial1_CollectNext,

        Tutorial1_TwoRemaining,

        Tutorial1_OneRemaining,

        Tutorial2_DragTwo,

        Tutorial2_MoveThreeUncoverAce,

        Tutorial2_CollectAces,

        Tutorial2_MoveThreeUncoverTwo,

        Tutorial2_CollectMatches,

        Tutorial3_DragThree,

        Tutorial3_Collect,

        Tutorial3_KeepCollecting,

        Levels_Description,

        Hint_Winnable,

        Tutorial3_BottomRows,
    }
}
