/*
 * Settings panel with two diagnostic buttons: one logs a test exception at warning severity
 * through Logger, and the other deliberately crashes the app. The crash button first shows a
 * Yes/No UserDialog. Only a Yes answer makes OnConfirmedCrashApplication throw a
 * NullReferenceException from a delegate queued on the main thread.
 */
using System;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Utilities;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedAppCenterReportingSettings : SettingsPanel
    {
        public UnshippedAppCenterReportingSettings(Zennetia.Navigation.ViewModels.SettingsViewModel settings) : base(settings)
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
            var dumpAComponentButton = new Button()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Crash the App",
                Command = ConfirmCrashApplication,
            };

            var reportExceptionButton = new Button()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Log Exception",
                Command = new Command(() =>
                {
                    // This only logs the exception; nothing is thrown, so the app keeps running.
                    Logger.LogException(new Exception("Test Exception"), LogSeverity.Warning);
                })
            };

            var contentStack = new StackLayout()
            {
                Children =
                {
                    reportExceptionButton,
                    dumpAComponentButton,
                }
            };

            return contentStack;
        }

        /// <summary>
        /// Each read builds a fresh Command. Init reads it once, so the button holds a single
        /// instance.
        /// </summary>
        Command ConfirmCrashApplication
        {
            get
            {
                return new Command(() =>
                {
                    // The dialog reports the user's choice to the callback as a bool. The title is
                    // left empty.
                    var dialog = new UserDialog(string.Empty, "Are you sure you want to crash the application?", "Yes", "No", OnConfirmedCrashApplication);
                    dialog.Show();
                });
            }
        }

        private void OnConfirmedCrashApplication(bool isConfirmed)
        {
            if (isConfirmed)
            {
                // The throw is queued onto the main thread rather than raised inside the dialog
                // callback. It therefore surfaces from the UI loop after the callback has
                // returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    throw new NullReferenceException("Test Crash");
                });
            }
        }
    }
}
