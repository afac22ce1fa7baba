/*
 * Returns settings as string pairs, with an option for case-insensitive keys.
 */
using System.Collections.Generic;

namespace Zennetia.Navigation.Settings
{
    public interface ISettingSerializer
    {
        Dictionary<string, string> GetSettings(bool caseInsensitive = false);
    }
}
