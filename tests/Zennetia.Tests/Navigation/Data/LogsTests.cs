using System.Linq;
using Xunit;
using Zennetia.Navigation;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Settings;

namespace Zennetia.Tests.Navigation.BackOffice
{
    public partial class BackOfficeTests
    {
        [Fact]
        public void TheLogIsWritten_AndItsNewestPartGoesWithTheLogsFeedback()
        {
            var host = SignedIn();
            // A 300-byte cap keeps only the log's newest part; the 300 x's on the first line push
            // it out, so only the second line fits.
            new MainPreferenceService().SendLogsMaxSizeBytes = 300;
            Logger.Log("first of two lines " + new string('x', 300));
            Logger.Log("second of two lines");

            Open(host, "/pages/feedback/feedback");
            Assert.Null(host.Execute("tap Send logs"));
            WaitFor(host, () => _server.Feedback.Any(f => f["logs"] != null), "the logs at the server");
            var logs = (string)_server.Feedback.Single(f => f["logs"] != null)["logs"];
            Assert.InRange(logs.Length, 1, 300);
            Assert.Contains("second of two lines", logs);
            Assert.DoesNotContain("first of two lines", logs);
        }
    }
}
