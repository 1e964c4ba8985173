using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TwainLib;
using TWAINControl;

namespace TwainHost
{
    /// <summary>
    /// Does the native host's part for TWAINCtrl: hands it two callbacks as function pointers,
    /// selects a source, acquires, and passes its messages to FilterMessage until the close
    /// callback. Prints the header of every image the callback receives.
    /// </summary>
    public static class Program
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CloseCallback(IntPtr callbackClass);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ImageCallback(IntPtr callbackClass, IntPtr bitmap);

        private static bool closed;

        private static void OnClose(IntPtr callbackClass)
        {
            closed = true;
            Console.WriteLine("Session closed.");
        }

        private static void OnImage(IntPtr callbackClass, IntPtr bitmap)
        {
            var header = new BITMAPINFOHEADER();
            Marshal.PtrToStructure(bitmap, header);
            Console.WriteLine("Image: {0} x {1} pixels, {2} bits per pixel, {3} x {4} pixels per metre",
                header.biWidth, header.biHeight, header.biBitCount, header.biXPelsPerMeter, header.biYPelsPerMeter);
        }

        [STAThread]
        public static void Main()
        {
            CloseCallback close = OnClose;
            ImageCallback image = OnImage;
            using (var control = new TWAINCtrl(IntPtr.Zero, NativeCallback.ForClose(close), NativeCallback.ForImage(image), IntPtr.Zero))
            {
                control.SelectDataSource();
                control.Acquire();
                // The control stays disabled while a session waits for messages.
                while (!closed && !control.Enabled)
                {
                    Message message = Message.Create(control.Handle, 0, IntPtr.Zero, IntPtr.Zero);
                    control.FilterMessage(ref message);
                }
                if (!closed)
                    Console.WriteLine("No session was started.");
            }
            GC.KeepAlive(close);
            GC.KeepAlive(image);
        }
    }
}
