namespace Com.Allera.Ignition.Communicator
{
	/**
	 * Provides the communication interface between the client and the server.
	 * The Stub receives transactions on the server side; its nested Proxy forwards calls from the client to the remote binder.
	 */

	public abstract class IIPCCommunicatorStub : global::Android.OS.Binder, global::Android.OS.IInterface, global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable, IIPCCommunicator
	{
		/// <summary>
		/// Must match on both processes: the proxy writes it as the interface token and the stub
		/// checks it on every call, so a mismatch rejects every call.
		/// </summary>
		const string descriptor = "com.allera.ignition.communicator.IIPCCommunicator";

		/// <summary>
		/// Shared by the proxy and OnTransact. Changing it on one side only sends calls to
		/// base.OnTransact.
		/// </summary>
		internal const int TransactionSendCommandToServer = 1;

		public abstract string SendCommandToServer(string @params);

		public IIPCCommunicatorStub ()
		{
			AttachInterface (this, descriptor);
		}

		/**
		     * Cast an IBinder object into an Iipccommunicator interface, generating
		     * a proxy if needed.
		     */
		public static IIPCCommunicator AsInterface (Android.OS.IBinder obj)
		{
			if (obj == null) {
				return null;
			}

			// In the same process this returns the stub itself, so calls skip parceling; otherwise
			// a proxy wraps the remote binder.
			global::Android.OS.IInterface iin = obj.QueryLocalInterface(descriptor);
			if ((iin != null) && (iin is IIPCCommunicator))
			{
				return (IIPCCommunicator) iin;
			}
			return new Proxy (obj);
		}

		public global::Android.OS.IBinder AsBinder ()
		{
			return this;
		}

		protected override bool OnTransact (int code, global::Android.OS.Parcel data, global::Android.OS.Parcel reply, int flags)
		{
			switch (code)
			{
			case global::Android.OS.BinderConsts.InterfaceTransaction:
				{
					reply.WriteString(descriptor);
					return true;
				}
			case TransactionSendCommandToServer:
				{
					// Throws if the token written by the proxy differs from this descriptor.
					data.EnforceInterface(descriptor);
					string _arg0;
					_arg0 = data.ReadString();
					string _result = this.SendCommandToServer(_arg0);
					// Order must mirror the proxy: exception header first, then the result string.
					reply.WriteNoException();
					reply.WriteString(_result);
					return true;
				}
			}
			return base.OnTransact (code, data, reply, flags);
		}



		public class Proxy : global::Java.Lang.Object, IIPCCommunicator
		{
			private global::Android.OS.IBinder remote;
			public Proxy(global::Android.OS.IBinder remote)
			{
				this.remote = remote;
			}

			public Android.OS.IBinder AsBinder ()
			{
				return remote;
			}

			public string GetInterfaceDescriptor ()
			{
				return descriptor;
			}

			public string SendCommandToServer (string @params)
			{
				global::Android.OS.Parcel data = global::Android.OS.Parcel.Obtain();
				global::Android.OS.Parcel reply = global::Android.OS.Parcel.Obtain();
				string _result;
				try {
					data.WriteInterfaceToken(descriptor);
					data.WriteString(@params);
					remote.Transact(TransactionSendCommandToServer, data, reply, 0);
					// Rethrows in the caller an exception the service wrote into the reply.
					reply.ReadException();
					_result = reply.ReadString();
				}
				finally {
					// Both parcels go back to the pool even when Transact or ReadException throws.
					reply.Recycle();
					data.Recycle();
				}
				return _result;
			}





		}



	}
}
