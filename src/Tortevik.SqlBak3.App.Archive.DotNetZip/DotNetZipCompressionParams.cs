/*
 * Holds zip-specific compression settings and turns the app's option enums into DotNetZip values.
 * The archive handler passes any generic params through Cast and then reads the Get methods while
 * configuring a ZipFile. An unset nullable option falls back to its Default constant, and an enum
 * value with no mapping throws DevException. Some settings depend on others: encryption follows
 * whether a password is set, and the method follows the level.
 */
using Tortevik.SqlBak3.App.Archive.Common;
using Tortevik.Common;
using Tortevik.SqlBak3.Common.Archive;
using Tortevik.SqlBak3.Common.Archive.DotNetZip;
using ZipEncryption = Ionic.Zip.EncryptionAlgorithm;
using ZipMethod = Ionic.Zip.CompressionMethod;
using ZlibLevel = Ionic.Zlib.CompressionLevel;

namespace Tortevik.SqlBak3.App.Archive.DotNetZip;

public sealed class DotNetZipCompressionParams : CompressionParams
{
    internal const ZlibLevel DefaultCompressionLevel = ZlibLevel.Default;
    internal const ZipEncryption DefaultEncryptionAlgorithm = ZipEncryption.WinZipAes256;
    internal const ZipMethod DefaultCompressionMethod = ZipMethod.Deflate;
    internal const bool DefaulSaveUnixTimes = true;
    internal const bool DefaulSaveWindowsTimes = true;

    public ZipEncryptionAlgorithmEnum? EncryptionAlgorithm { get; init; } = null;
    public ZipCompressionMethodEnum? CompressionMethod { get; init; } = null;
    public bool? SaveUnixTimes { get; init; } = null;
    public bool? SaveWindowsTimes { get; init; } = null;

    public override ArchiveFormatEnum GetArchiveFormat() => ArchiveFormatEnum.Zip;

    /// <summary>
    /// Five levels map to DotNetZip levels; for example Fast becomes Level3 and Maximum becomes
    /// Level7, and null becomes Default.
    /// </summary>
    internal static ZlibLevel ToDotNetZipCompressionLevel(CompressionLevelEnum? value) => value switch
    {
        null => DefaultCompressionLevel,
        CompressionLevelEnum.None => ZlibLevel.None,
        CompressionLevelEnum.Fastest => ZlibLevel.BestSpeed,
        CompressionLevelEnum.Fast => ZlibLevel.Level3,
        CompressionLevelEnum.Normal => ZlibLevel.Default,
        CompressionLevelEnum.Maximum => ZlibLevel.Level7,
        CompressionLevelEnum.Ultra => ZlibLevel.BestCompression,
        _ => throw new DevException($"Unknown {nameof(CompressionLevel)} \"{value}\"."),
    };

    internal static ZipEncryption ToDotNetZipEncryptionAlgorithm(ZipEncryptionAlgorithmEnum? value) => value switch
    {
        null => DefaultEncryptionAlgorithm,
        ZipEncryptionAlgorithmEnum.None => ZipEncryption.None,
        ZipEncryptionAlgorithmEnum.PkzipWeak => ZipEncryption.PkzipWeak,
        ZipEncryptionAlgorithmEnum.WinZipAes128 => ZipEncryption.WinZipAes128,
        ZipEncryptionAlgorithmEnum.WinZipAes256 => ZipEncryption.WinZipAes256,
        _ => throw new DevException($"Unknown {nameof(EncryptionAlgorithm)} \"{value}\"."),
    };

    internal static ZipMethod ToDotNetZipCompressionMethod(ZipCompressionMethodEnum? value) => value switch
    {
        null => DefaultCompressionMethod,
        ZipCompressionMethodEnum.Deflate => ZipMethod.Deflate,
        ZipCompressionMethodEnum.BZip2 => ZipMethod.BZip2,
        _ => throw new DevException($"Unknown {nameof(CompressionMethod)} \"{value}\"."),
    };

    /// <summary>
    /// Params already of this type are returned as they are. Any other params are copied into a new
    /// instance with only the shared settings. The zip-only options stay null, so a password then
    /// brings WinZipAes256 encryption by default.
    /// </summary>
    internal static DotNetZipCompressionParams Cast(ICompressionParams compressionParams) =>
        compressionParams is DotNetZipCompressionParams result
            ? result
            : new()
            {
                WorkingFolder = compressionParams.WorkingFolder,
                Password = compressionParams.Password,
                CompressionLevel = compressionParams.CompressionLevel,
                CompressionProgress = compressionParams.CompressionProgress,
                MaxVolumeSize = compressionParams.MaxVolumeSize,
                EncryptionAlgorithm = null
            };

    /// <summary>
    /// Without a password there is no encryption, whatever EncryptionAlgorithm says. With a
    /// password and no algorithm set, WinZipAes256 is used.
    /// </summary>
    internal ZipEncryption GetEncryptionAlgorithm() => Password is null
        ? ZipEncryption.None
        : ToDotNetZipEncryptionAlgorithm(EncryptionAlgorithm);

    internal ZlibLevel GetCompressionLevel() => ToDotNetZipCompressionLevel(CompressionLevel);

    /// <summary>
    /// A level of None forces the stored method, whatever CompressionMethod says. For example,
    /// level None with BZip2 still gives ZipMethod.None.
    /// </summary>
    internal ZipMethod GetCompressionMethod() => GetCompressionLevel() == ZlibLevel.None
        ? ZipMethod.None
        : ToDotNetZipCompressionMethod(CompressionMethod);

    /// <summary>
    /// Unix and Windows timestamps are both written unless turned off explicitly.
    /// </summary>
    internal bool GetSaveUnixTimes() => SaveUnixTimes ?? DefaulSaveUnixTimes;

    internal bool GetSaveWindowsTimes() => SaveWindowsTimes ?? DefaulSaveWindowsTimes;
}
