/*
 * Compression levels stored as a short with serialized lowercase names. The numbers step by two
 * after Fastest (1, 3, 5, 7, 9), with None as zero, so the gaps carry no member.
 * CompressionLevelEnumDefs mirrors the names.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive
{
	[EnumName("CL")]
	public enum CompressionLevelEnum : short
	{
		[EnumMember(Value = @"none")]
		None = 0,

		[EnumMember(Value = @"fastest")]
		Fastest = 1,

		[EnumMember(Value = @"fast")]
		Fast = 3,

		[EnumMember(Value = @"normal")]
		Normal = 5,

		[EnumMember(Value = @"maximum")]
		Maximum = 7,

		[EnumMember(Value = @"ultra")]
		Ultra = 9,
	}

	public static class CompressionLevelEnumDefs
	{
		public const string EnumName = @"CL";
	
		public const string None_EnumMember = @"none";
		public const string Fastest_EnumMember = @"fastest";
		public const string Fast_EnumMember = @"fast";
		public const string Normal_EnumMember = @"normal";
		public const string Maximum_EnumMember = @"maximum";
		public const string Ultra_EnumMember = @"ultra";
	}
}
