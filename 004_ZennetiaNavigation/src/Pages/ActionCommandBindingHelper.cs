using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>Actions that run a command of a page's binding context, found by name when they run.</summary>
    public static class ActionCommandBindingHelper
    {
        public static Action GenerateAction(BindableObject owner, string commandName) => () =>
        {
            var context = owner.BindingContext;
            var command = context?.GetType().GetProperty(commandName)?.GetValue(context) as ICommand;
            if (command != null && command.CanExecute(null)) command.Execute(null);
        };
    }
}
