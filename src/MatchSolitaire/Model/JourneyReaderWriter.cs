/*
 * Stores a sequence of JourneyLevelInfo records as one portable-binary object whose only member,
 * key 1, holds an array of the records, and reads them back. The public stream methods wrap the
 * stream in a reader or writer and pass it to private overloads that work against IObjectReader or
 * IObjectWriter. Reading can return every record lazily or stop at the record with a given
 * position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;
using static System.Diagnostics.Contracts.Contract;

namespace MatchSolitaire.Model
{
	public sealed class JourneyReaderWriter
	{
		public JourneyReaderWriter()
		{
		}

		#region Reading
		public bool TryReadAt(Stream stream, int index, out JourneyLevelInfo levelInfo)
		{
			var reader = new PortableBinaryObjectReader(stream);
			return TryReadAt(reader, index, out levelInfo);
		}

		public IEnumerable<JourneyLevelInfo> ReadFrom(Stream stream)
		{
			var reader = new PortableBinaryObjectReader(stream);
			return ReadFrom(reader);
		}

		/// <summary>
		/// Counts array items from zero and decodes only the one whose position equals index. It
		/// returns as soon as that item is read, without reading the array or object end markers. A
		/// negative index or one past the last item yields JourneyLevelInfo.Empty and false.
		/// </summary>
		bool TryReadAt(IObjectReader reader, int index, out JourneyLevelInfo levelInfo)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			if (reader.ReadStartObject())
			{
				while (reader.ReadNextMemberKey())
				{
					// Only the LevelInfosList member is looked at. The array is entered only when
					// ReadStartArray reports one.
					if (reader.MemberKey == MemberKey.LevelInfosList && reader.ReadStartArray())
					{
						int itemIndex = 0;
						while (reader.MoveToNextArrayValue())
						{
							if (itemIndex == index)
							{
								levelInfo = JourneyLevelInfo.ReadFrom(reader);
								return true;
							}
							itemIndex++;
						}
						reader.ReadEndArray();
					}
				}
				reader.ReadEndObject();
			}

			levelInfo = JourneyLevelInfo.Empty;
			return false;
		}

		/// <summary>
		/// This is an iterator, so nothing is read until the result is enumerated. The stream must
		/// stay open and unmoved until enumeration ends. The reader null check also waits for the
		/// first MoveNext.
		/// </summary>
		IEnumerable<JourneyLevelInfo> ReadFrom(IObjectReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			if(reader.ReadStartObject())
			{
				while (reader.ReadNextMemberKey())
				{
					if (reader.MemberKey == MemberKey.LevelInfosList && reader.ReadStartArray())
					{
						while (reader.MoveToNextArrayValue())
						{
							var levelInfo = JourneyLevelInfo.ReadFrom(reader);
							yield return levelInfo;
						}
						reader.ReadEndArray();
					}
				}
				reader.ReadEndObject();
			}
		}
		#endregion

		#region Writing
		public void WriteTo(Stream stream, IEnumerable<JourneyLevelInfo> levelInfos)
		{
			var writer = new PortableBinaryObjectWriter(stream);
			WriteTo(writer, levelInfos);
		}

		/// <summary>
		/// The start/end calls nest object, member and array in the same order both readers expect.
		/// levelInfos is enumerated once, writing each record in turn.
		/// </summary>
		void WriteTo(IObjectWriter writer, IEnumerable<JourneyLevelInfo> levelInfos)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			writer.WriteStartObject();
			writer.WriteStartMember(MemberKey.LevelInfosList);
			writer.WriteStartArray();
			foreach (var levelInfo in levelInfos)
			{
				levelInfo.WriteTo(writer);
			}
			writer.WriteEndArray();
			writer.WriteEndMember();
			writer.WriteEndObject();
		}
		#endregion

		#region MemberKey Class
		/// <summary>
		/// The key value is stored in the data, so it must match whatever was used when existing
		/// data was written.
		/// </summary>
		static class MemberKey
		{
			public const int LevelInfosList = 1;
		}
		#endregion
	}
}
