/*
 * Pull reader for keyed objects. Call ReadStartObject, then ReadNextMemberKey for each member
 * while MemberKey holds its key, read the value with a ReadValueAs call, and finish with
 * ReadEndObject. Arrays use ReadStartArray, MoveToNextArrayValue and ReadEndArray. Byte and string
 * reads take a byte quota.
 */
namespace NorreTo.Serialization
{
    public interface IObjectReader
    {
        ISerializationInspector Inspector { get; set; }

        int MemberKey { get; }

        bool ReadStartObject();

        bool ReadNextMemberKey();

        void ReadEndObject();

        bool ReadStartArray();

        bool MoveToNextArrayValue();

        void ReadEndArray();

        bool ReadValueAsBoolean();

        int ReadValueAsInt32();

        uint ReadValueAsUInt32();

        long ReadValueAsInt64();

        ulong ReadValueAsUInt64();

        float ReadValueAsSingle();

        double ReadValueAsDouble();

        byte[] ReadValueAsBytes(int byteQuota);

        string ReadValueAsString(int byteQuota);

        System.DateTime ReadValueAsDateTime();

        System.Guid ReadValueAsGuid();
    }
}
