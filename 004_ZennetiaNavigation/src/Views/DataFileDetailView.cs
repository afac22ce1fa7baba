/*
 * Builds the detail panel for one data file from a DataFileViewModel: a description line with an
 * installed tick, two info notes, and a download status panel, stacked top to bottom. The
 * constructor stores the view model and makes it the binding context, then BuildUI asks each
 * Create method for one row. Most labels bind their text, colour and visibility to view-model
 * properties, so they update as the view model raises change notifications. The download panel has
 * its own visibility flag, which also hides the progress row and the error line inside it.
 */
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Controls;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class DataFileDetailView : BaseContentView
    {
        private DataFileViewModel _viewModel;

        public DataFileDetailView(DataFileViewModel viewModel)
        {
            // The view model is stored before BuildUI runs because every Create method reads
            // _viewModel to set each label's BindingContext.
            BindingContext = _viewModel = viewModel;
            BuildUI();
        }

        private void BuildUI()
        {
            var content = new StackLayout
            {
                Spacing = 0,
            };

            // Children are added in display order, top to bottom, with zero spacing between them.
            content.Children.Add(CreateDescription());
            content.Children.Add(CreateDataInfoOfDataOnDevice());
            content.Children.Add(CreateDataInfoOfDataUpdates());
            content.Children.Add(CreateDownloadStatusPanel());
            // A transparent box adds a scaled 10-unit gap below the download panel.
            content.Children.Add(new BoxView()
            {
                HeightRequest = UISizeManager.ScaledY(10),
                Color = Color.Transparent,
            });

            Content = content;
        }

        private View CreateDescription()
        {
            // Text is copied once from Description and not bound, so later changes to Description
            // do not reach this label; only its colour is bound.
            var label = new Label
            {
                BindingContext = _viewModel,
                Text = _viewModel.Description,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            // The path is resolved against the view model, so the colour follows whatever DarkText
            // its CurrentPalette exposes.
            label.SetBinding(Label.TextColorProperty, $"{nameof(CurrentPalette)}.{nameof(ColorPalette.DarkText)}");

            // The tick uses the label's font size for both size arguments so it lines up with the
            // text; its colour is read once from the current palette instead of being bound.
            var tick = new BadgeButton(BadgeButton.Tick, defaultSize: label.FontSize, fontSize: label.FontSize)
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                TextColor = ColorPalette.CurrentPalette.Blue
            };
            // The tick is visible only while IsInstalledMarkerVisible is true, so the description
            // row shows no marker otherwise.
            tick.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(DataFileViewModel.IsInstalledMarkerVisible)}");

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    label,
                    tick 
                }
            };
        }

        private View CreateDataInfoOfDataOnDevice()
        {
            var footNote = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
            };
            footNote.SetBinding(Label.TextColorProperty, $"{nameof(CurrentPalette)}.{nameof(ColorPalette.DarkText)}");
            // Both the text and the visibility of this note follow separate view-model properties,
            // so the note can hide while its text still holds a value.
            footNote.SetBinding(Label.TextProperty, $"{nameof(DataFileViewModel.DataInfoOfDataOnDevice)}");
            footNote.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(DataFileViewModel.DataInfoOfDataOnDeviceIsVisible)}");

            return footNote;
        }

        private View CreateDataInfoOfDataUpdates()
        {
            var footNote = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
            };
            footNote.SetBinding(Label.TextColorProperty, $"{nameof(CurrentPalette)}.{nameof(ColorPalette.DarkText)}");
            // Same layout as the on-device note, but bound to the update information and its own
            // visibility flag.
            footNote.SetBinding(Label.TextProperty, nameof(DataFileViewModel.DataInfoOfUpdates));
            footNote.SetBinding(VisualElement.IsVisibleProperty, nameof(DataFileViewModel.IsDataInfoOfUpdatesVisible));

            return footNote;
        }

        private View CreateDownloadStatus()
        {
            // All three status labels share this orange, which is read once, so they keep the
            // palette in effect when the view was built.
            var color = ColorPalette.CurrentPalette.Orange;
            
            var status = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
                TextColor = color,
                HorizontalOptions = LayoutOptions.Start,
            };
            status.SetBinding(Label.TextProperty, nameof(DataFileViewModel.DownloadStatus));
            // Status and remaining time use the same visibility flag, so they always appear or
            // vanish together.
            status.SetBinding(VisualElement.IsVisibleProperty, nameof(DataFileViewModel.IsDownloadStatusVisible));

            var remainingTime = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
                TextColor = color,
            };
            remainingTime.SetBinding(Label.TextProperty, DataFileViewModel.RemainingTimePropertyName);
            remainingTime.SetBinding(VisualElement.IsVisibleProperty, nameof(DataFileViewModel.IsDownloadStatusVisible));

            var lastError = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
                TextColor = color,
            };
            lastError.SetBinding(Label.TextProperty, nameof(DataFileViewModel.LastError));
            lastError.SetBinding(VisualElement.IsVisibleProperty, nameof(DataFileViewModel.LastErrorVisible));

            // Status and remaining time sit side by side with a 3-unit gap; the vertical stack
            // below puts the error line underneath that row.
            var leftStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children =
                {
                    status,
                    remainingTime
                }
            };
            var rightStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    leftStack,
                    lastError
                }
            };
            return rightStack;
        }

        private View CreateDataSizeDownloaded()
        {
            var left = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            left.SetBinding(Label.TextColorProperty, $"{nameof(CurrentPalette)}.{nameof(ColorPalette.DarkText)}");
            left.SetBinding(Label.TextProperty, DataFileViewModel.AmountDownloadedPropertyName);

            var right = new Label
            {
                BindingContext = _viewModel,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading),
                HorizontalOptions = LayoutOptions.End,
            };
            right.SetBinding(Label.TextColorProperty, $"{nameof(CurrentPalette)}.{nameof(ColorPalette.DarkText)}");
            // The percentage is bound by a string path, and the "{0:0}%" format rounds to a whole
            // number, so 42.6 shows as "43%".
            right.SetBinding(Label.TextProperty, new Binding("ProgressPercentage", BindingMode.OneWay, stringFormat: "{0:0}%"));

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { left, right }
            };
            return stack;
        }

        private View CreateDownloadStatusPanel()
        {
            var downloadStatus = CreateDownloadStatus();
            var dataSizeDownloaded = CreateDataSizeDownloaded();
            var stack = new StackLayout
            {
                Spacing = 0,
                Children = {downloadStatus, dataSizeDownloaded }
            };
            // Hiding this stack hides both the status lines and the progress row, whatever their
            // own flags say.
            stack.SetBinding(VisualElement.IsVisibleProperty, "IsDownloadStatusVisible");
            return stack;
        }
    }
}
