namespace Zennetia.Navigation.Event
{
    /// <summary>Posted when the feedback page is on screen and ready.</summary>
    public class FBPageReady
    {
    }

    /// <summary>Posted when the help page opens.</summary>
    public class HelpOpened
    {
    }
}
