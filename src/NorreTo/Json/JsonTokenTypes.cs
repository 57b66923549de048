/*
 * JSON token kinds, numbered from 1, and the kind of value a member holds: object, array or
 * primitive.
 */
namespace NorreTo.Json
{
    internal enum JsonToken
    {
        StartObject = 1,

        EndObject = 2,

        StartArray = 3,

        EndArray = 4,

        Colon = 5,

        Comma = 6,

        String = 7,

        Number = 8,

        Null = 9,

        True = 10,

        False = 11,
    }

    public enum MemberValueType
    {
        Object = 1,

        Array = 2,

        Primitive = 3,
    }
}
