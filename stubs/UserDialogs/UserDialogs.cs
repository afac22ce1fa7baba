// Stand-in for Acr.UserDialogs, which no registry serves: the dialog configs and the
// UserDialogs.Instance entry point that the app calls. A dialog is handed to whoever shows
// dialogs on this platform (the console host prints it); until one is shown the instance
// keeps the open dialog, and the host answers it with Answer(true/false).
using System;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(AlertConfig config);

        IDisposable Confirm(ConfirmConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>Raised when a dialog opens: its title, message and the buttons it offers.</summary>
        public static event Action<string, string, string[]> Shown;

        Action<bool> _pending;

        public IDisposable Alert(AlertConfig config)
        {
            _pending = _ => config.OnAction?.Invoke();
            Shown?.Invoke(config.Title, config.Message, new[] { config.OkText });
            return new Closer(this);
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            _pending = ok => config.OnAction?.Invoke(ok);
            Shown?.Invoke(config.Title, config.Message, new[] { config.OkText, config.CancelText });
            return new Closer(this);
        }

        /// <summary>Answers the open dialog (true: ok) and closes it; false when none is open.</summary>
        public bool Answer(bool ok)
        {
            var pending = _pending;
            _pending = null;
            pending?.Invoke(ok);
            return pending != null;
        }

        class Closer : IDisposable
        {
            readonly UserDialogs _owner;
            public Closer(UserDialogs owner) { _owner = owner; }
            public void Dispose() { _owner._pending = null; }
        }
    }
}
