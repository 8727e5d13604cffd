/*
 * Declares the compression methods offered by the DotNetZip engine as short-backed values with
 * lowercase serialized names, and repeats the enum name and each member string as constants in
 * ZipCompressionMethodEnumDefs.
 */
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive.DotNetZip
{
	[EnumName("DNZ_CM")]
	public enum ZipCompressionMethodEnum : short
	{
		[System.Runtime.Serialization.EnumMember(Value = @"deflate")]
		Deflate = 0,

		[System.Runtime.Serialization.EnumMember(Value = @"bzip2")]
		BZip2 = 1,
	}

	public static class ZipCompressionMethodEnumDefs
	{
		public const string EnumName = @"DNZ_CM";

		public const string Deflate_EnumMember = @"deflate";
		public const string BZip2_EnumMember = @"bzip2";
	}
}
