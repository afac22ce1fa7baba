/*
 * Settable flags telling the UI which feedback options to offer the user.
 */
namespace Zennetia.Navigation.Helpers
{
	public class FeedbackOptionsAvailable
	{
		public bool ShouldOfferRouteFeedback { get; set; }
		public bool ShouldOfferGoToFeedbackPage { get; set; }

		public bool ShouldOfferDestinationCorrection { get; set; }
	}
}
