/*
 * Keeps a managed copy of a TWAIN capability container (one value, range, enumeration or array)
 * and converts its items between raw 32-bit integers and typed .NET values. The constructor that
 * takes a TW_CAPABILITY locks the container handle and reads the header structure. For arrays and
 * enumerations it also copies the packed items that follow the header into a byte buffer, then
 * unlocks the handle. Getters decode raw items through ReadFromArray and ConvertFrom, while
 * setters encode with ConvertTo and check against limits with Compare. Edits change only the
 * managed copy. GetContainerHandle writes the current state into a newly allocated block, using
 * DSMMemory when it is initialised and the global-memory calls on Twain otherwise.
 */
using System;
using System.Runtime.InteropServices;

namespace TwainLib
{
  internal class TwainContainer
  {
    private TWCapabilities _Capability;
    /// <summary>
    /// Every accessor switches on this to pick which header field is live. The other header fields
    /// stay null, because the headers are reference types that are only assigned for the matching
    /// container type.
    /// </summary>
    private TWON_TYPE _ContainerType;

    private TWTYDataType _ItemType;

    private TW_ENUMERATION _TWEnumeration;
    private TW_ARRAY _TWArray;
    private TW_ONEVALUE _TWOneValue;
    private TW_RANGE _TWRange;
    /// <summary>
    /// Packed items copied from behind an array or enumeration header, NumItems times the item size
    /// in bytes. It is null for one-value and range containers and for the TW_ONEVALUE constructor.
    /// </summary>
    private byte[] _ByteArray;

