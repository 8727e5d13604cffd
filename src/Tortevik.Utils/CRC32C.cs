namespace Tortevik.Utils;

/// <summary>
/// An implementation of the CRC-32C algorithm.
/// </summary>
/// <remarks>Initializes a new instance of <see cref="CRC32C"/> class.</remarks>
/// <seealso cref="CRC32"/>
public class CRC32C : CRC32Base
{
    /// <summary>
    /// Initializes a new instance of <see cref="CRC32C"/> class.
    /// </summary>
    public CRC32C()
        : base(true)
    {
    }

    /// <inheritdoc />
    protected override SafeProxy Proxy
        => _proxy;

    /// <summary>
    /// Creates a new instance of the <see cref="CRC32C"/> class.
    /// </summary>
    /// <returns>A new instance of the <see cref="CRC32C"/> class.</returns>
    public static CRC32C Create() => new CRC32C();

    #region Helpers

    /// <summary>
    /// Reflected Castagnoli polynomial, which the right-shifting table build expects. Being static,
    /// all instances share one proxy and table.
    /// </summary>
    private static readonly SafeProxy _proxy = new SafeProxy(0x82F63B78);

    #endregion
}
