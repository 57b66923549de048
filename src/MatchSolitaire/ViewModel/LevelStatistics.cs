/*
 * Stores per-level play statistics (current seed, completed and skipped counts, rating, streak and
 * synced seed) as a mutable value type, and converts them to and from a keyed portable binary
 * object. FromBytes falls back to Default for null or empty input or when no object starts.
 * Otherwise it fills each field from its matching MemberKeys entry and uses 0 for any key that is
 * absent. ToBytes writes all six fields so that FromBytes can read them back.
 */
using System.IO;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel 
{
    /// <summary>
    /// A struct with public fields, so assignment copies it, and changing a copy leaves the
    /// original, including Default, untouched.
    /// </summary>
    public struct LevelStatistics
    {
        public int CurrentSeed;
        public int CompletedCount;
        public int SkippedCount;
        public float Rating;
        public int StreakCount;
        public int SyncedSeed;

        private LevelStatistics(int currentSeed, int completedCount, int skippedCount, float rating, int streakCount, int syncedSeed)
        {
            this.CurrentSeed = currentSeed;
            this.CompletedCount = completedCount;
            this.SkippedCount = skippedCount;
            this.Rating = rating;
            this.StreakCount = streakCount;
            this.SyncedSeed = syncedSeed;
        }

        /// <summary>
        /// Starts at seed 1 with every count and the rating at zero.
        /// </summary>
        public static readonly LevelStatistics Default = new LevelStatistics(
            currentSeed: 1,
            completedCount: 0,
            skippedCount: 0,
            rating: 0,
            streakCount: 0,
            syncedSeed: 0);

        /// <summary>
        /// Integer wire keys shared by FromBytes and ToBytes; renumbering them would make stored
        /// data read into other fields.
        /// </summary>
        private static class MemberKeys
        {
            public static readonly int CurrentSeed = 1;
            public static readonly int CompletedCount = 2;
            public static readonly int SkippedCount = 3;
            public static readonly int Rating = 4;
            public static readonly int StreakCount = 5;
            public static readonly int SyncedSeed = 6;
        }

        /// <summary>
        /// When data exists but a key is missing, the field gets 0 rather than the Default value,
        /// so stored data without CurrentSeed loads with seed 0, not 1.
        /// </summary>
        public static LevelStatistics FromBytes(byte[] bytes)
        {
            if ((bytes == null) || (bytes.Length == 0))
            {
                return LevelStatistics.Default;
            }
            LevelStatistics result = LevelStatistics.Default;
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                if (reader.ReadStartObject())
                {
                    int currentSeed = 0;
                    int completedCount = 0;
                    int skippedCount = 0;
                    float rating = 0;
                    int streakCount = 0;
                    int syncedSeed = 0;

                    // If a key appears more than once, the later value overwrites the earlier one.
                    while (reader.ReadNextMemberKey())
                    {
                        if (reader.MemberKey == MemberKeys.CurrentSeed)
                        {
                            currentSeed = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.CompletedCount)
                        {
                            completedCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.SkippedCount)
                        {
                            skippedCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.Rating)
                        {
                            // Rating is the only field read as a single-precision float, matching
                            // the float that ToBytes writes.
                            rating = reader.ReadValueAsSingle();
                        }
                        else if (reader.MemberKey == MemberKeys.StreakCount)
                        {
                            streakCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.SyncedSeed)
                        {
                            syncedSeed = reader.ReadValueAsInt32();
                        }
                    }
                    reader.ReadEndObject();
                    
                    // The completed count passes through startedCount unchanged, so CompletedCount
                    // is the stored value.
                    int startedCount = completedCount;
                    result = new LevelStatistics(
                        currentSeed: currentSeed,
                        completedCount: startedCount,
                        skippedCount: skippedCount,
                        rating: rating,
                        streakCount: streakCount,                       
                        syncedSeed: syncedSeed);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the six members and returns only the written bytes; Flush precedes ToArray so the
        /// whole object is in the stream before it is copied.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(stream);
                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.CurrentSeed, CurrentSeed);
                writer.WriteMember(MemberKeys.CompletedCount, CompletedCount);
                writer.WriteMember(MemberKeys.SkippedCount, SkippedCount);
                writer.WriteMember(MemberKeys.Rating, Rating);
                writer.WriteMember(MemberKeys.StreakCount, StreakCount);
                writer.WriteMember(MemberKeys.SyncedSeed, SyncedSeed);
                writer.WriteEndObject();
                writer.Flush();

                bytes = stream.ToArray();
            }
            return bytes;
        }
    }
}
