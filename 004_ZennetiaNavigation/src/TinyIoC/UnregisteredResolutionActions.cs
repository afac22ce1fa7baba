namespace TinyIoC
{
    /// <summary>
    /// Resolution actions
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to resolve type, even if the type isn't registered.
        /// 
        /// Registered types/options will always take precedence.
        /// </summary>
        AttemptResolve = 0,

        /// <summary>
        /// Fail resolution if type not explicitly registered
        /// </summary>
        Fail = 1,

        /// <summary>
        /// Attempt to resolve unregistered type if requested type is generic
        /// and no registration exists for the specific generic parameters used.
        /// 
        /// Registered types/options will always take precedence.
        /// </summary>
        GenericsOnly = 2,
    }
}
