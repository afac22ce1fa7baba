/*
 * Shows the values of an enum type, or a chosen subset of them, as a scrolling list of Selectable
 * rows and reports the row the user taps. CreateSelector is the only way to build the page. It
 * turns the values into Selectable views, marks the current one and subscribes the caller's
 * handler. The private constructor stacks the rows and wires each row's click to SelectedChanged,
 * which clears the other rows and then raises OnSelectedChanged with the tapped value.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Services;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Colors;

namespace Zennetia.Navigation.Pages
{
    // Use for Selecting values from Enumerations
    internal class SelectorPage<T> : BasePage
        where T : struct, IComparable, IFormattable, IConvertible
    {
        public delegate void SelectedDelegate(T selectedValue);

        /// <summary>
        /// Raised with the tapped row's value after the other rows have been deselected;
        /// CreateSelector adds the caller's handler here.
        /// </summary>
        public event SelectedDelegate OnSelectedChanged;

        private readonly List<Selectable<T>> _options;

        BaseViewModel _viewModel;

        private SelectorPage(
            BaseViewModel viewModel,
            string title,
            List<Selectable<T>> options,
            string groupAutomationId = "")
            : base(title)
        {

            BindingContext = viewModel;
            _viewModel = viewModel;

            // Automation ids are assigned only when a group id is given; CreateSelector may pass
            // null, which is skipped here just like the default empty string.
            if (!string.IsNullOrWhiteSpace(groupAutomationId))
            {
                _navigationBar.BackButton.AutomationId = groupAutomationId + ".BackButton";
                _navigationBar.Title.AutomationId = groupAutomationId + ".Title";
            }

            // The background binding path resolves against the view model set as BindingContext
            // just above.
            SetBinding(BackgroundColorProperty, new Binding(nameof(BaseViewModel.CurrentPalette) + "." + nameof(IColorScheme.LightBackground)));

            _options = options;
            var contentContainer = new StackLayout
            {
                Padding = UISizeManager.GetContentMarginOfSettingsScreen(),
                Spacing = UISizeManager.ScaledX(10),
            };

            var scrollerView = new ScrollView
            {
                IsClippedToBounds = true,
                Content = contentContainer
            };

            foreach (var option in _options)
            {
                contentContainer.Children.Add(option);
                option.OnClick += SelectedChanged;
            }

            SetContent(scrollerView, false);
        }

        protected override NavigationBar CreateNavigationBar() => new NavigationBar(Title, BadgeButton.BackArrow, () => App.NavigateBack());

        /// <summary>
        /// Keeps the choice single: every row except the tapped one is cleared, while the tapped
        /// row's own Selected flag is not changed here.
        /// </summary>
        private void SelectedChanged(Selectable<T> sender)
        {
            foreach (var option in _options)
                if (option != sender)
                    option.Selected = false;

            OnSelectedChanged?.Invoke(sender.Value);
        }

        public static SelectorPage<T> CreateSelector(
            BaseViewModel viewModel,
            string title,
            T selectedValue,
            SelectedDelegate onClick,
            T[] ignore = null,
            T[] values = null,
            string groupAutomationId = null)
        {
            // The generic constraint cannot require an enum, so this is checked at run time before
            // Enum.GetValues is called.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type.");

            var options = new List<Selectable<T>>();
            values = (values ?? (from T i in Enum.GetValues(typeof(T)) select i).ToArray());

            // Except drops the ignored values and also removes duplicates, so a value repeated in
            // values yields only one row.
            foreach (var optionValue in values.Except(ignore ?? new T[] { }))
            {
                var itemAutomationId = "";
                if (!string.IsNullOrWhiteSpace(groupAutomationId))
                {
                    // TrimEnd strips every trailing dot, and the trimmed id stays in
                    // groupAutomationId, so the page's back button and title ids use it too. For
                    // example, "Units." with a value that prints as "Metric" gives "Units.Metric".
                    if (groupAutomationId.EndsWith('.'))
                    {
                        groupAutomationId = groupAutomationId.TrimEnd('.');
                    }
                    itemAutomationId = groupAutomationId + "." + optionValue.ToString();
                }

                var option = new Selectable<T>(viewModel, optionValue, itemAutomationId);

                // If selectedValue is ignored or is not among the values, no row starts selected.
                if (optionValue.Equals(selectedValue))
                    option.Selected = true;

                options.Add(option);
            }

            var element = new SelectorPage<T>(viewModel, title, options, groupAutomationId);

            // register selection changed event handler
            element.OnSelectedChanged += onClick;

            return element;
        }

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            // Storing the palette on the view model feeds the CurrentPalette.LightBackground
            // binding set in the constructor.
            _viewModel.CurrentPalette = palette;
        }
    }
}
