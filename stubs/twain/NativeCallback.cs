// Stand-in for the native host's callback pointers: the native functions of hostcallbacks.c
// (built beside the tests and the TwainHost example), set to forward to the managed callbacks.
using System;
using System.Runtime.InteropServices;

internal static class NativeCallback
{
    [DllImport("libhostcallbacks.so")]
    private static extern IntPtr HostCloseCallback(IntPtr target);
    [DllImport("libhostcallbacks.so")]
    private static extern IntPtr HostImageCallback(IntPtr target);

    /// <summary>The close callback, as a native pointer. The delegate must be kept alive while it is in use.</summary>
    public static IntPtr ForClose(Delegate callback)
    {
        return HostCloseCallback(Marshal.GetFunctionPointerForDelegate(callback));
    }

    /// <summary>The image callback, as a native pointer. The delegate must be kept alive while it is in use.</summary>
    public static IntPtr ForImage(Delegate callback)
    {
        return HostImageCallback(Marshal.GetFunctionPointerForDelegate(callback));
    }
}
