namespace Zennetia.Navigation.Comms.Headers
{
    /// <summary>
    /// One HTTP header a server adds to each of its requests.
    /// </summary>
    public abstract class Header
    {
        public abstract string Name { get; }

        public abstract string Value { get; }
    }
}
