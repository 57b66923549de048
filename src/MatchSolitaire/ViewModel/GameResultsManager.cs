/*
 * Stores a flag word per cleared journey level, with perfect as bit 1 and world record as bit 2,
 * in a dictionary loaded lazily from Settings on first use. Each SetResult updates the dictionary
 * and writes every entry back as one keyed object.
 */
using System.Collections.Generic;
using System.IO;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Keeps the result of each journey level the player has cleared, so that perfect games and world records count once.
    /// </summary>
    public sealed class GameResultsManager
    {
        public static readonly GameResultsManager Instance = new GameResultsManager();

        private const int PerfectFlag = 1;
        private const int WorldRecordFlag = 2;

        private Dictionary<int, int> _results;

        private GameResultsManager()
        {
        }

        public GameResult GetResult(int levelIndex)
        {
            // A level with no stored entry gives null. Each call builds a new GameResult, so
            // changing it stores nothing until SetResult.
            if (!GetResults().TryGetValue(levelIndex, out int flags))
            {
                return null;
            }

            return new GameResult
            {
                IsPerfect = (flags & PerfectFlag) != 0,
                IsWorldRecord = (flags & WorldRecordFlag) != 0,
            };
        }

        public void SetResult(int levelIndex, GameResult result)
        {
            var results = GetResults();
            // A perfect game that is also a world record stores 3; setting a result replaces the
            // level's earlier flags rather than merging with them.
            results[levelIndex] = (result.IsPerfect ? PerfectFlag : 0) | (result.IsWorldRecord ? WorldRecordFlag : 0);

            using (MemoryStream stream = new MemoryStream())
            {
                PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(stream);
                writer.WriteStartObject();
                foreach (var pair in results)
                {
                    // Member keys start at 1.
                    writer.WriteMember(pair.Key + 1, pair.Value);
                }
                writer.WriteEndObject();
                writer.Flush();
                Settings.Instance.GameResults = stream.ToArray();
            }
        }

        /// <summary>
        /// Reads Settings only once per run; after that, the cached dictionary, kept current by
        /// SetResult, is the source.
        /// </summary>
        private Dictionary<int, int> GetResults()
        {
            if (_results == null)
            {
                _results = new Dictionary<int, int>();
                var bytes = Settings.Instance.GameResults;
                if (bytes != null)
                {
                    using (MemoryStream stream = new MemoryStream(bytes))
                    {
                        PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                        if (reader.ReadStartObject())
                        {
                            while (reader.ReadNextMemberKey())
                            {
                                // Subtracts the one added on save, giving back the level index.
                                _results[reader.MemberKey - 1] = reader.ReadValueAsInt32();
                            }
                            reader.ReadEndObject();
                        }
                    }
                }
            }

            return _results;
        }
    }
}