    /// <summary>
    /// Static lookup from a capability to the item type its container holds, usable before any
    /// container exists. Capabilities are grouped into runs of case labels that share one return.
    /// </summary>
    public static TWTYDataType GetDataType(TWCapabilities Capability)
    {
      switch (Capability)
      {
        case TWCapabilities.CAP_XFERCOUNT:
        case TWCapabilities.CAP_BATTERYPERCENTAGE:
        case TWCapabilities.ICAP_ZOOMFACTOR:
        case TWCapabilities.ICAP_JPEGQUALITY:
          return TWTYDataType.TWTY_INT16;
        case TWCapabilities.ICAP_COMPRESSION:
        case TWCapabilities.ICAP_PIXELTYPE:
        case TWCapabilities.ICAP_UNITS:
        case TWCapabilities.ICAP_XFERMECH:
        case TWCapabilities.CAP_SUPPORTEDCAPS:
        case TWCapabilities.CAP_EXTENDEDCAPS:
        case TWCapabilities.CAP_DUPLEX:
        case TWCapabilities.CAP_JOBCONTROL:
        case TWCapabilities.CAP_ALARMS:
        case TWCapabilities.CAP_CLEARBUFFERS:
        case TWCapabilities.CAP_POWERSUPPLY:
        case TWCapabilities.CAP_DEVICEEVENT:
        case TWCapabilities.CAP_PRINTER:
        case TWCapabilities.CAP_PRINTERMODE:
        case TWCapabilities.CAP_LANGUAGE:
        case TWCapabilities.CAP_FEEDERALIGNMENT:
        case TWCapabilities.CAP_FEEDERORDER:
        case TWCapabilities.CAP_CAMERASIDE:
        case TWCapabilities.CAP_SEGMENTED:
        case TWCapabilities.CAP_CAMERAORDER:
        case TWCapabilities.CAP_FEEDERPOCKET:
        case TWCapabilities.CAP_SUPPORTEDCAPSSEGMENTUNIQUE:
        case TWCapabilities.CAP_DOUBLEFEEDDETECTION:
        case TWCapabilities.CAP_DOUBLEFEEDDETECTIONSENSITIVITY:
        case TWCapabilities.CAP_DOUBLEFEEDDETECTIONRESPONSE:
        case TWCapabilities.CAP_PAPERHANDLING:
        case TWCapabilities.CAP_INDICATORSMODE:
        case TWCapabilities.CAP_PRINTERFONTSTYLE:
        case TWCapabilities.CAP_PRINTERINDEXTRIGGER:
        case TWCapabilities.ICAP_FILTER:
        case TWCapabilities.ICAP_IMAGEFILEFORMAT:
        case TWCapabilities.ICAP_LIGHTSOURCE:
        case TWCapabilities.ICAP_ORIENTATION:
        case TWCapabilities.ICAP_MAXFRAMES:
        case TWCapabilities.ICAP_BITORDER:
        case TWCapabilities.ICAP_CCITTKFACTOR:
        case TWCapabilities.ICAP_LIGHTPATH:
        case TWCapabilities.ICAP_PIXELFLAVOR:
        case TWCapabilities.ICAP_PLANARCHUNKY:
        case TWCapabilities.ICAP_SUPPORTEDSIZES:
        case TWCapabilities.ICAP_BITORDERCODES:
        case TWCapabilities.ICAP_PIXELFLAVORCODES:
        case TWCapabilities.ICAP_JPEGPIXELTYPE:
        case TWCapabilities.ICAP_TIMEFILL:
        case TWCapabilities.ICAP_BITDEPTH:
        case TWCapabilities.ICAP_BITDEPTHREDUCTION:
        case TWCapabilities.ICAP_FLIPROTATION:
        case TWCapabilities.ICAP_SUPPORTEDBARCODETYPES:
        case TWCapabilities.ICAP_BARCODESEARCHPRIORITIES:
        case TWCapabilities.ICAP_BARCODESEARCHMODE:
        case TWCapabilities.ICAP_SUPPORTEDPATCHCODETYPES:
        case TWCapabilities.ICAP_PATCHCODESEARCHPRIORITIES:
        case TWCapabilities.ICAP_PATCHCODESEARCHMODE:
        case TWCapabilities.ICAP_FLASHUSED2:
        case TWCapabilities.ICAP_IMAGEFILTER:
        case TWCapabilities.ICAP_NOISEFILTER:
        case TWCapabilities.ICAP_OVERSCAN:
        case TWCapabilities.ICAP_FEEDERTYPE:
        case TWCapabilities.ICAP_ICCPROFILE:
        case TWCapabilities.ICAP_AUTOSIZE:
        case TWCapabilities.ICAP_AUTOMATICCOLORNONCOLORPIXELTYPE:
        case TWCapabilities.ICAP_IMAGEMERGE:
        case TWCapabilities.ICAP_SUPPORTEDEXTIMAGEINFO:
        case TWCapabilities.ICAP_FILMTYPE:
        case TWCapabilities.ICAP_MIRROR:
        case TWCapabilities.ICAP_JPEGSUBSAMPLING:
        case TWCapabilities.ACAP_XFERMECH:
          return TWTYDataType.TWTY_UINT16;
        case TWCapabilities.CAP_ALARMVOLUME:
        case TWCapabilities.CAP_TIMEBEFOREFIRSTCAPTURE:
        case TWCapabilities.CAP_TIMEBETWEENCAPTURES:
        case TWCapabilities.CAP_BATTERYMINUTES:
        case TWCapabilities.CAP_POWERSAVETIME:
        case TWCapabilities.ICAP_AUTODISCARDBLANKPAGES:
          return TWTYDataType.TWTY_INT32;
        case TWCapabilities.CAP_ENDORSER:
        case TWCapabilities.CAP_MAXBATCHBUFFERS:
        case TWCapabilities.CAP_PRINTERINDEX:
        case TWCapabilities.CAP_SUPPORTEDDATS:
        case TWCapabilities.CAP_PRINTERCHARROTATION:
        case TWCapabilities.CAP_PRINTERINDEXMAXVALUE:
        case TWCapabilities.CAP_PRINTERINDEXNUMDIGITS:
        case TWCapabilities.CAP_PRINTERINDEXSTEP:
        case TWCapabilities.ICAP_IMAGEDATASET:
        case TWCapabilities.ICAP_BARCODEMAXSEARCHPRIORITIES:
        case TWCapabilities.ICAP_BARCODEMAXRETRIES:
        case TWCapabilities.ICAP_BARCODETIMEOUT:
        case TWCapabilities.ICAP_PATCHCODEMAXSEARCHPRIORITIES:
        case TWCapabilities.ICAP_PATCHCODEMAXRETRIES:
        case TWCapabilities.ICAP_PATCHCODETIMEOUT:
          return TWTYDataType.TWTY_UINT32;
        case TWCapabilities.CAP_DOUBLEFEEDDETECTIONLENGTH:
        case TWCapabilities.CAP_PRINTERVERTICALOFFSET:
        case TWCapabilities.ICAP_BRIGHTNESS:
        case TWCapabilities.ICAP_CONTRAST:
        case TWCapabilities.ICAP_EXPOSURETIME:
        case TWCapabilities.ICAP_GAMMA:
        case TWCapabilities.ICAP_HIGHLIGHT:
        case TWCapabilities.ICAP_PHYSICALWIDTH:
        case TWCapabilities.ICAP_PHYSICALHEIGHT:
        case TWCapabilities.ICAP_SHADOW:
        case TWCapabilities.ICAP_XNATIVERESOLUTION:
        case TWCapabilities.ICAP_YNATIVERESOLUTION:
        case TWCapabilities.ICAP_XRESOLUTION:
        case TWCapabilities.ICAP_YRESOLUTION:
        case TWCapabilities.ICAP_ROTATION:
        case TWCapabilities.ICAP_THRESHOLD:
        case TWCapabilities.ICAP_XSCALING:
        case TWCapabilities.ICAP_YSCALING:
        case TWCapabilities.ICAP_MINIMUMHEIGHT:
        case TWCapabilities.ICAP_MINIMUMWIDTH:
        case TWCapabilities.ICAP_IMAGEMERGEHEIGHTTHRESHOLD:
          return TWTYDataType.TWTY_FIX32;
        case TWCapabilities.CAP_FEEDERENABLED:
        case TWCapabilities.CAP_FEEDERLOADED:
        case TWCapabilities.CAP_AUTOFEED:
        case TWCapabilities.CAP_CLEARPAGE:
        case TWCapabilities.CAP_FEEDPAGE:
        case TWCapabilities.CAP_REWINDPAGE:
        case TWCapabilities.CAP_INDICATORS:
        case TWCapabilities.CAP_PAPERDETECTABLE:
        case TWCapabilities.CAP_UICONTROLLABLE:
        case TWCapabilities.CAP_DEVICEONLINE:
        case TWCapabilities.CAP_AUTOSCAN:
        case TWCapabilities.CAP_THUMBNAILSENABLED:
        case TWCapabilities.CAP_DUPLEXENABLED:
        case TWCapabilities.CAP_ENABLEDSUIONLY:
        case TWCapabilities.CAP_CUSTOMDSDATA:
        case TWCapabilities.CAP_AUTOMATICCAPTURE:
        case TWCapabilities.CAP_CAMERAPREVIEWUI:
        case TWCapabilities.CAP_PRINTERENABLED:
        case TWCapabilities.CAP_REACQUIREALLOWED:
        case TWCapabilities.CAP_CAMERAENABLED:
        case TWCapabilities.CAP_MICRENABLED:
        case TWCapabilities.CAP_FEEDERPREP:
        case TWCapabilities.CAP_AUTOMATICSENSEMEDIUM:
        case TWCapabilities.ICAP_AUTOBRIGHT:
        case TWCapabilities.ICAP_LAMPSTATE:
        case TWCapabilities.ICAP_TILES:
        case TWCapabilities.ICAP_UNDEFINEDIMAGESIZE:
        case TWCapabilities.ICAP_EXTIMAGEINFO:
        case TWCapabilities.ICAP_BARCODEDETECTIONENABLED:
        case TWCapabilities.ICAP_PATCHCODEDETECTIONENABLED:
        case TWCapabilities.ICAP_AUTOMATICBORDERDETECTION:
        case TWCapabilities.ICAP_AUTOMATICDESKEW:
        case TWCapabilities.ICAP_AUTOMATICROTATE:
        case TWCapabilities.ICAP_AUTOMATICCROPUSESFRAME:
        case TWCapabilities.ICAP_AUTOMATICLENGTHDETECTION:
        case TWCapabilities.ICAP_AUTOMATICCOLORENABLED:
        case TWCapabilities.ICAP_COLORMANAGEMENTENABLED:
          return TWTYDataType.TWTY_BOOL;
        case TWCapabilities.ICAP_FRAMES:
          return TWTYDataType.TWTY_FRAME;
        case TWCapabilities.CAP_TIMEDATE:
        case TWCapabilities.CAP_DEVICETIMEDATE:
        case TWCapabilities.CAP_PRINTERINDEXLEADCHAR:
        case TWCapabilities.ICAP_HALFTONES:
          return TWTYDataType.TWTY_STR32;
        case TWCapabilities.CAP_AUTHOR:
          return TWTYDataType.TWTY_STR128;
        case TWCapabilities.CAP_CAPTION:
        case TWCapabilities.CAP_SERIALNUMBER:
        case TWCapabilities.CAP_PRINTERSTRING:
        case TWCapabilities.CAP_PRINTERSUFFIX:
        case TWCapabilities.CAP_CUSTOMINTERFACEGUID:
        case TWCapabilities.CAP_PRINTERSTRINGPREVIEW:
          return TWTYDataType.TWTY_STR255;
        case TWCapabilities.ICAP_CUSTHALFTONE:
          return TWTYDataType.TWTY_UINT8;
        // ICAP_FLASHUSED and every capability not listed above throw, so a caller must handle the
        // exception for any capability outside these groups.
        case TWCapabilities.ICAP_FLASHUSED:
        default:
          throw new Exception("Unknown data type for TWCapabilities");
      }
    }

