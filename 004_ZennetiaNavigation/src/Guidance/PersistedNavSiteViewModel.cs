using Zennetia.Navigation.ViewModels;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>A kept place as the places list shows it.</summary>
    public class PersistedNavSiteViewModel : BaseViewModel
    {
        public PersistedNavSiteViewModel(NavSite navSite)
        {
            NavSite = navSite;
        }

        public NavSite NavSite { get; }

        public string FirstLine => NavSite.FirstLine;

        public string AddressDetails => NavSite.AddressDetails;
    }
}
