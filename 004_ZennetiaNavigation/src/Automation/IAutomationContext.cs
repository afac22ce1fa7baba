/*
 * Context for an automation run. It writes output and documentation lines, is told when each test
 * starts and finishes, and sends heartbeats. It post-processes a test's final result and documents
 * its tag post-processors. It also reports whether a test name has already run, and is disposable.
 */
using System;
using System.Collections.Immutable;

namespace Zennetia.Navigation.Automation
{
    public interface IAutomationContext : IDisposable
    {
        void WriteLine(string line);
        void WriteDocumentationLine(string line);
        void Init();
        void NotifyStarted(AutomationTest test);
        void TestDone(AutomationTest test, AutomationResult result);
        void Done();
        void SendHeartbeat();

        AutomationResult PostProcessTest(AutomationTest test, AutomationResult finalResult);
        ImmutableList<string> TagsPostProcessorsDocs();

        bool AlreadyRun(string testName);
    }
}
