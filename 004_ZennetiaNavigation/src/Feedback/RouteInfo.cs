namespace Zennetia.Navigation.Feedback
{
    /// <summary>The route feedback is about: the job it was driven for.</summary>
    public class RouteInfo
    {
        public string JobId { get; set; }
    }
}
