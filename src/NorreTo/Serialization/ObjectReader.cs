/*
 * Base for readers that walk a serialized object as a stream of tokens. Subclasses implement the
 * token and primitive reads, and this class builds DateTime and Guid on top of them in the forms
 * ObjectWriter writes.
 */
using System;

namespace NorreTo.Serialization
{
    public abstract class ObjectReader : IObjectReader
    {
        public ISerializationInspector Inspector { get; set; }

        public int MemberKey { get; protected set; }

        public abstract bool ReadStartObject();

        public abstract bool ReadNextMemberKey();

        public abstract void ReadEndObject();

        public abstract bool ReadStartArray();

        public abstract bool MoveToNextArrayValue();

        public abstract void ReadEndArray();

        public abstract bool ReadValueAsBoolean();

        public abstract int ReadValueAsInt32();

        public abstract uint ReadValueAsUInt32();

        public abstract long ReadValueAsInt64();

        public abstract ulong ReadValueAsUInt64();

        public abstract float ReadValueAsSingle();

        public abstract double ReadValueAsDouble();

        public abstract byte[] ReadValueAsBytes(int byteQuota);

        public abstract string ReadValueAsString(int byteQuota);

        /// <summary>Reads a time written as UTC ticks.</summary>
        public DateTime ReadValueAsDateTime()
        {
            // The result always has Utc kind; tick counts outside DateTime's range make the
            // constructor throw ArgumentOutOfRangeException.
            return new DateTime(ReadValueAsInt64(), DateTimeKind.Utc);
        }

        /// <summary>Reads the 16 bytes of a GUID; Null reads as <see cref="Guid.Empty"/>.</summary>
        public Guid ReadValueAsGuid()
        {
            // The quota caps the read at 16 bytes; a non-null array of another length makes the
            // Guid constructor throw ArgumentException.
            var bytes = ReadValueAsBytes(16);
            return bytes == null ? Guid.Empty : new Guid(bytes);
        }
    }
}
