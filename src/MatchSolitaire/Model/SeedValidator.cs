using System;
using System.Collections.Generic;
using System.IO;
using NorreTo.Serialization;
using static System.Diagnostics.Contracts.Contract;

namespace MatchSolitaire.Model
{
	public sealed class SeedValidator
	{
		Dictionary<CardGameParameters, SeedList> _seedLists;

		public SeedValidator(Dictionary<CardGameParameters, SeedList> seedLists)
		{
			if (seedLists == null)
				throw new ArgumentNullException(nameof(seedLists));

			_seedLists = seedLists;
		}

		#region Public Members
		/// <summary>
		/// Returns the solvability status of the card game with the specified parameters
		/// and seed.
		/// </summary>
		/// <param name="parameters">The card game parameters.</param>
		/// <param name="seed">The random number generator seed.</param>
		/// <returns>A SeedStatus value indicating whether or not the DealtCardGame with the
		/// specified parameters and seed is known to be solvable.</returns>
		public SeedStatus GetSeedStatus(CardGameParameters parameters, int seed)
		{
			// NotInitialized is returned only for an empty dictionary; a missing entry for these
			// parameters gives Unknown.
			if ((_seedLists == null) || (_seedLists.Count == 0))
				return SeedStatus.NotInitialized;

			SeedStatus status;
			SeedList seedList;

			// Look to see if we know this seed. Seeds within the list's range are
			// solvable unless they appear in the list of unsolved seeds.
			if (TryGetSeedList(parameters, out seedList))
			{
				// The list covers only seeds 0 through Count - 1.
				if ((seed >= 0) && (seed < seedList.Count))
				{
					// Unsolved seeds are stored as 3-byte big-endian keys, keeping only the low 24
					// bits, e.g. 70000 (0x011170) becomes 01 11 70.
					byte[] seedBytes = ToBigEndianBytes(seed);
					if (seedList.UnsolvedSeeds.Contains(seedBytes))
					{
						status = SeedStatus.KnownUnsolvable;
					}
					else
					{
						status = SeedStatus.KnownSolvable;
					}
				}
				else
					status = SeedStatus.Unknown;
			}
			else
				status = SeedStatus.Unknown;

			return status;
		}

		public int GetSeedMask(CardGameParameters parameters)
		{
			int result;
			SeedList seedList;
			if (TryGetSeedList(parameters, out seedList))
			{
				// Count is a power of two, so this sets every bit below it, e.g. 4096 gives 0xFFF.
				result = seedList.Count - 1;
			}
			else
			{
				// With no list, seeds are masked to 20 bits (0 to 1,048,575).
				result = 0xFFFFF;
			}

			return result;
		}
		#endregion

		#region Private Members
		bool TryGetSeedList(CardGameParameters parameters, out SeedList seedList)
		{
			seedList = null;

			if ((_seedLists == null) || (_seedLists.Count == 0))
				return false;

			// Special case: treat closed games the same as open games.
			if ((parameters.GameType.HasFlag(GameType.Closed)))
			{
				// Closed is stripped before every lookup, so entries keyed with the Closed flag
				// are never matched.
				parameters = CardGameParameters.Create(parameters.MatchSize, parameters.SuitCount, parameters.DeckCount, parameters.GameType & ~GameType.Closed);
			}

			if(!_seedLists.TryGetValue(parameters, out seedList))
			{
				// Special Case: if we don't have an entry for half-deal,
				// fall back to the entry without half-deal
				if (parameters.GameType.HasFlag(GameType.HalfDeal))
				{
					parameters = CardGameParameters.Create(parameters.MatchSize, parameters.SuitCount, parameters.DeckCount, parameters.GameType & ~GameType.HalfDeal);
					_seedLists.TryGetValue(parameters, out seedList);
				}
			}

			return (seedList != null);
		}

		private byte[] ToBigEndianBytes(int value)
		{
			var bytes = new byte[3];

			bytes[0] = (byte)(value >> 16);
			bytes[1] = (byte)(value >> 8);
			bytes[2] = (byte)value;

			return bytes;
		}
		#endregion

		#region Reading and Writing Members
		public static SeedValidator ReadFrom(IObjectReader reader)
		{
			if(reader == null)
				throw new ArgumentNullException(nameof(reader));

			var dictionaryOfSeedLists = new Dictionary<CardGameParameters, SeedList>();
			if (reader.ReadStartObject()) // ItemObject
			{
				while (reader.ReadNextMemberKey())
				{
					if ((reader.MemberKey == MemberKey.SeedList) && reader.ReadStartArray())
					{
						while (reader.MoveToNextArrayValue())
						{
							var type = CardGameParameters.ReadFrom(reader);
							// Each entry is three consecutive array values (parameters, seed
							// count, unsolved seeds), in the same order WriteTo writes them.
							reader.MoveToNextArrayValue(); // seed count
							var seedCount = reader.ReadValueAsInt32();
							reader.MoveToNextArrayValue(); // unsolved seeds
							var unsolvedSeeds = ByteArrayList.ReadFrom(reader);

							// Add throws on duplicate parameters, and SeedList throws if the count
							// is not a power of two.
							dictionaryOfSeedLists.Add(type, new SeedList(seedCount, unsolvedSeeds));
						}
						reader.ReadEndArray();
					}
				}
				reader.ReadEndObject();
			}

			return new SeedValidator(dictionaryOfSeedLists);
		}

		public void WriteTo(IObjectWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			writer.WriteStartObject(); // ItemObject
			writer.WriteStartMember(MemberKey.SeedList);
			writer.WriteStartArray();
			foreach (var pair in _seedLists)
			{
				pair.Key.WriteTo(writer);
				writer.WriteValue(pair.Value.Count);
				pair.Value.UnsolvedSeeds.WriteTo(writer);
			}
			writer.WriteEndArray();
			writer.WriteEndMember();
			writer.WriteEndObject();
		}
		#endregion

		#region MemberKey Class
		static class MemberKey
		{
			public const int SeedList = 1;
		}
		#endregion
	}
}
