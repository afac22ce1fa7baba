using System.Linq;
using Xamarin.Forms;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Pages;
using Zennetia.NavigationHost;

namespace Zennetia.Tests.Navigation.BackOffice
{
    public partial class BackOfficeTests
    {
        [Fact]
        public void N12_AMarkedLocationIsSentFromTheMarkedLocationsPage()
        {
            var host = SignedIn();
            // A place the driver marked on the map, kept on the device until it is sent.
            FeedbackPersistence.ForApp().Save(new FeedbackModel { Type = FeedbackType.Location, MarkedLocation = new LatLon(40.0, -105.0), Comment = "Closed gate" });
            Open(host, "/pages/feedback/feedback");
            Assert.Null(host.Execute("tap 1 Marked locations"));
            WaitFor(host, () => host.VisiblePage is FeedbackLocationsPage, "the marked locations");
            Assert.Equal("Marked locations", host.VisiblePage.Title);
            var list = ScreenPrinter.Views(host.VisiblePage).OfType<ListView>().Single();
            Assert.Single(list.ItemsSource.Cast<object>());
            host.MainThread.Invoke(() => list.NotifyRowTapped(0, null));
            WaitFor(host, () => host.VisiblePage is EditFeedbackPage, "the marked location");
            Assert.Contains(ScreenPrinter.Views(host.VisiblePage).OfType<Label>(), l => l.FormattedText?.ToString().StartsWith("No address") == true);

            Assert.Null(host.Execute("tap Send"));
            WaitFor(host, () => _server.Feedback.Any(f => (string)f["comment"] == "Closed gate"), "the location at the server");
            var sent = _server.Feedback.Single();
            Assert.Equal(((int)FeedbackType.Location, 40.0, -105.0), ((int)sent["type"], (double)sent["lat"], (double)sent["lon"]));
            WaitFor(host, () => host.Screen().Contains("No marked locations."), "the emptied list");
            Assert.Empty(FeedbackPersistence.ForApp().LoadAll());
        }
    }
}
