/*
 * Zip encryption choices for the SevenZip engine. Unlike the DotNetZip enum, it has no none member
 * and numbers AES256 as 3, so stored numeric values cannot be exchanged between the two enums.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive.SevenZip
{
	[EnumName("SZ_ZIPEA")]
	public enum ZipEncryptionAlgorithmEnum : short
	{
		[EnumMember(Value = @"zipcrypto")]
		ZipCrypto = 0,

		[EnumMember(Value = @"aes128")]
		AES128 = 1,

		[EnumMember(Value = @"aes256")]
		AES256 = 3,
	}

	public static class ZipEncryptionAlgorithmEnumDefs
	{
		public const string EnumName = @"SZ_ZIPEA";

		public const string ZipCrypto_EnumMember = @"zipcrypto";
		public const string AES128_EnumMember = @"aes128";
		public const string AES256_EnumMember = @"aes256";
	}
}
