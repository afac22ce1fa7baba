using System.Linq;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// The map data page: the regions of the map data manifest, asked for again each time the
    /// page opens; a region opens its page.
    /// </summary>
    public class MapDataListPage : ContentPage
    {
        public MapDataListPage(RegionListViewModel viewModel, IDataManager dataManager, IInvoker invoker, IPlatform platform,
                               string manifestUrl, string customerName)
        {
            BindingContext = viewModel;
            this.BindText(App.MapDataPageKey);

            var error = new Label();
            error.SetBinding(Label.TextProperty, RegionListViewModel.ErrorMessagePropertyName);
            error.SetBinding(IsVisibleProperty, RegionListViewModel.IsErrorMessageVisiblePropertyName);
            var empty = new Label();
            empty.BindText("map/data/no_regions");
            var regions = new StackLayout();

            // Every row is rebuilt on each change of the list, whatever the change.
            void Fill()
            {
                regions.Children.Clear();
                foreach (var region in viewModel.RegionInfo)
                {
                    var row = new RegionListItemView(region, invoker, platform)
                    {
                        OnSelected = selected => App.PushPage(new RegionPage(selected, dataManager, invoker))
                    };
                    regions.Children.Add(row);
                }
                empty.IsVisible = !viewModel.RegionInfo.Any();
            }

            // These handlers keep the page alive as long as the view model.
            viewModel.RegionInfo.CollectionChanged += (sender, args) => Fill();
            // On failure the message holds a text key; on success it is cleared.
            viewModel.DataManifestDownloadCompleted += response =>
                viewModel.ErrorMessage = response.Error != null ? "map/data/manifest_failed" : string.Empty;
            // Regions already known show at once, before the new manifest arrives.
            Fill();

            Content = new ScrollView { Content = new StackLayout { Padding = new Thickness(UISizeManager.ScaledX(10)), Children = { error, empty, regions } } };
            // The manifest is asked for each time a page is built.
            viewModel.DownloadManifest(manifestUrl, customerName);
        }
    }

    /// <summary>
    /// One region: its data files, what each has on the device and its download; Download
    /// fetches the region's data groups.
    /// </summary>
    public class RegionPage : ContentPage
    {
        public RegionPage(RegionViewModel region, IDataManager dataManager, IInvoker invoker)
        {
            Title = region.Description;
            BindingContext = region;
            var files = new StackLayout();
            // A file listed in several groups shows once when its entries compare equal.
            foreach (var file in region.RegionEntry.Groups.SelectMany(g => g.DataList).Distinct())
                files.Children.Add(new DataFileDetailView(new DataFileViewModel(file, invoker)));

            var download = new Button { AutomationId = "MapRegionPage.Download" };
            download.BindText("map/data/download");
            download.Command = new Command(() =>
            {
                foreach (var group in region.RegionEntry.Groups) dataManager.Download(group);
            });

            Content = new ScrollView { Content = new StackLayout { Padding = new Thickness(UISizeManager.ScaledX(10)), Children = { files, download } } };
        }
    }
}
