/*
 * Test stub configured with an interval and a message key. Start, Stop and IsRunning control it.
 */
namespace Zennetia.Navigation.TestStub
{
    public interface IHosServiceStub
    {
        int Interval { get; set; }
        string MessageKey { get; set; }

        void Start();
        void Stop();

        bool IsRunning { get; }
    }
}
