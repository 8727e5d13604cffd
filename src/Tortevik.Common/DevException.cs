namespace Tortevik.Common;

/// <summary>
/// An error that marks a developer mistake or a state the code should never reach.
/// </summary>
public class DevException : Exception
{
	public DevException(string message) : base(message)
	{
	}

	public DevException(string message, Exception? innerException) : base(message, innerException)
	{
	}
}
