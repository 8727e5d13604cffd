namespace Tortevik.Cli.Common
{
    /// <summary>
    /// CLI parser error code.
    /// </summary>
    public enum CliParserErrorCodeEnum : short
    {
        /// <summary>
        /// No error.
        /// </summary>
        NoError = 0,
        /// <summary>
        /// Has repeated arguments.
        /// </summary>
        HasRepeadedArguments,
        /// <summary>
        /// Has unsupported argument.
        /// </summary>
        HasUnsupportedArgument,
        /// <summary>
        /// Missed required argument.
        /// </summary>
        MissedRequiredArgument,
        /// <summary>
        /// Cannot create an instance.
        /// </summary>
        CannotCreateInstance,
        /// <summary>
        /// Can not set a property value.
        /// </summary>
        CannotSetPropertyValue,
        /// <summary>
        /// Invalid argument value.
        /// </summary>
        InvalidValue,
        /// <summary>
        /// Incompatible arguments.
        /// </summary>
        IncompatibleArguments,
    }
}
