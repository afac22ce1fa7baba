namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Indicate whether navigation should be enabled or not. Values are meant to be used as flags.
    /// </summary>
    public enum NavType
    {
        /// <summary>
        /// Off is 0. AllEditions is 3, which equals GlobalEdition | NorthAmericaEdition (1 | 2).
        /// </summary>
        Off,
        GlobalEdition,
        NorthAmericaEdition,
        AllEditions,
    }
}
