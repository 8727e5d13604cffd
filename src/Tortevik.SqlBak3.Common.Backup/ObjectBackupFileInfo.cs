/*
 * Builds and parses backup file names of the form objectname_sourceid_time_suffix.extension.
 * Building joins the parts through GetBackupTimeString and GetBackupNameSuffix. Parsing runs regex
 * patterns assembled from constant fragments, backup type suffixes and archive engine extensions,
 * then turns the captured groups into values with TryParseBackupTime and TryParseBackupNameSuffix.
 * Patterns for the default arguments are built once and kept in static fields.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Archive.Ext;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Backup;

public sealed partial class ObjectBackupFileInfo
{
	private const string ObjectNamePattern = ".+";

	/// <summary>
	/// Excludes underscores, so the source id, time and suffix split off at the last three
	/// underscores while the object name may hold underscores itself.
	/// </summary>
	private const string SourceIdPattern = "[^_]*";

	private const string YearPattern = @"(?'y'[1-3]\d{3})";

	private const string MonthPattern = @"(?'m'0[1-9]|1[0-2])";

	/// <summary>
	/// The lookbehinds read the month just matched: 01, 03, 05, 07, 08, 10 and 12 allow days up to
	/// 31, 04, 06, 09 and 11 up to 30, any other month up to 29. Leap years are not checked, so
	/// 20230229 passes here.
	/// </summary>
	private const string DayPattern = @"(?'d'(?<=0[13578]|10|12)(?:0[1-9]|[12]\d|30|31)|(?<=0[469]|11)(?:0[1-9]|[12]\d|30)|(?:0[1-9]|[12]\d))";

	private const string HourPattern = @"(?'h'[01]\d|2[0-3])";

	private const string MinutePattern = @"(?'mn'[0-5]\d)";

	private const string SecundePattern = @"(?'sc'[0-5]\d)";

	/// <summary>
	/// The first form is an offset in minutes up to 840, the second in whole hours up to 14, each
	/// led by P, N, + or -.
	/// </summary>
	private const string UtcOffsetPattern = @"(?i:(?'om'[PN+-]0?(?:[0-7]\d{2}|8[0-3]\d|840)|Z)|(?'oh'[PN+-](?:0\d|1[0-4])))";

	private const string BackupTimePattern = YearPattern + MonthPattern + DayPattern + HourPattern + MinutePattern + SecundePattern + UtcOffsetPattern;

	private const string BackupNameGroupName = "backupname";

	private const string BackupFileExtensionGroupName = "fileext";

	private const string BackupObjectNameGroupName = "objname";

	private const string BackupSourceIdGroupName = "srcid";

	private const string BackupTimeGroupName = "backupat";

	private const string BackupTypeGroupName = "backuptype";

	private static string? _objectBackupNameCheckPattern;

	private static string? _objectBackupFileNameCheckPattern;

	private static string? _extractBackupFileExtensionPattern;


	public required string FileName { get; init; }

	public required string FileNameWithoutExtension { get; init; }

	public required string FileExtension { get; init; }

	public required string ObjectName { get; init; }

	public required string SourceId { get; init; }

	public required DateTimeOffset BackupAt { get; init; }

	public required BackupTypeEnum BackupType { get; init; }

	/// <summary>
	/// Empty when the extension matches no known archive engine, as for a plain .bak.
	/// </summary>
	public required ArchiveEngineEnum[] PossibleArchiveEngines { get; init; }

	public required bool IsMainVolume { get; init; }


	[GeneratedRegex("^" + BackupTimePattern + "$")]
	private static partial Regex BackupTimeRegex();

	public static bool TryParseBackupTime(string s, [NotNullWhen(true)] out DateTimeOffset? result)
	{
		var match = BackupTimeRegex().Match(s);
		if (match.Success)
		{
			try
			{
				var y = int.Parse(match.Groups["y"].Value);
				var m = int.Parse(match.Groups["m"].Value);
				var d = int.Parse(match.Groups["d"].Value);
				var h = int.Parse(match.Groups["h"].Value);
				var mn = int.Parse(match.Groups["mn"].Value);
				var sc = int.Parse(match.Groups["sc"].Value);

				TimeSpan ofs;
				if (match.Groups["om"].Success)
				{
					var s1 = match.Groups["om"].Value
						.Replace("p", "+", StringComparison.InvariantCultureIgnoreCase)
						.Replace("n", "-", StringComparison.InvariantCultureIgnoreCase)
					;
					ofs = string.Equals(s1, "Z", StringComparison.InvariantCultureIgnoreCase)
						? TimeSpan.Zero
						: TimeSpan.FromMinutes(int.Parse(s1))
					;
				}
				else
				{
					var s1 = match.Groups["oh"].Value
						.Replace("p", "+", StringComparison.InvariantCultureIgnoreCase)
						.Replace("n", "-", StringComparison.InvariantCultureIgnoreCase)
					;
					ofs = TimeSpan.FromHours(int.Parse(s1));
				}

				// Invalid dates that get past the regex, such as the 29th of February in a common
				// year, make this constructor throw; the empty catch then yields false.
				result = new DateTimeOffset(y, m, d, h, mn, sc, ofs);

				return true;
			}
			catch
			{
			}
		}

		result = null;

		return false;
	}

	/// <summary>
	/// Whole-hour offsets are written as two hour digits, others as total minutes, with P for
	/// positive and N for negative, since a section-specific format drops the minus sign; a zero
	/// offset is written as Z. For example 2024-03-15 14:05:09 at +05:30 gives 20240315140509P330,
	/// and at -03:00 gives 20240315140509N03. The clock time is the value's own, not UTC.
	/// </summary>
	public static string GetBackupTimeString(DateTimeOffset value)
	{
		var totalMinutes = (int)value.Offset.TotalMinutes;
		return totalMinutes % 60 == 0
			? value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + (totalMinutes / 60).ToString("P00;N00;Z", CultureInfo.InvariantCulture)
			: value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + totalMinutes.ToString("P000;N000;Z", CultureInfo.InvariantCulture)
		;
	}

	/// <summary>
	/// TryParseBackupNameSuffix maps a suffix back to the first known type producing it,
	/// case-insensitively, so suffixes need to stay distinct.
	/// </summary>
	public static string GetBackupNameSuffix(BackupTypeEnum backupType) => backupType switch
	{
		BackupTypeEnum.MSSQL_Full => "msf",
		BackupTypeEnum.MSSQL_Full_CopyOnly => "msfco",
		BackupTypeEnum.MSSQL_Differential => "msd",
		BackupTypeEnum.MSSQL_TransactionLog => "mstl",
		BackupTypeEnum.MSSQL_TransactionLog_CopyOnly => "mstlco",
		BackupTypeEnum.MySql_Dump => "myfd",
		BackupTypeEnum.MySQL_BinaryLog => "mybl",
		BackupTypeEnum.PgSQL_Dump => "pgfd",
		_ => throw new ArgumentOutOfRangeException(nameof(backupType), backupType, "Backup name suffix is not defined."),
	};

	public static bool TryParseBackupNameSuffix(string s, [NotNullWhen(true)] out BackupTypeEnum? result)
	{
		bool found = false;

		result = null;

		// Every known type is asked for its suffix, so a known type missing from
		// GetBackupNameSuffix makes this throw instead of returning false.
		foreach (var backupType in BackupTypeExt.EnumerateKnownBackupTypes())
		{
			if (string.Equals(s, GetBackupNameSuffix(backupType), StringComparison.InvariantCultureIgnoreCase))
			{
				found = true;

				result = backupType;

				break;
			}
		}

		return found;
	}

	public static string GetArchiveMainVolumeFileExtensionCheckPattern(ArchiveEngineEnum archiveEngine, bool withPeriod)
	{
		// Anchoring forces the whole extension to match one of the engine's patterns, not just
		// part of it.
		var pattern = "^(" + string.Join('|', archiveEngine.EnumerateArchiveMainVolumeFileExtensionCheckPatterns(withPeriod)) + ")$";

		return pattern;
	}

	public static string GetArchiveVolumeFileExtensionCheckPattern(ArchiveEngineEnum archiveEngine, bool withPeriod)
	{
		var pattern = "^(" + string.Join('|', archiveEngine.EnumerateArchiveVolumeFileExtensionCheckPatterns(withPeriod)) + ")$";

		return pattern;
	}

	public static string GetObjectBackupNameCheckPattern(IEnumerable<BackupTypeEnum>? backupTypes = null)
	{
		// Only the default pattern for all known types is cached; any explicit list, even an empty
		// one, is rebuilt on every call.
		if (backupTypes is null && _objectBackupNameCheckPattern is not null)
		{
			return _objectBackupNameCheckPattern;
		}

		var objectNamePattern = ObjectNamePattern;
		var sourceIdPattern = SourceIdPattern;
		var backupTimePattern = BackupTimePattern;

		var backupTypesToProcess = backupTypes?.Distinct() ?? BackupTypeExt.EnumerateKnownBackupTypes();
		var backupTypeSuffixes = backupTypesToProcess
			.Select(GetBackupNameSuffix)
			.Select(s => "(?i:" + Regex.Escape(s) + ")")
			.Where(p => !string.IsNullOrEmpty(p))
			.ToArray()
		;
		var backupTypeSuffixesPattern = string.Join('|', backupTypeSuffixes);

		// Unanchored; GetObjectBackupFileNameCheckPattern adds the anchors and extension. For
		// my_db_s1_20240315140509P03_msf the greedy object name backtracks, so objname is my_db,
		// srcid s1, backupat 20240315140509P03 and backuptype msf.
		var pattern = $"(?'{BackupObjectNameGroupName}'{objectNamePattern})_(?'{BackupSourceIdGroupName}'{sourceIdPattern})_(?'{BackupTimeGroupName}'{backupTimePattern})_(?'{BackupTypeGroupName}'{backupTypeSuffixesPattern})";

		if (backupTypes is null)
		{
			_objectBackupNameCheckPattern = pattern;
		}

		return pattern;
	}

	public static string GetObjectBackupNameCheckPattern(IEnumerable<SourceTypeEnum> sourceTypes)
	{
		// Passes an array even when it is empty, so this overload never falls back to all known
		// types and never uses the cache.
		var backupTypes = sourceTypes
			.SelectMany(p => p.EnumerateBackupTypes())
			.ToArray()
		;

		var pattern = GetObjectBackupNameCheckPattern(backupTypes);

		return pattern;
	}

	public static string BuildObjectBackupName(string objectName, string sourceId, BackupTypeEnum backupType, DateTimeOffset backupAt)
	{
		// The name pattern allows no underscores in the source id, so one here would shift the
		// split points when parsing.
		if (sourceId.Contains('_')) throw new ArgumentException("The value contains an invalid character '_'.", nameof(sourceId));

		var backupTypeSuffix = GetBackupNameSuffix(backupType);

		var backupAtString = GetBackupTimeString(backupAt);

		var name = $"{objectName}_{sourceId}_{backupAtString}_{backupTypeSuffix}";

		return name;
	}

	public static IEnumerable<string> EnumerateBackupFileExtensionCheckPatterns(BackupTypeEnum backupType)
	{
		// Binary logs have no file extension; EnumerateBackupFileExtensions would throw for them,
		// so they add no alternatives.
		var pair = backupType switch
		{
			BackupTypeEnum.MySQL_BinaryLog => [],
			_ => backupType.EnumerateBackupFileExtensions(),
		};

		foreach (var fileExtension in pair)
		{
			yield return "(?i:" + Regex.Escape(fileExtension.TrimStart('.')) + ")";
		}
	}

	public static string GetObjectBackupFileNameCheckPattern(IEnumerable<BackupTypeEnum>? backupTypes = null, bool includeVolumes = true)
	{
		// Cached only for the default arguments: all known types with volume extensions included.
		if (backupTypes is null && includeVolumes && _objectBackupFileNameCheckPattern is not null)
		{
			return _objectBackupFileNameCheckPattern;
		}

		var backupTypeFileExtensions = (backupTypes ?? BackupTypeExt.EnumerateKnownBackupTypes())
			.SelectMany(EnumerateBackupFileExtensionCheckPatterns)
			.ToArray()
		;

		// Archive extensions of every known engine are accepted whatever the backup types, with
		// volume extensions only when includeVolumes is set.
		var archiveFileExtensions = ArchiveEngineExt.EnumerateKnownArchiveEngines()
			.SelectMany(archiveEngine => archiveEngine.EnumerateArchiveMainVolumeFileExtensionCheckPatterns(false)
				.Union(!includeVolumes ? [] : archiveEngine.EnumerateArchiveVolumeFileExtensionCheckPatterns(false)))
			.ToArray()
		;

		var fileExtensions = backupTypeFileExtensions.Union(archiveFileExtensions).Distinct().ToArray();

		var fileExtensionsPattern = string.Join('|', fileExtensions);

		var pattern = $@"^(?'{BackupNameGroupName}'{GetObjectBackupNameCheckPattern(backupTypes)})\.(?'{BackupFileExtensionGroupName}'{fileExtensionsPattern})$";

		if (backupTypes is null && includeVolumes)
		{
			_objectBackupFileNameCheckPattern = pattern;
		}

		return pattern;
	}

	public static string GetObjectBackupFileNameCheckPattern(IEnumerable<SourceTypeEnum> sourceTypes)
	{
		var backupTypes = sourceTypes
			.SelectMany(p => p.EnumerateBackupTypes())
			.ToArray()
		;

		var pattern = GetObjectBackupFileNameCheckPattern(backupTypes);

		return pattern;
	}

	public static bool TryGetObjectBackupFileInfo(string fileName, IEnumerable<BackupTypeEnum> backupTypes, [NotNullWhen(true)] out ObjectBackupFileInfo? result)
	{
		result = null;

		bool found = false;

		// A new Regex is built on each call; Singleline lets the object name's dot match newlines
		// too.
		var check = new Regex(GetObjectBackupFileNameCheckPattern(backupTypes), RegexOptions.Singleline);

		var match = check.Match(fileName);

		if (match.Success)
		{
			var backupFileNameWithoutExt = match.Groups[BackupNameGroupName].Value;

			if (TryParseBackupTime(match.Groups[BackupTimeGroupName].Value, out var backupAt) &&
				TryParseBackupNameSuffix(match.Groups[BackupTypeGroupName].Value, out var backupType))
			{
				var fileExtension = match.Groups[BackupFileExtensionGroupName].Value;

				var archiveEngines = ArchiveEngineExt.EnumerateKnownArchiveEngines()
					.Where(p => Regex.IsMatch(fileExtension, GetArchiveMainVolumeFileExtensionCheckPattern(p, false), RegexOptions.Singleline))
					.ToArray()
				;

				// Main-volume engines are tried first, volume patterns only if none match. A plain
				// backup extension such as bak matches neither, so it keeps IsMainVolume true with
				// no engines, while a volume extension gives false with the engines that recognise
				// it.
				bool isMainVolume = true;

				if (!archiveEngines.Any())
				{
					// Try to find if it is volume.
					archiveEngines = archiveEngines = ArchiveEngineExt.EnumerateKnownArchiveEngines()
						.Where(p => Regex.IsMatch(fileExtension, GetArchiveVolumeFileExtensionCheckPattern(p, false), RegexOptions.Singleline))
						.ToArray()
					;
					isMainVolume = !archiveEngines.Any();
				}

				result = new ObjectBackupFileInfo
				{
					FileName = fileName,
					FileNameWithoutExtension = backupFileNameWithoutExt,
					FileExtension = fileExtension,
					ObjectName = match.Groups[BackupObjectNameGroupName].Value,
					SourceId = match.Groups[BackupSourceIdGroupName].Value,
					BackupAt = backupAt.Value,
					BackupType = backupType.Value,
					PossibleArchiveEngines = archiveEngines,
					IsMainVolume = isMainVolume,
				};

				found = true;
			}
		}

		return found;
	}

	public static string GetBackupFileExtension(string backupFileName)
	{
		if (_extractBackupFileExtensionPattern is null)
		{
			var archiveEngines = ArchiveEngineExt.EnumerateKnownArchiveEngines().ToArrayIfNotArray();

			// Order is important. Try to find longest extension in case are multiple extension, in such cases choose first matching extension.
			var extensions = archiveEngines.SelectMany(p => p.EnumerateArchiveMainVolumeFileExtensionCheckPatterns(true))
				.Concat(archiveEngines.SelectMany(p => p.EnumerateArchiveVolumeFileExtensionCheckPatterns(true)))
			;

			_extractBackupFileExtensionPattern = $"(?'ext'{string.Join("|", extensions)})$";
		}

		// With no anchor at the start, the match begins at the leftmost position any alternative
		// fits, so a compound extension beats its shorter tail. Without a match, Path.GetExtension
		// returns the last dotted part, e.g. .bak for name.bak.
		var match = Regex.Match(backupFileName, _extractBackupFileExtensionPattern);

		var result = match.Success ? match.Groups["ext"].Value : Path.GetExtension(backupFileName);

		return result;
	}
}