    /// <summary>
    /// Byte width of one packed item, used to size buffers and to turn item indexes into byte
    /// offsets. Each string type takes a fixed slot, for example 34 bytes for TWTY_STR32.
    /// </summary>
    private uint GetDataSize(TWTYDataType ItemType)
    {
      switch (ItemType)
      {
        case TWTYDataType.TWTY_INT8:
        case TWTYDataType.TWTY_UINT8:
          return 1;
        case TWTYDataType.TWTY_INT16:
        case TWTYDataType.TWTY_UINT16:
        case TWTYDataType.TWTY_BOOL:
          return 2;
        case TWTYDataType.TWTY_INT32:
        case TWTYDataType.TWTY_UINT32:
        case TWTYDataType.TWTY_FIX32:
        case TWTYDataType.TWTY_HANDLE:
          return 4;
        case TWTYDataType.TWTY_FRAME:
          return 16;
        case TWTYDataType.TWTY_STR32:
          return 34;
        case TWTYDataType.TWTY_STR64:
          return 66;
        case TWTYDataType.TWTY_STR128:
          return 130;
        case TWTYDataType.TWTY_STR255:
          return 256;
        default:
          // Unknown item types give 0, so an array or enumeration of them gets a zero-length
          // buffer in both the constructor and GetContainerHandle, and every item offset becomes
          // 0.
          return 0;
      }
    }

    /// <summary>
    /// Decodes one packed item at a byte offset into a raw int, using BitConverter in the machine's
    /// byte order. Signedness is recovered later by Compare and ConvertFrom, not here.
    /// </summary>
    private int ReadFromArray(byte[] Data, int Index, TWTYDataType ItemType)
    {
      switch (ItemType)
      {
        case TWTYDataType.TWTY_INT8:
        case TWTYDataType.TWTY_UINT8:
          // The byte is returned unextended, so an INT8 item of -1 comes back as 255. Compare and
          // ConvertFrom cast it back to sbyte.
          return Data[Index];
        case TWTYDataType.TWTY_INT16:
          return BitConverter.ToInt16(Data, Index);
        case TWTYDataType.TWTY_UINT16:
        case TWTYDataType.TWTY_BOOL:
          return BitConverter.ToUInt16(Data, Index);
        case TWTYDataType.TWTY_INT32:
          return BitConverter.ToInt32(Data, Index);
        case TWTYDataType.TWTY_UINT32:
        case TWTYDataType.TWTY_FIX32:
        case TWTYDataType.TWTY_HANDLE:
          // The uint is reinterpreted, not range-checked, so 0xFFFFFFFF becomes -1 here and turns
          // back into 4294967295 in ConvertFrom or Compare.
          return (int)BitConverter.ToUInt32(Data, Index);
      }
      // Frame and string items are not decoded and read as 0.
      return 0;
    }

