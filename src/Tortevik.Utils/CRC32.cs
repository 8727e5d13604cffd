namespace Tortevik.Utils;

/// <summary>
/// An implementation of the CRC-32 algorithm.
/// </summary>
/// <remarks>Initializes a new instance of <see cref="CRC32"/> class.</remarks>
/// <seealso cref="CRC32C"/>
public class CRC32 : CRC32Base
{
    /// <summary>
    /// Initializes a new instance of <see cref="CRC32"/> class.
    /// </summary>
    public CRC32()
        : base(true)
    {
    }

    /// <inheritdoc />
    protected override SafeProxy Proxy
        => _proxy;

    /// <summary>
    /// Creates a new instance of the <see cref="CRC32"/> class.
    /// </summary>
    /// <returns>A new instance of the <see cref="CRC32"/> class.</returns>
    public static CRC32 Create() => new();

    #region Helpers

    /// <summary>
    /// Reflected form of the standard CRC-32 polynomial, which the right-shifting table build
    /// expects. Being static, all instances share one proxy and table.
    /// </summary>
    private static readonly SafeProxy _proxy = new SafeProxy(0xEDB88320);

    #endregion
}
