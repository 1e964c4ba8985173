using Spip;

namespace Tests.Spip
{
    /// <summary>Zeroed blocks from the host's heap, where Module1 can keep 32-bit pointers.</summary>
    internal static unsafe class HostMemory
    {
        public static byte* Block(int size)
        {
            byte* block = (byte*)Module1.@new((uint)size);
            for (int i = 0; i < size; i++)
                block[i] = 0;
            return block;
        }
    }
}
