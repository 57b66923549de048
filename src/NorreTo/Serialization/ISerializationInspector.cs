/*
 * Receives count bytes of an array, starting at offset.
 */
namespace NorreTo.Serialization
{
    public interface ISerializationInspector
    {
        void AddContent(byte[] bytes, int offset, int count);
    }
}
