namespace MatchSolitaire.View
{
    /// <summary>
    /// Creates and holds the scenes that the game returns to, so that each keeps its state between visits.
    /// </summary>
    public static class SceneManager
    {
        public static JourneyStartScene JourneyStartScene { get; private set; }

        public static PlayScene PlayScene { get; private set; }

        public static StoreScene StoreScene { get; private set; }

        public static GiftSendScene GiftSendScene { get; private set; }

        public static void Initialize(GameMain game)
        {
            JourneyStartScene = new JourneyStartScene(game) { IsCached = true };
            PlayScene = new PlayScene(game) { IsCached = true };
            StoreScene = new StoreScene(game) { IsCached = true };
            GiftSendScene = new GiftSendScene(game) { IsCached = true };
        }
    }
}
