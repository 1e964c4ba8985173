using System;
using System.Runtime.InteropServices;

namespace TwainLib
{
	/// <summary>
	/// The memory entry points a 2.x data source manager hands back on DAT_ENTRYPOINT. While they
	/// are set, every handle exchanged with the manager is allocated, locked and freed through them.
	/// </summary>
	public static class DSMMemory
	{
		private delegate IntPtr _MemAllocate(uint Size);
		private delegate void _MemFree(IntPtr Handle);
		private delegate IntPtr _MemLock(IntPtr Handle);
		private delegate void _MemUnlock(IntPtr Handle);

		private static _MemAllocate MemAllocate;
		private static _MemFree MemFree;
		private static _MemLock MemLock;
		private static _MemUnlock MemUnlock;

		public static bool Initialised { get; private set; }

		public static void Init(TW_ENTRYPOINT EntryPoint)
		{
			MemAllocate = (_MemAllocate)Marshal.GetDelegateForFunctionPointer(EntryPoint.DSM_MemAllocate, typeof(_MemAllocate));
			MemFree = (_MemFree)Marshal.GetDelegateForFunctionPointer(EntryPoint.DSM_MemFree, typeof(_MemFree));
			MemLock = (_MemLock)Marshal.GetDelegateForFunctionPointer(EntryPoint.DSM_MemLock, typeof(_MemLock));
			MemUnlock = (_MemUnlock)Marshal.GetDelegateForFunctionPointer(EntryPoint.DSM_MemUnLock, typeof(_MemUnlock));
			Initialised = true;
		}

		public static void Clear()
		{
			Initialised = false;
			MemAllocate = null;
			MemFree = null;
			MemLock = null;
			MemUnlock = null;
		}

		public static IntPtr Allocate(uint Size)
		{
			return MemAllocate(Size);
		}

		public static void Free(IntPtr Handle)
		{
			MemFree(Handle);
		}

		public static IntPtr Lock(IntPtr Handle)
		{
			return MemLock(Handle);
		}

		public static void UnLock(IntPtr Handle)
		{
			MemUnlock(Handle);
		}
	}
}
