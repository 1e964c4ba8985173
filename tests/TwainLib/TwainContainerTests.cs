/*
 * Builds capability containers by hand in global memory, header first with 16-bit items after it,
 * and reads them through TwainContainer. Each container kind is checked: enumerations pick the
 * nearest item on set, arrays ignore sets, ranges accept only values between their bounds, and
 * one-value containers keep the set value in their handle. RoundTrip packs each container into a
 * new TW_CAPABILITY, reads it again and compares the raw bytes with the original.
 */
using System;
using System.Runtime.InteropServices;
using TwainLib;
using Xunit;

namespace Tests.TwainLib
{
    public class TwainContainerTests
    {
        /// <summary>A container read from a handle laid out as a source lays it out: header, then items.</summary>
        private static TwainContainer Read(TWON_TYPE type, object header, ushort[] items)
        {
            // Size of the marshalled header, so the items start right after it.
            int headerSize = Marshal.SizeOf(header);
            IntPtr handle = Twain.GlobalAlloc(0x42, headerSize + items.Length * 2);
            IntPtr data = Twain.GlobalLock(handle);
            Marshal.StructureToPtr(header, data, false);
            for (int i = 0; i < items.Length; i++)
                Marshal.WriteInt16(data + headerSize + 2 * i, (short)items[i]);
            Twain.GlobalUnlock(handle);
            // The capability is disposed as soon as the container is built, and the tests go on
            // using the container after that.
            using (var capability = new TW_CAPABILITY(TWCapabilities.ICAP_BITDEPTH) { _ConType = type, _hContainer = handle })
                return new TwainContainer(capability);
        }

        private static TwainContainer Enumeration(params ushort[] items)
        {
            // Only the item type and count are set and the other header fields keep their
            // defaults; Value then reads 300, the first item.
            var header = new TW_ENUMERATION { ItemType = TWTYDataType.TWTY_UINT16, NumItems = (uint)items.Length };
            return Read(TWON_TYPE.TWON_ENUMERATION, header, items);
        }

        private static TwainContainer Array(params ushort[] items)
        {
            var header = new TW_ARRAY { ItemType = TWTYDataType.TWTY_UINT16, NumItems = (uint)items.Length };
            return Read(TWON_TYPE.TWON_ARRAY, header, items);
        }

        private static TwainContainer RoundTrip(TwainContainer container)
        {
            using (var capability = new TW_CAPABILITY(TWCapabilities.ICAP_BITDEPTH, container))
            {
                var copy = new TwainContainer(capability);
                // Both containers must give the same bytes, so nothing is lost when a container is
                // written into a capability and read back.
                Assert.Equal(container.GetAsByteArray(), copy.GetAsByteArray());
                return copy;
            }
        }

        [Fact]
        public void Enumeration_ReadsItems_AndSetPicksTheNearestEntry()
        {
            TwainContainer container = Enumeration(300, 100, 400, 200);

            Assert.Equal(4u, container.NumItems);
            Assert.Equal((ushort)300, container.Value);
            Assert.Equal((ushort)100, container.MinValue);
            Assert.Equal((ushort)400, container.MaxValue);

            // 120 is 20 from 100 and 80 from 300, so index 1 is chosen.
            container.Value = (ushort)120;
            Assert.Equal(1, container.CurrentIndex);
            // 250 is as near to 300 as to 200: the earlier entry wins.
            container.Value = (ushort)250;
            Assert.Equal(0, container.CurrentIndex);
            // 1000 lies above every item; the nearest is 400, at index 2.
            container.Value = (ushort)1000;
            Assert.Equal(2, container.CurrentIndex);

            TwainContainer copy = RoundTrip(container);
            Assert.Equal(TWON_TYPE.TWON_ENUMERATION, copy.GetContainerType());
            // The copy keeps the current index that was set before the round trip.
            Assert.Equal(2, copy.CurrentIndex);
            Assert.Equal((ushort)400, copy.Value);

            // Signed items keep their sign: a transfer count list with -1 (all images).
            var counts = Read(TWON_TYPE.TWON_ENUMERATION, new TW_ENUMERATION { ItemType = TWTYDataType.TWTY_INT16, NumItems = 3 }, new ushort[] { 1, 0xffff, 5 });
            // -1 matches the 0xffff item exactly, which is index 1.
            counts.Value = (short)-1;
            Assert.Equal((short)-1, counts.Value);
        }

        [Fact]
        public void Array_GivesMinMaxAndFirstItem_AndIgnoresSet()
        {
            TwainContainer container = Array(5, 2, 9);

            Assert.Equal((ushort)2, container.MinValue);
            Assert.Equal((ushort)9, container.MaxValue);
            // A set on an array leaves Value on its first item, 5.
            container.Value = (ushort)9;
            Assert.Equal((ushort)5, container.Value);
            Assert.Equal(3u, RoundTrip(container).NumItems);
        }

        [Fact]
        public void Range_SetsOnlyInsideItsBounds()
        {
            var header = new TW_RANGE
            {
                ItemType = TWTYDataType.TWTY_FIX32,
                MinValue = (uint)TW_FIX32.FromFloat(50).ToInt32(),
                MaxValue = (uint)TW_FIX32.FromFloat(1200).ToInt32(),
                StepSize = (uint)TW_FIX32.FromFloat(1).ToInt32(),
                DefaultValue = (uint)TW_FIX32.FromFloat(100).ToInt32(),
                CurrentValue = (uint)TW_FIX32.FromFloat(100).ToInt32()
            };
            // A range has no item list, so no items follow the header.
            TwainContainer container = Read(TWON_TYPE.TWON_RANGE, header, new ushort[0]);

            Assert.Equal(1f, container.StepSize);
            container.Value = 300f;
            Assert.Equal(300f, container.Value);
            // 2000 is above 1200 and 10 is below 50, so both sets are dropped and 300 stays.
            container.Value = 2000f;
            Assert.Equal(300f, container.Value);
            container.Value = 10f;
            Assert.Equal(300f, container.Value);
            Assert.Equal(100f, container.DefaultValue);
            Assert.Equal(300f, RoundTrip(container).Value);
        }

        [Fact]
        public void OneValue_SetIsBuiltIntoTheHandle()
        {
            // Item 0xffff read as TWTY_INT16 gives -1.
            var container = new TwainContainer(TWCapabilities.CAP_XFERCOUNT, new TW_ONEVALUE { ItemType = TWTYDataType.TWTY_INT16, Item = 0xffff });
            Assert.Equal((short)-1, container.Value);
            container.Value = (short)1;
            // The value 1 survives the round trip through a fresh capability, so the set reached
            // the handle itself.
            Assert.Equal((short)1, RoundTrip(container).Value);
        }

        [Fact]
        public void GetDataType_OfAnUnknownCapability_Throws()
        {
            Assert.Equal(TWTYDataType.TWTY_FIX32, TwainContainer.GetDataType(TWCapabilities.ICAP_XRESOLUTION));
            // Assert.Throws needs exactly Exception, not a derived type.
            Assert.Throws<Exception>(() => TwainContainer.GetDataType(TWCapabilities.ICAP_FLASHUSED));
        }
    }
}
