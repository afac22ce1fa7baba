using System;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// The outcome of a request: its typed result, or the error, or that it was cancelled.
    /// Reading Result after an error or a cancel throws, as the framework's base class does.
    /// </summary>
    public class AsyncCompletedEventArgs<TData> : System.ComponentModel.AsyncCompletedEventArgs
    {
        readonly TData _result;

        public AsyncCompletedEventArgs(TData result, Exception error, bool cancelled, object userState = null)
            : base(error, cancelled, userState)
        {
            _result = result;
        }

        public TData Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return _result;
            }
        }
    }
}
