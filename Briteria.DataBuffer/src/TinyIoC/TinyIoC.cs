namespace TinyIoC
{
    /// <summary>
    /// Action to take when a named resolution fails
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Zero is the default value, so an unset action falls back to unnamed resolution.
        /// </summary>
        AttemptUnnamedResolution = 0,
        Fail = 1
    }

    /// <summary>
    /// Action to take when an unregistered type is resolved
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        AttemptResolve = 0,
        Fail = 1,
        GenericsOnly = 2
    }
}
