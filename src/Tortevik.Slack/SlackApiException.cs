using System.Net;

namespace Tortevik.Slack
{
    /// <summary>
    /// The exception that is thrown when a Slack API operation fails.
    /// </summary>
    public class SlackApiException : SlackException
    {
        /// <summary>
        /// Static because it runs before the base constructor. The status code formats as its enum
        /// name, e.g. HttpStatusCode.NotFound gives "NotFound", followed by errorMessage.
        /// </summary>
        private static string GetMessage(HttpStatusCode statusCode, string errorMessage)
        {
            return string.Format(SlackStrings.ERROR_SlackApiError2, statusCode, errorMessage);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SlackApiException"/> class.
        /// </summary>
        /// <param name="statusCode">The status code of the underlying HTTP response.</param>
        /// <param name="errorMessage">The error message for this exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public SlackApiException(HttpStatusCode statusCode, string errorMessage, Exception? innerException = null)
            : base(GetMessage(statusCode, errorMessage), innerException)
        { }
    }
}
