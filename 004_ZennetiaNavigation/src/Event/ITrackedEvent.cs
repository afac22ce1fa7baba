/*
 * Describes an event by its name and optional properties; the Option may hold none.
 */
using System.Collections.Generic;
using LanguageExt;

namespace Zennetia.Navigation.Event
{
    public interface ITrackedEvent
    {
        string GetEventName();

        Option<IDictionary<string, object>> GetProperties();
    }
}
