using System;
using System.Runtime.InteropServices;

namespace TwainLib
{
	/*
	 /////////////////////////////////////////////////////////////////////////////////
	 *    Structures
	 *    ----------
	 */

	  [StructLayout(LayoutKind.Sequential, Pack=2)]	
	  public struct TW_ENTRYPOINT
	  {
		 /// <summary>
		 /// Byte size of this structure; the caller fills it in before the entry points are
		 /// requested.
		 /// </summary>
		 public uint	Size;
		 public System.IntPtr	DSM_Entry;
		 public System.IntPtr	DSM_MemAllocate;
		 public System.IntPtr	DSM_MemFree;
		 public System.IntPtr	DSM_MemLock;
		 public System.IntPtr	DSM_MemUnLock;
	  };

	  [StructLayout(LayoutKind.Sequential, Pack=2)]	
	  internal struct TW_EVENT
	  {
		 /// <summary>
		 /// Points to the native window message; the source examines it and sets Message to its
		 /// outcome.
		 /// </summary>
		 public  System.IntPtr	EventPtr;
		 public  System.UInt16 Message;
	  };


	[StructLayout(LayoutKind.Sequential, Pack=2)]	
	  internal struct TW_VERSION
	  {
		 public ushort MajorNum;
		 public ushort MinorNum;
		 [MarshalAs(UnmanagedType.U2)]
			public TWLanguage Language;
		 [MarshalAs(UnmanagedType.U2)]
			public TWCountry Country;
		 /// <summary>
		 /// Fixed 34-character field, so longer text is cut when marshalled.
		 /// </summary>
		 [MarshalAs(UnmanagedType.ByValTStr, SizeConst=34 )]
			public string Info;
	  };
}
