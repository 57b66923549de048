/*
 * Holds the set of unlocked collectible ids and converts it to and from a portable binary object.
 * That object has one member, key 1, holding an array of integer ids. FromBytes rebuilds the set
 * through Unlock, which also marks each matching Collectible as unlocked, and drops ids the
 * selector doesn't know.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NorreTo.Serialization.PortableBinary;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
	public sealed class CollectibleUnlocks
	{
		public CollectibleUnlocks(List<CollectibleId> unlockedIds)
		{
            // ensure that it's never null
			if (unlockedIds == null) unlockedIds = new List<CollectibleId>(0);
			// The caller's list is kept as is, not copied, so later Unlock calls add to that same
			// list.
			_unlockedIds = unlockedIds;
		}

		public void Unlock(Collectible collectible)
		{
			if (collectible == null) throw new ArgumentNullException();
			// An id is added only if absent, so repeated unlocks never create duplicates.
			if (!_unlockedIds.Contains(collectible.Id)) _unlockedIds.Add(collectible.Id);
			if (!collectible.IsUnlocked) collectible.IsUnlocked = true;
		}

		public static CollectibleUnlocks FromBytes(byte[] bytes)
		{
            // Null or empty input returns the shared static Empty instance, not a new object.
            if (bytes == null || bytes.Length == 0)
				return Empty;

            var unlocks = new CollectibleUnlocks(null);
            using (var stream = new MemoryStream(bytes))
            {
                var reader = new PortableBinaryObjectReader(stream);

                if (reader.ReadStartObject())
                {
                    while (reader.ReadNextMemberKey())
                    {
                        // Only the id-array member is read. Other member keys are passed over by
                        // the loop.
                        if (reader.MemberKey == MemberKeys.CollectibleIdList && reader.ReadStartArray())
                        {
                            while (reader.MoveToNextArrayValue())
                            {
                                var collectibleId = (CollectibleId)reader.ReadValueAsInt32();
                                Collectible collectible;
                                if (CollectibleSelector.Instance.TryGetCollectible(collectibleId, out collectible))
                                {
                                    unlocks.Unlock(collectible);
                                }
                            }
                            reader.ReadEndArray();
                        }
                    }
                    reader.ReadEndObject();
                }
            }
		    return unlocks;
        }

		/// <summary>
		/// Writes one object with the id array under key 1, in list order.
		/// </summary>
		public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                var writer = new PortableBinaryObjectWriter(stream);

                writer.WriteStartObject();

                writer.WriteStartMember(MemberKeys.CollectibleIdList);
                writer.WriteStartArray();
                foreach (var collectible in _unlockedIds)
                {
                    writer.WriteValue((int)collectible);
                }
                writer.WriteEndArray();
                writer.WriteEndMember();

                writer.WriteEndObject();

                writer.Flush();

                return stream.ToArray();
            }
		}

		private List<CollectibleId> _unlockedIds = new List<CollectibleId>();

		public static readonly CollectibleUnlocks Empty = new CollectibleUnlocks(null);

		private static class MemberKeys
		{
		    /// <summary>
		    /// Saved data is read back by this key, so changing it stops existing bytes from being
		    /// read.
		    /// </summary>
		    public static readonly int CollectibleIdList = 1;
		}
	}
}
