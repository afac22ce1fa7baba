using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.ViewModels.Migration;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// Shown while the database is brought up to date at start. When the migration fails or ends
    /// with errors it says so, and the driver moves on with OK.
    /// </summary>
    public class MigrationPage : ContentPage
    {
        /// <summary>
        /// The page's text comes only from MigrationResult: null while the migration runs, then the
        /// outcome.
        /// </summary>
        public MigrationPage(MigrationPageViewModel viewModel)
        {
            BindingContext = viewModel;
            this.BindText("migration/title");

            var working = new Label();
            working.BindText("migration/updating");
            // The working label shows only while MigrationResult is still null, that is, until the
            // migration reports back.
            working.SetBinding(IsVisibleProperty, new Binding(nameof(MigrationPageViewModel.MigrationResult),
                converter: new GenericFunctionConverter(r => r == null)));

            var failed = new Label();
            // Only FinishedWithErrors gets its own message; any other result, including one with
            // an exception, reads as failed.
            failed.SetBinding(Label.TextProperty, new Binding(nameof(MigrationPageViewModel.MigrationResult),
                converter: new GenericFunctionConverter(r => ((MigrationResult)r)?.StepResult == MigrationStepResult.FinishedWithErrors
                    ? Zennetia.Navigation.Platform.Translate("migration/finished_with_errors")
                    : Zennetia.Navigation.Platform.Translate("migration/failed"))));

            var accept = new Button();
            accept.BindText("/buttons/ok");
            accept.SetBinding(Button.CommandProperty, nameof(MigrationPageViewModel.AcceptErrorCommand));

            var error = new StackLayout { Children = { failed, accept } };
            // The error block appears for a result with an exception or any step result but
            // Successful; a clean result shows neither block.
            error.SetBinding(IsVisibleProperty, new Binding(nameof(MigrationPageViewModel.MigrationResult),
                converter: new GenericFunctionConverter(r => r is MigrationResult result &&
                    (result.Exception != null || result.StepResult != MigrationStepResult.Successful))));

            Content = new StackLayout { Padding = new Thickness(24), Children = { working, error } };
        }
    }
}
