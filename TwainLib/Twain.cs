/*
 * Wraps the TWAIN data source manager for a Windows Forms host. It loads the manager library,
 * binds its single entry point to typed delegates, and moves a scanner session through the states
 * None, DSMOpen, DSOpen and DSEnabled, which are kept in _State. Acquire opens the manager and the
 * default source, negotiates the image settings and then enables the source; when a required step
 * fails it closes both again. While a source is enabled, the host forwards window messages to
 * PassMessage, which reports TWAIN events, and TransferImages collects native image handles. Every
 * call passes _AppId, and source calls also pass _SrcId; the Id fields of both serve as open
 * markers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace TwainLib
{
	/// <summary>
	/// A component that owns one manager session, one source identity and one native event buffer;
	/// its methods expect a single caller thread driving the session in state order.
	/// </summary>
	public class Twain : System.ComponentModel.Component
	{
//TWAIN delegate functions declarations
        private delegate TWReturnCode _DSM_EntryPoint([In, Out] TW_IDENTITY App, IntPtr PtrZero, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, ref TW_ENTRYPOINT Identity);
        /// <summary>
        /// All of these signatures describe the same exported entry; they differ only in how the
        /// last argument is marshalled for a given group, argument and message.
        /// </summary>
        private delegate TWReturnCode _DSM_Identity([In, Out] TW_IDENTITY App, IntPtr PtrZero, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_IDENTITY Identity);
        private delegate TWReturnCode _DSM_Parent([In, Out] TW_IDENTITY App, IntPtr PtrZero, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, ref IntPtr Ptr);
        private delegate TWReturnCode _DSM_Status([In, Out] TW_IDENTITY App, IntPtr PtrZero, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_STATUS Status);
        private delegate TWReturnCode _DS_Capability([In, Out] TW_IDENTITY App, [In] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_CAPABILITY Capability);
        private delegate TWReturnCode _DS_Event([In, Out] TW_IDENTITY App, [In, Out] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, ref TW_EVENT Event);
        private delegate TWReturnCode _DS_ImageInfo([In, Out] TW_IDENTITY App, [In] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_IMAGEINFO ImageInfo);
        private delegate TWReturnCode _DS_ImageLayout([In, Out] TW_IDENTITY App, [In] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_IMAGELAYOUT ImageLayout);
        private delegate TWReturnCode _DS_NativeXfer([In, Out] TW_IDENTITY App, [In] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, ref IntPtr hBitmap);
        private delegate TWReturnCode _DS_PendingXfer([In, Out] TW_IDENTITY App, [In] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_PENDINGXFERS PendingXfers);
		private delegate TWReturnCode _DS_Status([In, Out] TW_IDENTITY App, [In] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, [In, Out] TW_STATUS Status);
        private delegate TWReturnCode _DS_UserIntf([In, Out] TW_IDENTITY App, [In, Out] TW_IDENTITY Source, TWDataGroups DataGroups, TWDataArgument DataArgument, TWMessages Message, TW_USERINTERFACE UserInterface);

//Twain private variables
        private IntPtr _Twain32Dll = IntPtr.Zero;
		/// <summary>
		/// Parent window handle, passed by reference to DAT_PARENT on open and close and used as
		/// the owner of the source's user interface.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero;
        /// <summary>
        /// Application identity, passed [In, Out] so the manager's writes, including the Id it
        /// assigns on open, come back into this object; a nonzero Id means the manager has
        /// registered the application.
        /// </summary>
        private TW_IDENTITY _AppId;
        /// <summary>
        /// Source identity, filled by MSG_GETDEFAULT or MSG_USERSELECT and used by every source
        /// call; a nonzero Id is the precondition for source operations.
        /// </summary>
        private TW_IDENTITY _SrcId;
        /// <summary>
        /// Event record whose EventPtr points at native memory holding a copy of _WindowMessage; it
        /// is reused for every PassMessage call.
        /// </summary>
        private TW_EVENT _EventMessage;
        private SWindowMessage _WindowMessage;
        /// <summary>
        /// Current session state; GetCapability and SetCapability compare it with &gt;=, so they
        /// rely on the enum values rising from None to DSEnabled.
        /// </summary>
        private TwainState _State;
        /// <summary>
        /// Header of the most recent transfer, reread and possibly rewritten for each image in
        /// TransferImages.
        /// </summary>
        private BITMAPINFOHEADER BmpInfoHeader;
		
		/// <summary>
		/// Bound by LoadDSM; each stays null until the library is loaded, so calling any of them
		/// earlier fails.
		/// </summary>
		private _DSM_Parent          DSM_Parent     = null;
        private _DSM_EntryPoint      DSM_EntryPoint = null;
        private _DSM_Identity        DSM_Identity   = null;
        private _DSM_Status          DSM_Status     = null;
        private _DS_UserIntf         DS_UserIntf    = null;
        private _DS_Event            DS_Event       = null;
        private _DS_Status           DS_Status      = null;
        private _DS_Capability       DS_Capability  = null;
        private _DS_ImageInfo        DS_ImageInfo   = null;
        private _DS_ImageLayout      DS_ImageLayout = null;
        private _DS_NativeXfer       DS_NativeXfer  = null;
        private _DS_PendingXfer      DS_PendingXfer = null;
	
//Twain DSM
		[DllImport("kernel32.dll", ExactSpelling=true)]
        internal static extern IntPtr GlobalAlloc(int flags,int size);
        /// <summary>
        /// Lock and unlock give access to a global memory handle returned by a native transfer when
        /// the manager's own memory functions aren't in use.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling=true)]
        internal static extern IntPtr GlobalLock(IntPtr handle);
        [DllImport("kernel32.dll", ExactSpelling=true)]
        internal static extern bool GlobalUnlock(IntPtr handle);
        [DllImport("kernel32.dll", ExactSpelling=true)]
        internal static extern IntPtr GlobalFree(IntPtr handle);

        [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);
        /// <summary>
        /// Called with an integer, so the export is looked up by ordinal and not by name.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling=true, CharSet=CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, int procId);
        [DllImport("kernel32.dll", ExactSpelling=true)]
        private static extern bool FreeLibrary(IntPtr hModule);
        /// <summary>
        /// Used by PassMessage to rebuild the full Windows message record the source expects.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling=true)]
        private static extern int GetMessagePos();
        [DllImport("user32.dll", ExactSpelling=true)]
        private static extern int GetMessageTime();
        [DllImport("gdi32.dll", ExactSpelling = true)]
        private static extern int GetDeviceCaps(IntPtr hDC, int nIndex);
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateDC(string szdriver, string szdevice, string szoutput, IntPtr devmode);
        [DllImport("gdi32.dll", ExactSpelling = true)]
        private static extern bool DeleteDC(IntPtr hdc);

		private System.ComponentModel.IContainer _Container = new System.ComponentModel.Container();
		
        /// <summary>
        /// Builds the application identity and allocates the native event buffer; nothing is loaded
        /// or opened until OpenDSM or Acquire is called.
        /// </summary>
        public Twain(IntPtr ParentHandle)
		{
            _hWnd = ParentHandle;

			_AppId = new TW_IDENTITY();
			_AppId.Id = 0;
			_AppId.Version.MajorNum = 1;
			_AppId.Version.MinorNum = 0;
			_AppId.Version.Language = TWLanguage.TWLG_ENG;
			_AppId.Version.Country = TWCountry.TWCY_DENMARK;
			_AppId.Version.Info = "SPIP";
			_AppId.ProtocolMajor = 2;
			_AppId.ProtocolMinor = 3;

			_AppId.SupportedGroups = TWDataGroups.DF_APP2 | TWDataGroups.DG_IMAGE | TWDataGroups.DG_CONTROL;

			_AppId.Manufacturer = "Sample Vendor";
			_AppId.ProductFamily = "Image Analysis";
			_AppId.ProductName = "SPIP";

            _SrcId = new TW_IDENTITY();
            _SrcId.Id = 0;
			
            // Sized for one SWindowMessage; PassMessage copies each message here, and the
            // finalizer frees it.
            _EventMessage.EventPtr = Marshal.AllocHGlobal(Marshal.SizeOf(_WindowMessage));
		}
	
		/// <summary>
		/// Releases the event buffer; the manager library and any open session aren't touched here.
		/// </summary>
		~Twain()
		{
            Marshal.FreeHGlobal(_EventMessage.EventPtr);
		}
		/// <summary>
		/// Resets the state and both Ids without calling the manager or freeing the library.
		/// </summary>
		private void _Clear()
		{
			_State = TwainState.None;
			_AppId.Id = 0;
			_SrcId.Id = 0;
		}
		public TwainState State { get { return _State; } }

		/// <summary>
		/// Returns true or throws: each failure path raises an exception, so the false value of rc
		/// is never returned.
		/// </summary>
		private bool LoadDSM()
		{
			bool rc = false;
			// The manager in the system directory is tried first; the older library one level
			// above it is the fallback.
			_Twain32Dll = LoadLibrary(string.Format("{0}\\twaindsm.dll", System.Environment.SystemDirectory));
			if (_Twain32Dll == IntPtr.Zero)
			{
				_Twain32Dll = LoadLibrary(string.Format("{0}\\..\\twain_32.dll", System.Environment.SystemDirectory));
			}
			if (_Twain32Dll != IntPtr.Zero)
			{
				// Ordinal 1 of the manager library is its DSM_Entry function.
				IntPtr pDSM_Entry = GetProcAddress(_Twain32Dll, 1);
				if (pDSM_Entry != IntPtr.Zero)
				{
					// One pointer, many delegates: marshalling the last argument as a reference,
					// identity, status, capability and so on lets the same entry take each data
					// type without manual pointer handling.
					DSM_Parent     = (_DSM_Parent)     Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DSM_Parent));
					DSM_EntryPoint = (_DSM_EntryPoint) Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DSM_EntryPoint));
					DSM_Identity   = (_DSM_Identity)   Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DSM_Identity));
					DSM_Status     = (_DSM_Status)     Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DSM_Status));
					DS_UserIntf    = (_DS_UserIntf)    Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_UserIntf));
					DS_Event       = (_DS_Event)       Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_Event));
					DS_Status      = (_DS_Status)      Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_Status));
					DS_Capability  = (_DS_Capability)  Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_Capability));
					DS_ImageInfo   = (_DS_ImageInfo)   Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_ImageInfo));
					DS_ImageLayout = (_DS_ImageLayout) Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_ImageLayout));
					DS_NativeXfer  = (_DS_NativeXfer)  Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_NativeXfer));
					DS_PendingXfer = (_DS_PendingXfer) Marshal.GetDelegateForFunctionPointer(pDSM_Entry, typeof(_DS_PendingXfer));
					
					rc = true;
				}
				else
				{
					// The library stays loaded when the entry is missing; _Twain32Dll still holds
					// it.
					throw new Exception("Unable to locate entry: DSM_Entry.");
				}
			}
			else
			{
				throw new Exception("Cannot load library twain_32.dll");
			}
			
			return rc;
		}
		/// <summary>
		/// Frees the handle unconditionally and zeroes it so a later LoadDSM starts over.
		/// </summary>
		private void UnloadDSM()
		{
			FreeLibrary(_Twain32Dll);
			_Twain32Dll = IntPtr.Zero;
		}
		/// <summary>
		/// Loads the library, opens the manager against _hWnd, sets up the manager's memory helpers
		/// if it reports DF_DSM2, and reads the default source into _SrcId; true only when that
		/// last step succeeds.
		/// </summary>
		public bool OpenDSM()
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			// LoadDSM runs only after the id and state checks, and a failed open frees the library
			// again.
			if (_AppId.Id == 0  &&  _State == TwainState.None  &&  LoadDSM())
			{
                // On success the manager writes the assigned Id into _AppId, which OpenDS and
                // CloseDSM later test.
                rc = DSM_Parent(_AppId, IntPtr.Zero ,TWDataGroups.DG_CONTROL, TWDataArgument.DAT_PARENT, TWMessages.MSG_OPENDSM, ref _hWnd);
                
				if (rc == TWReturnCode.TWRC_SUCCESS)
				{
					// State moves to DSMOpen before the later steps, because CloseDSM only sends
					// MSG_CLOSEDSM from this state.
					_State = TwainState.DSMOpen;
				
				//If we supports DSM2 then call the DSM entrypoint
					if ((_AppId.SupportedGroups & TWDataGroups.DF_DSM2) == TWDataGroups.DF_DSM2)
					{
						// The structure's Size must be set before the call so the manager knows
						// how much it may fill in.
						TW_ENTRYPOINT EntryPoint = new TW_ENTRYPOINT();
						EntryPoint.Size = (uint) Marshal.SizeOf(typeof(TW_ENTRYPOINT));
                        rc = DSM_EntryPoint(_AppId, IntPtr.Zero, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_ENTRYPOINT, TWMessages.MSG_GET, ref EntryPoint);
						if (rc == TWReturnCode.TWRC_SUCCESS)
						{
							// After this, TransferImages locks and unlocks image memory through
							// the manager's functions instead of GlobalLock.
							DSMMemory.Init(EntryPoint);
						}
                        else
                            CloseDSM();
					}

                    // Fills _SrcId with the default source; a failure here, for example when no
                    // source is installed, closes the manager again.
                    rc = DSM_Identity(_AppId, IntPtr.Zero, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_IDENTITY, TWMessages.MSG_GETDEFAULT, _SrcId);
				//If there are none DS, close the DSM
					if (rc != TWReturnCode.TWRC_SUCCESS)
						CloseDSM();
				}
				else
					UnloadDSM();
			}
			return (rc == TWReturnCode.TWRC_SUCCESS);
		}
		/// <summary>
		/// Returns true only if MSG_CLOSEDSM was sent and succeeded; the cleanup runs even when the
		/// manager wasn't open.
		/// </summary>
		public bool CloseDSM()
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			// MSG_CLOSEDSM is sent only when the manager is open and no source is open. Either way
			// the memory helpers, the ids and the state are reset and the library is freed.
			if (_AppId.Id != 0  && _State == TwainState.DSMOpen)
			{				
				rc = DSM_Parent(_AppId, IntPtr.Zero, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_PARENT, TWMessages.MSG_CLOSEDSM, ref _hWnd);
			}
			// Clearing the memory helpers here keeps a later session from using functions from a
			// library that is about to be freed.
			DSMMemory.Clear();
			_AppId.Id = 0;
			_SrcId.Id = 0;
			_State = TwainState.None;
			UnloadDSM();
			
			return (rc == TWReturnCode.TWRC_SUCCESS);
		}
		/// <summary>
		/// Opens the source described by _SrcId; the manager fills in that source's Id, and the
		/// state moves to DSOpen only on success.
		/// </summary>
		public bool OpenDS()
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			if (_AppId.Id != 0  &&  _State == TwainState.DSMOpen)
			{
                // The identity is [In, Out], so the source Id assigned by the manager lands in
                // _SrcId.
                rc = DSM_Identity(_AppId, IntPtr.Zero, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_IDENTITY, TWMessages.MSG_OPENDS, _SrcId);
			}
			if (rc == TWReturnCode.TWRC_SUCCESS)
				_State = TwainState.DSOpen;
			
			return (rc == TWReturnCode.TWRC_SUCCESS);
		}
		/// <summary>
		/// Only valid in DSOpen; an enabled source must be disabled first, otherwise this returns
		/// false and the state is unchanged.
		/// </summary>
		public bool CloseDS()
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			if (_SrcId.Id != 0  &&  _State == TwainState.DSOpen)
			{
                rc = DSM_Identity(_AppId, IntPtr.Zero, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_IDENTITY, TWMessages.MSG_CLOSEDS, _SrcId);
				if (rc == TWReturnCode.TWRC_SUCCESS)
					_State = TwainState.DSMOpen;
			}
			
			return (rc == TWReturnCode.TWRC_SUCCESS);
		}
		/// <summary>
		/// Enables the open source with its user interface shown by default; on success the state
		/// becomes DSEnabled, and events then arrive through PassMessage.
		/// </summary>
		public bool EnableDS(bool ShowUI = true)
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			if (_SrcId.Id != 0  &&  _State == TwainState.DSOpen)
			{
				TW_USERINTERFACE UserInterface = new TW_USERINTERFACE();

                UserInterface.ShowUI = ShowUI ? (short)1 : (short)0;
				// Modal interface owned by _hWnd.
				UserInterface.ModalUI = 1;
				UserInterface.hParent = this._hWnd;
				
				rc = DS_UserIntf(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_USERINTERFACE, TWMessages.MSG_ENABLEDS, UserInterface);
				
				if (rc == TWReturnCode.TWRC_SUCCESS)
					_State = TwainState.DSEnabled;
			}
			
			return (rc == TWReturnCode.TWRC_SUCCESS);
		}
		/// <summary>
		/// Reverses EnableDS; the zeroed user interface record is enough for MSG_DISABLEDS.
		/// </summary>
		public bool DisableDS()
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			if (_SrcId.Id != 0  &&  _State == TwainState.DSEnabled)
			{
				TW_USERINTERFACE UserInterface = new TW_USERINTERFACE();
				
				rc = DS_UserIntf(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_USERINTERFACE, TWMessages.MSG_DISABLEDS, UserInterface);
				
				if (rc == TWReturnCode.TWRC_SUCCESS)
					_State = TwainState.DSOpen;
			}
			
			return (rc == TWReturnCode.TWRC_SUCCESS);
		}
		/// <summary>
		/// Does nothing unless the session is fully closed, because OpenDSM needs state None.
		/// </summary>
		public void SelectDS()
		{
			// Opens the manager just long enough to show the selection dialog, then closes it. The
			// selected identity stays in _SrcId, and CloseDSM clears its Id.
			if (_State == TwainState.None   &&   OpenDSM())
			{
                DSM_Identity(_AppId, IntPtr.Zero, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_IDENTITY, TWMessages.MSG_USERSELECT, _SrcId);
				CloseDSM();
			}
		}
   
		/// <summary>
		/// Opens the manager and the default source, negotiates settings and enables the source.
		/// Required settings set ok to false and close everything; resolution, scaling and transfer
		/// count are set on a best-effort basis.
		/// </summary>
		public void Acquire()
		{
            bool ok = true;
			// OpenDS is reached only when OpenDSM succeeded, thanks to short-circuit evaluation.
			if (OpenDSM() == true &&  OpenDS() == true)
			{
				TwainContainer Container;
				// Only an explicit false stops the run; a source that can't report
				// CAP_DEVICEONLINE is treated as online.
				if (GetCapability(TWCapabilities.CAP_DEVICEONLINE, out Container) == TWReturnCode.TWRC_SUCCESS
					&&  (bool) Container.Value == false)
				{
					ok = false;
				}

			//Ask for TWPT_RGB
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_PIXELTYPE, out Container) == TWReturnCode.TWRC_SUCCESS)
				{
					// RGB is preferred and gray is the fallback; if neither can be set, the run
					// stops.
					if ((TWPixelType)Container.Value != TWPixelType.TWPT_RGB)
					{
						Container.Value = TWPixelType.TWPT_RGB;
						if (SetCapability(TWCapabilities.ICAP_PIXELTYPE, Container) != TWReturnCode.TWRC_SUCCESS)
						{
							Container.Value = TWPixelType.TWPT_GRAY;
							if (SetCapability(TWCapabilities.ICAP_PIXELTYPE, Container) != TWReturnCode.TWRC_SUCCESS)
								ok = false;
						}
					}
				
				//Ask for 24bit color
					if (ok)
					{
						// The bit depth follows the pixel type that was accepted: RGB gives 24 and
						// gray gives 8. Any other type leaves Bits at 0, which sets ok to false.
						ushort Bits = 0;
						GetCapability(TWCapabilities.ICAP_PIXELTYPE, out Container);
						if ((TWPixelType)Container.Value == TWPixelType.TWPT_RGB)
							Bits = 24;
						else if ((TWPixelType)Container.Value == TWPixelType.TWPT_GRAY)
							Bits = 8;

						// The bit depth is changed only when it differs; a failed query or a
						// failed set stops the run.
						if (Bits != 0
							&&  GetCapability(TWCapabilities.ICAP_BITDEPTH, out Container) == TWReturnCode.TWRC_SUCCESS)
						{
							if ((ushort)Container.Value != Bits)
							{
								Container.Value = Bits;
								if (SetCapability(TWCapabilities.ICAP_BITDEPTH, Container) != TWReturnCode.TWRC_SUCCESS)
									ok = false;
							}
						}
						else
							ok = false;
					}
				}
				else
					ok = false;
			
			//Ask for RGB chunky mode
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_PLANARCHUNKY, out Container) == TWReturnCode.TWRC_SUCCESS
					&&  (TWPlanarChunky)Container.Value != TWPlanarChunky.TWPC_CHUNKY)
				{
					Container.Value = TWPlanarChunky.TWPC_CHUNKY;
					if (SetCapability(TWCapabilities.ICAP_PLANARCHUNKY, Container) != TWReturnCode.TWRC_SUCCESS)
						ok = false;
				}

			//Ask for TWPF_CHOCOLATE (easier for us)
			//We should really check it is GRAY (pixelflavor is ignored for color)
			//but felt this wasn't necessary because it is ignored for color.
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_PIXELFLAVOR, out Container) == TWReturnCode.TWRC_SUCCESS
					&&  (TWPixelFlavor)Container.Value != TWPixelFlavor.TWPF_CHOCOLATE)
				{
					Container.Value = TWPixelFlavor.TWPF_CHOCOLATE;
					if (SetCapability(TWCapabilities.ICAP_PIXELFLAVOR, Container) != TWReturnCode.TWRC_SUCCESS)
						ok = false;
				}

			//Ask for inches (most likely to be supported)
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_UNITS, out Container) == TWReturnCode.TWRC_SUCCESS
					&&  (TWUnits)Container.Value != TWUnits.TWUN_INCHES)
				{
					Container.Value = TWUnits.TWUN_INCHES;
					if (SetCapability(TWCapabilities.ICAP_UNITS, Container) != TWReturnCode.TWRC_SUCCESS)
						ok = false;
				}

			//Ask for some resolution (assume a lot of sensor resolutions)
				if (ok 
					&&  GetCapability(TWCapabilities.ICAP_XRESOLUTION, out Container) == TWReturnCode.TWRC_SUCCESS)
				{
					// 300 is used only if it lies within the MinValue to MaxValue range of the
					// returned container; a failed set is ignored.
					Container.Value = 300f;
					if ((float)Container.MinValue <= (float)Container.Value  &&  (float)Container.MaxValue >= (float)Container.Value)
					{
						SetCapability(TWCapabilities.ICAP_XRESOLUTION, Container);
					}
				}
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_YRESOLUTION, out Container) == TWReturnCode.TWRC_SUCCESS)
				{
					Container.Value = 300f;
					if ((float)Container.MinValue <= (float)Container.Value  &&  (float)Container.MaxValue >= (float)Container.Value)
					{
						SetCapability(TWCapabilities.ICAP_YRESOLUTION, Container);
					}
				}
				
			//Ask for 100% acquire scale
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_XSCALING, out Container) == TWReturnCode.TWRC_SUCCESS
					&&  (float)Container.Value != 1.0f)
				{
					// A scaling set that fails doesn't stop the run.
					Container.Value = 1.0f;
					SetCapability(TWCapabilities.ICAP_XSCALING, Container);
				}
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_YSCALING, out Container) == TWReturnCode.TWRC_SUCCESS
					&&  (float)Container.Value != 1.0f)
				{
					Container.Value = 1.0f;
					SetCapability(TWCapabilities.ICAP_YSCALING, Container);
				}

			
			//Ask for native transfer
				if (ok
					&&  GetCapability(TWCapabilities.ICAP_XFERMECH, out Container) == TWReturnCode.TWRC_SUCCESS)
				{
					// A source already on native transfer is left as it is. A source that can't
					// report ICAP_XFERMECH stops the run.
					if ((TWXferMech)Container.Value != TWXferMech.TWSX_NATIVE)
					{
						Container.Value = TWXferMech.TWSX_NATIVE;
						if (SetCapability(TWCapabilities.ICAP_XFERMECH, Container) != TWReturnCode.TWRC_SUCCESS)
							ok = false;
					}
				}
				else
					ok = false;

            //Ask for at least one image
                if (ok
                    && GetCapability(TWCapabilities.CAP_XFERCOUNT, out Container) == TWReturnCode.TWRC_SUCCESS)
                {
                    // Any count below 1 is raised to 1, including a reported -1; the result of the
                    // set is ignored.
                    if ((short)Container.Value < 1)
                    {
                        Container.Value = (short)1;
                        SetCapability(TWCapabilities.CAP_XFERCOUNT, Container);
                    }
                }
                else
                    ok = false;

				
			//Close connections if something failed
				if (!ok)
				{
					// The source is closed before the manager, because CloseDSM only sends its
					// close message from DSMOpen.
					CloseDS();
					CloseDSM();
					return;
				}

				// With the default of a shown UI, a failure here also closes the source and the
				// manager.
				if (!EnableDS())
				{
					CloseDS();
					CloseDSM();
				}
			}
			// The manager opened but the source didn't, so the manager is closed again.
			else if (_State == TwainState.DSMOpen)
				CloseDSM();
		}

		/// <summary>
		/// Asks the source for the current value of one capability. Container is null unless the
		/// result is TWRC_SUCCESS, so callers must check rc before reading it.
		/// </summary>
		internal TWReturnCode GetCapability(TWCapabilities Capability, out TwainContainer Container)
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			Container = null;
			
			if (_State >= TwainState.DSMOpen)
			{
				// The container is built inside the using block so that Data's native memory is
				// still valid while it is read, and is freed afterwards.
				using(TW_CAPABILITY Data = new TW_CAPABILITY(Capability))
				{
					rc = DS_Capability(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_CAPABILITY, TWMessages.MSG_GET, Data);
					if (rc == TWReturnCode.TWRC_SUCCESS)
					{
						Container = new TwainContainer(Data);
					}
				}
			}
			
			return rc;
		}
		/// <summary>
		/// Sends one capability value to the source; the native copy built from Container is
		/// disposed as soon as the call returns.
		/// </summary>
		internal TWReturnCode SetCapability(TWCapabilities Capability, TwainContainer Container)
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;

			if (_State >= TwainState.DSMOpen)
			{
				using(TW_CAPABILITY Data = new TW_CAPABILITY(Capability, Container))
				{
					rc = DS_Capability(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_CAPABILITY, TWMessages.MSG_SET, Data);
				}
			}
			
			return rc;
		}
		
		/// <summary>
		/// Reads the image information of the pending transfer; there is no state check, so it
		/// relies on the caller being inside a transfer.
		/// </summary>
		private TWReturnCode GetImageInfo(out TW_IMAGEINFO ImageInfo)
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			
			ImageInfo = new TW_IMAGEINFO();
			rc = DS_ImageInfo(_AppId, _SrcId, TWDataGroups.DG_IMAGE, TWDataArgument.DAT_IMAGEINFO, TWMessages.MSG_GET, ImageInfo);
			
			return rc;
		}
		/// <summary>
		/// Reads the current frame and page numbers; on failure every output is zero and Frame is
		/// an empty rectangle.
		/// </summary>
		public TWReturnCode GetImageLayout(out uint DocumentNumber, out uint FrameNumber, out uint PageNumber, out RectangleF Frame)
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			
			TW_IMAGELAYOUT Layout = new TW_IMAGELAYOUT();
			rc = DS_ImageLayout(_AppId, _SrcId, TWDataGroups.DG_IMAGE, TWDataArgument.DAT_IMAGELAYOUT, TWMessages.MSG_GET, Layout);
			if (rc == TWReturnCode.TWRC_SUCCESS)
			{
				DocumentNumber = Layout.DocumentNumber;
				FrameNumber = Layout.FrameNumber;
				PageNumber = Layout.PageNumber;
				Frame = Layout.GetFrame();
			}
			else
			{
				DocumentNumber = 0;
				FrameNumber = 0;
				PageNumber = 0;
				Frame = new RectangleF(0,0,0,0);
			}

			return rc;
		}
		/// <summary>
		/// Sends a new layout directly and returns the source's result code; the state isn't
		/// checked.
		/// </summary>
		public TWReturnCode SetImageLayout(uint NewDocumentNumber, uint NewFrameNumber, uint NewPageNumber, RectangleF NewFrame)
		{
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			
            TW_IMAGELAYOUT Layout = new TW_IMAGELAYOUT() { DocumentNumber = NewDocumentNumber, FrameNumber = NewFrameNumber, PageNumber = NewPageNumber };
			Layout.SetFrame(NewFrame);
			rc = DS_ImageLayout(_AppId, _SrcId, TWDataGroups.DG_IMAGE, TWDataArgument.DAT_IMAGELAYOUT, TWMessages.MSG_SET, Layout);

			return rc;
		}

		
		/// <summary>
		/// Returns native image handles, stored as IntPtr in the list, for the caller to free. The
		/// loop runs until the source reports no pending transfers, or ends at the first image info
		/// or transfer failure with the images gathered so far; either way MSG_RESET then drops
		/// what is still pending, so the source can be disabled.
		/// </summary>
		public ArrayList TransferImages()
		{
			// Reused for each transfer call; only the transfer and end-transfer results steer the
			// loop.
			TWReturnCode rc = TWReturnCode.TWRC_FAILURE;
			ArrayList Images = new ArrayList();


			// With no source Id the list comes back empty and no calls are made.
			if (_SrcId.Id != 0)
			{
				IntPtr BitMapInfoHeader = IntPtr.Zero;
				TW_PENDINGXFERS Xfer = new TW_PENDINGXFERS();
				do
				{
					// Both are reset on each pass so a break leaves no stale count, and each
					// transfer receives a fresh handle.
					Xfer.Count = 0;
					BitMapInfoHeader = IntPtr.Zero;

				//Get the image units
					TWUnits Units = TWUnits.TWUN_PIXELS;
					TwainContainer Container;
					// Units default to pixels when the query fails, which later leaves the
					// resolution undefined.
					if (GetCapability(TWCapabilities.ICAP_UNITS, out Container) == TWReturnCode.TWRC_SUCCESS)
					{
						Units = (TWUnits)Container.Value;
					}
					
				//Get the ImageInfo
					TW_IMAGEINFO ImageInfo;
					// Image information is needed for the resolution conversion below, so without
					// it the loop ends.
					if (GetImageInfo(out ImageInfo) != TWReturnCode.TWRC_SUCCESS)
					{
						break;
					}
					
				//Get the ImageLayout
					uint DocumentNumber, FrameNumber, PageNumber;
					RectangleF Frame;
					// The result is ignored; the layout values are read but not used further here.
					GetImageLayout(out DocumentNumber, out FrameNumber, out PageNumber, out Frame);

				//Get the image from DS
					rc = DS_NativeXfer(_AppId, _SrcId, TWDataGroups.DG_IMAGE, TWDataArgument.DAT_IMAGENATIVEXFER, TWMessages.MSG_GET, ref BitMapInfoHeader);
					
				//Most scanners says TWRC_XFERDONE, HP is says TWRC_SUCCESS,
				//both means that the transfer is ready
					if (rc != TWReturnCode.TWRC_XFERDONE  &&  rc != TWReturnCode.TWRC_SUCCESS)
					{
						// A transfer the user cancelled still has to be ended.
						if (rc == TWReturnCode.TWRC_CANCEL)
							DS_PendingXfer(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_PENDINGXFERS, TWMessages.MSG_ENDXFER, Xfer);
						// Error and cancel results both end the loop; the handle from this call
						// isn't added to the list.
						break;
					}
					
				//WS1061 has bug in the strucure returned by the DS, the
				//informations in bmiHeader in BITMAPINFOHEADER is less trustworthy.
				//
				//From the Twain DS specification for native transfer:
				//"Transfer driver implementations should convert any locale specific
				//information to its locale-neutral counterpart before exposing it to
				//the DS or the transfer driver."
				//
				//Unfortunately it seems the Source programmers hasn't programmed their
				//driver in accordance with the Twain DS specification.
				//It is possible to set the windows regional info to US, and it will
				//get the right info.
				//Another way is to probe the image with ICAP_UNITS and try to calculate
				//the pixelpr. meter. That is what other programs like irfanview does.
				
					{
						// Hdr points into the locked image memory; the header sits at its start.
						IntPtr Hdr;
						// Uses the manager's memory functions when OpenDSM initialised them,
						// otherwise the Windows global memory functions.
						if (DSMMemory.Initialised)
							Hdr = DSMMemory.Lock(BitMapInfoHeader);
						else
							Hdr = GlobalLock(BitMapInfoHeader);
                        BmpInfoHeader = new BITMAPINFOHEADER();
						// Copies the header into the reused BmpInfoHeader field so it can be
						// checked and corrected.
						Marshal.PtrToStructure(Hdr, BmpInfoHeader);
						
						// A valid resolution from the source is kept; only zero or negative values
						// are recomputed from ImageInfo and Units.
						if (BmpInfoHeader.biXPelsPerMeter <= 0 || BmpInfoHeader.biYPelsPerMeter <= 0)
						{
						//Windows always uses pixelspr. meter, and use 0 as
						//undefined value in biXPelsPerMeter and biYPelsPerMeter
						//This convertion sets it to TWUN_PIXELS resolution.
							switch (Units)
							{
							case TWUnits.TWUN_INCHES:
								// For example, 300 per inch gives 100 × 300 / 2.54 = 11811.02,
								// which is truncated to 11811 pixels per meter.
								BmpInfoHeader.biXPelsPerMeter = (int)((100 * ImageInfo.XResolution) / 2.54);
								BmpInfoHeader.biYPelsPerMeter = (int)((100 * ImageInfo.YResolution) / 2.54);
								break;
							case TWUnits.TWUN_CENTIMETERS:
								// For example, 118 per centimeter gives 11800 pixels per meter.
								BmpInfoHeader.biXPelsPerMeter = (int)(100 * ImageInfo.XResolution);
								BmpInfoHeader.biYPelsPerMeter = (int)(100 * ImageInfo.YResolution);
								break;
							case TWUnits.TWUN_PICAS:
								// A pica is 2.54/6 cm, so 50 per pica gives 100 × 50 / 0.4233 ≈
								// 11811 pixels per meter.
								BmpInfoHeader.biXPelsPerMeter = (int)((100 * ImageInfo.XResolution) / (2.54 / 6.0));
								BmpInfoHeader.biYPelsPerMeter = (int)((100 * ImageInfo.YResolution) / (2.54 / 6.0));
								break;
							case TWUnits.TWUN_POINTS:
								BmpInfoHeader.biXPelsPerMeter = (int)((100 * ImageInfo.XResolution) / (2.54 / 72.0));
								BmpInfoHeader.biYPelsPerMeter = (int)((100 * ImageInfo.YResolution) / (2.54 / 72.0));
								break;
							case TWUnits.TWUN_TWIPS:
								BmpInfoHeader.biXPelsPerMeter = (int)((100 * ImageInfo.XResolution) / (2.54 / 1440.0));
								BmpInfoHeader.biYPelsPerMeter = (int)((100 * ImageInfo.YResolution) / (2.54 / 1440.0));
								break;
							case TWUnits.TWUN_MILLIMETERS:
								// For example, 11.8 per millimeter gives 11800 pixels per meter.
								BmpInfoHeader.biXPelsPerMeter = (int)((1000 * ImageInfo.XResolution));
								BmpInfoHeader.biYPelsPerMeter = (int)((1000 * ImageInfo.YResolution));
								break;
							case TWUnits.TWUN_PIXELS:
								// Pixels carry no physical size, so both are left at the undefined
								// value 0.
								BmpInfoHeader.biXPelsPerMeter = 0;
								BmpInfoHeader.biYPelsPerMeter = 0;
								break;
							}
							// Writes the corrected header back into the image memory, so the
							// returned handle holds the new resolution.
							Marshal.StructureToPtr(BmpInfoHeader, Hdr, false);
						}
						// The unlock uses the same memory functions as the lock above.
						if (DSMMemory.Initialised)
							DSMMemory.UnLock(BitMapInfoHeader);
						else
							GlobalUnlock(BitMapInfoHeader);
					}
					
				//Add image to ArrayList
					Images.Add(BitMapInfoHeader);
						
				//Get the count of images pending
					rc = DS_PendingXfer(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_PENDINGXFERS, TWMessages.MSG_ENDXFER, Xfer);
					// A failed end-transfer is treated as if no transfers remain, so the loop
					// can't repeat on a stale count.
					if (rc != TWReturnCode.TWRC_SUCCESS)
					{
						Xfer.Count = 0;
					}
				}
				while(Xfer.Count != 0);
				// Runs after every exit from the loop, including the breaks.
				rc = DS_PendingXfer(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_PENDINGXFERS, TWMessages.MSG_RESET, Xfer);
			}
			
			return Images;
		}

		/// <summary>
		/// Forwards one window message to the enabled source. NotDSEvent means the host should
		/// handle the message itself; the other values report what the source asked for.
		/// </summary>
		public TwainMsgReturn PassMessage(ref Message Msg)
		{
			// Without a source Id every message belongs to the host.
			if (_SrcId.Id == 0)
			{
				return TwainMsgReturn.NotDSEvent;
			}

			int MessagePos;

			// Position and time aren't part of a .NET Message, so they are read from Windows for
			// the message being processed.
			MessagePos = GetMessagePos();
			_WindowMessage.hWnd = Msg.HWnd;
			_WindowMessage.Message = Msg.Msg;
			_WindowMessage.wParam = Msg.WParam;
			_WindowMessage.lParam = Msg.LParam;
			_WindowMessage.Time = GetMessageTime();
			// GetMessagePos packs x in the low 16 bits and y in the high 16 bits; the short casts
			// keep the sign, so 0x00C8FFF6 gives x = -10 and y = 200.
			_WindowMessage.x = (short)MessagePos;
			_WindowMessage.y = (short)(MessagePos >> 16);

            // The native copy has to be current before the call, because the source reads the
            // message through EventPtr.
            Marshal.StructureToPtr(_WindowMessage, _EventMessage.EventPtr, false);
			// Cleared first so a message from an earlier call can't be reported again.
			_EventMessage.Message = 0;
            TWReturnCode rc = DS_Event(_AppId, _SrcId, TWDataGroups.DG_CONTROL, TWDataArgument.DAT_EVENT, TWMessages.MSG_PROCESSEVENT, ref _EventMessage);
			if (rc == TWReturnCode.TWRC_NOTDSEVENT)
			{
				return TwainMsgReturn.NotDSEvent;
			}
			if (_EventMessage.Message == (int)TWMessages.MSG_XFERREADY)
			{
				return TwainMsgReturn.DSTransferReady;
			}
			if (_EventMessage.Message == (int)TWMessages.MSG_CLOSEDSREQ)
			{
				return TwainMsgReturn.DSCloseRequest;
			}
			if (_EventMessage.Message == (int)TWMessages.MSG_CLOSEDSOK)
			{
				return TwainMsgReturn.DSCloseOK;
			}
			if (_EventMessage.Message == (int)TWMessages.MSG_DEVICEEVENT)
			{
				return TwainMsgReturn.DSDeviceEvent;
			}
			// The source consumed the message but posted nothing to act on.
			return TwainMsgReturn.DSNull;
		}
	}
}
