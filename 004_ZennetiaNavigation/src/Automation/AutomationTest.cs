namespace Zennetia.Navigation.Automation
{
    /// <summary>One automated UI test, known by its name.</summary>
    public class AutomationTest
    {
        public AutomationTest(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>How a test or one of its commands ended.</summary>
    public class AutomationResult
    {
        public AutomationResult(bool passed, string message = null)
        {
            Passed = passed;
            Message = message;
        }

        public bool Passed { get; }

        public string Message { get; }
    }
}
