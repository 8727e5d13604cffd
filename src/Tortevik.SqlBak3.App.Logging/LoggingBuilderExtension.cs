using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Common;

namespace Tortevik.SqlBak3.App.Logging;

public static class LoggingBuilderExtension
{
	/// <summary>
	/// Writes the program's log into daily files of the log folder, at the level the settings give.
	/// Without the right to write there, the program runs without a log file.
	/// </summary>
	public static ILoggingBuilder AddAppFileLogging(this ILoggingBuilder builder, ILoggingSettings settings, string logFolder, string fileNamePrefix)
	{
		builder.SetMinimumLevel(settings.Level);
		try
		{
			Directory.CreateDirectory(logFolder);
			using (File.Open(Path.Combine(logFolder, ".write-test"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
			{
			}
			File.Delete(Path.Combine(logFolder, ".write-test"));
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException)
		{
			return builder;
		}
		return builder.AddFile(Path.Combine(logFolder, fileNamePrefix + "-{Date}.log"), settings.Level);
	}
}
