namespace Tortevik.SqlBak3.App.Common.Exceptions;

/// <summary>
/// An error whose message is meant for the user.
/// </summary>
public class SqlBakAppException : Exception
{
	/// <summary>
	/// The text goes to Exception.Message unchanged, so write it for the user.
	/// </summary>
	public SqlBakAppException(string message) : base(message)
	{
	}
}
