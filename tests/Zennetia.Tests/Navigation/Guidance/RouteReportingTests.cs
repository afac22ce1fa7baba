using System.Linq;
using Xunit;
using Zennetia.Navigation;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Settings;
using Zennetia.Tests.Navigation.Guidance;

namespace Zennetia.Tests.Navigation.BackOffice
{
	public partial class BackOfficeTests
	{
		[Fact]
		public void PositionsDrivenOnARouteReachNavMonUnderTheFakeJobId_AndTheRoutesFeedbackIsSentOnArrival()
		{
			GuidanceTests.BehindTheRoutingCheck(() =>
			{
				GuidanceTests.PrepareStorage(_storage, GuidanceTests.Trace(GuidanceTests.MainTo2ndToPine));
				var host = SignedIn();
				var preferences = new MainPreferenceService();
				// The driver's settings from the server are awaited first, so the values below are
				// set on top of them.
				WaitFor(host, () => preferences.RouteStatusEtaUpdateInterval == 20, "the driver's settings");
				preferences.EnableRouteStatusReporting = true;
				// One second, so positions reach NavMon within the short drive.
				preferences.RouteStatusPositionsUpdateInterval = 1;
				preferences.FakeJobId = "JOB-9";
				GuidanceTests.UseTrace();

				GuidanceTests.Drive(host, GuidanceTests.StepByStep());
				WaitFor(host, () => _server.Positions("JOB-9").Count > 0, "the positions at NavMon");
				var headings = _server.Positions("JOB-9").SelectMany(p => p["headings"].ToObject<int[]>()).ToList();
				// 90 is Main St eastward and 0 is 2nd Ave northward in the trace.
				Assert.Contains(90, headings);
				Assert.Contains(0, headings);

				// On arrival the driver says the route was bad, and why; it is asked once.
				Assert.Null(host.Execute("tap Bad route"));
				Assert.Null(host.Execute("tap The route was poor"));
				Assert.Null(host.Execute("tap Send"));
				// Exactly one feedback: the logs and other feedback would break Single below.
				WaitFor(host, () => _server.Feedback.Count == 1, "the route feedback at the server");
				var sent = _server.Feedback.Single();
				Assert.Equal(((int)FeedbackType.Route, (int)FeedbackSubtype.BadRoute, "JOB-9"), ((int)sent["type"], (int)sent["subtype"], (string)sent["jobId"]));
				Assert.DoesNotContain("[Good route]", host.Screen());
			});
		}
	}
}
