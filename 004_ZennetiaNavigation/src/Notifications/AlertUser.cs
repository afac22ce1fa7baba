namespace Zennetia.Navigation.Notifications
{
    /// <summary>
    /// Posted on the event bus to show the driver an alert with a title and a message.
    /// </summary>
    public class AlertUser
    {
        public AlertUser(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }

        public string Message { get; }
    }
}
