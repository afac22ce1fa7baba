namespace TinyIoC
{
    /// <summary>
    /// Action to take if resolution by name fails
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Attempt to resolve by type
        /// </summary>
        AttemptUnnamedResolution = 0,

        /// <summary>
        /// Fail
        /// </summary>
        Fail = 1,
    }
}
