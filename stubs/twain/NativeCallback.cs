// Stand-in for the native host's callback pointers. Under Mono, a pointer made by
// Marshal.GetFunctionPointerForDelegate turns back into the same managed delegate, which
// TWAINCtrl cannot cast to its own delegate types. A native host hands native code instead, so
// this places a jump to the delegate's pointer in executable memory (x86-64) and hands that on.
using System;
using System.Runtime.InteropServices;

internal static class NativeCallback
{
    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    /// <summary>The delegate must be kept alive while the pointer is in use.</summary>
    public static IntPtr For(Delegate callback)
    {
        long target = Marshal.GetFunctionPointerForDelegate(callback).ToInt64();
        IntPtr code = mmap(IntPtr.Zero, (UIntPtr)4096, 7, 0x22, -1, IntPtr.Zero);
        var jump = new byte[12];
        jump[0] = 0x48; jump[1] = 0xB8;                          // mov rax, target
        BitConverter.GetBytes(target).CopyTo(jump, 2);
        jump[10] = 0xFF; jump[11] = 0xE0;                        // jmp rax
        Marshal.Copy(jump, 0, code, jump.Length);
        return code;
    }
}
