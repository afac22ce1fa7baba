using System;

namespace Zennetia.Navigation.Util
{
    /// <summary>How far a long task has come, in percent, with the caller's state.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double progressPercentage, object userState)
        {
            ProgressPercentage = progressPercentage;
            UserState = userState;
        }

        public double ProgressPercentage { get; set; }

        public object UserState { get; }
    }

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
