using System.Collections.Immutable;

namespace Zennetia.Navigation.Automation
{
    /// <summary>One automated UI test: its name, its tags and the commands it runs.</summary>
    public class AutomationTest
    {
        public AutomationTest(string name, IImmutableSet<string> tags, ImmutableList<string> commands)
        {
            Name = name;
            Tags = tags;
            Commands = commands;
        }

        public string Name { get; }

        public IImmutableSet<string> Tags { get; }

        public ImmutableList<string> Commands { get; }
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
