using System;

namespace TouchTracking
{
    /// <summary>A touch: what happened to it.</summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(TouchActionType type)
        {
            Type = type;
        }

        public TouchActionType Type { get; }
    }
}
