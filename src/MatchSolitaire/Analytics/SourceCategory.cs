/*
 * Where an earned currency or power-up came from, logged by its enum name.
 */
namespace MatchSolitaire.Analytics
{
    public enum SourceCategory
    {
        InAppPurchase,
        VirtualPurchase,
        ChestReward,
        OfferwallReward,
        LevelAdReward,
        LevelReward,
    }
}
