/*
 * Builds a settings row with a title button stacked over a dimmer value label, both bound to a
 * SettingsViewModel. A tap on the row or on the title runs the caller's onClick action, but only
 * while Active is true. Active also switches both texts between the palette's DarkText and
 * DisabledText colours. The two constructors build the same layout; the one without a value key
 * leaves the value text for a later BindValue call. Every instance starts out Active.
 */
using System;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    internal class SettingSelector : ContentView
    {
        /// <summary>
        /// The default is false, but both constructors set it to true.
        /// </summary>
        public static readonly BindableProperty ActiveProperty = BindableProperty.Create(nameof(Active), typeof(bool),
            typeof(SettingSelector), false, BindingMode.TwoWay);

        public Button TitleLabel { get; private set; }
        public Label ValueLabel;
        /// <summary>
        /// The setter calls UpdateColor after storing, so toggling Active through this property
        /// recolours both texts at once.
        /// </summary>
        public bool Active
        {
            get => (bool) GetValue(ActiveProperty);
            set
            {
                SetValue(ActiveProperty, value);
                UpdateColor();
            }
        }

        public SettingSelector(string titleKey, string valueKey, SettingsViewModel settings, Action onClick,
            string automationId = "")
        {
            // The Active check is inside the command, so an inactive row ignores taps instead of
            // calling onClick.
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (Active)
                    {
                        onClick();
                    }
                })
            });

            // The title is a Button with its own command, so a tap on it runs onClick under the
            // same Active guard. Its negative bottom margin of 7 and zero padding pull the value
            // label up close under it.
            TitleLabel = new Button
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, -7),
                Padding = new Thickness(0, 0, 0, 0),
                Command = new Command(() =>
                {
                    if (Active)
                    {
                        onClick();
                    }
                })
            };
            
            // attach our title keys
            UIHelper.BindText(TitleLabel, titleKey);
            
            // bind to our current settings context
            TitleLabel.BindingContext = settings;

            // The 0.54 opacity draws the value text dimmer than the title. The value key bound
            // just after this is skipped when it is null or empty.
            ValueLabel = new Label
            {
                Opacity = .54,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            };
            
            // bind to our current setting context
            ValueLabel.BindingContext = settings;
            
            // Whitespace-only ids are still applied here, since only null or empty is skipped.
            if (!string.IsNullOrEmpty(automationId))
            {
                ValueLabel.AutomationId = automationId;
            }
            
            //attach our setting value keys
            BindValue(valueKey);

            Content = new StackLayout
            {
                Children =
                {
                    TitleLabel,
                    ValueLabel
                },
                Spacing = 0
            };

            // Going through the property setter runs UpdateColor, which creates the first colour
            // bindings; without it neither text gets a palette colour.
            Active = true;
        }

        /// <summary>
        /// Same layout as the other constructor, but no value text is bound, so ValueLabel stays
        /// empty until BindValue is called.
        /// </summary>
        public SettingSelector(string titleKey, SettingsViewModel settings, Action onClick,
            string automationId = "")
        {
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (Active)
                    {
                        onClick();
                    }
                })
            });

            TitleLabel = new Button
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, -7),
                Padding = new Thickness(0, 0, 0, 0),
                Command = new Command(() =>
                {
                    if (Active)
                    {
                        onClick();
                    }
                })
            };

            // attach our title keys
            UIHelper.BindText(TitleLabel, titleKey);

            // bind to our current settings context
            TitleLabel.BindingContext = settings;

            ValueLabel = new Label
            {
                Opacity = .54,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            };

            // bind to our current setting context
            ValueLabel.BindingContext = settings;

            if (!string.IsNullOrEmpty(automationId))
            {
                ValueLabel.AutomationId = automationId;
            }

            Content = new StackLayout
            {
                Children =
                {
                    TitleLabel,
                    ValueLabel
                },
                Spacing = 0
            };

            Active = true;
        }

        /// <summary>
        /// A null or empty key is ignored, which leaves any earlier text binding on ValueLabel in
        /// place.
        /// </summary>
        public void BindValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                UIHelper.BindText(ValueLabel, value);
            }
        }

        /// <summary>
        /// The binding paths resolve against each control's BindingContext, the SettingsViewModel,
        /// through its CurrentPalette. Each call replaces the previous TextColor binding on both
        /// controls rather than adding another.
        /// </summary>
        public void UpdateColor()
        {
            if (Active)
            {
                TitleLabel.SetBinding(Button.TextColorProperty, new Binding("CurrentPalette.DarkText"));
                ValueLabel.SetBinding(Label.TextColorProperty, new Binding("CurrentPalette.DarkText"));
            }
            else
            {
                TitleLabel.SetBinding(Button.TextColorProperty, new Binding("CurrentPalette.DisabledText"));
                ValueLabel.SetBinding(Label.TextColorProperty, new Binding("CurrentPalette.DisabledText"));
            }
        }
    }
}
