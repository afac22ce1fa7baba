using System;

namespace Zennetia.Navigation.Abstractions
{
    /// <summary>
    /// The clock the app reads; a test hands in one that it sets.
    /// </summary>
    public class TimeService
    {
        public virtual DateTime UtcNow => DateTime.UtcNow;
    }
}
