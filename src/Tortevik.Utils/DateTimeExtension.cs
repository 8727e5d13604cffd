namespace Tortevik.Utils;

/// <summary>
/// Unspecified times count as UTC, so ToUnixMilliseconds never shifts them by the local offset.
/// </summary>
public static class DateTimeExtension
{
	/// <summary>
	/// Returns the time as UTC: a local time is converted, an unspecified one is taken as UTC.
	/// </summary>
	public static DateTime ToUTC(this DateTime value) => value.Kind switch
	{
		DateTimeKind.Local => value.ToUniversalTime(),
		DateTimeKind.Unspecified => DateTime.SpecifyKind(value, DateTimeKind.Utc),
		_ => value,
	};

	/// <summary>
	/// Milliseconds since the Unix epoch.
	/// </summary>
	public static long ToUnixMilliseconds(this DateTime value) => new DateTimeOffset(value.ToUTC()).ToUnixTimeMilliseconds();
}
