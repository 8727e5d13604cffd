/*
 * Turns log parameter values into short "prefix:payload" strings and turns them back into display
 * text, and adds shorthand overloads for writing job-run log records and progress bars. The
 * WriteAsync and WriteProgressBarAsync overloads convert tuple or fixed-count parameters into a
 * KeyValuePair sequence and end in IJobRunLogger.WriteAsync. The ToParameterValue family builds
 * the encoded strings from the prefix constants. ToDisplayParameterValue reads the prefix, parses
 * the payload back into its type and formats it, and returns the raw text when that fails. Enum
 * values travel as "name.number" and are mapped back to types at display time by one shared
 * EnumTypeResolver, which scans assemblies on first use and guards its cache with a lock.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.JobRunLogger;

public static partial class JobRunLoggerUtils
{
    /// <summary>
    /// Each prefix is the letters before the first colon of an encoded value, and the switch in
    /// ToDisplayParameterValue matches them after lower-casing. They must stay letters only,
    /// lower-case and distinct. The regex captures the whole run of letters, so "dto" and "dtof" do
    /// not collide.
    /// </summary>
    public const string EnumDisplayNameValuePreffix = "edn";
    public const string EnumDisplayShortNameValuePreffix = "edsn";
    public const string EnumDescriptionValuePreffix = "ed";
    public const string EnumPromptValuePreffix = "ep";
    public const string DateTimeFullValuePreffix = "dtf";
    public const string DateTimeTruncatedValuePreffix = "dt";
    public const string DateTimeOffsetFullValuePreffix = "dtof";
    public const string DateTimeOffsetTruncatedValuePreffix = "dto";
    public const string ByteValuePreffix = "b";
    public const string SignedByteValuePreffix = "sb";
    public const string ShortValuePreffix = "s";
    public const string UnsignedShortValuePreffix = "us";
    public const string IntValuePreffix = "i";
    public const string UnsignedIntValuePreffix = "ui";
    public const string LongValuePreffix = "l";
    public const string UnsignedLongValuePreffix = "ul";
    public const string GuidValuePreffix = "g";
    public const string FileSizeValuePreffix = "fs";

    /// <summary>
    /// A record with no parameters. The typed null fixes the parameter sequence type to
    /// KeyValuePair, which the logger method takes.
    /// </summary>
    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
        => logger.WriteAsync(logLevel, messageId, parameters: (IEnumerable<KeyValuePair<string, string>>?)null, timestamp: timestamp, isPermanent: isPermanent, cancellationToken: cancellationToken);

    /// <summary>
    /// Item1 becomes the key and Item2 the value. Select is deferred, so the pairs are built only
    /// as the logger enumerates them. A null parameters argument throws ArgumentNullException here,
    /// at once.
    /// </summary>
    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, IEnumerable<(string, string)> parameters, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
    {
        var systemParameters = parameters.Select(p => new KeyValuePair<string, string>(p.Item1, p.Item2));
        return logger.WriteAsync(logLevel, messageId, systemParameters, timestamp: timestamp, isPermanent: isPermanent, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// This shape leaves timestamp and isPermanent unset and passes only the cancellation token.
    /// </summary>
    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: (IEnumerable<KeyValuePair<string, string>>?)null, cancellationToken: cancellationToken);

    /// <summary>
    /// The fixed-count overloads from here to eight parameters pack their tuples, in argument
    /// order, through EnumerableExtension.Enumerate and forward them with only the cancellation
    /// token.
    /// </summary>
    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, (string, string) parameter6, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5, parameter6), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, (string, string) parameter6, (string, string) parameter7, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5, parameter6, parameter7), cancellationToken: cancellationToken);

    public static Task<IJobRunLogRecord> WriteAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, (string, string) parameter6, (string, string) parameter7, (string, string) parameter8, CancellationToken cancellationToken)
        => logger.WriteAsync(logLevel, messageId, parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5, parameter6, parameter7, parameter8), cancellationToken: cancellationToken);

    /// <summary>
    /// Writes the record that backs a progress bar and wraps it in SimpleProgressbar, together with
    /// the logger and the key that holds the progress value.
    /// </summary>
    public static async Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, string value, IEnumerable<KeyValuePair<string, string>>? parameters = null, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
    {
        // The local iterator reads nothing from parameters until the logger enumerates the
        // sequence.
        var systemParameters = Enumerate();
        // ConfigureAwait(false) keeps the continuation from being posted back to the caller's
        // synchronization context.
        var logRecord = await logger.WriteAsync(logLevel, messageId, systemParameters, timestamp: timestamp, isPermanent: isPermanent, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

        return new SimpleProgressbar(logger, logRecord, valueParameterKey);

        IEnumerable<KeyValuePair<string, string>> Enumerate()
        {
            // The progress value is always yielded first, under valueParameterKey.
            yield return new KeyValuePair<string, string>(valueParameterKey, value);
            if (!parameters.IsNullOrEmpty())
            {
                // Entries with the value key are dropped, so the explicit value wins and the key
                // appears once. For key "pct", value "i:5" and parameters
                // [("pct","x"),("file","a")], the sequence is ("pct","i:5"),("file","a").
                foreach (var p in parameters.Where(p => p.Key != valueParameterKey))
                    yield return p;
            }
        }
    }

    /// <summary>
    /// Tuple form of the call above. A null parameters argument throws from Select before anything
    /// is written.
    /// </summary>
    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, string value, IEnumerable<(string, string)> parameters, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
    {
        var systemParameters = parameters.Select(p => new KeyValuePair<string, string>(p.Item1, p.Item2));
        return logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, value, systemParameters, timestamp: timestamp, isPermanent: isPermanent, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// The int progress value is stored in its encoded "i:" form from ToParameterValue(int), not as
    /// plain digits.
    /// </summary>
    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, IEnumerable<KeyValuePair<string, string>>? parameters = null, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters, timestamp: timestamp, isPermanent: isPermanent, cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, IEnumerable<(string, string)> parameters, DateTime? timestamp = null, bool? isPermanent = null, CancellationToken cancellationToken = default)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters, timestamp: timestamp, isPermanent: isPermanent, cancellationToken: cancellationToken);

    /// <summary>
    /// Fixed-count int overloads up to eight parameters, built the same way as the WriteAsync ones.
    /// </summary>
    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, (string, string) parameter6, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5, parameter6), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, (string, string) parameter6, (string, string) parameter7, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5, parameter6, parameter7), cancellationToken: cancellationToken);

    public static Task<IProgressBar> WriteProgressBarAsync(this IJobRunLogger logger, JobRunLogLevelEnum logLevel, string messageId, string valueParameterKey, int value, (string, string) parameter1, (string, string) parameter2, (string, string) parameter3, (string, string) parameter4, (string, string) parameter5, (string, string) parameter6, (string, string) parameter7, (string, string) parameter8, CancellationToken cancellationToken)
        => logger.WriteProgressBarAsync(logLevel, messageId, valueParameterKey, ToParameterValue(value), parameters: EnumerableExtension.Enumerate(parameter1, parameter2, parameter3, parameter4, parameter5, parameter6, parameter7, parameter8), cancellationToken: cancellationToken);

    /// <summary>
    /// Group p is the run of letters before the first colon, and v is the rest up to a newline.
    /// Text such as "Note: hi" also matches with p = "note", and an unknown prefix just falls
    /// through to the raw text.
    /// </summary>
    [GeneratedRegex("^(?'p'[a-zA-Z]+):(?'v'.*)")]
    private static partial Regex GetComplexValueRegex();

    /// <summary>
    /// Anchored at both ends. Group t is an alphanumeric run and the optional o is a sign followed
    /// by alphanumerics: "1a2b-3c" gives t = "1a2b" and o = "-3c".
    /// </summary>
    [GeneratedRegex("^(?'t'[0-9a-zA-Z]+)(?'o'[+-][0-9a-zA-Z]+)?$")]
    private static partial Regex GetDateTimeParseRegex();

    /// <summary>
    /// An identifier, a dot and decimal digits, for example "DayOfWeek.1". A negative underlying
    /// value written as "Name.-1" does not match, so it is shown raw.
    /// </summary>
    [GeneratedRegex("^(?'t'[a-zA-Z_][a-zA-Z_0-9]*)\\.(?'v'\\d+)$")]
    private static partial Regex GetEnumValueRegex();

    /// <summary>
    /// Only Unspecified-kind values are encoded without an offset, as "dt"/"dtf". Utc and Local
    /// values go through DateTimeOffset, so a Utc value becomes "dto:" with no offset suffix.
    /// Truncation divides the ticks by TicksPerSecond (10,000,000), so 25,000,000 ticks is written
    /// as 2 seconds.
    /// </summary>
    public static string ToParameterValue(DateTime value, bool truncateToSeconds = true)
        => value.Kind == DateTimeKind.Unspecified ? $"{(truncateToSeconds ? DateTimeTruncatedValuePreffix : DateTimeFullValuePreffix)}:{Base36Number.ToString<long>(truncateToSeconds ? value.Ticks / TimeSpan.TicksPerSecond : value.Ticks)}" : ToParameterValue(new DateTimeOffset(value), truncateToSeconds: truncateToSeconds);

    public static string ToParameterValue(DateTimeOffset value, bool truncateToSeconds = true)
    {
        // DateTimeOffset.Ticks counts the clock time at the value's own offset, not UTC, so
        // decoding rebuilds the same clock time with the stored offset.
        var ticks = truncateToSeconds ? value.Ticks / TimeSpan.TicksPerSecond : value.Ticks;
        // The offset is cut to whole minutes, which is the unit TryParseDateTimeComponents reads
        // back.
        var offsetMinutes = (int)value.Offset.TotalMinutes;

        var preffix = truncateToSeconds ? DateTimeOffsetTruncatedValuePreffix : DateTimeOffsetFullValuePreffix;
        var t = Base36Number.ToString<long>(ticks);
        // A zero offset is left out entirely, and the decoder reads a missing offset as zero.
        // Otherwise the sign is written by hand and the magnitude encoded, so -90 minutes becomes
        // "-" plus the encoding of 90.
        var offset = offsetMinutes == 0 ? string.Empty : offsetMinutes > 0 ? "+" + Base36Number.ToString<int>(offsetMinutes) : "-" + Base36Number.ToString<int>(-offsetMinutes);

        return $"{preffix}:{t}{offset}";
    }

    /// <summary>
    /// Splits the payload of a date prefix into the encoded tick or second count and an optional
    /// offset in minutes. It returns false if the shape fails to match or either number fails to
    /// parse.
    /// </summary>
    private static bool TryParseDateTimeComponents(string s, out long ticks, out TimeSpan offset)
    {
        var match = GetDateTimeParseRegex().Match(s);
        // The defaults make sure both out values are set on every path, including failure.
        offset = TimeSpan.Zero;
        ticks = 0L;
        var result = match.Success && Base36Number.TryParse<long>(match.Groups["t"].Value, out ticks);
        if (result)
        {
            if (match.Groups["o"].Success)
            {
                // The assignment makes the overall result depend on the offset parse as well. The
                // o group, sign included, goes to Base36Number.TryParse, and on failure offset
                // stays zero and false is returned.
                if (result = Base36Number.TryParse<int>(match.Groups["o"].Value, out var offsetMinutes))
                    offset = TimeSpan.FromMinutes(offsetMinutes);
            }
        }
        return result;
    }

    /// <summary>
    /// Bytes are written as lower-case hex with no padding, so 255 becomes "b:ff". An sbyte of -1
    /// is written as its two's-complement hex, "sb:ff".
    /// </summary>
    public static string ToParameterValue(byte value) => $"{ByteValuePreffix}:{value.ToString("x", NumberFormatInfo.InvariantInfo)}";
    public static string ToParameterValue(sbyte value) => $"{SignedByteValuePreffix}:{value.ToString("x", NumberFormatInfo.InvariantInfo)}";
    public static string ToParameterValue(short value) => $"{ShortValuePreffix}:{Base36Number.ToString<short>(value)}";
    public static string ToParameterValue(ushort value) => $"{UnsignedShortValuePreffix}:{Base36Number.ToString<ushort>(value)}";
    /// <summary>
    /// Only the int overload is an extension method, so a call such as count.ToParameterValue()
    /// works for int alone.
    /// </summary>
    public static string ToParameterValue(this int value) => $"{IntValuePreffix}:{Base36Number.ToString<int>(value)}";
    public static string ToParameterValue(uint value) => $"{UnsignedIntValuePreffix}:{Base36Number.ToString<uint>(value)}";
    public static string ToParameterValue(long value) => $"{LongValuePreffix}:{Base36Number.ToString<long>(value)}";
    public static string ToParameterValue(ulong value) => $"{UnsignedLongValuePreffix}:{Base36Number.ToString<ulong>(value)}";
    public static string ToParameterValue(Guid value) => $"{GuidValuePreffix}:{GuidUtils.ToBase32String(value)}";
    /// <summary>
    /// Shares the long payload encoding but has its own prefix, so the display side shows it as a
    /// human-readable file size.
    /// </summary>
    public static string ToFileSizeParameterValue(long value) => $"{FileSizeValuePreffix}:{Base36Number.ToString<long>(value)}";

    /// <summary>
    /// One instance per process, so the enum type cache built on first lookup is kept for the
    /// process lifetime.
    /// </summary>
    private static readonly EnumTypeResolver enumTypeResolver = new();

    /// <summary>
    /// Maps an enum name, as written by GetEnumName, to a runtime Type. It builds its dictionary
    /// once with double-checked locking, then falls back to scanning loaded assemblies on a miss.
    /// </summary>
    private class EnumTypeResolver
    {
        /// <summary>
        /// Added after the assembly scan. DayOfWeek has no EnumNameAttribute, so the ToEnum methods
        /// write it under "DayOfWeek", and this entry serves text that names it "DOW".
        /// </summary>
        private static readonly KeyValuePair<string, Type>[] knownExternalEnumTypes =
        [
            new KeyValuePair<string, Type>("DOW", typeof(DayOfWeek)),
        ];
        private readonly object _lock = new();
        /// <summary>
        /// Null until the first GetEnumType call finishes building it. Reads and writes happen
        /// under _lock because Dictionary is not safe for reads that run alongside TryAdd.
        /// </summary>
        private Dictionary<string, Type>? _knownEnumTypes;

        public Type? GetEnumType(string enumName)
        {
            Type? result = null;

            // This unlocked check skips the lock once the cache exists, and the check inside the
            // lock stops two threads from both building it.
            if (_knownEnumTypes == null)
            {
                lock (_lock)
                {
                    if (_knownEnumTypes == null)
                    {
                        // Candidate paths are the executing and entry assemblies, every loaded
                        // assembly and every dll in the base directory. Empty Locations, such as a
                        // missing entry assembly or an in-memory assembly, are filtered out, and
                        // Union removes repeated path strings.
                        var knownAssemblyPaths = EnumerableExtension.Enumerate(Assembly.GetExecutingAssembly().Location, Assembly.GetEntryAssembly()?.Location ?? String.Empty).Union(AppDomain.CurrentDomain.GetAssemblies().Select(p => p.Location)).Union(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")).Where(p => !String.IsNullOrWhiteSpace(p)).ToArray();
                        // The runtime directory's dlls are added only for reference resolution, so
                        // the metadata context can resolve core types. They are not scanned for
                        // enums.
                        var referenceAssemblyPaths = knownAssemblyPaths.Union(Directory.GetFiles(RuntimeEnvironment.GetRuntimeDirectory(), "*.dll")).Where(p => !String.IsNullOrWhiteSpace(p)).ToArray();

                        var enumNameAttributeFullName = typeof(EnumNameAttribute).FullName;

                        // MetadataLoadContext reads assemblies without running them. The types
                        // kept come from AppDomain loads, not from this context, so they stay
                        // usable after it is disposed.
                        using var loadContext = new MetadataLoadContext(new PathAssemblyResolver(referenceAssemblyPaths));
                        var knownEnumTypes = new Dictionary<string, Type>();

                        foreach (var assemblyPath in knownAssemblyPaths)
                        {
                            Type[]? types = null;
                            try
                            {
                                var assembly = loadContext.LoadFromAssemblyPath(assemblyPath);
                                // Attribute instances cannot be created for metadata-only types,
                                // so the attribute is matched by comparing the full name of its
                                // type.
                                var enumTypes = assembly.GetTypes().Where(t => t.IsEnum).Where(t => t.GetCustomAttributesData().Where(a => a.AttributeType.FullName == enumNameAttributeFullName).Any()).ToArray();
                                if (enumTypes.Length > 0)
                                {
                                    // Only assemblies that hold at least one tagged enum are
                                    // loaded for real, by assembly name, to get runtime types.
                                    var r = AppDomain.CurrentDomain.Load(assembly.GetName());
                                    // This stricter filter also requires a non-blank Name, so an
                                    // enum tagged with a blank name passes the metadata check but
                                    // is dropped here.
                                    types = r.GetTypes().Where(t => t.IsEnum).Where(t => !String.IsNullOrWhiteSpace(t.GetCustomAttribute<EnumNameAttribute>()?.Name)).ToArray();
                                }
                            }
                            catch
                            {
                            }
                            if (!types.IsNullOrEmpty())
                            {
                                foreach (var type in types)
                                {
                                    var name = GetEnumName(type);
                                    // Add requires the names to be unique across all scanned
                                    // assemblies and the external list. A repeated name throws
                                    // before _knownEnumTypes is set, so the next call starts the
                                    // build again.
                                    knownEnumTypes.Add(name, type);
                                }
                            }
                        }
                        foreach (var kv in knownExternalEnumTypes)
                        {
                            knownEnumTypes.Add(kv.Key, kv.Value);
                        }
                        // Set only after the dictionary is complete, so other threads see either
                        // null or the full map.
                        _knownEnumTypes = knownEnumTypes;
                    }
                }
            }

            bool found;
            lock (_lock)
            {
                found = _knownEnumTypes.TryGetValue(enumName, out result);
            }
            if (!found)
            {
                // On a miss every loaded assembly is searched, and one whose GetTypes throws
                // counts as empty. Matches are ordered with Tortevik-prefixed full names first,
                // then by IsPublic, where false sorts before true, then by namespace. The first
                // match is taken.
                result = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly =>
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch
                    {
                        types = [];
                    }
                    return types;
                })
                .Where(t => t.IsEnum).Where(t => GetEnumName(t) == enumName).OrderBy(t => (t.FullName ?? t.Name).StartsWith("Tortevik", StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(t => t.IsPublic).ThenBy(t => t.Namespace).FirstOrDefault();

                if (result != null)
                {
                    lock (_lock)
                    {
                        // Only hits are cached. TryAdd keeps an entry another thread may have
                        // added first, and a name that is never found is searched again on every
                        // call.
                        _knownEnumTypes.TryAdd(enumName, result);
                    }
                }
            }

            // Null when neither the cache nor the scan knows the name.
            return result;
        }
    }

    /// <summary>
    /// The "d" format writes the underlying number, so DayOfWeek.Monday becomes "edn:DayOfWeek.1".
    /// The four methods differ only in prefix, which picks which text the display side shows.
    /// </summary>
    public static string ToEnumDisplayNameParameterValue<T>(T value) where T : struct, Enum => $"{EnumDisplayNameValuePreffix}:{GetEnumName(typeof(T))}.{value:d}";
    public static string ToEnumDisplayShortNameParameterValue<T>(T value) where T : struct, Enum => $"{EnumDisplayShortNameValuePreffix}:{GetEnumName(typeof(T))}.{value:d}";
    public static string ToEnumDescriptionParameterValue<T>(T value) where T : struct, Enum => $"{EnumDescriptionValuePreffix}:{GetEnumName(typeof(T))}.{value:d}";
    public static string ToEnumPromptParameterValue<T>(T value) where T : struct, Enum => $"{EnumPromptValuePreffix}:{GetEnumName(typeof(T))}.{value:d}";

    /// <summary>
    /// Uses EnumNameAttribute.Name through NotNullOrWhiteSpace, with the plain type name as the
    /// other value. Non-enum types always get the type name.
    /// </summary>
    private static string GetEnumName(Type enumType) => enumType.IsEnum ? (enumType.GetCustomAttribute<EnumNameAttribute>()?.Name).NotNullOrWhiteSpace(enumType.Name) : enumType.Name;

    private static bool TryGetEnumValue(string value, [NotNullWhen(true)] out Enum? enumValue)
    {
        enumValue = null;
        var match = GetEnumValueRegex().Match(value);
        // The digit group is parsed with long.Parse and checked against the resolved type through
        // TryGetValue. enumValue is non-null only when the whole chain succeeds.
        return match.Success && (enumTypeResolver.GetEnumType(match.Groups["t"].Value) is { } enumType && enumType.TryGetValue(long.Parse(match.Groups["v"].Value), out enumValue));
    }

    /// <summary>
    /// Only "l"/"L" and "u"/"U" change the text, lower-casing or upper-casing it with the current
    /// culture. Any other format, null included, returns the value unchanged.
    /// </summary>
    public static string FormatString(string value, string? format)
    {
        return format switch
        {
            "l" or "L" => value.ToLower(),
            "u" or "U" => value.ToUpper(),
            _ => value,
        };
    }

    /// <summary>
    /// Turns an encoded parameter back into display text. Numbers, dates and Guids are formatted
    /// with format through their ToString, using the current culture. An invalid format string for
    /// those types throws FormatException, as their ToString does.
    /// </summary>
    public static string ToDisplayParameterValue(string value, string? format)
    {
        var match = GetComplexValueRegex().Match(value);
        if (match.Success)
        {
            // Lower-casing lets upper-case prefixes such as "I:" match the lower-case constants.
            var preffix = match.Groups["p"].Value.ToLowerInvariant();
            var v = match.Groups["v"].Value;
            switch (preffix)
            {
                // Both branches produce a DateTime whose clock time is the encoded ticks, with
                // Kind Unspecified. A stored offset is checked by DateTimeOffset but does not
                // appear in the output.
                case DateTimeFullValuePreffix:
                    {
                        if (TryParseDateTimeComponents(v, out var ticks, out var offset))
                        {
                            var dt = offset == TimeSpan.Zero ? new DateTime(ticks) : new DateTimeOffset(ticks, offset).DateTime;
                            return dt.ToString(format);
                        }
                    }
                    break;

                case DateTimeTruncatedValuePreffix:
                    {
                        if (TryParseDateTimeComponents(v, out var ticks, out var offset))
                        {
                            // Truncated payloads hold whole seconds, so they are multiplied back
                            // by TicksPerSecond: 2 becomes 20,000,000 ticks.
                            var dt = offset == TimeSpan.Zero ? new DateTime(ticks * TimeSpan.TicksPerSecond) : new DateTimeOffset(ticks * TimeSpan.TicksPerSecond, offset).DateTime;
                            return dt.ToString(format);
                        }
                    }
                    break;

                case DateTimeOffsetFullValuePreffix:
                    {
                        if (TryParseDateTimeComponents(v, out var ticks, out var offset))
                        {
                            // The DateTimeOffset keeps the stored offset, so offset specifiers in
                            // format show it.
                            return new DateTimeOffset(ticks, offset).ToString(format);
                        }
                    }
                    break;

                case DateTimeOffsetTruncatedValuePreffix:
                    {
                        if (TryParseDateTimeComponents(v, out var ticks, out var offset))
                        {
                            return new DateTimeOffset(ticks * TimeSpan.TicksPerSecond, offset).ToString(format);
                        }
                    }
                    break;

                case SignedByteValuePreffix:
                    // HexNumber parses the two's-complement form, so "ff" reads back as -1 for
                    // sbyte.
                    if (sbyte.TryParse(v, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out var valueSByte))
                    {
                        return valueSByte.ToString(format);
                    }
                    break;

                case ByteValuePreffix:
                    if (byte.TryParse(v, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out var valueByte))
                    {
                        return valueByte.ToString(format);
                    }
                    break;

                case ShortValuePreffix:
                    if (Base36Number.TryParse<short>(v, out var valueShort))
                    {
                        return valueShort.ToString(format);
                    }
                    break;

                case UnsignedShortValuePreffix:
                    if (Base36Number.TryParse<ushort>(v, out var valueUShort))
                    {
                        return valueUShort.ToString(format);
                    }
                    break;

                case IntValuePreffix:
                    if (Base36Number.TryParse<int>(v, out var valueInt))
                    {
                        return valueInt.ToString(format);
                    }
                    break;

                case UnsignedIntValuePreffix:
                    if (Base36Number.TryParse<uint>(v, out var valueUInt))
                    {
                        return valueUInt.ToString(format);
                    }
                    break;

                case LongValuePreffix:
                    if (Base36Number.TryParse<long>(v, out var valueLong))
                    {
                        return valueLong.ToString(format);
                    }
                    break;

                case UnsignedLongValuePreffix:
                    if (Base36Number.TryParse<ulong>(v, out var valueULong))
                    {
                        return valueULong.ToString(format);
                    }
                    break;

                case GuidValuePreffix:
                    // A Guid only accepts its own format specifiers, such as "N", "D", "B", "P" or
                    // "X", or null.
                    if (GuidUtils.TryParseFromBase32String(v, out var valueGuid))
                    {
                        return valueGuid.ToString(format);
                    }
                    break;

                case FileSizeValuePreffix:
                    if (Base36Number.TryParse<long>(v, out var valueFileSize))
                    {
                        // An empty or null format uses the two-decimal default, and any other
                        // format is passed on to ToHumanFileSize.
                        return String.IsNullOrEmpty(format) ? FileUtils.ToHumanFileSize(valueFileSize, precision: 2) : FileUtils.ToHumanFileSize(valueFileSize, format);
                    }
                    break;

                // For the enum prefixes, format is not a .NET format. It only chooses case through
                // FormatString, applied to the enum's display, short-name, description or prompt
                // text.
                case EnumDisplayNameValuePreffix:
                    if (TryGetEnumValue(v, out var enumDisplayNameValue))
                    {
                        return FormatString(enumDisplayNameValue.GetDisplayName(), format);
                    }
                    break;

                case EnumDisplayShortNameValuePreffix:
                    if (TryGetEnumValue(v, out var enumDisplayShortNameValue))
                    {
                        return FormatString(enumDisplayShortNameValue.GetDisplayShortName(), format);
                    }
                    break;

                case EnumDescriptionValuePreffix:
                    if (TryGetEnumValue(v, out var enumDescriptionValue))
                    {
                        return FormatString(enumDescriptionValue.GetDescription(), format);
                    }
                    break;

                case EnumPromptValuePreffix:
                    if (TryGetEnumValue(v, out var enumPromptValue))
                    {
                        return FormatString(enumPromptValue.GetPrompt(), format);
                    }
                    break;

            }
            // Reached for an unknown prefix or a payload that fails to parse. The original text,
            // prefix included, is returned with only case formatting applied.
            return FormatString(value, format);
        }
        else
        {
            // Text with no leading letters-and-colon prefix is treated as plain text.
            return FormatString(value, format);
        }
    }
}
