using System;

namespace Tortevik.Cli.Common
{
    /// <summary>
    /// Represents an exception thrown by a CLI parser.
    /// </summary>
    public class CliParserException : Exception
    {
        /// <summary>
        /// Carries the command type being parsed and an error code, so callers can tell failures
        /// apart without reading the message.
        /// </summary>
        public CliParserException(Type commandType, CliParserErrorCodeEnum errorCode, string message,
            Exception? innerException = null) :
            base(message, innerException)
        {
            CommandType = commandType;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public CliParserErrorCodeEnum ErrorCode { get; }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        public Type CommandType { get; }
    }
}
