namespace Tortevik.SqlBak3.Common.Storage;

/// <summary>
/// Where a storage keeps its files (server, port, bucket...), for the job-run trace.
/// </summary>
public class StorageLocationInfo(params (string Key, string Value)[] items)
{
	public IReadOnlyList<(string Key, string Value)> Items { get; } = items;

	/// <summary>
	/// E.g. ("Server", "host"), ("Port", "21") gives "Server: host, Port: 21"; no items give an
	/// empty string.
	/// </summary>
	public override string ToString() => string.Join(", ", Items.Select(p => $"{p.Key}: {p.Value}"));
}
