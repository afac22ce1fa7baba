using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// Runs its bound command when an event it is attached to is raised, with the event's arguments
    /// as the parameter. The command binds against the owner's binding context.
    /// </summary>
    public class EventToCommandBehavior : BindableObject
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public EventToCommandBehavior(BindableObject owner)
        {
            BindingContext = owner.BindingContext;
            owner.BindingContextChanged += (sender, e) => BindingContext = owner.BindingContext;
        }

        public void Attach(Action<EventHandler> subscribe) => subscribe((sender, e) => Run(e));

        public void Attach<T>(Action<EventHandler<T>> subscribe) => subscribe((sender, e) => Run(e));

        void Run(object parameter)
        {
            var command = Command;
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}
