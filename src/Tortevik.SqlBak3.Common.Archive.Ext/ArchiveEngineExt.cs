/*
 * Extension helpers over ArchiveEngineEnum: they list the known engines, the archive formats each
 * engine supports, and the regular-expression patterns used to recognise main-volume and
 * later-volume file extensions. Callers choose whether each pattern needs a leading escaped
 * period.
 */
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive.Ext
{
	public static class ArchiveEngineExt
	{
		public const string DotNetZip_SingleVolume_FileExtensionCheckPattern = @"(?i:ZIP)";			// *.zip
		public const string DotNetZip_MainVolume_FileExtensionCheckPattern = @"(?i:ZIP)";			// *.zip
		/// <summary>
		/// The vi group captures the volume index. One digit needs a leading zero (z01 to z09), and
		/// longer numbers must not start with zero, so z00 and z010 are rejected while z10 and z100
		/// match.
		/// </summary>
		public const string DotNetZip_Volume_FileExtensionCheckPattern = @"(?i:Z(?'vi'0[1-9]|[1-9]\d+))";	// *.z01-*.z99, *.z100+

		public const string SevenZip_Zip_SingleVolume_FileExtensionCheckPattern = @"(?i:ZIP)";	// *.zip
		public const string SevenZip_Zip_MainVolume_FileExtensionCheckPattern = @"(?i:ZIP\.001)";	// zip.001
		/// <summary>
		/// Starts at 002 because 001 is matched by the main-volume pattern. 0[1-9]\d covers 010 to
		/// 099, and [1-9]\d{2,} covers 100 and above.
		/// </summary>
		public const string SevenZip_Zip_Volume_FileExtensionCheckPattern = @"(?i:ZIP\.(?'vi'00[2-9]|0[1-9]\d|[1-9]\d{2,}))"; // zip.002-zip.999, zip.1000+
		public const string SevenZip_7z_SingleVolume_FileExtensionCheckPattern = @"(?i:7Z)";	// *.7z
		public const string SevenZip_7z_MainVolume_FileExtensionCheckPattern = @"(?i:7Z\.001)";	// *.7z.001
		public const string SevenZip_7z_Volume_FileExtensionCheckPattern = @"(?i:7Z\.(?'vi'00[2-9]|0[1-9]\d|[1-9]\d{2,}))"; // *.7z.002-*.7z.999, *.7z.1000+

		/// <summary>
		/// Built on the first call and reused afterwards. Unknown is left out.
		/// </summary>
		private static ArchiveEngineEnum[] _knownArchiveEngines;

		public static IEnumerable<ArchiveEngineEnum> EnumerateKnownArchiveEngines()
		{
			return _knownArchiveEngines ?? (_knownArchiveEngines = Enum.GetValues<ArchiveEngineEnum>().Where(p => p != ArchiveEngineEnum.Unknown).ToArray());
		}

		/// <summary>
		/// Formats come from the EnumLink attributes on ArchiveFormatEnum members: DotNetZip gives
		/// Zip, and SevenZip gives Zip and SevenZ.
		/// </summary>
		public static IEnumerable<ArchiveFormatEnum> EnumerateSupportedArchiveFormat(this ArchiveEngineEnum archiveEngine)
		{
			return archiveEngine.EnumerateEnumLinks<ArchiveFormatEnum, ArchiveEngineEnum>();
		}

		public static bool IsSupportedArchiveFormat(this ArchiveEngineEnum archiveEngine, ArchiveFormatEnum archiveFormat)
		{
			return archiveEngine.EnumerateSupportedArchiveFormat()
				.Where(p => p == archiveFormat).Any();
		}

		public static IEnumerable<string> EnumerateArchiveMainVolumeFileExtensionCheckPatterns(this ArchiveEngineEnum archiveEngine, bool withPeriod)
		{
			// The escaped period lets a pattern match ".zip" rather than "zip" when the caller
			// tests a whole extension including its dot.
			string prefix = withPeriod ? @"\." : string.Empty;

			switch (archiveEngine)
			{
				case ArchiveEngineEnum.DotNetZip:
					yield return prefix + DotNetZip_MainVolume_FileExtensionCheckPattern;
					break;
				case ArchiveEngineEnum.SevenZip:
					yield return prefix + SevenZip_Zip_SingleVolume_FileExtensionCheckPattern;
					yield return prefix + SevenZip_Zip_MainVolume_FileExtensionCheckPattern;
					yield return prefix + SevenZip_7z_SingleVolume_FileExtensionCheckPattern;
					yield return prefix + SevenZip_7z_MainVolume_FileExtensionCheckPattern;
					break;
				default:
					// Because this is an iterator, the exception for Unknown or any other unlisted
					// engine is thrown only when enumeration starts, not when the method is
					// called.
					throw new ArgumentOutOfRangeException(nameof(archiveEngine), archiveEngine, $"Regular expression patterns for checking the file extension of the main archive volume are not defined.");
			}
		}

		public static IEnumerable<string> EnumerateArchiveVolumeFileExtensionCheckPatterns(this ArchiveEngineEnum archiveEngine, bool withPeriod)
		{
			string prefix = withPeriod ? @"\." : string.Empty;

			switch (archiveEngine)
			{
				case ArchiveEngineEnum.DotNetZip:
					yield return prefix + DotNetZip_Volume_FileExtensionCheckPattern;
					break;
				case ArchiveEngineEnum.SevenZip:
					yield return prefix + SevenZip_Zip_Volume_FileExtensionCheckPattern;
					yield return prefix + SevenZip_7z_Volume_FileExtensionCheckPattern;
					// SevenZip also recognises DotNetZip-style .z01 volume names.
					yield return prefix + DotNetZip_Volume_FileExtensionCheckPattern;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(archiveEngine), archiveEngine, $"Regular expression patterns for checking file extensions of subsequent archive volumes are not defined.");
			}
		}
	}
}
