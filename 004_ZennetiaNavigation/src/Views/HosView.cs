using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>The driver's hours of service: the duty state with its clock.</summary>
    public class HosView : ContentView
    {
        public HosView(BelbemexHosViewModel viewModel)
        {
            // Every binding below resolves against this view model, so CurrentPalette.DarkText
            // must exist on it.
            BindingContext = viewModel;
            var label = new Label();
            // The paths are the view model's own constants rather than literals.
            label.SetBinding(Label.TextProperty, BelbemexHosViewModel.PropertyNameLabel);
            label.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
            var time = new Label { FontAttributes = FontAttributes.Bold };
            time.SetBinding(Label.TextProperty, BelbemexHosViewModel.PropertyNameTime);
            time.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { label, time } };
        }
    }
}
