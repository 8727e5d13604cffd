/*
 * Lists the compression methods for 7z archives made with the SevenZip engine, with LZMA2 numbered
 * zero. The lowercase serialized names are mirrored as constants in
 * SevenZCompressionMethodEnumDefs, which must stay equal to the EnumName and EnumMember values.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive.SevenZip
{
	// https://sevenzip.osdn.jp/chm/cmdline/switches/method.htm
	[EnumName("SZ_7ZCM")]
	public enum SevenZCompressionMethodEnum : short
	{
		[EnumMember(Value = @"lzma2")]
		LZMA2 = 0,

		[EnumMember(Value = @"lzma")]
		LZMA = 1,

		[EnumMember(Value = @"deflate")]
		Deflate = 2,

		[EnumMember(Value = @"bzip2")]
		BZip2 = 3,
	}

	public static class SevenZCompressionMethodEnumDefs
	{
		public const string EnumName = @"SZ_7ZCM";

		public const string LZMA2_EnumMember = @"lzma2";
		public const string LZMA_EnumMember = @"lzma";
		public const string Deflate_EnumMember = @"deflate";
		public const string BZip2_EnumMember = @"bzip2";
	}
}
