using System;

namespace Zennetia.Navigation.Event
{
    /// <summary>
    /// Marks a method of a listener registered on the event bus as the receiver of the events
    /// whose type is its single parameter's type (or derives from it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HandleAttribute : Attribute
    {
        /// <summary>Logs each event delivered to this method.</summary>
        public bool LogEvents { get; set; }
    }
}
