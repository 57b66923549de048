/*
 * Identifiers of collectible items: animal figures, their numbered variants, other items such as
 * Coin, Wildcard, Collect, Sink and Hint, and FinalTrophy. Values are explicit and not contiguous,
 * since 5, 7, 12 and 14 have no member, so code can't step through 0 to 62 by incrementing. None
 * is 0, the enum's default.
 */
using NorreTo.Game;

namespace MatchSolitaire.Model
{
    public enum CollectibleId
    {
        None = 0,

        SoccerElephant = 1,

        PartyPlatypus = 2,

        TutuPig = 3,

        MagicBear = 4,

        JugglingSloth = 6,

        BusinessDeer = 8,

        UnicycleHippo = 9,

        SkateboardDog = 10,

        BasketballGiraffe = 11,

        KaraokeChicken = 13,

        Coin = 15,

        Wildcard = 16,

        Collect = 17,

        Sink = 18,


        Penguin = 19,

        Pigeon = 20,

        Owl = 21,

        Crane = 22,

        Camel = 23,

        Rhino = 24,

        Goat = 25,

        Rabbit = 26,

        Beaver = 27,

        Bison = 28,

        Hint = 29,

        Lion = 30,

        Turtle = 31,

        Dragon = 32,

        Dolphin = 33,

        Kangaroo = 34,

        Snail = 35,

        Octopus = 36,

        Chameleon = 37,

        Hedgehog = 38,

        Husky = 39,

        Otters = 40,

        Orangutan = 41,

        Nessie = 42,

        MythicDragon = 43,

        Pegasus = 44,

        Lloodle = 45,

        Phoenix = 46,

        /// <summary>
        /// Nessie1 to Nessie3 take 47 to 49. MythicDragon, Pegasus, Lloodle and Phoenix each get
        /// three numbered members the same way, up to 61.
        /// </summary>
        Nessie1 = 47,

        Nessie2 = 48,

        Nessie3 = 49,

        MythicDragon1 = 50,

        MythicDragon2 = 51,

        MythicDragon3 = 52,

        Pegasus1 = 53,

        Pegasus2 = 54,

        Pegasus3 = 55,

        Lloodle1 = 56,

        Lloodle2 = 57,

        Lloodle3 = 58,

        Phoenix1 = 59,

        Phoenix2 = 60,

        Phoenix3 = 61,

        FinalTrophy = 62,
    }
}
