namespace Com.Allera.Ignition.Communicator
{
    /// <summary>
    /// The HOS provider's service interface (AIDL): a command string in, its answer out.
    /// IIPCCommunicatorStub is its binder.
    /// </summary>
    public interface IIPCCommunicator : global::Android.OS.IInterface
    {
        string SendCommandToServer(string @params);
    }
}
