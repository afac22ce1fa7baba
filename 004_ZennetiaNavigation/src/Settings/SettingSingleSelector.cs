/*
 * Shows one setting as a tappable title with its current value beneath it. The value is a
 * SettingsViewModel property found by name through reflection and cast to T. Tapping the view or
 * the title while Active re-reads the property and pushes a SelectorPage. The chosen value is
 * written back through the same PropertyInfo, and ValueChanged and the label update follow only
 * when it differs. A PropertyChanged handler keeps the label current when the property or the
 * locale changes elsewhere.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    internal class SettingSingleSelector<T> : ContentView where T : struct, IComparable, IConvertible, IFormattable
    {
        public static readonly BindableProperty ActiveProperty = BindableProperty.Create("Active",
            typeof(bool), typeof(SettingSingleSelector<T>), default(bool), BindingMode.TwoWay);

        public Button TitleLabel { get; private set; }
        /// <summary>
        /// Defaults to an empty delegate so it can be invoked without a null check; it receives
        /// (old, new) only for real changes.
        /// </summary>
        public Action<T, T> ValueChanged = (T oldValue, T newValue) => { };
        public Label ValueLabel;

        private PropertyInfo _propertyInfo;

        /// <summary>
        /// The setter stores the bindable value and recolours both labels; while false, taps on the
        /// view or the title do nothing.
        /// </summary>
        public bool Active {
            get { return (bool)GetValue(ActiveProperty); }
            set {
                SetValue(ActiveProperty, value);
                UpdateColor();
            }
        }

        private string _groupAutomationId;

        public SettingSingleSelector(string titleKey, SettingsViewModel settings, string propertyName,
            T[] options = null, string automationId = "")
        {
            _groupAutomationId = automationId;
            // propertyName must name a public property of settings whose value casts to T;
            // otherwise GetProperty returns null and the GetValue call below throws.
            _propertyInfo = settings.GetType().GetProperty(propertyName);

            var value = (T)_propertyInfo.GetValue(settings);

            // Reads the property again at tap time instead of reusing value, so the selector opens
            // on the latest setting.
            Action action = () => {
                var curreentValue = (T)_propertyInfo.GetValue(settings);
                ShowOptions(titleKey, curreentValue, settings, options);
            };

            GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => {
                    if (Active) {
                        action();
                    }
                })
            });

            TitleLabel = new Button {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow, true),
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0d, 0d, 0d, -7d),
                Padding = new Thickness(0d, 0d, 0d, 0d),
                Command = new Command(() => {
                    if (Active) {
                        action();
                    }
                })
            };
            UIHelper.BindText(TitleLabel, titleKey);
            TitleLabel.BindingContext = settings;

            ValueLabel = new Label {
                Opacity = 0.54,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow, true)
            };
            ValueLabel.Text = GetFriendlyTextLocalized(value);
            if (!string.IsNullOrEmpty(automationId)) {
                ValueLabel.AutomationId = automationId;
            }

            // Reacts to "Locale" so the text is translated again, and to propertyName so writes
            // made elsewhere show up.
            settings.PropertyChanged += (object s, PropertyChangedEventArgs e) => {
                if (e.PropertyName == "Locale" || e.PropertyName == propertyName) {
                    var curreentValue = (T)_propertyInfo.GetValue(settings);
                    ValueLabel.Text = GetFriendlyTextLocalized(curreentValue);
                }
            };

            Content = new StackLayout {
                Children = { TitleLabel, ValueLabel },
                Spacing = 0d
            };

            // Set last because UpdateColor, called from the setter, needs TitleLabel and
            // ValueLabel to exist.
            Active = true;
        }

        private string GetFriendlyTextLocalized<TEnum>(TEnum value) =>
            Zennetia.Navigation.Platform.Translate(EnumHelper.GetDescription(value, true));

        private void ShowOptions(string titleKey, T curreentValue, SettingsViewModel settings, T[] options = null)
        {
            App.PushPage(SelectorPage<T>.CreateSelector(settings, titleKey, curreentValue, (newValue) => {
                _propertyInfo.SetValue(settings, newValue);
                // The property is written even when unchanged; picking the same value leaves
                // ValueChanged silent, while moving from A to B calls ValueChanged(A, B) and
                // relabels.
                if (!curreentValue.Equals(newValue)) {
                    ValueChanged(curreentValue, newValue);
                    ValueLabel.Text = GetFriendlyTextLocalized(newValue);
                }
            }, values: options, groupAutomationId: _groupAutomationId));
        }

        /// <summary>
        /// Binds colours to palette paths, not fixed colours, so a palette change on the binding
        /// context recolours both labels.
        /// </summary>
        public void UpdateColor()
        {
            if (Active) {
                TitleLabel.SetBinding(Button.TextColorProperty, "CurrentPalette.DarkText");
                ValueLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
            }
            else {
                TitleLabel.SetBinding(Button.TextColorProperty, "CurrentPalette.DisabledText");
                ValueLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.DisabledText");
            }
        }
    }
}
