namespace Tortevik.Slack
{
    /// <summary>
    /// The exception that is thrown when a Slack operation fails.
    /// </summary>
    public class SlackException : Exception
    {
        public SlackException(string message, Exception? innerException = null) : base(message, innerException)
        { }
    }
}
