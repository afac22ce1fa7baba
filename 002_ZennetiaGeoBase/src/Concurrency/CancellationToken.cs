using System;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Concurrency
{
	/// <summary>
	/// GeoBase's own cancellation token, shared with the native code: Handle points at a 32-bit
	/// int that the native search polls, 0 while the work may go on, CancellationType.CancelAndThrow
	/// after Cancel and CancellationType.ReturnAfterCancel after RequestReturn. Cancel also raises
	/// CancelHandler, so managed work such as a pending server call can stop at once.
	/// </summary>
	public class CancellationToken : ICancellable, ICancellationStatus
	{
		readonly IntPtr _handle;

		public CancellationToken()
		{
			_handle = Marshal.AllocHGlobal(sizeof(int));
			Marshal.WriteInt32(_handle, 0);
		}

		~CancellationToken()
		{
			Marshal.FreeHGlobal(_handle);
		}

		/// <summary>Raised once by the first Cancel.</summary>
		public event EventHandler CancelHandler;

		/// <summary>The native int; valid while this token is alive.</summary>
		public IntPtr Handle
		{
			get { return _handle; }
		}

		int State
		{
			get { return Marshal.ReadInt32(_handle); }
		}

		/// <summary>True after Cancel: the work should stop and throw.</summary>
		public bool IsCancellationRequested
		{
			get { return State == (int)CancellationType.CancelAndThrow; }
		}

		public bool IsCancelled
		{
			get { return IsCancellationRequested; }
		}

		/// <summary>True after RequestReturn: the work should return what it has.</summary>
		public bool IsReturnRequested()
		{
			return State == (int)CancellationType.ReturnAfterCancel;
		}

		public void Cancel()
		{
			EventHandler handler;
			lock (this)
			{
				if (IsCancellationRequested)
					return;
				Marshal.WriteInt32(_handle, (int)CancellationType.CancelAndThrow);
				handler = CancelHandler;
			}
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>Asks the work to stop early and return its result so far; a cancel already made stays.</summary>
		public void RequestReturn()
		{
			lock (this)
			{
				if (State == 0)
					Marshal.WriteInt32(_handle, (int)CancellationType.ReturnAfterCancel);
			}
		}
	}
}
