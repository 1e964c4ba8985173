/*
 * Checks TWAINCtrl end to end from the host's side. Each test builds the control with two native
 * callbacks that append to a shared event list, then calls SelectDataSource or Acquire. Messages
 * then reach the control either through the WinForms pump or through a direct call to
 * FilterMessage. The recorded events show the order of the image and close callbacks, whether the
 * manager was still open when each image arrived, and that the close callback fires only once.
 * Settings for an acquisition are set through TwainSession.With for that call only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tests.TwainLib;
using TwainLib;
using TWAINControl;
using Xunit;

namespace Tests.TWAINControl
{
    /// <summary>
    /// The host's part: it makes TWAINCtrl with two native callbacks, selects a source and
    /// acquires, and records what the callbacks receive.
    /// </summary>
    public class TWAINCtrlTests
    {
        /// <summary>
        /// Cdecl lets native code call these through a function pointer; the close callback gets
        /// back the callbackClass value that was passed to the constructor.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CloseCallback(IntPtr callbackClass);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ImageCallback(IntPtr callbackClass, IntPtr bitmap);

        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Kept in fields for the life of the test instance rather than built anew on each Create.
        /// </summary>
        private readonly CloseCallback onClose;
        private readonly ImageCallback onImage;

        public TWAINCtrlTests()
        {
            onClose = callbackClass => events.Add("close " + callbackClass);
            // The bitmap pointer is read directly as a header, so the image must arrive already
            // locked; the manager state is sampled inside the callback to show that images come
            // before the manager closes.
            onImage = (callbackClass, bitmap) =>
                events.Add("image " + TwainSession.ReadHeader(bitmap).biBitCount + (DSMMemory.Initialised ? " manager open" : " manager closed"));
        }

        private TWAINCtrl Create()
        {
            // (IntPtr)7 is the callbackClass value the control hands back, which is why a close is
            // recorded as "close 7".
            return new TWAINCtrl(IntPtr.Zero, NativeCallback.ForClose(onClose), NativeCallback.ForImage(onImage), (IntPtr)7);
        }

        [Fact]
        public void Acquire_WithWinFormsPumping_DeliversLockedImages_ThenCloses()
        {
            using (TWAINCtrl control = Create())
            {
                control.SelectDataSource();
                control.Acquire();
                // The control stays disabled while an acquisition runs and is enabled again once
                // the close has been delivered.
                Assert.False(control.Enabled);
                PumpUntilClosed();

                Assert.Equal(new[] { "image 24 manager open", "close 7" }, events);
                Assert.True(control.Enabled);
            }
        }

        /// <summary>WinForms pumps timer messages through the control's message filter.</summary>
        private void PumpUntilClosed()
        {
            using (var timer = new Timer { Interval = 10 })
            {
                timer.Start();
                // The ten-second deadline ends the loop if the close never comes, so the test
                // fails on its assertions instead of hanging.
                DateTime end = DateTime.Now.AddSeconds(10);
                while (!events.Contains("close 7") && DateTime.Now < end)
                    Application.DoEvents();
            }
        }

        [Fact]
        public void Acquire_CancelledInTheSourcesWindow_ClosesOnceOnBothMessagePaths()
        {
            TwainSession.With(() =>
            {
                // With true, one message goes straight to FilterMessage; with false, delivery is
                // left to the WinForms pump.
                foreach (bool hostPumps in new[] { true, false })
                {
                    events.Clear();
                    using (TWAINCtrl control = Create())
                    {
                        control.Acquire();
                        if (hostPumps)
                        {
                            var message = Message.Create(control.Handle, 0, IntPtr.Zero, IntPtr.Zero);
                            Assert.True(control.FilterMessage(ref message));
                        }
                        else
                            PumpUntilClosed();

                        // A cancel produces no image and exactly one close, on either path.
                        Assert.Equal(new[] { "close 7" }, events);
                        Assert.True(control.Enabled);
                        // The private _Twain field is read by reflection to check that the session
                        // went back to TwainState.None.
                        var twain = (Twain)typeof(TWAINCtrl).GetField("_Twain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                        Assert.Equal(TwainState.None, twain.State);
                    }
                }
                return 0;
            }, "TWAIN_STUB_CANCEL", "1");
        }

        [Fact]
        public void Acquire_WithTheHostPumping_DeliversLockedImages_ThenClosesTheManager()
        {
            TwainSession.With(() =>
            {
                using (TWAINCtrl control = Create())
                {
                    control.Acquire();
                    var message = Message.Create(control.Handle, 0, IntPtr.Zero, IntPtr.Zero);
                    Assert.True(control.FilterMessage(ref message));
                    Assert.Equal(new[] { "image 24 manager open", "image 24 manager open", "close 7" }, events);
                    Assert.False(DSMMemory.Initialised);
                }
                return 0;
            }, "TWAIN_STUB_PAGES", "2");
        }
    }
}
