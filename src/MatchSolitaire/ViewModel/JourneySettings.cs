/*
 * Holds a player's journey progress and inventory (level indices, coins, stars, item counts,
 * offerwall credits, ad-removal flag, perfect-game and record counts) as an immutable snapshot
 * with a running version number. Every change goes through a Set or Add method, which copies all
 * fields into a new instance through the private constructor. That constructor adds one to the
 * version it is given, so each derived snapshot carries a Version one higher than its source.
 * FromBytes and ToBytes convert a snapshot to and from a keyed portable binary object, matching
 * members by the integer keys in MemberKeys rather than by position. Callers must keep the
 * returned instance, since the receiver is never modified.
 */
using System;
using System.IO;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Sealed with a private constructor, so new values come only from Default, FromBytes or the
    /// copy methods below.
    /// </summary>
    public sealed class JourneySettings
    {
        /// <summary>
        /// Rises with every copy made through the constructor; Default starts at 1 because it is
        /// built with version 0.
        /// </summary>
        public readonly ulong Version;
        /// <summary>
        /// Default starts at level 1, and FromBytes replaces a stored value below 1 with
        /// FurthestLevelIndex.
        /// </summary>
        public readonly int CurrentLevelIndex;
        /// <summary>
        /// Only SetCurrentLevel raises this automatically; SetFurthestLevel writes it as given,
        /// even below CurrentLevelIndex.
        /// </summary>
        public readonly int FurthestLevelIndex;
        public readonly int CoinCount;
        public readonly int StarCount;
        /// <summary>
        /// Filled from the constructor's swapItemCount parameter and stored under
        /// MemberKeys.SwapItemCount, so all three names refer to this one value.
        /// </summary>
        public readonly int SinkItemCount;
        public readonly int ShuffleItemCount;
        public readonly int WildItemCount;
        public readonly int CollectItemCount;
        public readonly int HintItemCount;
        /// <summary>
        /// Starts at -1, both in Default and when the key is absent in FromBytes, unlike the other
        /// counts, which start at 0 or 3.
        /// </summary>
        public readonly int OfferwallCreditsCount;
        /// <summary>
        /// Once true it stays true through AddPurchasedItems, which ORs in the product's flag.
        /// </summary>
        public readonly bool IsRemoveAdsPurchased;
        public readonly int PerfectGamesCount;
        public readonly int WorldRecordsCount;

        /// <summary>
        /// Every instance passes through here, including Default and FromBytes results, so the +1
        /// on version applies to all of them. The parameters are not in field order, so callers use
        /// named arguments.
        /// </summary>
        private JourneySettings(
            ulong version,
            int currentLevelIndex,
            int furthestLevelIndex,
            int coinCount,
            int starCount,
            int swapItemCount,
            int shuffleItemCount,
            int wildItemCount,
            int collectItemCount,
            int hintItemCount,
            bool isRemoveAdsPurchased,
            int offerwallCreditsCount,
            int perfectGamesCount,
            int worldRecordsCount)
        {
            // Example: Default passes 0 and gets Version 1; calling SetCoinCount on it passes 1
            // and yields a copy with Version 2.
            Version = version + 1;
            CurrentLevelIndex = currentLevelIndex;
            FurthestLevelIndex = furthestLevelIndex;
            CoinCount = coinCount;
            StarCount = starCount;
            SinkItemCount = swapItemCount;
            ShuffleItemCount = shuffleItemCount;
            WildItemCount = wildItemCount;
            CollectItemCount = collectItemCount;
            HintItemCount = hintItemCount;
            IsRemoveAdsPurchased = isRemoveAdsPurchased;
            OfferwallCreditsCount = offerwallCreditsCount;
            PerfectGamesCount = perfectGamesCount;
            WorldRecordsCount = worldRecordsCount;
        }

        /// <summary>
        /// Starting state for a new player or for missing data: level 1 as both current and
        /// furthest, each of the five item kinds at 3, no coins or stars, offerwall credits at -1,
        /// and Version 1 after the constructor's increment.
        /// </summary>
        public static readonly JourneySettings Default = new JourneySettings(
            version: 0,
            currentLevelIndex: 1,
            furthestLevelIndex: 1,
            coinCount: 0,
            starCount: 0,
            swapItemCount: 3,
            shuffleItemCount: 3,
            wildItemCount: 3,
            collectItemCount: 3,
            hintItemCount: 3,
            isRemoveAdsPurchased: false,
            offerwallCreditsCount: -1,
            perfectGamesCount: 0,
            worldRecordsCount: 0);

        /// <summary>
        /// Passes version - 1 so that the constructor's +1 leaves Version equal to the argument. In
        /// C#'s default unchecked context a ulong 0 wraps to ulong.MaxValue and back to 0, so
        /// SetVersion(0) also stores 0.
        /// </summary>
        public JourneySettings SetVersion(ulong version)
        {
            return new JourneySettings(
                version: version - 1,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Moves the current level and raises FurthestLevelIndex when the new index is higher,
        /// never lowering it. With Furthest 7, SetCurrentLevel(9) gives current 9 and furthest 9,
        /// while SetCurrentLevel(3) gives current 3 and furthest 7.
        /// </summary>
        public JourneySettings SetCurrentLevel(int levelIndex)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: levelIndex,
                furthestLevelIndex: (levelIndex > FurthestLevelIndex) ? levelIndex : FurthestLevelIndex,               
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Writes the furthest index with no comparison against CurrentLevelIndex, so it can end up
        /// below it; Version still rises by one.
        /// </summary>
        public JourneySettings SetFurthestLevel(int levelIndex)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: levelIndex,
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the coin balance; no range is enforced, so a negative argument is stored as is.
        /// </summary>
        public JourneySettings SetCoinCount(int coinCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: coinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Subtracts through SetCoinCount with no lower bound: 10 coins minus 15 gives -5. Only one
        /// copy is made, so Version rises by exactly one.
        /// </summary>
        public JourneySettings SubtractCoinCount(int coinCount)
        {
            return SetCoinCount(CoinCount - coinCount);
        }

        /// <summary>
        /// Replaces the star total without touching coins or levels.
        /// </summary>
        public JourneySettings SetStarCount(int starCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: CoinCount,
                starCount: starCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the value exposed as SinkItemCount, which the constructor receives as
        /// swapItemCount.
        /// </summary>
        public JourneySettings SetSinkItemCount(int sinkItemCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,               
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: sinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the shuffle item count; all other fields are copied unchanged and the old
        /// instance keeps its value.
        /// </summary>
        public JourneySettings SetShuffleItemCount(int shuffleItemCount)
        {
            return new JourneySettings(
               version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,              
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: shuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the wild item count, copying everything else.
        /// </summary>
        public JourneySettings SetWildItemCount(int wildItemCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,              
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: wildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the collect item count, copying everything else.
        /// </summary>
        public JourneySettings SetCollectItemCount(int collectItemCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,               
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: collectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the hint item count, copying everything else.
        /// </summary>
        public JourneySettings SetHintItemCount(int hintItemCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,               
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: hintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Replaces the offerwall credit count; -1, the value Default and FromBytes start from, is
        /// accepted like any other.
        /// </summary>
        public JourneySettings SetOfferwallCreditsCount(int offerwallCreditsCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: offerwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        /// <summary>
        /// Adds a purchased product's coins and five item counts to the current totals and turns ad
        /// removal on if the product includes it, while levels, stars, offerwall credits and game
        /// counts are carried over. Example: 3 hints plus a product with HintCount 5 gives 8. A
        /// null product throws ArgumentNullException before any copy is made.
        /// </summary>
        public JourneySettings AddPurchasedItems(StoreProductInfo productInfo)
        {
            if (productInfo == null)
            {
                throw new ArgumentNullException("productInfo");
            }
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: CoinCount + productInfo.CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount + productInfo.SinkCount,
                shuffleItemCount: ShuffleItemCount + productInfo.ShuffleCount,
                wildItemCount: WildItemCount + productInfo.WildCount,
                collectItemCount: CollectItemCount + productInfo.CollectCount,
                hintItemCount: HintItemCount + productInfo.HintCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased || productInfo.DoRemoveAds,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        public JourneySettings SetPerfectGamesCount(int perfectGamesCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: perfectGamesCount,
                worldRecordsCount: WorldRecordsCount);
        }

        public JourneySettings SetWorldRecordsCount(int worldRecordsCount)
        {
            return new JourneySettings(
                version: Version,
                currentLevelIndex: CurrentLevelIndex,
                furthestLevelIndex: FurthestLevelIndex,
                coinCount: CoinCount,
                starCount: StarCount,
                swapItemCount: SinkItemCount,
                shuffleItemCount: ShuffleItemCount,
                wildItemCount: WildItemCount,
                collectItemCount: CollectItemCount,
                hintItemCount: HintItemCount,
                isRemoveAdsPurchased: IsRemoveAdsPurchased,
                offerwallCreditsCount: OfferwallCreditsCount,
                perfectGamesCount: PerfectGamesCount,
                worldRecordsCount: worldRecordsCount);
        }

        /// <summary>
        /// Wire keys for each member of the binary form, shared by FromBytes and ToBytes. Changing
        /// or reusing a number would make data written earlier load into the wrong field or fall
        /// back to its default. The order of keys in the stream does not matter, because FromBytes
        /// tests every key it reads.
        /// </summary>
        private static class MemberKeys
        {
            public const int FurthestLevelIndex = 1;
            public const int CoinCount = 2;
            /// <summary>
            /// Key 3 holds the value exposed as SinkItemCount.
            /// </summary>
            public const int SwapItemCount = 3;
            public const int ShuffleItemCount = 4;
            public const int WildItemCount = 5;
            public const int CollectItemCount = 6;
            /// <summary>
            /// Key 7 holds IsRemoveAdsPurchased.
            /// </summary>
            public const int IsAdsRemovedPurchased = 7;
            public const int CurrentLevelIndex = 8;
            public const int StarCount = 9;
            public const int HintItemCount = 10;
            public const int OfferwallCreditsCount = 11;
            public const int Version = 12;
            public const int PerfectGamesCount = 13;
            public const int WorldRecordsCount = 14;
        }

        /// <summary>
        /// Returns Default for null or empty input and also when ReadStartObject reports no object.
        /// Otherwise each member starts at a local fallback and is overwritten by any matching key
        /// in the stream. The result is built through the constructor, so the loaded Version is the
        /// stored number plus one: bytes written with Version 5 load as 6.
        /// </summary>
        public static JourneySettings FromBytes(byte[] bytes)
        {
            JourneySettings result = JourneySettings.Default;
            
            if ((bytes != null) && (bytes.Length > 0))
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                    if (reader.ReadStartObject())
                    {
                        // Fallbacks for keys absent from the data. They differ from Default: item
                        // counts fall back to 0 rather than 3, and currentLevelIndex falls back to
                        // -1 so that the check after the loop can detect that it is missing.
                        ulong version = 0;
                        int currentLevelIndex = -1;
                        int furthestLevelIndex = 0;
                        int coinCount = 0;
                        int starCount = 0;
                        int sinkItemCount = 0;
                        int shuffleItemCount = 0;
                        int wildItemCount = 0;
                        int collectItemCount = 0;
                        int hintItemCount = 0;
                        bool isAdsRemovedPurchased = false;
                        int offerwallCreditsCount = -1;
                        int perfectGamesCount = 0;
                        int worldRecordsCount = 0;

                        // Reads keys until the object ends. Each recognised key reads its value
                        // with the type ToBytes wrote for it, and if a key appears twice the later
                        // value wins.
                        while (reader.ReadNextMemberKey())
                        {
                            if (reader.MemberKey == MemberKeys.Version)
                            {
                                version = reader.ReadValueAsUInt64();
                            }
                            else if (reader.MemberKey == MemberKeys.CurrentLevelIndex)
                            {
                                currentLevelIndex = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.FurthestLevelIndex)
                            {
                                furthestLevelIndex = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.CoinCount)
                            {
                                coinCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.StarCount)
                            {
                                starCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.SwapItemCount)
                            {
                                sinkItemCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.ShuffleItemCount)
                            {
                                shuffleItemCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.WildItemCount)
                            {
                                wildItemCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.CollectItemCount)
                            {
                                collectItemCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.HintItemCount)
                            {
                                hintItemCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.IsAdsRemovedPurchased)
                            {
                                isAdsRemovedPurchased = reader.ReadValueAsBoolean();
                            }
                            else if (reader.MemberKey == MemberKeys.OfferwallCreditsCount)
                            {
                                offerwallCreditsCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.PerfectGamesCount)
                            {
                                perfectGamesCount = reader.ReadValueAsInt32();
                            }
                            else if (reader.MemberKey == MemberKeys.WorldRecordsCount)
                            {
                                worldRecordsCount = reader.ReadValueAsInt32();
                            }
                        }
                        // Consumes the object's end marker once the member loop has finished.
                        reader.ReadEndObject();
                        
                        // A missing or non-positive current level is replaced by the furthest
                        // level, so data holding only FurthestLevelIndex 5 loads with
                        // CurrentLevelIndex 5. If both are absent, the current level ends up 0,
                        // the furthest level's fallback.
                        if (currentLevelIndex < 1)
                        {
                            currentLevelIndex = furthestLevelIndex;
                        }

                        result = new JourneySettings(
                            version,
                            currentLevelIndex: currentLevelIndex,
                            furthestLevelIndex: furthestLevelIndex,
                            coinCount: coinCount,
                            starCount: starCount,
                            swapItemCount: sinkItemCount,
                            shuffleItemCount: shuffleItemCount,
                            wildItemCount: wildItemCount,
                            collectItemCount: collectItemCount,
                            hintItemCount: hintItemCount,
                            isRemoveAdsPurchased: isAdsRemovedPurchased,
                            offerwallCreditsCount: offerwallCreditsCount,
                            perfectGamesCount: perfectGamesCount,
                            worldRecordsCount: worldRecordsCount);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes all fourteen members under their MemberKeys numbers inside one object and returns
        /// the stream's contents as a new array.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(stream);
                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.Version, Version);
                writer.WriteMember(MemberKeys.CurrentLevelIndex, CurrentLevelIndex);
                writer.WriteMember(MemberKeys.FurthestLevelIndex, FurthestLevelIndex);
                writer.WriteMember(MemberKeys.CoinCount, CoinCount);
                writer.WriteMember(MemberKeys.StarCount, StarCount);
                writer.WriteMember(MemberKeys.SwapItemCount, SinkItemCount);
                writer.WriteMember(MemberKeys.ShuffleItemCount, ShuffleItemCount);
                writer.WriteMember(MemberKeys.WildItemCount, WildItemCount);
                writer.WriteMember(MemberKeys.CollectItemCount, CollectItemCount);
                writer.WriteMember(MemberKeys.HintItemCount, HintItemCount);
                writer.WriteMember(MemberKeys.IsAdsRemovedPurchased, IsRemoveAdsPurchased);
                writer.WriteMember(MemberKeys.OfferwallCreditsCount, OfferwallCreditsCount);
                writer.WriteMember(MemberKeys.PerfectGamesCount, PerfectGamesCount);
                writer.WriteMember(MemberKeys.WorldRecordsCount, WorldRecordsCount);
                writer.WriteEndObject();
                // Flush runs before ToArray so that anything the writer holds is in the
                // MemoryStream when its contents are copied out.
                writer.Flush();

                // ToArray copies only the bytes written, not the stream's unused capacity.
                bytes = stream.ToArray();
            }
            return bytes;
        }
    }
}
