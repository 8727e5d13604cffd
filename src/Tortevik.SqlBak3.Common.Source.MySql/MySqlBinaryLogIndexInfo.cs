using System.Globalization;

namespace Tortevik.SqlBak3.Common.Source.MySql;

/// <summary>
/// A MySQL binary log file name (<c>binlog.000012</c>), ordered by the number of its extension.
/// </summary>
public sealed record MySqlBinaryLogIndexInfo(string FileName) : IComparable<MySqlBinaryLogIndexInfo>
{
    /// <summary>
    /// Parsed on every comparison, e.g. "binlog.000012" gives 12. A name whose extension is not a
    /// number throws FormatException.
    /// </summary>
    private long Number => long.Parse(Path.GetExtension(FileName).TrimStart('.'), CultureInfo.InvariantCulture);

    /// <summary>
    /// A null other sorts first. Ordering uses the number alone, while record equality compares
    /// FileName text, so "binlog.12" and "binlog.000012" order alike yet are not equal.
    /// </summary>
    public int CompareTo(MySqlBinaryLogIndexInfo? other) => other is null ? 1 : Number.CompareTo(other.Number);

    public override string ToString() => FileName;

    public static explicit operator string(MySqlBinaryLogIndexInfo info) => info.FileName;

    public static bool operator >(MySqlBinaryLogIndexInfo left, MySqlBinaryLogIndexInfo right) => left.CompareTo(right) > 0;

    public static bool operator <(MySqlBinaryLogIndexInfo left, MySqlBinaryLogIndexInfo right) => left.CompareTo(right) < 0;

    public static bool operator >=(MySqlBinaryLogIndexInfo left, MySqlBinaryLogIndexInfo right) => left.CompareTo(right) >= 0;

    public static bool operator <=(MySqlBinaryLogIndexInfo left, MySqlBinaryLogIndexInfo right) => left.CompareTo(right) <= 0;
}
