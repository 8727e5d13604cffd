namespace Tortevik.Utils;

/// <summary>
/// A named lock shared by all processes of the machine: an exclusive lock on a file under the temp folder.
/// </summary>
public static class GlobalLockAsync
{
	/// <summary>
	/// Takes the lock <paramref name="name"/>, waiting at most <paramref name="timeoutMs"/> milliseconds (-1: without end);
	/// throws <see cref="TimeoutException"/> when the time runs out. Disposing the result frees the lock.
	/// </summary>
	public static async Task<IDisposable> TryGlobalLockAsync(string name, int timeoutMs, CancellationToken cancellationToken = default)
	{
		// Names differing only in invalid file-name characters share one lock file.
		var fileName = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
		var path = Path.Combine(Path.GetTempPath(), fileName + ".lock");
		var deadline = timeoutMs < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeoutMs);

		while (true)
		{
			try
			{
				// FileShare.None makes every other open fail with IOException, which is retried;
				// the file is left on disk after release.
				return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException) when (DateTime.UtcNow < deadline)
			{
				// Polls every 50 ms, so the wait can overrun the timeout by up to one interval.
				await Task.Delay(50, cancellationToken).ConfigureAwait(false);
			}
			catch (IOException e)
			{
				throw new TimeoutException($"The lock \"{name}\" was not taken in {timeoutMs} ms.", e);
			}
		}
	}
}
