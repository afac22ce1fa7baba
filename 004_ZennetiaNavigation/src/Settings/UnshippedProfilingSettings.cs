/*
 * Settings panel with two buttons that start performance profiling and memory profiling. Neither
 * button has a click handler here. Each gets its Command by binding to a same-named command
 * property on the view model, so the work happens wherever SettingsViewModel implements
 * RunPerformanceProfiling and RunMemoryProfiling.
 */
using System;
using Acr.UserDialogs;
using Zennetia.Navigation.Analytics;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Utilities;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedProfilingSettings : SettingsPanel
    {
        public UnshippedProfilingSettings(SettingsViewModel settings) : base(settings)
        {
            var contentStack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };

            Content = contentStack;
        }

        private StackLayout Init()
        {
            var contentStack = new StackLayout()
            {
                Children =
                {
                    CreateRunPerfProfilingButton(),
                    CreateRunMemProfilingButton(),
                }
            };

            return contentStack;
        }

        private View CreateRunPerfProfilingButton()
        {
            var button = new Button()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Run Performance Profiling",
            };
            // Taking nameof through the type gives the plain string "RunPerformanceProfiling".
            // Renaming the view model property updates this path at compile time, but the binding
            // itself is resolved at runtime against the inherited BindingContext.
            button.SetBinding(Button.CommandProperty, nameof(SettingsViewModel.RunPerformanceProfiling));
            return button;
        }

        private View CreateRunMemProfilingButton()
        {
            var button = new Button()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Run Memory Profiling",
            };
            // Same pattern as the performance button, bound to RunMemoryProfiling.
            button.SetBinding(Button.CommandProperty, nameof(SettingsViewModel.RunMemoryProfiling));
            return button;
        }
    }
}
