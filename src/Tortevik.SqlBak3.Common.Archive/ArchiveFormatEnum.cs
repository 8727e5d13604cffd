using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive
{
	/// <summary>
	/// Archive format.
	/// This enumeration declares the supported archive formats by archiver engine.
	/// </summary>
	[EnumName(@"AF")]
	public enum ArchiveFormatEnum : short
	{
		/// <summary>
		/// Unknown links only to the Unknown engine, which EnumerateKnownArchiveEngines leaves out.
		/// </summary>
		[EnumLink(typeof(ArchiveEngineEnum), ArchiveEngineEnum.Unknown)]
		[EnumMember(Value = @"unknown")]
		Unknown = 0,

		/// <summary>
		/// A format may carry several EnumLink attributes, and each one adds an engine that
		/// supports it.
		/// </summary>
		[EnumLink(typeof(ArchiveEngineEnum), ArchiveEngineEnum.DotNetZip)]
		[EnumLink(typeof(ArchiveEngineEnum), ArchiveEngineEnum.SevenZip)]
		[EnumMember(Value = @"zip")]
		Zip = 1,

		[EnumLink(typeof(ArchiveEngineEnum), ArchiveEngineEnum.SevenZip)]
		[EnumMember(Value = @"7z")]
		SevenZ = 2,
	}

	/// <summary>
	/// Archive format enumerated defintion.
	/// </summary>
	public static class ArchiveFormatEnumDefs
	{
		public const string EnumName = @"AF";

		public const string Unknown_EnumMember = @"unknown";
		public const string Zip_EnumMember = @"zip";
		public const string SevenZ_EnumMember = @"7z";
	}
}
