/*
 * Kinds of member value: object, array or primitive, numbered from 1.
 */
namespace NorreTo.Serialization
{
    public enum MemberValueType
    {
        Object = 1,

        Array = 2,

        Primitive = 3,
    }
}