    private void WriteToArray(int Data, int Index, TWTYDataType ItemType)
    {
      switch (ItemType)
      {
        case TWTYDataType.TWTY_INT8:
        case TWTYDataType.TWTY_UINT8:
          this._ByteArray.SetValue((byte)Data, Index);
          break;
        case TWTYDataType.TWTY_INT16:
          this._ByteArray.SetValue((short)Data, Index);
          break;
        case TWTYDataType.TWTY_UINT16:
        case TWTYDataType.TWTY_BOOL:
          this._ByteArray.SetValue((ushort)Data, Index);
          break;
      }
    }

    /// <summary>
    /// Turns a raw int into a boxed value of the .NET type that matches the item type. This is the
    /// form every public getter returns.
    /// </summary>
    private object ConvertFrom(int Data, TWTYDataType ItemType)
    {
      switch (ItemType)
      {
        case TWTYDataType.TWTY_INT8:
          return (sbyte)Data;
        case TWTYDataType.TWTY_UINT8:
          return (byte)Data;
        case TWTYDataType.TWTY_INT16:
          return (short)Data;
        case TWTYDataType.TWTY_UINT16:
          return (ushort)Data;
        case TWTYDataType.TWTY_BOOL:
          return Data != 0;
        case TWTYDataType.TWTY_INT32:
          return Data;
        case TWTYDataType.TWTY_UINT32:
          return (uint)Data;
        case TWTYDataType.TWTY_FIX32:
          // FIX32 raw bits are decoded through TW_FIX32, so callers get a float rather than the
          // packed integer.
          return TW_FIX32.FromInt32(Data).ToFloat();
        case TWTYDataType.TWTY_HANDLE:
          return (uint)Data;
        default:
          // Frames, strings and unknown types yield null.
          return null;
      }
    }

