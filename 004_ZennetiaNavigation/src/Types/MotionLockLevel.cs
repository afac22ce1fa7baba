/*
 * Motion lock levels, none or full, each with a Description key string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Types
{
    public enum MotionLockLevel
    {
        [Description("settings/unshipped/motion_lock_level/none")]
        None,
        [Description("settings/unshipped/motion_lock_level/full")]
        Full
    }
}
