namespace Tortevik.Utils;

/// <summary>
/// A trigger that generates scheduled times.
/// </summary>
public interface IScheduleTrigger {
    /// <summary>
    /// Returns the next time in the schedule after the specified time.
    /// </summary>
    /// <param name="afterTime">The time after which to return the next scheduled time.</param>
    /// <param name="timeZone">The time zone in which the schedule is evaluated.</param>
    /// <returns>The next scheduled time in UTC, or <see langword="null"/> if there are no more scheduled times.</returns>
    DateTime? GetNext(DateTime afterTime, TimeZoneInfo timeZone);

    /// <summary>
    /// Asynchronously returns the next time in the schedule after the specified time.
    /// </summary>
    /// <param name="afterTime">The time after which to return the next scheduled time.</param>
    /// <param name="timeZone">The time zone in which the schedule is evaluated.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>The next scheduled time in UTC, or <see langword="null"/> if there are no more scheduled times.</returns>
    Task<DateTime?> GetNextAsync(DateTime afterTime, TimeZoneInfo timeZone, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the previous time in the schedule before the specified time. 
    /// </summary>
    /// <param name="beforeTime">The time before which to return the previous scheduled time.</param>
    /// <param name="timeZone">The time zone in which the schedule is evaluated.</param>
    /// <returns>The previous scheduled time in UTC, or <see langword="null"/> if there are no previous scheduled times.</returns>
    DateTime? GetPrevious(DateTime beforeTime, TimeZoneInfo timeZone);

    /// <summary>
    /// Asynchronously returns the previous time in the schedule before the specified time.
    /// </summary>
    /// <param name="beforeTime">The time before which to return the previous scheduled time.</param>
    /// <param name="timeZone">The time zone in which the schedule is evaluated.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>The previous scheduled time in UTC, or <see langword="null"/> if there are no previous scheduled times.</returns>
    Task<DateTime?> GetPreviousAsync(DateTime beforeTime, TimeZoneInfo timeZone, CancellationToken cancellationToken = default);
}
