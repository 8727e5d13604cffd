/*
 * Collects the default archive settings for each engine: DotNetZip uses Deflate with AES-256, and
 * SevenZip uses the 7z format at normal process priority, with separate defaults for 7z and zip
 * output.
 */
using Tortevik.SqlBak3.Common.Archive.SevenZip;

namespace Tortevik.SqlBak3.Common.Archive
{
	public static class ArchiveDefaults
	{
		public static class DotNetZipDefaults
		{
			public const DotNetZip.ZipCompressionMethodEnum CompressionMethod = DotNetZip.ZipCompressionMethodEnum.Deflate;
			public const DotNetZip.ZipEncryptionAlgorithmEnum EncryptionAlgorithm = DotNetZip.ZipEncryptionAlgorithmEnum.WinZipAes256;
		}

		public static class SevenZipDefaults
		{
			public const ArchiveFormatEnum ArchiveFormat = ArchiveFormatEnum.SevenZ;

			public const System.Diagnostics.ProcessPriorityClass PriorityClass = System.Diagnostics.ProcessPriorityClass.Normal;
			/// <summary>
			/// Declared static readonly because a nullable int cannot be const. Null leaves the
			/// thread count unset.
			/// </summary>
			public static readonly int? ThreadsCount = null;

			public static class SevenZDefaults
			{
				public const SevenZCompressionMethodEnum CompressionMethod = SevenZCompressionMethodEnum.LZMA2;
				public const bool EncryptArchiveHeader = false;
				public const bool CreateSolidArchive = false;
			}

			public static class ZipDefaults
			{
				public const SevenZip.ZipCompressionMethodEnum CompressionMethod = SevenZip.ZipCompressionMethodEnum.Deflate;
				public const SevenZip.ZipEncryptionAlgorithmEnum EncryptionAlgorithm = SevenZip.ZipEncryptionAlgorithmEnum.AES256;
			}
		}
	}
}
