/*
 * Compression methods for zip archives written by the SevenZip engine. It is a separate type from
 * the DotNetZip enum of the same name and, unlike that one, offers Deflate64. The namespace tells
 * the two apart.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive.SevenZip
{
	[EnumName("SZ_ZIPCM")]
	public enum ZipCompressionMethodEnum : short
	{
		[EnumMember(Value = @"deflate")]
		Deflate = 0,

		[EnumMember(Value = @"deflate64")]
		Deflate64 = 1,

		[EnumMember(Value = @"bzip2")]
		BZip2 = 2,
	}

	public static class ZipCompressionMethodEnumDefs
	{
		public const string EnumName = @"SZ_ZIPCM";

		public const string Deflate_EnumMember = @"deflate";
		public const string Deflate64_EnumMember = @"deflate64";
		public const string BZip2_EnumMember = @"bzip2";
	}
}
