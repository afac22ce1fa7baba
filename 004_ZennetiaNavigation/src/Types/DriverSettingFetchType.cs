namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// FetchVehicleSpecOnly is value 0, so an unset fetch type means vehicle spec only, not
    /// Default.
    /// </summary>
    public enum DriverSettingFetchType
    {
        /// <summary>
        /// Fetches the vehicle spec only
        /// <para>
        /// Besides the vehicle spec, other fields will not be initialized.
        /// This is intended for use when the user has not yet authenticated.
        /// </para>
        /// </summary>
        FetchVehicleSpecOnly,

        /// <summary>
        /// Fetches the whole drivers settings
        /// </summary>
        Default,
    }
}
