using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TwainLib;

namespace Tests.TwainLib
{
    /// <summary>
    /// Runs TwainLib against the stand-in manager with its settings (environment variables) set
    /// for one call, and reads the headers of the images that come back.
    /// </summary>
    internal static class TwainSession
    {
        public static T With<T>(Func<T> action, params string[] settings)
        {
            for (int i = 0; i < settings.Length; i += 2)
                Environment.SetEnvironmentVariable(settings[i], settings[i + 1]);
            try
            {
                return action();
            }
            finally
            {
                for (int i = 0; i < settings.Length; i += 2)
                    Environment.SetEnvironmentVariable(settings[i], null);
            }
        }

        /// <summary>Acquires, passes one message, transfers and closes; returns the image headers.</summary>
        public static BITMAPINFOHEADER[] AcquireAll(params string[] settings)
        {
            return With(() =>
            {
                var twain = new Twain(IntPtr.Zero);
                twain.Acquire();
                if (twain.State != TwainState.DSEnabled)
                    return null;
                var message = Message.Create(IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
                twain.PassMessage(ref message);
                ArrayList images = twain.TransferImages();
                var headers = new BITMAPINFOHEADER[images.Count];
                for (int i = 0; i < images.Count; i++)
                    headers[i] = Header((IntPtr)images[i]);
                twain.DisableDS();
                twain.CloseDS();
                twain.CloseDSM();
                return headers;
            }, settings);
        }

        /// <summary>Reads the header of an image handle through the allocator in use.</summary>
        public static BITMAPINFOHEADER Header(IntPtr handle)
        {
            IntPtr data = DSMMemory.Initialised ? DSMMemory.Lock(handle) : Twain.GlobalLock(handle);
            BITMAPINFOHEADER header = ReadHeader(data);
            if (DSMMemory.Initialised)
                DSMMemory.UnLock(handle);
            else
                Twain.GlobalUnlock(handle);
            return header;
        }

        public static BITMAPINFOHEADER ReadHeader(IntPtr data)
        {
            var header = new BITMAPINFOHEADER();
            Marshal.PtrToStructure(data, header);
            return header;
        }
    }
}
