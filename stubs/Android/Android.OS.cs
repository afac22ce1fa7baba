// Plain stand-in for Android.OS of Mono.Android: binders and parcels for in-process services
// (a binder hands back its own interface; a transaction runs OnTransact over an in-memory
// parcel), the device's build version (set by the host) and the process.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IInterface : Android.Runtime.IJavaObject
    {
        IBinder AsBinder();
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
        IInterface QueryLocalInterface(string descriptor);

        bool Transact(int code, Parcel data, Parcel reply, int flags);
    }

    public static class BinderConsts
    {
        /// <summary>'_NTF': the transaction that asks a binder for its interface descriptor.</summary>
        public const int InterfaceTransaction = 0x5F4E5446;
    }

    public class Binder : Java.Lang.Object, IBinder
    {
        IInterface _owner;
        string _descriptor;

        public void AttachInterface(IInterface owner, string descriptor)
        {
            _owner = owner;
            _descriptor = descriptor;
        }

        public IInterface QueryLocalInterface(string descriptor) => descriptor == _descriptor ? _owner : null;

        public bool Transact(int code, Parcel data, Parcel reply, int flags)
        {
            data.Rewind();
            var handled = OnTransact(code, data, reply, flags);
            reply.Rewind();
            return handled;
        }

        protected virtual bool OnTransact(int code, Parcel data, Parcel reply, int flags) => false;
    }

    /// <summary>Values written in order and read back in the same order.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> _values = new List<object>();
        int _position;

        Parcel()
        {
        }

        public static Parcel Obtain() => new Parcel();

        internal void Rewind() => _position = 0;

        object Next()
        {
            if (_position >= _values.Count) throw new InvalidOperationException("Nothing more in the parcel.");
            return _values[_position++];
        }

        public void WriteString(string value) => _values.Add(value);

        public string ReadString() => (string)Next();

        public void WriteInterfaceToken(string descriptor) => _values.Add(descriptor);

        public void EnforceInterface(string descriptor)
        {
            if ((string)Next() != descriptor) throw new Java.Lang.SecurityException("Binder invocation to an incorrect interface");
        }

        public void WriteNoException() => _values.Add(null);

        public void ReadException()
        {
            if (Next() is Exception exception) throw exception;
        }

        public void Recycle()
        {
            _values.Clear();
            _position = 0;
        }
    }

    public enum BuildVersionCodes
    {
        Base = 1,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level; the host sets it.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Base;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}

namespace Java.Lang
{
    public class SecurityException : System.Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}
