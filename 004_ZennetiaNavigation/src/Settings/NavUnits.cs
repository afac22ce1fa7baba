/*
 * Choices of distance unit, each with a Description key string. The file also declares a handler
 * type for preference changes, which receives the changed key.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Settings
{
    public enum NavUnits
    {
        [Description("settings/driver/automatic")]
        Automatic,
        [Description("settings/driver/kilometers")]
        Kilometers,
        [Description("settings/driver/miles")]
        Miles
    }

    public delegate void PreferencesChangedEventHandler ( string key );
}
