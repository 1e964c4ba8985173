/*
 * Checks Module1's helpers for a 24-byte wide string, a rotation over 68-byte entries, a growing
 * int vector and the freeing of a tree, all on zeroed host-heap blocks read by offset. String
 * builds each string through buw and then bgv. Text reads it back, picking inline or heap storage
 * from the capacity and asserting the terminator. Freed memory is checked by asking Module1.@new
 * for blocks of the same size and expecting the released addresses back.
 */
using System;
using Spip;
using Xunit;
using static Tests.Spip.HostMemory;
using std = global::Spip.std;

namespace Tests.Spip
{
    /// <summary>std::wstring (24 bytes: text or buffer, length at 16, capacity at 20), containers and trees.</summary>
    public unsafe class NativeHelperTests
    {
        /// <summary>
        /// buw runs on the zeroed block before bgv assigns the text, and every string in these
        /// tests, the empty ones too, is built this way.
        /// </summary>
        private static std.dq* String(string text)
        {
            var s = (std.dq*)Block(24);
            Module1.buw(s);
            fixed (char* chars = text)
                Module1.bgv(s, chars);
            return s;
        }

        /// <summary>
        /// A capacity of 8 or more means the first 32-bit word points to the characters; below 8
        /// they sit inline in the 16 bytes before the length. For example, "xyzw" stays inline,
        /// while "twelve chars" lives on the heap.
        /// </summary>
        private static string Text(std.dq* s)
        {
            int length = *(int*)((byte*)s + 16);
            char* chars = *(int*)((byte*)s + 20) >= 8 ? (char*)*(uint*)s : (char*)s;
            Assert.Equal('\0', chars[length]);
            return new string(chars, 0, length);
        }

        [Fact]
        public void Assign_CountsTheLength_AndCopies()
        {
            std.dq* s = String("ab");
            Assert.Equal(2, *(int*)((byte*)s + 16));
            Assert.Equal("ab", Text(s));

            // A 13-character text assigned into a string built empty needs a heap buffer; bvf then
            // cuts the length to 4 and rewrites the terminator, which Text asserts.
            std.dq* copy = String("");
            Module1.bvc(copy, String("a longer text"));
            Assert.Equal("a longer text", Text(copy));
            Module1.bvf(copy, 4);
            Assert.Equal("a lo", Text(copy));
        }

        [Fact]
        public void Reserve_KeepsLengthAndTerminator()
        {
            std.dq* s = String("abc");
            // Reserving 20 takes the capacity past 8, so Text now reads the heap buffer, and the 3
            // characters, the length and the terminator must survive the move.
            Module1.boy(s, 20);
            Assert.True(*(int*)((byte*)s + 20) >= 20);
            Assert.Equal("abc", Text(s));
        }

        [Fact]
        public void Move_CopiesShortText_AndTakesOverALongBuffer()
        {
            std.dq* shortTarget = String("");
            std.dq* shortSource = String("ab");
            // Short text is copied into the target's inline bytes, and the source is left as an
            // empty string.
            Module1.btj(shortTarget, shortSource);
            Assert.Equal("ab", Text(shortTarget));
            Assert.Equal("", Text(shortSource));

            // The target held short text inline: only the buffer's 32-bit word replaces it.
            std.dq* longTarget = String("xyzw");
            std.dq* longSource = String("twelve chars");
            // The source's buffer word is kept so the test can show that btj hands over that same
            // buffer; the truncate and reserve calls afterwards check that the target still acts
            // as an ordinary heap string.
            uint buffer = *(uint*)longSource;
            Module1.btj(longTarget, longSource);
            Assert.Equal("twelve chars", Text(longTarget));
            Assert.Equal(buffer, *(uint*)longTarget);
            Assert.Equal("", Text(longSource));
            Module1.bvf(longTarget, 7);
            Assert.Equal("twelve ", Text(longTarget));
            Module1.boy(longTarget, 30);
            Assert.True(*(int*)((byte*)longTarget + 20) >= 30);
            Assert.Equal("twelve ", Text(longTarget));
        }

        [Fact]
        public void Rotate_TenEntriesAtFour()
        {
            // Ten 68-byte entries are tagged 0 to 9 in their first int. Rotating at index 4 gives
            // 4 to 9 followed by 0 to 3, and the returned pointer lands on the entry tagged 0, now
            // at index 6.
            var entries = (COperation.SConfigTextEntry*)Block(68 * 10);
            for (int i = 0; i < 10; i++)
                *(int*)((byte*)entries + 68 * i) = i;
            var first = entries;
            var mid = (COperation.SConfigTextEntry*)((byte*)entries + 68 * 4);
            var last = (COperation.SConfigTextEntry*)((byte*)entries + 68 * 10);

            var oldFirst = Module1.brg(first, mid, last);
            var order = new int[10];
            for (int i = 0; i < 10; i++)
                order[i] = *(int*)((byte*)entries + 68 * i);
            Assert.Equal(new[] { 4, 5, 6, 7, 8, 9, 0, 1, 2, 3 }, order);
            Assert.Equal(0, *(int*)oldFirst);
        }

        [Fact]
        public void PushBack_GrowsTheVector_AlsoFromAnElementInside()
        {
            // The first and last pointers sit at offsets 0 and 4, so the element count is (last -
            // first) / 4 bytes.
            var vector = (std.ev*)Block(12);
            int value = 1;
            for (int i = 0; i < 5; i++, value++)
                Module1.bhz(vector, &value);
            // Appending an element of its own, while full or not.
            Module1.bhz(vector, (int*)*(uint*)vector);
            // The sixth push passed a pointer into the vector's own storage; index 5 reading 1
            // shows the value was taken correctly even if that push grew the vector.
            int first = *(int*)vector, last = *(int*)((byte*)vector + 4);
            Assert.Equal(6, (last - first) / 4);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 1 }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5 }, i => ((int*)first)[i]));
            Assert.True(Module1.bkp(vector) >= 6);
        }

        [Fact]
        public void FreeTree_FreesEveryNodeButTheSentinel()
        {
            // Head (sentinel) and three nodes: left 0, parent 4, right 8, sentinel flag 13.
            byte* head = Block(32);
            // The flag at 13 marks the sentinel; each child link that points back to head counts
            // as empty, so bna frees root, left and right but leaves head allocated.
            head[13] = 1;
            byte* root = Block(32), left = Block(32), right = Block(32);
            foreach (byte* node in new[] { root, left, right })
                *(int*)node = *(int*)(node + 8) = (int)head;
            *(int*)root = (int)left;
            *(int*)(root + 8) = (int)right;

            Module1.bna(null, (std.gz*)root);

            // The freed blocks are handed out again; the sentinel is not.
            var reused = new[] { (int)Module1.@new(32), (int)Module1.@new(32), (int)Module1.@new(32) };
            // Both lists are sorted because the order in which the heap returns freed blocks
            // follows the order in which bna freed them, so only the sets of addresses are
            // compared.
            Array.Sort(reused);
            var nodes = new[] { (int)root, (int)left, (int)right };
            Array.Sort(nodes);
            Assert.Equal(nodes, reused);
        }
    }
}
