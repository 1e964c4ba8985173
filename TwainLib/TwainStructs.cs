/*
 * Managed layouts of the TWAIN and Win32 records that cross into native code, mostly packed on
 * two-byte boundaries so field offsets match the native headers. TW_FIX32 converts fixed-point
 * values to and from int and float. TW_IMAGELAYOUT uses it to move its frame to and from a
 * RectangleF. TW_CAPABILITY carries a container handle taken from a TwainContainer and frees it on
 * Dispose.
 */
using System;
using System.Drawing;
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
		 /// With Pack=2 the pointers follow Size at offset 4, with no padding to eight bytes even
		 /// in a 64-bit process.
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
		 public  System.IntPtr	EventPtr;
		 public  System.UInt16 Message;
	  };


	[StructLayout(LayoutKind.Sequential, Pack=2)]	
	  internal struct TW_VERSION
	  {
		 public ushort MajorNum;
		 public ushort MinorNum;
		 /// <summary>
		 /// The enum is marshalled as a 16-bit value whatever its underlying type.
		 /// </summary>
		 [MarshalAs(UnmanagedType.U2)]
			public TWLanguage Language;
		 [MarshalAs(UnmanagedType.U2)]
			public TWCountry Country;
		 /// <summary>
		 /// ByValTStr keeps the text inline in a fixed 34-character buffer that includes the
		 /// terminator, so at most 33 characters survive.
		 /// </summary>
		 [MarshalAs(UnmanagedType.ByValTStr, SizeConst=34 )]
			public string Info;
	  };

	/// <summary>
	/// CharSet.Ansi makes each 34-character string field take 34 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=2, CharSet=CharSet.Ansi)]
	internal class TW_IDENTITY
	{
		public uint Id;
		public TW_VERSION Version;
		public ushort ProtocolMajor;
		public ushort ProtocolMinor;
		[MarshalAs(UnmanagedType.U4)]
			public TWDataGroups SupportedGroups;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=34)]
			public string Manufacturer;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=34)]
			public string ProductFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=34)]
			public string ProductName;
	}

	/// <summary>
	/// Fixed point number: the integer part and 1/65536ths. As an int the integer part is the low
	/// 16 bits, as it lies first in memory.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal struct TW_FIX32
	{
		public short Whole;
		public ushort Frac;

		public static TW_FIX32 FromInt32(int Value)
		{
			// The low half becomes Whole and the high half Frac, the inverse of ToInt32. For
			// example, 0x80000001 gives Whole 1 and Frac 0x8000, which ToFloat reads as 1.5.
			return new TW_FIX32() { Whole = (short)(Value & 0xffff), Frac = (ushort)(Value >> 16) };
		}
		public int ToInt32()
		{
			// Whole is cast to ushort first so a negative Whole is not sign-extended over Frac's
			// bits: Whole -1 contributes 0xFFFF, not 0xFFFFFFFF.
			return (Frac << 16) | (ushort)Whole;
		}
		public static TW_FIX32 FromFloat(float Value)
		{
			// Scales by 65536 and adds 0.5 to round, then puts the high half in Whole and the low
			// half in Frac, the opposite split from FromInt32. For 1.5, Fixed is 98304, giving
			// Whole 1 and Frac 32768.
			int Fixed = (int)(Value * 65536.0 + 0.5);
			return new TW_FIX32() { Whole = (short)(Fixed >> 16), Frac = (ushort)(Fixed & 0xffff) };
		}
		public float ToFloat()
		{
			// Frac is a non-negative fraction added to Whole, so Whole -1 with Frac 49152 reads as
			// -0.25.
			return Whole + Frac / 65536.0f;
		}
		public static implicit operator float(TW_FIX32 Value)
		{
			return Value.ToFloat();
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal struct TW_FRAME
	{
		public TW_FIX32 Left;
		public TW_FIX32 Top;
		public TW_FIX32 Right;
		public TW_FIX32 Bottom;
	}

	/// <summary>
	/// The capability sent with DAT_CAPABILITY. For MSG_GET the source fills the container; for
	/// MSG_SET it is built from a TwainContainer. Disposing frees the container handle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_CAPABILITY : IDisposable
	{
		public TWCapabilities _Capability;
		public TWON_TYPE _ConType;
		public IntPtr _hContainer;

		public TW_CAPABILITY(TWCapabilities Capability)
		{
			_Capability = Capability;
			// A zero handle makes Dispose do nothing until the source supplies a container.
			_ConType = TWON_TYPE.TWON_DONTCARE16;
			_hContainer = IntPtr.Zero;
		}
		public TW_CAPABILITY(TWCapabilities Capability, TwainContainer Container)
		{
			_Capability = Capability;
			// Dispose here frees the handle taken from Container.
			_ConType = Container.GetContainerType();
			_hContainer = Container.GetContainerHandle();
		}
		public void Dispose()
		{
			if (_hContainer != IntPtr.Zero)
			{
				// Memory goes back through DSMMemory when it is initialised, and through
				// Twain.GlobalFree otherwise.
				if (DSMMemory.Initialised)
					DSMMemory.Free(_hContainer);
				else
					Twain.GlobalFree(_hContainer);
				// Clearing the handle makes a second Dispose a no-op.
				_hContainer = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Container headers. Array and enumeration items follow the header in the same block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_ONEVALUE
	{
		public TWTYDataType ItemType;
		public uint Item;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_RANGE
	{
		public TWTYDataType ItemType;
		public uint MinValue;
		public uint MaxValue;
		public uint StepSize;
		public uint DefaultValue;
		public uint CurrentValue;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_ENUMERATION
	{
		public TWTYDataType ItemType;
		public uint NumItems;
		public uint CurrentIndex;
		public uint DefaultIndex;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_ARRAY
	{
		public TWTYDataType ItemType;
		public uint NumItems;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_STATUS
	{
		public ushort ConditionCode;
		public ushort Data;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_USERINTERFACE
	{
		public short ShowUI;
		public short ModalUI;
		public IntPtr hParent;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_PENDINGXFERS
	{
		/// <summary>
		/// With Pack=2 EOJ starts at offset 2, so the record is 6 bytes rather than 8.
		/// </summary>
		public ushort Count;
		public uint EOJ;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_IMAGEINFO
	{
		public TW_FIX32 XResolution;
		public TW_FIX32 YResolution;
		public int ImageWidth;
		public int ImageLength;
		public short SamplesPerPixel;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public short[] BitsPerSample = new short[8];
		public short BitsPerPixel;
		public ushort Planar;
		public short PixelType;
		public ushort Compression;
	}

	[StructLayout(LayoutKind.Sequential, Pack=2)]
	internal class TW_IMAGELAYOUT
	{
		public TW_FRAME Frame;
		public uint DocumentNumber;
		public uint PageNumber;
		public uint FrameNumber;

		public RectangleF GetFrame()
		{
			// Each TW_FIX32 edge becomes a float through the implicit conversion.
			return RectangleF.FromLTRB(Frame.Left, Frame.Top, Frame.Right, Frame.Bottom);
		}
		public void SetFrame(RectangleF NewFrame)
		{
			// Each edge is rounded to 1/65536, so a frame read back may differ slightly from the
			// one set.
			Frame.Left = TW_FIX32.FromFloat(NewFrame.Left);
			Frame.Top = TW_FIX32.FromFloat(NewFrame.Top);
			Frame.Right = TW_FIX32.FromFloat(NewFrame.Right);
			Frame.Bottom = TW_FIX32.FromFloat(NewFrame.Bottom);
		}
	}

	/// <summary>
	/// Win32 header at the start of a native transfer's DIB.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class BITMAPINFOHEADER
	{
		/// <summary>
		/// No Pack is given, and every field already lies on its natural boundary, so the header is
		/// 40 bytes.
		/// </summary>
		public uint biSize;
		public int biWidth;
		public int biHeight;
		public ushort biPlanes;
		public ushort biBitCount;
		public uint biCompression;
		public uint biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public uint biClrUsed;
		public uint biClrImportant;
	}

	/// <summary>
	/// Win32 MSG, the window message a source examines on MSG_PROCESSEVENT.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SWindowMessage
	{
		/// <summary>
		/// Without Pack the platform alignment applies, so in a 64-bit process four bytes of
		/// padding follow Message before wParam.
		/// </summary>
		public IntPtr hWnd;
		public int Message;
		public IntPtr wParam;
		public IntPtr lParam;
		public int Time;
		public int x;
		public int y;
	}
}
