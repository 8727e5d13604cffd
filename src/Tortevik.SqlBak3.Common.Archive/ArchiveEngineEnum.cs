/*
 * Identifies the archive engine, stored as a short and serialized under lowercase names. DotNetZip
 * serializes as zip, and Unknown is excluded from EnumerateKnownArchiveEngines.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive
{
	/// <summary>
	/// Archive engine enum.
	/// </summary>
	[EnumName("AE")]
	public enum ArchiveEngineEnum : short
	{
		[EnumMember(Value = @"unknown")]
		Unknown = 0,

		[EnumMember(Value = @"zip")]
		DotNetZip = 1,

		[EnumMember(Value = @"7zip")]
		SevenZip = 2,
	}

	/// <summary>
	/// Archive engine enum its.
	/// </summary>
	public static class ArchiveEngineEnumDefs
	{
		public const string EnumName = @"AE";

		public const string Unknown_EnumMember = @"unknown";
		public const string DotNetZip_EnumMember = @"zip";
		public const string SevenZip_EnumMember = @"7zip";
	}
}
