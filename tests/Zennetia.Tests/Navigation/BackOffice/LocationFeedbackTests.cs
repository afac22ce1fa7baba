using System.Linq;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Pages;

namespace Zennetia.Tests.Navigation.BackOffice
{
    public partial class BackOfficeTests
    {
        [Fact]
        public void AMarkedLocationIsSentFromTheMarkedLocationsPage()
        {
            var host = SignedIn();
            // A place the driver marked on the map, kept on the device until it is sent.
            FeedbackPersistence.ForApp().Save(new FeedbackModel { Type = FeedbackType.Location, MarkedLocation = new LatLon(40.0, -105.0), Comment = "Closed gate" });
            Open(host, "/pages/feedback/feedback");
            // The entry's label carries the number of marked locations, here 1.
            Assert.Null(host.Execute("tap 1 Marked locations"));
            WaitFor(host, () => host.VisiblePage is FeedbackLocationsPage, "the marked locations");
            Assert.Equal("Marked locations", host.VisiblePage.Title);
            // The row shows what its cell shows: when the place was marked, then its address.
            Assert.Contains($"- {FeedbackPersistence.ForApp().LoadAll().Single().LocalTimeCollected:f} | No address", host.Screen());
            Assert.Null(host.Execute("tap No address"));
            WaitFor(host, () => host.VisiblePage is EditFeedbackPage, "the marked location");
            Assert.Contains("No address", host.Screen());

            Assert.Null(host.Execute("tap Send"));
            WaitFor(host, () => _server.Feedback.Any(f => (string)f["comment"] == "Closed gate"), "the location at the server");
            var sent = _server.Feedback.Single();
            // The type is sent as the enum's integer, and lat and lon as saved.
            Assert.Equal(((int)FeedbackType.Location, 40.0, -105.0), ((int)sent["type"], (double)sent["lat"], (double)sent["lon"]));
            WaitFor(host, () => host.Screen().Contains("No marked locations."), "the emptied list");
            // Once sent, the location is removed from the device's store.
            Assert.Empty(FeedbackPersistence.ForApp().LoadAll());
        }
    }
}
