using System;

namespace Tortevik.Cli.Common
{
    /// <summary>
    /// Represents a base class for argument value parsers.
    /// </summary>
    public abstract class ArgumentValueParser
    {
        /// <summary>
        /// Converts the string to the specified type.
        /// </summary>
        /// <param name="type">The target type.</param>
        /// <param name="str">The value to parse</param>
        public abstract object Parse(Type type, string str);
    }
}
