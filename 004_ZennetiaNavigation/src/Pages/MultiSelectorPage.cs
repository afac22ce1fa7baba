using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ServiceDependencies;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;
using Zennetia.Navigation.Views;
using Zennetia.Navigation.Settings.Experiments;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// A page that allows selecting multiple options from a list of <see cref="MultiSelectable{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of the values to be selected.</typeparam>
    internal class MultiSelectorPage<T> : BasePage where T : struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>
        /// A delegate representing the signature of an event handler for a <see cref="SelectedDelegate"/>.
        /// </summary>
        /// <param name="value">The value that changed.</param>
        /// <param name="isSelected">Whether the value is now selected.</param>
        public delegate void SelectedDelegate(T value, bool isSelected);

        /// <summary>
        /// A list options.
        /// </summary>
        private List<MultiSelectable<T>> _options;

        /// <summary>
        /// A collection of the currently selected options.
        /// </summary>
        private HashSet<T> _selectedValues;

        /// <summary>
        /// Static and shared by every page of the same T; each call to CreateSelector overwrites
        /// it, and the automation id setup reads it.
        /// </summary>
        public static List<MultiSelectable<T>> _multiSelectableOptions;

        /// <summary>
        /// An event called when the selected values change.
        /// </summary>
        public event SelectedDelegate OnSelectedChanged;

        /// <summary>
        /// Creates a simple settings page castable of adding multiple objects to a set, and saving that set.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="title"></param>
        /// <param name="options">The underlying enum of selectable values.</param>
        /// <param name="selectedValues">A collection of values that are selected at the time of page creation.</param>
        private MultiSelectorPage(BaseViewModel viewModel, string title, List<MultiSelectable<T>> options, HashSet<T> selectedValues) : base(title, false)
        {
            BindingContext = viewModel;
            this.SetBinding(BackgroundColorProperty, $"{nameof(BaseViewModel.CurrentPalette)}.{nameof(IColorScheme.LightBackground)}");

            _options = options;
            _selectedValues = selectedValues;

            var stackLayout = new StackLayout
            {
                Padding = UISizeManager.GetContentMarginOfSettingsScreen(),
                Spacing = 10
            };
            var scrollView = new ScrollView
            {
                IsClippedToBounds = true,
                Content = stackLayout
            };

            // Add the options to the layout
            foreach (var option in _options)
            {
                stackLayout.Children.Add(option);
                option.OnToggle += SelectedChanged;
            }

            SetContent(scrollView, false);
        }

        protected override NavigationBar CreateNavigationBar()
        {
            return new NavigationBar(Title, BadgeButton.BackArrow, String.Empty, () => App.NavigateBack());
        }

        /// <summary>
        /// Handles a <see cref="MultiSelectable{T}"/> being selected or deselected.
        /// </summary>
        /// <param name="sender">The selectable that changed.</param>
        /// <param name="isSelected">Whether the selectable is selected now.</param>
        private void SelectedChanged(MultiSelectable<T> sender, bool isSelected)
        {
            var handler = OnSelectedChanged;
            if (handler != null)
            {
                handler(sender.Value, isSelected);
            }

            foreach (var selectable in _options)
            {
                selectable.Selected = _selectedValues?.Contains(selectable.Value) ?? selectable.Selected;
            }
        }

        /// <summary>
        /// Gets an edit page for the values in the given enum.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="title">The title of the new page.</param>
        /// <param name="selectedValues">A collection of values that are to be initially selected.</param>
        /// <param name="onToggle">An event called when a value becomes selected or deselected.</param>
        /// <param name="automationIDPrefix">Prefix for the automation ids to be set to the buttons and toggle button.</param>
        /// <param name="ignore">An array of values to be ignored.</param>
        /// <returns></returns>
        public static MultiSelectorPage<T> CreateSelector(BaseViewModel viewModel, string title, HashSet<T> selectedValues, SelectedDelegate onToggle,
            string automationIDPrefix = "", T[] ignore = null)
        {
            // Enum.GetValues needs an enum type; the generic constraints alone allow other
            // structs.
            if (!typeof (T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type.");
            }

            var selectableOptions = new List<MultiSelectable<T>>();

            // Get all of the values in the given enum.
            var underlyingValues = ((T[]) Enum.GetValues(typeof (T))).Cast<T>().Except(ignore ?? new T[0]);
            foreach (T value in underlyingValues)
            {
                // A null selected set starts every option unselected.
                var selectable = new MultiSelectable<T>(viewModel, value) { Selected = selectedValues?.Contains(value) == true };

                selectableOptions.Add(selectable);
            }

            _multiSelectableOptions = selectableOptions;

            var page = new MultiSelectorPage<T>(viewModel, title, selectableOptions, selectedValues);

            page.OnSelectedChanged += onToggle;

            // Automation ids are set only when a prefix is given; for prefix "Units." and value
            // Miles the toggle id is "Units.Miles" and the back button id is "Units.ButtonBack".
            if (!String.IsNullOrEmpty(automationIDPrefix))
            {
                var backButtonAutomationID = $"{automationIDPrefix}ButtonBack";
                page.BackButton.AutomationId = $"{backButtonAutomationID}";

                SetAutomationIDsForSelectables(automationIDPrefix);
            }

            return page;
        }

        private static void SetAutomationIDsForSelectables(string automationIDPrefix)
        {
            foreach (var selectableItem in _multiSelectableOptions)
            {
                var toggleAutomationID = $"{automationIDPrefix}{selectableItem.Value.ToString()}";
                selectableItem.SetToggleSwitchAutomationID(toggleAutomationID);
            }
        }
    }
}