    /// <summary>
    /// Inverse of ConvertFrom: encodes a boxed value into raw int bits. The boxed object must be
    /// exactly the expected type (sbyte, byte, short, ushort, bool, int, uint or float), because
    /// unboxing a different type throws InvalidCastException.
    /// </summary>
    private int ConvertTo(object Data, TWTYDataType ItemType)
    {
      switch (ItemType)
      {
        case TWTYDataType.TWTY_INT8:
          // Masking keeps only the item's own bits. For example, sbyte -1 becomes 255 and short -2
          // becomes 65534, which matches how ReadFromArray reads packed items.
          return (sbyte)Data & 0xff;
        case TWTYDataType.TWTY_UINT8:
          return (byte)Data & 0xff;
        case TWTYDataType.TWTY_INT16:
          return (short)Data & 0xffff;
        case TWTYDataType.TWTY_UINT16:
          return (ushort)Data & 0xffff;
        case TWTYDataType.TWTY_BOOL:
          return ((bool)Data) ? 1 : 0;
        case TWTYDataType.TWTY_INT32:
          return (int)Data;
        case TWTYDataType.TWTY_UINT32:
          return (int)(uint)Data;
        case TWTYDataType.TWTY_FIX32:
          return TW_FIX32.FromFloat((float)Data).ToInt32();
        case TWTYDataType.TWTY_HANDLE:
          return (int)Data;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Orders two raw items by the values they stand for and returns exactly -1, 0 or 1. MinValue
    /// and MaxValue test for those exact results.
    /// </summary>
    private int Compare(int DataA, int DataB, TWTYDataType ItemType)
    {
      switch (ItemType)
      {
        case TWTYDataType.TWTY_INT8:
        case TWTYDataType.TWTY_INT16:
        case TWTYDataType.TWTY_INT32:
          {
            int valA;
            int valB;
            // The cast recovers the sign from the low bits. A raw 255 as INT8 becomes -1, so it
            // sorts below 1 instead of above it.
            if (ItemType == TWTYDataType.TWTY_INT8)
            {
              valA = (sbyte)DataA;
              valB = (sbyte)DataB;
            }
            else if (ItemType == TWTYDataType.TWTY_INT16)
            {
              valA = (short)DataA;
              valB = (short)DataB;
            }
            else
            {
              valA = DataA;
              valB = DataB;
            }
            if (valA == valB)
            {
              return 0;
            }
            else if (valA < valB)
            {
              return -1;
            }
            else
            {
              return 1;
            }
          }
        case TWTYDataType.TWTY_UINT8:
        case TWTYDataType.TWTY_UINT16:
        case TWTYDataType.TWTY_UINT32:
          {
            // Unsigned items compare as uint, so a raw -1 (0xFFFFFFFF) ranks above 1.
            uint valA = (uint)DataA;
            uint valB = (uint)DataB;
            if (valA == valB)
            {
              return 0;
            }
            else if (valA < valB)
            {
              return -1;
            }
            else
            {
              return 1;
            }
          }
        case TWTYDataType.TWTY_FIX32:
          {
            // FIX32 items are compared as the floats they decode to, not as their raw bits.
            float valA = TW_FIX32.FromInt32(DataA).ToFloat();
            float valB = TW_FIX32.FromInt32(DataB).ToFloat();
            if (valA == valB)
            {
              return 0;
            }
            else if (valA < valB)
            {
              return -1;
            }
            else
            {
              return 1;
            }
          }
      }
      // Bool, frame, string and unknown types always compare equal. A range check then passes and
      // min/max scans keep the first item.
      return 0;
    }

    public TWON_TYPE GetContainerType()
    {
      return _ContainerType;
    }

    /// <summary>
    /// Builds a fresh native container from the current managed state on each call and returns it
    /// unlocked. The class keeps no reference to the returned handle, and it must be released
    /// through the same allocator that was chosen here.
    /// </summary>
    public IntPtr GetContainerHandle()
    {
      IntPtr hContainer = IntPtr.Zero;
      IntPtr ptrData;
      switch (_ContainerType)
      {
        case TWON_TYPE.TWON_ARRAY:
          // The header is followed by the packed items. For example, five UINT16 items need the
          // TW_ARRAY size plus 5 × 2 = 10 bytes.
          int arraySize = Marshal.SizeOf(typeof(TW_ARRAY)) + (int)(_TWArray.NumItems * this.GetDataSize(_TWArray.ItemType));
          if (DSMMemory.Initialised)
          {
            hContainer = DSMMemory.Allocate((uint)arraySize);
            ptrData = DSMMemory.Lock(hContainer);
          }
          else
          {
            hContainer = Twain.GlobalAlloc(0x42, arraySize);
            ptrData = Twain.GlobalLock(hContainer);
          }
          Marshal.StructureToPtr(_TWArray, ptrData, false);
          // The items are written immediately after the header, at the same offset the constructor
          // read them from.
          Marshal.Copy(_ByteArray, 0, ptrData + Marshal.SizeOf(typeof(TW_ARRAY)), _ByteArray.Length);
          // The block is unlocked before the handle is returned, so the handle can be passed on
          // and locked again by whoever reads it.
          if (DSMMemory.Initialised)
          {
            DSMMemory.UnLock(hContainer);
          }
          else
          {
            Twain.GlobalUnlock(hContainer);
          }
          break;
        case TWON_TYPE.TWON_ENUMERATION:
          int enumSize = Marshal.SizeOf(typeof(TW_ENUMERATION)) + (int)(_TWEnumeration.NumItems * this.GetDataSize(_TWEnumeration.ItemType));
          if (DSMMemory.Initialised)
          {
            hContainer = DSMMemory.Allocate((uint)enumSize);
            ptrData = DSMMemory.Lock(hContainer);
          }
          else
          {
            hContainer = Twain.GlobalAlloc(0x42, enumSize);
            ptrData = Twain.GlobalLock(hContainer);
          }
          Marshal.StructureToPtr(_TWEnumeration, ptrData, false);
          Marshal.Copy(_ByteArray, 0, ptrData + Marshal.SizeOf(typeof(TW_ENUMERATION)), _ByteArray.Length);
          if (DSMMemory.Initialised)
          {
            DSMMemory.UnLock(hContainer);
          }
          else
          {
            Twain.GlobalUnlock(hContainer);
          }
          break;
        case TWON_TYPE.TWON_ONEVALUE:
          // One-value and range containers carry their data inside the header, so no item buffer
          // is appended.
          int valueSize = Marshal.SizeOf(typeof(TW_ONEVALUE));
          if (DSMMemory.Initialised)
          {
            hContainer = DSMMemory.Allocate((uint)valueSize);
            ptrData = DSMMemory.Lock(hContainer);
          }
          else
          {
            hContainer = Twain.GlobalAlloc(0x42, valueSize);
            ptrData = Twain.GlobalLock(hContainer);
          }
          Marshal.StructureToPtr(_TWOneValue, ptrData, false);
          if (DSMMemory.Initialised)
          {
            DSMMemory.UnLock(hContainer);
          }
          else
          {
            Twain.GlobalUnlock(hContainer);
          }
          break;
        case TWON_TYPE.TWON_RANGE:
          int rangeSize = Marshal.SizeOf(typeof(TW_RANGE));
          if (DSMMemory.Initialised)
          {
            hContainer = DSMMemory.Allocate((uint)rangeSize);
            ptrData = DSMMemory.Lock(hContainer);
          }
          else
          {
            hContainer = Twain.GlobalAlloc(0x42, rangeSize);
            ptrData = Twain.GlobalLock(hContainer);
          }
          Marshal.StructureToPtr(_TWRange, ptrData, false);
          if (DSMMemory.Initialised)
          {
            DSMMemory.UnLock(hContainer);
          }
          else
          {
            Twain.GlobalUnlock(hContainer);
          }
          break;
        default:
          // Only the four TWAIN container types can be serialised.
          throw new Exception("Unknown TWAIN container type.");
      }
      return hContainer;
    }

    /// <summary>
    /// Copies a container received from a data source into managed fields. The source handle is
    /// locked, read and unlocked, but never freed or kept, so later edits here do not reach it.
    /// </summary>
    public TwainContainer(TW_CAPABILITY Capability)
    {
      this._Capability = Capability._Capability;
      this._ContainerType = Capability._ConType;
      IntPtr ptrData;
      // The lock call must match the allocator behind the handle, so the same
      // DSMMemory.Initialised test decides both locking and unlocking.
      if (DSMMemory.Initialised)
      {
        ptrData = DSMMemory.Lock(Capability._hContainer);
      }
      else
      {
        ptrData = Twain.GlobalLock(Capability._hContainer);
      }
      switch (_ContainerType)
      {
        case TWON_TYPE.TWON_ARRAY:
          this._TWArray = Marshal.PtrToStructure(ptrData, typeof(TW_ARRAY)) as TW_ARRAY;
          this._ItemType = _TWArray.ItemType;
          // The buffer length comes from the header's NumItems. For example, three UINT32 items
          // give 12 bytes, and the copy then reads exactly that many bytes after the header.
          this._ByteArray = new byte[(this._TWArray.NumItems * this.GetDataSize(_TWArray.ItemType))];
          Marshal.Copy(ptrData + Marshal.SizeOf(typeof(TW_ARRAY)), this._ByteArray, 0, this._ByteArray.Length);
          break;
        case TWON_TYPE.TWON_ENUMERATION:
          this._TWEnumeration = Marshal.PtrToStructure(ptrData, typeof(TW_ENUMERATION)) as TW_ENUMERATION;
          this._ItemType = this._TWEnumeration.ItemType;
          this._ByteArray = new byte[(this._TWEnumeration.NumItems * this.GetDataSize(_TWEnumeration.ItemType))];
          Marshal.Copy(ptrData + Marshal.SizeOf(typeof(TW_ENUMERATION)), this._ByteArray, 0, this._ByteArray.Length);

          break;
        case TWON_TYPE.TWON_ONEVALUE:
          this._TWOneValue = Marshal.PtrToStructure(ptrData, typeof(TW_ONEVALUE)) as TW_ONEVALUE;
          this._ItemType = this._TWOneValue.ItemType;
          break;
        case TWON_TYPE.TWON_RANGE:
          this._TWRange = Marshal.PtrToStructure(ptrData, typeof(TW_RANGE)) as TW_RANGE;
          this._ItemType = this._TWRange.ItemType;
          break;
        default:
          throw new Exception("Unknown TWAIN container type.");
      }
      // The handle is unlocked on every non-throwing path. An unknown container type throws before
      // this point and leaves the handle locked.
      if (DSMMemory.Initialised)
      {
        DSMMemory.UnLock(Capability._hContainer);
      }
      else
      {
        Twain.GlobalUnlock(Capability._hContainer);
      }
    }

    /// <summary>
    /// Builds a one-value container directly from managed data, with no native memory involved. The
    /// item buffer stays null.
    /// </summary>
    public TwainContainer(TWCapabilities Capability, TW_ONEVALUE OneValue)
    {
      this._Capability = Capability;
      this._ContainerType = TWON_TYPE.TWON_ONEVALUE;
      // A new TW_ONEVALUE is created, so later writes through Value do not change the caller's
      // object.
      this._TWOneValue = new TW_ONEVALUE() { ItemType = OneValue.ItemType, Item = OneValue.Item };
      this._ItemType = this._TWOneValue.ItemType;
    }

    /// <summary>
    /// The current value of the container, decoded to a typed boxed value. The setter changes only
    /// the managed copy, and the change reaches native memory only through GetContainerHandle.
    /// </summary>
    public object Value
    {
      get
      {
        int index = 0;
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            // An array has no current index, so its first item stands in as the value.
            index = 0 * (int)this.GetDataSize(this._TWArray.ItemType);
            return this.ConvertFrom(this.ReadFromArray(this._ByteArray, index, this._TWArray.ItemType), this._TWArray.ItemType);
          case TWON_TYPE.TWON_ENUMERATION:
            // The item offset is CurrentIndex times the item size. For example, index 3 of a
            // UINT16 enumeration is read from byte 6.
            index = (int)this._TWEnumeration.CurrentIndex * (int)this.GetDataSize(this._TWEnumeration.ItemType);
            return this.ConvertFrom(this.ReadFromArray(this._ByteArray, index, this._TWEnumeration.ItemType), this._TWEnumeration.ItemType);
          case TWON_TYPE.TWON_ONEVALUE:
            // The one-value Item field holds raw bits, so INT16 -2 stored as 65534 reads back as
            // -2.
            return this.ConvertFrom((int)this._TWOneValue.Item, this._TWOneValue.ItemType);
          case TWON_TYPE.TWON_RANGE:
            return this.ConvertFrom((int)this._TWRange.CurrentValue, this._TWRange.ItemType);
        }
        return 0;
      }

      set
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            // Arrays have no current selection, so setting Value on them does nothing.
            break;
          case TWON_TYPE.TWON_ENUMERATION:
            int index = -1;
            int itemSize = (int)this.GetDataSize(this._TWEnumeration.ItemType);
            switch (this._TWEnumeration.ItemType)
            {
              case TWTYDataType.TWTY_INT8:
              case TWTYDataType.TWTY_INT16:
              case TWTYDataType.TWTY_INT32:
              case TWTYDataType.TWTY_UINT8:
              case TWTYDataType.TWTY_UINT16:
              case TWTYDataType.TWTY_UINT32:
                // Encoding and then decoding normalises the input to the item's own width and sign
                // before distances are measured. For example, short -2 comes back as -2 rather
                // than 65534.
                long valInt = Convert.ToInt64(this.ConvertFrom(this.ConvertTo(value, this._TWEnumeration.ItemType), this._TWEnumeration.ItemType));
                // The nearest item wins, and on a tie the strict comparison keeps the earlier one.
                // For items 100, 200 and 300 and an input of 240, the distances are 140, 40 and
                // 60, so index 1 is chosen.
                long compVal = long.MaxValue;
                for (int i = 0; i < this._TWEnumeration.NumItems; i++)
                {
                  long valA = Convert.ToInt64(this.ConvertFrom(this.ReadFromArray(this._ByteArray, i * itemSize, this._TWEnumeration.ItemType), this._TWEnumeration.ItemType));
                  // The distance is taken between the values the raw bits stand for, so signed
                  // entries keep their sign and UINT32 entries above int.MaxValue don't wrap.
                  long diff = Math.Abs(valInt - valA);
                  if (compVal > diff)
                  {
                    compVal = diff;
                    index = i;
                  }
                }
                break;
              case TWTYDataType.TWTY_FIX32:
                // The input must be a boxed float, or the unboxing throws.
                float valFloat = (float)(value);
                float compFloat = float.MaxValue;
                for (int i = 0; i < this._TWEnumeration.NumItems; i++)
                {
                  float valA = (float)this.ConvertFrom(this.ReadFromArray(this._ByteArray, i * itemSize, this._TWEnumeration.ItemType), this._TWEnumeration.ItemType);
                  float diff = Math.Abs(valFloat - valA);
                  if (compFloat > diff)
                  {
                    compFloat = diff;
                    index = i;
                  }
                }
                break;
            }
            // Empty enumerations and item types with no search (bool, frame, strings) leave index
            // at -1, so CurrentIndex stays as it was.
            if (index >= 0)
            {
              this._TWEnumeration.CurrentIndex = (uint)index;
            }
            break;
          case TWON_TYPE.TWON_ONEVALUE:
            // The raw encoded bits are stored as they are; the getter reverses this through
            // ConvertFrom.
            this._TWOneValue.Item = (uint)this.ConvertTo(value, this._TWOneValue.ItemType);
            break;
          case TWON_TYPE.TWON_RANGE:
            int valRange = this.ConvertTo(value, this._TWRange.ItemType);
            // The inclusive bounds are compared by the item's own sign rules, so an INT16 MinValue
            // holding 0xFFF6 acts as -10. Values outside the bounds are ignored without an error,
            // and StepSize is not checked.
            if (this.Compare((int)this._TWRange.MinValue, valRange, this._TWRange.ItemType) <= 0
              && this.Compare(valRange, (int)this._TWRange.MaxValue, this._TWRange.ItemType) <= 0)
            {
              this._TWRange.CurrentValue = (uint)valRange;
            }
            break;
        }
      }
    }

