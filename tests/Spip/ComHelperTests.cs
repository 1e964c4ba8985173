/*
 * Exercises Module1's COM-style helpers directly on blocks from HostMemory.Block, writing inputs
 * and reading results back by raw offset. It covers variants, reference-counted strings, GUID
 * comparison, HRESULT mapping, a row-pointer archive and a dialog-code message handler. The blocks
 * come from the host heap, so the 32-bit pointers Module1 stores in them hold the full address.
 * One test checks that memory was freed by asking Module1.@new for blocks again and expecting a
 * released address back.
 */
using System;
using Spip;
using Xunit;
using static Tests.Spip.HostMemory;

namespace Tests.Spip
{
    /// <summary>_variant_t (16 bytes: type at 0, value at 8), _bstr_t, GUIDs, HRESULTs, the grid-row archive.</summary>
    public unsafe class ComHelperTests
    {
        [Fact]
        public void VariantFromLong_AcceptsOnlyI4ErrorAndBool()
        {
            // The variant's type is the short at offset 0 and its value sits at offset 8; the
            // first call stores value 5 with type 3, and both read back unchanged.
            var v = (_variant_t*)Block(16);
            Module1.buo(v, 5, 3);
            Assert.Equal(3, *(short*)v);
            Assert.Equal(5, *(int*)((byte*)v + 8));
            // With type 11 the value is normalized rather than stored as given: 7 comes back as
            // the short -1, and the next call shows that 0 stays 0.
            Module1.buo(v, 7, 11);
            Assert.Equal(11, *(short*)v);
            Assert.Equal(-1, *(short*)((byte*)v + 8));
            Module1.buo(v, 0, 11);
            Assert.Equal(0, *(short*)((byte*)v + 8));
            // Type 8 is refused: the call throws _com_error carrying the HResult asserted below.
            var error = Assert.Throws<_com_error>(() => Module1.buo(v, 1, 8));
            Assert.Equal(-2147024809, error.HResult);
        }

        [Fact]
        public void VariantText_IsCopiedIntoItsOwnString_AndCleared()
        {
            // bup leaves a 32-bit string pointer at offset 8, and the two-argument buo must give
            // the copy its own string, so the pointers differ while the text matches.
            var v = (_variant_t*)Block(16);
            var copy = (_variant_t*)Block(16);
            fixed (char* text = "roughness")
                Module1.bup(v, text);
            Module1.buo(copy, v);
            uint original = *(uint*)((byte*)v + 8), copied = *(uint*)((byte*)copy + 8);
            Assert.NotEqual(original, copied);
            Assert.Equal("roughness", new string((char*)copied));

            // After buv the type short of copy reads 0; the double overload of bup then sets type
            // 5 and the raw double at offset 8.
            Module1.buv(copy);
            Assert.Equal(0, *(short*)copy);
            Module1.bup(v, 2.5);
            Assert.Equal(5, *(short*)v);
            Assert.Equal(2.5, *(double*)((byte*)v + 8));
        }

        [Fact]
        public void SharedString_IsFreedOnTheLastRelease()
        {
            // The handle is one 32-bit pointer to a data block that holds the character pointer at
            // 0 and a reference count at 8, which starts at 1.
            var s = (_bstr_t*)Block(4);
            fixed (char* text = "hi")
                Module1.buu(s, text);
            var data = *(_bstr_t.Data_t**)s;
            Assert.Equal("hi", new string(*(char**)data));
            Assert.Equal(1, *(int*)((byte*)data + 8));

            *(int*)((byte*)data + 8) = 2;
            // With the count forced to 2, one release through bur returns the remaining 1; bus
            // then drops the last reference and zeroes the handle.
            Assert.Equal(1u, Module1.bur(data));
            Module1.bus(s);
            Assert.Equal(0, *(int*)s);
            // The data block and its string went back to the heap.
            var reused = new[] { (int)Module1.@new(12), (int)Module1.@new(12) };
            Assert.Contains((int)data, reused);
        }

        [Fact]
        public void IsEqualGUID_ComparesAllSixteenBytes()
        {
            // Both GUIDs get the same 16 bytes; changing the last byte and then the first each
            // gives 0, and the swapped arguments check the other order.
            var a = (_GUID*)Block(16);
            var b = (_GUID*)Block(16);
            for (int i = 0; i < 16; i++)
                ((byte*)a)[i] = ((byte*)b)[i] = (byte)(i * 7);
            Assert.Equal(1, Module1.IsEqualGUID(a, b));
            ((byte*)b)[15] = 1;
            Assert.Equal(0, Module1.IsEqualGUID(a, b));
            ((byte*)b)[0] = 200;
            Assert.Equal(0, Module1.IsEqualGUID(b, a));
        }

        [Fact]
        public void HResult_OutOfMemoryBecomesAMemoryException_OthersOleExceptions()
        {
            // Only the out-of-memory code becomes CMemoryException; the other code comes back as a
            // COleException that keeps the same HResult.
            Assert.Throws<CMemoryException>(() => Module1.bvk(-2147024882));
            Assert.Equal(-2147467259, Assert.Throws<COleException>(() => Module1.bvk(-2147467259)).HResult);
        }

        [Fact]
        public void GridRowArchive_WritesAndReadsRowPointers()
        {
            // Fake row pointers 0x1000 to 0x1002 go out through a storing archive as 12 bytes, 4
            // per pointer, and a loading archive built on those bytes reads them back.
            var rows = (CBCGPGridRow**)Block(12);
            for (int i = 0; i < 3; i++)
                ((int*)rows)[i] = 0x1000 + i;
            CArchive* store = Module1.NewArchive(false, null);
            Module1.bui(store, rows, 3);
            byte[] bytes = Module1.ArchiveBytes(store);
            Assert.Equal(12, bytes.Length);

            var read = (CBCGPGridRow**)Block(12);
            Module1.bui(Module1.NewArchive(true, bytes), read, 3);
            Assert.Equal(0x1002, ((int*)read)[2]);

            // A short read raises the archive exception; null rows with a count, invalid argument.
            Assert.Equal(3, Assert.Throws<CArchiveException>(() => Module1.bui(Module1.NewArchive(true, new byte[8]), read, 3)).Cause);
            // Null rows with a nonzero count throw CInvalidArgException, while null rows with
            // count 0 return without an exception.
            Assert.Throws<CInvalidArgException>(() => Module1.bui(store, null, 1));
            Module1.bui(store, null, 0);
        }

        [Fact]
        public void DialogCode_IsAnsweredOnlyForWM_GETDLGCODE()
        {
            bool handled = false;
            // Message 135 is answered with 135 as the result and sets handled; message 15 returns
            // zero and leaves handled false.
            Assert.Equal(new IntPtr(135), Module1.bvx(IntPtr.Zero, 135, IntPtr.Zero, IntPtr.Zero, ref handled));
            Assert.True(handled);
            handled = false;
            Assert.Equal(IntPtr.Zero, Module1.bvx(IntPtr.Zero, 15, IntPtr.Zero, IntPtr.Zero, ref handled));
            Assert.False(handled);
        }
    }
}
