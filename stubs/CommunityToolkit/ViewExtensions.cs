// Stand-in for Xamarin.CommunityToolkit.Markup, which no registry serves. The app imports its
// namespace Xamarin.Forms.Markup but calls none of its fluent extensions yet, so this class
// only gives the namespace a home; add a member here when a caller needs one.
namespace Xamarin.Forms.Markup
{
    public static class ViewExtensions
    {
    }
}
