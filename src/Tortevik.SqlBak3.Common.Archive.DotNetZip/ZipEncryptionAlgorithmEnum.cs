/*
 * Declares the encryption choices for DotNetZip archives, from none to AES-256, and mirrors the
 * serialized names as string constants so other code can refer to them by constant.
 */
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive.DotNetZip
{
	[EnumName("DNZ_EA")]
	public enum ZipEncryptionAlgorithmEnum : short
	{
		[System.Runtime.Serialization.EnumMember(Value = @"none")]
		None = 0,

		/// <summary>
		/// The serialized name is zipcrypto, not the member name, so string lookups must use the
		/// EnumMember value.
		/// </summary>
		[System.Runtime.Serialization.EnumMember(Value = @"zipcrypto")]
		PkzipWeak = 1,

		[System.Runtime.Serialization.EnumMember(Value = @"aes128")]
		WinZipAes128 = 2,

		[System.Runtime.Serialization.EnumMember(Value = @"aes256")]
		WinZipAes256 = 3,
	}

	public static class ZipEncryptionAlgorithmEnumDefs
	{
		public const string EnumName = @"DNZ_EA";

		public const string None_EnumMember = @"none";
		public const string PkzipWeak_EnumMember = @"zipcrypto";
		public const string WinZipAes128_EnumMember = @"aes128";
		public const string WinZipAes256_EnumMember = @"aes256";
	}
}
