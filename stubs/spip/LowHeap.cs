// Stand-in for the host's heap. Module1 stores pointers in 32-bit ints, and the runtime here is
// 64-bit, so every block it touches must lie in the low 2 GB: the heap is one mapping made there
// (at a fixed low address, asked for as a hint, which x86-64 and aarch64 Linux both honour when
// it is free), handed out first fit, with the block size kept in front of each block.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Spip
{
    internal static unsafe class LowHeap
    {
        private const int Size = 64 << 20;
        private const int Header = 8;
        // Below the low pages Mono maps for its own code near 1 GB.
        private const long Address = 0x10000000;

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

        private static readonly byte* start = Map();
        private static int used;
        private static readonly List<IntPtr> free = new List<IntPtr>();

        private static byte* Map()
        {
            // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS.
            IntPtr block = mmap(new IntPtr(Address), (UIntPtr)Size, 3, 0x02 | 0x20, -1, IntPtr.Zero);
            if (block == new IntPtr(-1) || (ulong)block.ToInt64() + Size > 0x80000000UL)
                throw new OutOfMemoryException("No memory in the low 2 GB");
            return (byte*)block;
        }

        /// <summary>A block of at least size bytes, or null when the heap is full.</summary>
        public static void* Allocate(uint size)
        {
            int rounded = (int)((size + 7) & ~7u);
            lock (free)
            {
                for (int i = 0; i < free.Count; i++)
                {
                    byte* block = (byte*)free[i];
                    if (*(int*)(block - Header) >= rounded)
                    {
                        free.RemoveAt(i);
                        return block;
                    }
                }
                if (used + Header + rounded > Size)
                    return null;
                byte* fresh = start + used + Header;
                *(int*)(fresh - Header) = rounded;
                used += Header + rounded;
                return fresh;
            }
        }

        public static void Free(void* block)
        {
            if (block == null)
                return;
            lock (free)
                free.Add((IntPtr)block);
        }
    }
}