    /// <summary>
    /// Like Value, but it reads the enumeration's DefaultIndex and the range's DefaultValue. Arrays
    /// again use their first item.
    /// </summary>
    public object DefaultValue
    {
      get
      {
        int index;
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            int itemSizeArray = (int)this.GetDataSize(this._TWArray.ItemType);
            index = 0 * itemSizeArray;
            return this.ConvertFrom(this.ReadFromArray(this._ByteArray, index, this._TWArray.ItemType), this._TWArray.ItemType);
          case TWON_TYPE.TWON_ENUMERATION:
            int itemSizeEnum = (int)this.GetDataSize(this._TWEnumeration.ItemType);
            index = (int)this._TWEnumeration.DefaultIndex * itemSizeEnum;
            return this.ConvertFrom(this.ReadFromArray(this._ByteArray, index, this._TWEnumeration.ItemType), this._TWEnumeration.ItemType);
          case TWON_TYPE.TWON_ONEVALUE:
            return this.ConvertFrom((int)this._TWOneValue.Item, this._TWOneValue.ItemType);
          case TWON_TYPE.TWON_RANGE:
            return this.ConvertFrom((int)this._TWRange.DefaultValue, this._TWRange.ItemType);
        }
        return 0;
      }
    }

    /// <summary>
    /// For arrays and enumerations, scans every raw item with Compare and decodes only the lowest
    /// one. One-value and range containers return their stored field.
    /// </summary>
    public object MinValue
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            int arrayItemSize = (int)this.GetDataSize(this._TWArray.ItemType);
            // At least one item is expected. With NumItems zero the buffer is empty, so the first
            // read at offset 0 has no item to decode for any type that ReadFromArray handles.
            int arrayLowest = this.ReadFromArray(this._ByteArray, 0, this._TWArray.ItemType);
            for (int i = 1; i < this._TWArray.NumItems; i++)
            {
              int value = this.ReadFromArray(this._ByteArray, i * arrayItemSize, this._TWArray.ItemType);
              // A strictly lower item replaces the candidate, so among equal items the first one
              // is kept.
              if (this.Compare(value, arrayLowest, this._TWArray.ItemType) == -1)
              {
                arrayLowest = value;
              }
            }
            return this.ConvertFrom(arrayLowest, this._TWArray.ItemType);
          case TWON_TYPE.TWON_ENUMERATION:
            int enumItemSize = (int)this.GetDataSize(this._TWEnumeration.ItemType);
            int enumLowest = this.ReadFromArray(this._ByteArray, 0, this._TWEnumeration.ItemType);
            for (int i = 1; i < this._TWEnumeration.NumItems; i++)
            {
              int value = this.ReadFromArray(this._ByteArray, i * enumItemSize, this._TWEnumeration.ItemType);
              if (this.Compare(value, enumLowest, this._TWEnumeration.ItemType) == -1)
              {
                enumLowest = value;
              }
            }
            return this.ConvertFrom(enumLowest, this._TWEnumeration.ItemType);
          case TWON_TYPE.TWON_ONEVALUE:
            return this.ConvertFrom((int)this._TWOneValue.Item, this._TWOneValue.ItemType);
          case TWON_TYPE.TWON_RANGE:
            return this.ConvertFrom((int)this._TWRange.MinValue, this._TWRange.ItemType);
        }
        return 0;
      }
    }

    /// <summary>
    /// Mirror of MinValue that keeps the highest item by Compare. It has the same expectation of at
    /// least one item.
    /// </summary>
    public object MaxValue
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            int arrayItemSize = (int)this.GetDataSize(this._TWArray.ItemType);
            int arrayHighest = this.ReadFromArray(this._ByteArray, 0, this._TWArray.ItemType);
            for (int i = 1; i < this._TWArray.NumItems; i++)
            {
              int value = this.ReadFromArray(this._ByteArray, i * arrayItemSize, this._TWArray.ItemType);
              if (this.Compare(value, arrayHighest, this._TWArray.ItemType) == 1)
              {
                arrayHighest = value;
              }
            }
            return this.ConvertFrom(arrayHighest, this._TWArray.ItemType);
          case TWON_TYPE.TWON_ENUMERATION:
            int enumItemSize = (int)this.GetDataSize(this._TWEnumeration.ItemType);
            int enumHighest = this.ReadFromArray(this._ByteArray, 0, this._TWEnumeration.ItemType);
            for (int i = 1; i < this._TWEnumeration.NumItems; i++)
            {
              int value = this.ReadFromArray(this._ByteArray, i * enumItemSize, this._TWEnumeration.ItemType);
              if (this.Compare(value, enumHighest, this._TWEnumeration.ItemType) == 1)
              {
                enumHighest = value;
              }
            }
            return this.ConvertFrom(enumHighest, this._TWEnumeration.ItemType);
          case TWON_TYPE.TWON_ONEVALUE:
            return this.ConvertFrom((int)this._TWOneValue.Item, this._TWOneValue.ItemType);
          case TWON_TYPE.TWON_RANGE:
            return this.ConvertFrom((int)this._TWRange.MaxValue, this._TWRange.ItemType);
        }
        return 0;
      }
    }

    /// <summary>
    /// Only range containers carry a step. Every other type returns a boxed int 0 rather than a
    /// value of the item type.
    /// </summary>
    public object StepSize
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_RANGE:
            return this.ConvertFrom((int)this._TWRange.StepSize, this._TWRange.ItemType);
        }
        return 0;
      }
    }

    /// <summary>
    /// The item type is read from the live header. It falls back to UINT16 only when the container
    /// type matches none of the four cases.
    /// </summary>
    public TWTYDataType ItemType
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            return this._TWArray.ItemType;
          case TWON_TYPE.TWON_ENUMERATION:
            return this._TWEnumeration.ItemType;
          case TWON_TYPE.TWON_ONEVALUE:
            return this._TWOneValue.ItemType;
          case TWON_TYPE.TWON_RANGE:
            return this._TWRange.ItemType;
        }
        return TWTYDataType.TWTY_UINT16;
      }
    }

    /// <summary>
    /// Counts packed items, so one-value and range containers report 0 even though they hold a
    /// value.
    /// </summary>
    public uint NumItems
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ARRAY:
            return this._TWArray.NumItems;
          case TWON_TYPE.TWON_ENUMERATION:
            return this._TWEnumeration.NumItems;
          case TWON_TYPE.TWON_ONEVALUE:
            return 0;
          case TWON_TYPE.TWON_RANGE:
            return 0;
        }
        return 0;
      }
    }

    /// <summary>
    /// Gives the enumeration's selected index, or -1 for any other container type.
    /// </summary>
    public int CurrentIndex
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ENUMERATION:
            return (int)this._TWEnumeration.CurrentIndex;
        }
        return -1;
      }
      set
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ENUMERATION:
            // There is no bounds check. Any int is stored after a cast to uint, so -1 becomes
            // 4294967295, and the Value getter then reads at that item's offset.
            this._TWEnumeration.CurrentIndex = (uint)value;
            break;
        }
      }
    }

    /// <summary>
    /// Same rules as CurrentIndex, applied to the enumeration's default entry.
    /// </summary>
    public int DefaultIndex
    {
      get
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ENUMERATION:
            return (int)this._TWEnumeration.DefaultIndex;
        }
        return -1;
      }
      set
      {
        switch (this._ContainerType)
        {
          case TWON_TYPE.TWON_ENUMERATION:
            this._TWEnumeration.DefaultIndex = (uint)value;
            break;
        }
      }
    }

    /// <summary>
    /// Returns the internal buffer itself, so changes the caller makes to it show up in later reads
    /// and in GetContainerHandle. It is null for one-value and range containers.
    /// </summary>
    public byte[] GetAsByteArray()
    {
      return _ByteArray;
    }
  }
}
