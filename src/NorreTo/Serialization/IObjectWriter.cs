/*
 * Writer counterpart of the reader. An object is WriteStartObject, then for each member
 * WriteStartMember with an int key, a value and WriteEndMember, then WriteEndObject. Each
 * WriteMember overload writes one key and value in a single call. Arrays sit between
 * WriteStartArray and WriteEndArray, and WriteNullValue writes an explicit null. Inspector can be
 * set as on the reader.
 */
namespace NorreTo.Serialization
{
    public interface IObjectWriter
    {
        ISerializationInspector Inspector { get; set; }

        void WriteStartObject();

        void WriteStartMember(int memberKey);

        void WriteEndMember();

        void WriteEndObject();

        void WriteStartArray();

        void WriteEndArray();

        void WriteNullValue();

        void WriteValue(bool value);

        void WriteValue(int value);

        void WriteValue(uint value);

        void WriteValue(long value);

        void WriteValue(ulong value);

        void WriteValue(float value);

        void WriteValue(double value);

        void WriteValue(byte[] value);

        void WriteValue(string value);

        void WriteMember(int which, int value);

        void WriteMember(int which, ulong value);

        void WriteMember(int which, bool value);

        void WriteMember(int which, float value);

        void WriteMember(int which, byte[] value);

        void WriteMember(int which, string value);

        void WriteMember(int which, System.DateTime value);

        void WriteMember(int which, System.Guid value);

        void Flush();
    }
}
