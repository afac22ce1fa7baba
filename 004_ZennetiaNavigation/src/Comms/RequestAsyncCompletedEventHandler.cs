/*
 * Generic completion callback carrying typed result data in its event args.
 */
namespace Zennetia.Navigation.Comms
{
    public delegate void RequestAsyncCompletedEventHandler<TData>(object sender, AsyncCompletedEventArgs<TData> e);
}
