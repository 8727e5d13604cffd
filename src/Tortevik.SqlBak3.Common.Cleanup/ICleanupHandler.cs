namespace Tortevik.SqlBak3.Common.Cleanup
{
	/// <summary>
	/// Cleanup handler interface.
	/// </summary>
	public interface ICleanupHandler
	{
		/// <summary>
		/// Performs the cleanup asynchronously.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task.</returns>
		Task CleanupAsync(ICleanupContext cleanupContext, CleanupParams cleanupParams, CancellationToken cancellationToken);
	}
}
