/*
 * Splits a byte array into consecutive pieces of at most mtu bytes, with only the last piece
 * allowed to be shorter. For example, 10 bytes with mtu 4 give pieces of 4, 4 and 2; an empty
 * array gives no pieces, and an mtu of 0 throws on the division.
 */
namespace vellevo.Utils;

public static class Chunker
{
    public static IEnumerable<byte[]> ToChunk(this byte[] bytes, int mtu)
    {
        var parts = new List<byte[]>();
        var numberOfIterations = Math.Ceiling((decimal)bytes.Length / (decimal)mtu);
        
        for (var i = 0; i < numberOfIterations; i++)
        {
            var part = bytes.Skip(i * mtu).Take(mtu).ToArray();
            parts.Add(part);
        }

        return parts;
    }
}
