/*
 * Base for writers that emit an object as nested start and end calls, with subclasses supplying
 * the token and primitive writes. Each WriteMember helper wraps one value as a member: it writes
 * the key, then the value, then ends the member. DateTime is reduced to int64 ticks and Guid to a
 * byte array, so the matching reader can rebuild them.
 */
using System;

namespace NorreTo.Serialization
{
    public abstract class ObjectWriter : IObjectWriter
    {
        public ISerializationInspector Inspector { get; set; }

        public abstract void WriteStartObject();

        public abstract void WriteStartMember(int which);

        public abstract void WriteEndMember();

        public abstract void WriteEndObject();

        public abstract void WriteStartArray();

        public abstract void WriteEndArray();

        public abstract void WriteNullValue();

        public abstract void WriteValue(bool value);

        public abstract void WriteValue(int value);

        public abstract void WriteValue(uint value);

        public abstract void WriteValue(long value);

        public abstract void WriteValue(ulong value);

        public abstract void WriteValue(float value);

        public abstract void WriteValue(double value);

        public abstract void WriteValue(byte[] value);

        public abstract void WriteValue(string value);

        public abstract void Flush();

        /// <summary>
        /// Each helper makes the same three calls in this order; the binary writer's WriteEndMember
        /// writes nothing, so there a member is just its key followed by its value.
        /// </summary>
        public void WriteMember(int which, int value)
        {
            WriteStartMember(which);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int which, ulong value)
        {
            WriteStartMember(which);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int which, bool value)
        {
            WriteStartMember(which);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int which, float value)
        {
            WriteStartMember(which);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int which, byte[] value)
        {
            WriteStartMember(which);
            WriteValue(value);
            WriteEndMember();
        }

        /// <summary>
        /// A null string is passed on to the subclass; the portable binary writer writes it as the
        /// null token.
        /// </summary>
        public void WriteMember(int which, string value)
        {
            WriteStartMember(which);
            WriteValue(value);
            WriteEndMember();
        }

        /// <summary>Writes the time as UTC ticks.</summary>
        public void WriteMember(int which, DateTime value)
        {
            WriteStartMember(which);
            // ToUniversalTime converts Local times and treats Unspecified ones as local, while Utc
            // times pass unchanged; the reader returns Utc kind, so the original kind is not kept.
            WriteValue(value.ToUniversalTime().Ticks);
            WriteEndMember();
        }

        /// <summary>Writes the 16 bytes of the GUID.</summary>
        public void WriteMember(int which, Guid value)
        {
            WriteStartMember(which);
            // Guid.ToByteArray gives the byte order that new Guid(byte[]) reads back in
            // ObjectReader.
            WriteValue(value.ToByteArray());
            WriteEndMember();
        }
    }
}
