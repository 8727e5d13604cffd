/*
 * Counts an exception as cancellation only when the token is cancelled and it is an
 * OperationCanceledException, optionally carrying that token.
 */
namespace Tortevik.Utils
{
	public static class ExceptionExtension
	{
		public static bool IsCancellationException(this Exception exception, CancellationToken cancellationToken, bool ensureCancellationTokenIsSame = false)
			=> cancellationToken.IsCancellationRequested && exception is OperationCanceledException oce && (!ensureCancellationTokenIsSame || oce.CancellationToken == cancellationToken);
	}
}
