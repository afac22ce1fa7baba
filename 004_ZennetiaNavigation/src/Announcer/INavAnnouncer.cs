namespace Zennetia.Navigation.Announcer
{
    /// <summary>Speaks to the driver (text to speech).</summary>
    public interface INavAnnouncer
    {
        void Say(string text);

        bool IsTtsBusy();
    }
}
