/*
 * Runs Twain through the manager and source steps (SelectDS, OpenDSM, OpenDS, EnableDS through
 * Acquire, PassMessage, TransferImages and the closing calls) and checks the state after each
 * step. Settings passed to TwainSession.With or AcquireAll change how the manager and source
 * answer, covering offline, busy, cancelled and multi-page runs and a 1.x manager. Each test
 * closes what it opened in reverse order: DisableDS, CloseDS, CloseDSM. Steps called out of that
 * order return false.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TwainLib;
using Xunit;

namespace Tests.TwainLib
{
    public class TwainTests
    {
        [Fact]
        public void SelectDS_TakesTheUsersChoiceAndClosesTheManager()
        {
            var twain = new Twain(IntPtr.Zero);
            twain.SelectDS();

            Assert.Equal(TwainState.None, twain.State);
            Assert.False(DSMMemory.Initialised);
            // _SrcId is private, so the chosen source identity is read by reflection.
            var source = (TW_IDENTITY)typeof(Twain).GetField("_SrcId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(twain);
            Assert.Equal("Virtual Scanner", source.ProductName);
            // The manager's library is freed: messages and transfers no longer reach it.
            var message = Message.Create(IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
            Assert.Equal(TwainMsgReturn.NotDSEvent, twain.PassMessage(ref message));
            Assert.Empty(twain.TransferImages());
        }

        [Fact]
        public void Acquire_NegotiatesInOrderAndEnablesTheSource()
        {
            var twain = new Twain(IntPtr.Zero);
            twain.Acquire();
            try
            {
                Assert.Equal(TwainState.DSEnabled, twain.State);
                // Current reads each capability's current value, so these checks show what Acquire
                // negotiated before it enabled the source.
                Assert.Equal(TWPixelType.TWPT_RGB, (TWPixelType)Current(twain, TWCapabilities.ICAP_PIXELTYPE));
                Assert.Equal((ushort)24, Current(twain, TWCapabilities.ICAP_BITDEPTH));
                Assert.Equal((ushort)TWPlanarChunky.TWPC_CHUNKY, Current(twain, TWCapabilities.ICAP_PLANARCHUNKY));
                Assert.Equal((ushort)TWPixelFlavor.TWPF_CHOCOLATE, Current(twain, TWCapabilities.ICAP_PIXELFLAVOR));
                Assert.Equal(TWUnits.TWUN_INCHES, (TWUnits)Current(twain, TWCapabilities.ICAP_UNITS));
                // The resolutions are TWTY_FIX32 capabilities, so they come back as floats.
                Assert.Equal(300f, Current(twain, TWCapabilities.ICAP_XRESOLUTION));
                Assert.Equal(300f, Current(twain, TWCapabilities.ICAP_YRESOLUTION));
                Assert.Equal(TWXferMech.TWSX_NATIVE, (TWXferMech)Current(twain, TWCapabilities.ICAP_XFERMECH));
            }
            finally
            {
                // Placed in finally so the source and manager close even when an assertion fails.
                twain.DisableDS();
                twain.CloseDS();
                twain.CloseDSM();
            }
        }

        private static object Current(Twain twain, TWCapabilities capability)
        {
            TwainContainer container;
            // Success is asserted first, so a refused capability fails here rather than on a
            // container that was never filled.
            Assert.Equal(TWReturnCode.TWRC_SUCCESS, twain.GetCapability(capability, out container));
            return container.Value;
        }

        [Fact]
        public void PassMessage_SortsMessagesWhileASourceIsEnabled()
        {
            var twain = new Twain(IntPtr.Zero);
            var message = Message.Create(IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
            // With no source enabled, every message is NotDSEvent.
            Assert.Equal(TwainMsgReturn.NotDSEvent, twain.PassMessage(ref message));

            twain.Acquire();
            Assert.Equal(TwainMsgReturn.DSTransferReady, twain.PassMessage(ref message));
            // The ready event is reported once; the next message is ordinary again.
            Assert.Equal(TwainMsgReturn.NotDSEvent, twain.PassMessage(ref message));
            twain.DisableDS();
            twain.CloseDS();
            twain.CloseDSM();
        }

        [Fact]
        public void TransferImages_FillsPixelsPerMetreFromTheUnits()
        {
            BITMAPINFOHEADER[] images = TwainSession.AcquireAll();

            var image = Assert.Single(images);
            Assert.Equal(300, image.biWidth);
            Assert.Equal(150, image.biHeight);
            Assert.Equal(24, image.biBitCount);
            // 300 dpi divided by 0.0254 metres per inch is about 11811.02, stored as 11811.
            Assert.Equal(11811, image.biXPelsPerMeter);
            Assert.Equal(11811, image.biYPelsPerMeter);
        }

        [Fact]
        public void TransferImages_CancelledByTheUser_EndsTheTransferSoTheSessionCloses()
        {
            TwainSession.With(() =>
            {
                var twain = new Twain(IntPtr.Zero);
                twain.Acquire();
                var message = Message.Create(IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
                Assert.Equal(TwainMsgReturn.DSTransferReady, twain.PassMessage(ref message));
                // With the abort setting, no image comes back even though two pages were set.
                Assert.Empty(twain.TransferImages());
                // Both results are kept in locals so that DisableDS, CloseDS and CloseDSM all run,
                // in that order, before any of them is asserted.
                bool disabled = twain.DisableDS(), closed = twain.CloseDS();
                Assert.True(twain.CloseDSM());
                Assert.True(disabled && closed);
                return 0;
            }, "TWAIN_STUB_ABORT", "1", "TWAIN_STUB_PAGES", "2");
        }

        [Fact]
        public void Acquire_Branches()
        {
            // RGB refused: falls back to 8-bit gray.
            Assert.Equal(8, Assert.Single(TwainSession.AcquireAll("TWAIN_STUB_NO_RGB", "1")).biBitCount);
            // 300 dpi outside the source's range: the source's 100 dpi stays.
            BITMAPINFOHEADER low = Assert.Single(TwainSession.AcquireAll("TWAIN_STUB_MAX_DPI", "200"));
            // The source stays at 100 dpi, so the same area is 100 pixels wide instead of 300, and
            // 100 / 0.0254 gives 3937.
            Assert.Equal(100, low.biWidth);
            Assert.Equal(3937, low.biXPelsPerMeter);
            // Several pages all arrive.
            Assert.Equal(3, TwainSession.AcquireAll("TWAIN_STUB_PAGES", "3").Length);
        }

        [Fact]
        public void Acquire_WithTheDeviceOfflineOrBusy_ClosesWhatItOpened()
        {
            foreach (string setting in new[] { "TWAIN_STUB_OFFLINE", "TWAIN_STUB_BUSY" })
            {
                var twain = new Twain(IntPtr.Zero);
                // Only Acquire runs under the setting; the state and reopen checks run after the
                // setting is cleared.
                TwainSession.With(() => { twain.Acquire(); return 0; }, setting, "1");

                Assert.Equal(TwainState.None, twain.State);
                // OpenDSM returns false on a manager that is already open, so success here shows
                // that Acquire closed it.
                Assert.True(twain.OpenDSM());
                twain.CloseDSM();
            }
        }

        [Fact]
        public void ImageLayout_SetIsReadBack_AndFailureZeroesTheOutputs()
        {
            var twain = new Twain(IntPtr.Zero);
            Assert.True(twain.OpenDSM());
            uint document, frame, page;
            RectangleF area;
            // The source is not open yet, so it refuses.
            Assert.Equal(TWReturnCode.TWRC_FAILURE, twain.GetImageLayout(out document, out frame, out page, out area));
            // The outputs are unsigned, so a zero sum means all three were zeroed.
            Assert.Equal(0u, document + frame + page);
            Assert.Equal(RectangleF.Empty, area);

            Assert.True(twain.OpenDS());
            // Values set while the source is open are read back unchanged.
            Assert.Equal(TWReturnCode.TWRC_SUCCESS, twain.SetImageLayout(2, 3, 4, new RectangleF(0.5f, 0.25f, 2f, 1f)));
            Assert.Equal(TWReturnCode.TWRC_SUCCESS, twain.GetImageLayout(out document, out frame, out page, out area));
            Assert.Equal(new uint[] { 2, 3, 4 }, new[] { document, frame, page });
            Assert.Equal(new RectangleF(0.5f, 0.25f, 2f, 1f), area);
            twain.CloseDS();
            twain.CloseDSM();
        }

        [Fact]
        public void SessionSteps_RunInOrder_AndOutOfOrderCallsReturnFalse()
        {
            var twain = new Twain(IntPtr.Zero);
            // Before OpenDSM, every source step returns false.
            Assert.False(twain.OpenDS());
            Assert.False(twain.EnableDS(false));
            Assert.False(twain.DisableDS());
            Assert.False(twain.CloseDS());

            Assert.True(twain.OpenDSM());
            // A second OpenDSM fails, and EnableDS fails before OpenDS.
            Assert.False(twain.OpenDSM());
            Assert.False(twain.EnableDS(false));
            Assert.True(twain.OpenDS());
            Assert.False(twain.OpenDS());
            Assert.False(twain.DisableDS());
            Assert.True(twain.EnableDS(false));
            Assert.Equal(TwainState.DSEnabled, twain.State);
            // An enabled source must be disabled before it can be closed.
            Assert.False(twain.CloseDS());
            Assert.True(twain.DisableDS());
            Assert.True(twain.CloseDS());
            Assert.True(twain.CloseDSM());
            Assert.Equal(TwainState.None, twain.State);
        }

        [Fact]
        public void ManagerMemory_IsUsedWhileA2xManagerIsOpen_ElseGlobalAlloc()
        {
            var twain = new Twain(IntPtr.Zero);
            Assert.True(twain.OpenDSM());
            // OpenDSM on this manager initialises DSMMemory, and CloseDSM clears it again.
            Assert.True(DSMMemory.Initialised);
            IntPtr handle = DSMMemory.Allocate(16);
            Assert.NotEqual(IntPtr.Zero, DSMMemory.Lock(handle));
            DSMMemory.UnLock(handle);
            DSMMemory.Free(handle);
            twain.CloseDSM();
            Assert.False(DSMMemory.Initialised);

            // A 1.x manager hands back no entry points: handles go through GlobalAlloc, and the
            // capability containers and images still pass.
            TwainSession.With(() =>
            {
                var session = new Twain(IntPtr.Zero);
                Assert.True(session.OpenDSM());
                // With TWAIN_STUB_DSM1 set, OpenDSM still succeeds but DSMMemory stays
                // uninitialised.
                Assert.False(DSMMemory.Initialised);
                session.CloseDSM();
                return 0;
            }, "TWAIN_STUB_DSM1", "1");
            // Its images get their pixels per metre from the units through GlobalLock.
            BITMAPINFOHEADER image = Assert.Single(TwainSession.AcquireAll("TWAIN_STUB_DSM1", "1"));
            Assert.Equal(24, image.biBitCount);
            Assert.Equal(11811, image.biXPelsPerMeter);
            Assert.Equal(11811, image.biYPelsPerMeter);
        }
    }
}
