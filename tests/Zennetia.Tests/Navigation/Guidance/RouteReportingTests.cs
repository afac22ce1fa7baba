using System.Linq;
using Xunit;
using Zennetia.Navigation;
using Zennetia.Navigation.Settings;
using Zennetia.Tests.Navigation.Guidance;

namespace Zennetia.Tests.Navigation.BackOffice
{
	public partial class BackOfficeTests
	{
		[Fact]
		public void N14_PositionsDrivenOnARouteToAJobReachNavMon()
		{
			GuidanceTests.BehindTheRoutingCheck(() =>
			{
				GuidanceTests.PrepareStorage(_storage, GuidanceTests.Trace(GuidanceTests.MainTo2ndToPine));
				var host = SignedIn();
				var preferences = new MainPreferenceService();
				WaitFor(host, () => preferences.RouteStatusEtaUpdateInterval == 20, "the driver's settings");
				preferences.EnableRouteStatusReporting = true;
				preferences.RouteStatusPositionsUpdateInterval = 1;
				GuidanceTests.UseTrace();

				GuidanceTests.Drive(host, GuidanceTests.StepByStep(), job: "JOB-9");
				WaitFor(host, () => _server.Positions("JOB-9").Count > 0, "the positions at NavMon");
				var headings = _server.Positions("JOB-9").SelectMany(p => p["headings"].ToObject<int[]>()).ToList();
				Assert.Contains(90, headings);
				Assert.Contains(0, headings);
			});
		}
	}
}
