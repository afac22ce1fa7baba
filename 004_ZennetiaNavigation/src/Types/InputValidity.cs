namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// To Describe the validity of an <see cref="Tde.ui.input.UserInputFactoryConfiguration.UserInput"/> AttributeValue.
    /// </summary>
    public enum InputValidity
    {
        /// <summary>
        /// Valid is value 0, so an unset value reads as Valid.
        /// </summary>
        Valid,
        MissingValue,
        InvalidValue
    }
}
