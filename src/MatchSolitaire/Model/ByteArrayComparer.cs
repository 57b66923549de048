/*
 * Compares two byte arrays by content: they are equal only when both are null, or when both have
 * the same length and identical bytes at every index.
 */
namespace MatchSolitaire.Model
{
    internal static class ByteArrayComparer
    {
        public static bool Equals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            for (var i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
