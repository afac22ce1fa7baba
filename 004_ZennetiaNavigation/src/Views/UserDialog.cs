using System;
using Acr.UserDialogs;

namespace Zennetia.Navigation.Views
{
    /// <summary>A question to the driver in translation keys: the dialog shows their text.</summary>
    public class LocalizableConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "/buttons/ok";

        public string CancelText { get; set; } = "/buttons/cancel";

        public Action<bool> OnAction { get; set; }
    }

    /// <summary>
    /// A yes/no dialog through the platform's dialogs. Confirm and Cancel answer it as the driver
    /// would; the answer is given once.
    /// </summary>
    public class UserDialog : IUserDialog
    {
        readonly LocalizableConfirmConfig _config;
        IDisposable _shown;
        bool _answered;

        public UserDialog(LocalizableConfirmConfig config)
        {
            _config = config;
        }

        public UserDialog(string title, string message, string okText, string cancelText, Action<bool> onAction)
            : this(new LocalizableConfirmConfig { Title = title, Message = message, OkText = okText, CancelText = cancelText, OnAction = onAction })
        {
        }

        public void Show()
        {
            _shown = UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Title = Platform.Translate(_config.Title ?? string.Empty),
                Message = Platform.Translate(_config.Message ?? string.Empty),
                OkText = Platform.Translate(_config.OkText),
                CancelText = Platform.Translate(_config.CancelText),
                OnAction = Answer,
            });
        }

        public void Confirm() => Close(true);

        public void Cancel() => Close(false);

        void Close(bool ok)
        {
            _shown?.Dispose();
            Answer(ok);
        }

        void Answer(bool ok)
        {
            if (_answered) return;
            _answered = true;
            _config.OnAction?.Invoke(ok);
        }
    }
}
