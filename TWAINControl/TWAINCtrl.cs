/*
 * Runs a TWAIN scan session for a native caller. The constructor turns the caller's cdecl function
 * pointers into delegates. Acquire registers the form as an application message filter and
 * disables the form, and the filter then hands each window message to the Twain object. When the
 * source reports a close or a finished transfer, the session is torn down in order: disable the
 * source, close the source, then close the manager. The filter is then removed, the form is
 * re-enabled and the close callback runs. Each transferred image is locked, passed to the image
 * callback as a pointer, then unlocked.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using TwainLib;

namespace TWAINControl
{
	public class TWAINCtrl : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void _OnClose_Callback(IntPtr CallbackClass);
		private _OnClose_Callback OnClose_Callback;
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void _OnImageReady_Callback(IntPtr CallbackClass, IntPtr pBitmap);
		private _OnImageReady_Callback OnImageReady_Callback;
		/// <summary>
		/// Opaque pointer supplied by the caller and handed back unchanged as the first argument of
		/// both callbacks.
		/// </summary>
		private IntPtr _CallbackClass;
		/// <summary>
		/// Records whether this form is registered with Application, so SetupMessageFilter never
		/// adds or removes it twice.
		/// </summary>
		private bool _IsMessageFilterOn;
		private Twain _Twain;
		/// <summary>
		/// Raised once per transfer-ready event, not per image: a transfer that yields three images
		/// raises it by one.
		/// </summary>
		private int ImageCount;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public TWAINCtrl(IntPtr ParentHandle, IntPtr OnCloseCallback, IntPtr OnImageReadyCallback, IntPtr CallbackClass)
		{
			InitializeComponent();
			_IsMessageFilterOn = false;
			_Twain = new Twain(ParentHandle);
			_CallbackClass = CallbackClass;
			// Each pointer must be a cdecl function matching its delegate signature;
			// GetDelegateForFunctionPointer throws ArgumentNullException on a zero pointer.
			OnClose_Callback = (_OnClose_Callback)Marshal.GetDelegateForFunctionPointer(OnCloseCallback, typeof(_OnClose_Callback));
			OnImageReady_Callback = (_OnImageReady_Callback)Marshal.GetDelegateForFunctionPointer(OnImageReadyCallback, typeof(_OnImageReady_Callback));
		}

		public void SelectDataSource()
		{
			_Twain.SelectDS();
		}

		public void Acquire()
		{
			// The filter must be in place before _Twain.Acquire so that source events arriving
			// during the session reach PassMessage; disabling the form blocks user input while the
			// source is active.
			SetupMessageFilter(true);
			this.Enabled = false;
			_Twain.Acquire();
			// A State of None means no session is waiting for messages, so the filter and form
			// are restored at once; otherwise the close handling restores them.
			if (_Twain.State == TwainState.None) {
				SetupMessageFilter(false);
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Adds or removes this form as an application filter; calling it again with the same
		/// argument does nothing.
		/// </summary>
		private void SetupMessageFilter(bool AddFilter)
		{
			if (AddFilter) {
				if (!_IsMessageFilterOn) {
					_IsMessageFilterOn = true;
					Application.AddMessageFilter(this);
				}
			} else {
				if (_IsMessageFilterOn) {
					Application.RemoveMessageFilter(this);
					_IsMessageFilterOn = false;
				}
			}
		}

		public bool FilterMessage(ref Message m)
		{
			// Returning false for non-source messages lets them continue to normal dispatch; every
			// source event is consumed by returning true.
			TwainLib.TwainMsgReturn MsgReturn = _Twain.PassMessage(ref m);
			if (MsgReturn == TwainMsgReturn.NotDSEvent) {
				return false;
			}
			switch (MsgReturn) {
			// A close request and a close confirmation get the same teardown.
			case TwainMsgReturn.DSCloseRequest:
				_Twain.DisableDS();
				_Twain.CloseDS();
				_Twain.CloseDSM();
				SetupMessageFilter(false);
				this.Enabled = true;
				this.Activate();
				OnClose_Callback(_CallbackClass);
				break;
			case TwainMsgReturn.DSCloseOK:
				_Twain.DisableDS();
				_Twain.CloseDS();
				_Twain.CloseDSM();
				SetupMessageFilter(false);
				this.Enabled = true;
				this.Activate();
				OnClose_Callback(_CallbackClass);
				break;
			case TwainMsgReturn.DSTransferReady:
				// TransferImages returns a list of memory handles; the source is disabled and
				// closed at once, but the manager is closed only after the loop has unlocked every
				// handle.
				ArrayList pics = _Twain.TransferImages();
				_Twain.DisableDS();
				_Twain.CloseDS();
				ImageCount++;
				for (int i = 0; i <= pics.Count - 1; i++) {
					IntPtr pMedium = (IntPtr)pics[i];
					IntPtr pBitmap = IntPtr.Zero;
					// A handle is locked through DSMMemory when it is initialised and through
					// GlobalLock otherwise, and the unlock below takes the same route; the pointer
					// is valid only while the callback runs.
					if (DSMMemory.Initialised) {
						pBitmap = DSMMemory.Lock(pMedium);
					} else {
						pBitmap = Twain.GlobalLock(pMedium);
					}

					OnImageReady_Callback(_CallbackClass, pBitmap);

					if (DSMMemory.Initialised) {
						DSMMemory.UnLock(pMedium);
					} else {
						Twain.GlobalUnlock(pMedium);
					}
				}
				_Twain.CloseDSM();
				SetupMessageFilter(false);
				this.Enabled = true;
				this.Activate();
				OnClose_Callback(_CallbackClass);
				break;
			// Device events are consumed without further action.
			case TwainMsgReturn.DSDeviceEvent:
				break;
			}
			return true;
		}

		/// <summary>
		/// As in FilterMessage, each image is passed locked, and the manager is closed only after
		/// every image was delivered.
		/// </summary>
		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			TwainLib.TwainMsgReturn MsgReturn = _Twain.PassMessage(ref m);
			if (MsgReturn == TwainMsgReturn.NotDSEvent) {
				return false;
			}
			switch (MsgReturn) {
			case TwainMsgReturn.DSCloseRequest:
				_Twain.DisableDS();
				_Twain.CloseDS();
				_Twain.CloseDSM();
				SetupMessageFilter(false);
				this.Enabled = true;
				this.Activate();
				OnClose_Callback(_CallbackClass);
				break;
			case TwainMsgReturn.DSCloseOK:
				_Twain.DisableDS();
				_Twain.CloseDS();
				_Twain.CloseDSM();
				SetupMessageFilter(false);
				this.Enabled = true;
				this.Activate();
				OnClose_Callback(_CallbackClass);
				break;
			case TwainMsgReturn.DSTransferReady:
				ArrayList pics = _Twain.TransferImages();
				_Twain.DisableDS();
				_Twain.CloseDS();
				// Unlike FilterMessage, this removes the filter and re-enables the form before the
				// images are delivered, so the image callbacks run with the form already active.
				SetupMessageFilter(false);
				this.Enabled = true;
				this.Activate();
				ImageCount++;
				for (int i = 0; i <= pics.Count - 1; i++) {
					IntPtr hBitmap = (IntPtr)pics[i];
					IntPtr pBitmap = DSMMemory.Initialised ? DSMMemory.Lock(hBitmap) : Twain.GlobalLock(hBitmap);
					OnImageReady_Callback(_CallbackClass, pBitmap);
					if (DSMMemory.Initialised) {
						DSMMemory.UnLock(hBitmap);
					} else {
						Twain.GlobalUnlock(hBitmap);
					}
				}
				_Twain.CloseDSM();
				OnClose_Callback(_CallbackClass);
				break;
			case TwainMsgReturn.DSDeviceEvent:
				break;
			}
			return true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer components are released here.
			if (disposing) {
				if ((components != null)) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);

		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(600, 345);
			this.Name = "TWAINCtrl";
			this.ShowInTaskbar = false;
			this.Text = "TWAINCtrl";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
