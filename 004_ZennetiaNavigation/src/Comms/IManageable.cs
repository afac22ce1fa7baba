namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// A started request that its caller may still cancel.
    /// </summary>
    public interface IManageable
    {
        void Cancel();
    }
}
