using System.Diagnostics.CodeAnalysis;

namespace Tortevik.Utils;

/// <summary>
/// ScheduleProvider extension class, to help calculate date and time based on the CRON expression.
/// </summary>
public static class ScheduleTriggerExtension
{
    /// <summary>
    /// A local time repeated when clocks go back maps to two UTC instants; the earliest after the
    /// reference is taken. E.g. 02:30 at offsets +2 and +1 gives 00:30 and 01:30 UTC; with
    /// reference 00:45 the result is 01:30.
    /// </summary>
    private static DateTime ConvertTimeToNearestNextUtc(DateTime dateTime, TimeZoneInfo timeZone, DateTime referenceTimeUtc)
        => timeZone.IsAmbiguousTime(dateTime)
        ? timeZone
            .GetAmbiguousTimeOffsets(dateTime)
            .Select(p => new DateTime(dateTime.Subtract(p).Ticks, DateTimeKind.Utc))
            .Where(p => p > referenceTimeUtc)
            .Min()
        : TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone);

    /// <summary>
    /// Mirror of the above: the latest ambiguous instant before the reference is taken.
    /// </summary>
    private static DateTime ConvertTimeToNearestPreviousUtc(DateTime dateTime, TimeZoneInfo timeZone, DateTime referenceTimeUtc)
        => timeZone.IsAmbiguousTime(dateTime)
        ? timeZone
            .GetAmbiguousTimeOffsets(dateTime)
            .Select(p => new DateTime(dateTime.Subtract(p).Ticks, DateTimeKind.Utc))
            .Where(p => p < referenceTimeUtc)
            .Max()
        : TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone);

    /// <summary>
    /// Calculates the first (soonest) UTC occurrence based on the CRON expression. 
    /// </summary>
    /// <param name="scheduleTrigger">Schedule provider (CRON) reference.</param>
    /// <param name="afterTimeUtc">Datetime offseting, looking only for the next occurrence.</param>
    /// <param name="timeZone">Time zone used in schedule calculation.</param>
    /// <returns>The soonest UTC datetime occurrence, or <see langword="null"/> if no</returns>
    public static DateTime? GetNextUtc(this IScheduleTrigger scheduleTrigger, DateTime afterTimeUtc, TimeZoneInfo timeZone)
    {
        // A non-UTC input is rejected, not converted.
        if (afterTimeUtc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("Utc datetime kind expected.", nameof(afterTimeUtc));

        // The trigger works in zone-local time; passing the original UTC reference lets an
        // ambiguous result resolve to the instant after it.
        var convertedAfterDt = TimeZoneInfo.ConvertTimeFromUtc(afterTimeUtc, timeZone);
        var result = scheduleTrigger.GetNext(convertedAfterDt, timeZone);
        return result.HasValue ? ConvertTimeToNearestNextUtc(result.Value, timeZone, afterTimeUtc) : null;
    }

    /// <summary>
    /// Calculates the first (soonest) UTC occurrence based on the CRON expression. 
    /// </summary>
    /// <param name="scheduleTrigger">Schedule provider (CRON) reference.</param>
    /// <param name="afterTimeUtc">Datetime offseting, looking only for the next occurrence.</param>
    /// <param name="timeZone">Time zone used in schedule calculation.</param>
    /// <param name="cancellationToken">Being passed down to 'the schedule trigger provider'.</param>
    /// <returns>The soonest UTC datetime occurrence, or <see langword="null"/> if no</returns>
    public static async Task<DateTime?> GetNextUtcAsync(
        this IScheduleTrigger scheduleTrigger,
        DateTime afterTimeUtc,
        TimeZoneInfo timeZone,
        CancellationToken cancellationToken = default)
    {
        // Same rule and conversion as GetNextUtc.
        if (afterTimeUtc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("Utc datetime kind expected.", nameof(afterTimeUtc));

        var convertedAfterDt = TimeZoneInfo.ConvertTimeFromUtc(afterTimeUtc, timeZone);
        var result = await scheduleTrigger
            .GetNextAsync(convertedAfterDt, timeZone, cancellationToken);

        return result.HasValue ? ConvertTimeToNearestNextUtc(result.Value, timeZone, afterTimeUtc) : null;
    }

    /// <summary>
    /// Calculates the last (latest) UTC occurrence based on the CRON expression.
    /// </summary>
    /// <param name="scheduleTrigger">Schedule provider (CRON) reference.</param>
    /// <param name="beforeTimeUtc">Datetime offseting, looking only for occurrences before.</param>
    /// <param name="timeZone">Time zone used in schedule calculation.</param>
    /// <returns>The last UTC datetime occurrence, or <see langword="null"/> if no.</returns>
    public static DateTime? GetPreviousUtc(this IScheduleTrigger scheduleTrigger, DateTime beforeTimeUtc, TimeZoneInfo timeZone)
    {
        // Same rule as GetNextUtc; an ambiguous result resolves to the instant before the
        // reference.
        if (beforeTimeUtc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("Utc datetime kind expected.", nameof(beforeTimeUtc));

        var convertedAfterDt = TimeZoneInfo.ConvertTimeFromUtc(beforeTimeUtc, timeZone);
        var result = scheduleTrigger.GetPrevious(convertedAfterDt, timeZone);
        return result.HasValue ? ConvertTimeToNearestPreviousUtc(result.Value, timeZone, beforeTimeUtc) : null;
    }

    /// <summary>
    /// Calculates the last (latest) UTC occurrence based on the CRON expression.
    /// </summary>
    /// <param name="scheduleTrigger">Schedule provider (CRON) reference.</param>
    /// <param name="beforeTimeUtc">Datetime offseting, looking only for occurrences before.</param>
    /// <param name="timeZone">Time zone used in schedule calculation.</param>
    /// <param name="cancellationToken">Being passed down to 'the schedule trigger provider'.</param>
    /// <returns>The last UTC datetime occurrence, or <see langword="null"/> if no.</returns>
    public static async Task<DateTime?> GetPreviousUtcAsync(
        this IScheduleTrigger scheduleTrigger,
        DateTime beforeTimeUtc,
        TimeZoneInfo timeZone,
        CancellationToken cancellationToken = default)
    {
        // Same rule and conversion as GetPreviousUtc.
        if (beforeTimeUtc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("Utc datetime kind expected.", nameof(beforeTimeUtc));

        var convertedAfterDt = TimeZoneInfo.ConvertTimeFromUtc(beforeTimeUtc, timeZone);
        var result = await scheduleTrigger
            .GetPreviousAsync(convertedAfterDt, timeZone, cancellationToken);

        return result.HasValue ? ConvertTimeToNearestPreviousUtc(result.Value, timeZone, beforeTimeUtc) : null;
    }
}
