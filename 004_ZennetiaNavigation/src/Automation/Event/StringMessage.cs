namespace Zennetia.Navigation.Automation.Event
{
    /// <summary>A plain text command posted on the event bus (by test automation).</summary>
    public class StringMessage
    {
        readonly string _message;

        public StringMessage(string message)
        {
            _message = message;
        }

        public string getMessage() => _message;
    }
}
