using Tortevik.SqlBak3.Common.Backup;

namespace Tortevik.SqlBak3.Common.Source.MySql;

/// <summary>
/// What a full (dump) backup records: the schema's hash, the binary log it was taken in, and the chain it starts.
/// </summary>
public sealed record MySqlDumpSpecificInfo(string SchemaHash, MySqlBinaryLogIndexInfo? LastBinaryLog, Guid? ChainId) : BackupSpecificInfo;

/// <summary>
/// What a binary log (incremental) backup records: its first and last binary log files, and the chain of its full backup.
/// </summary>
public sealed record MySqlBinaryLogSpecificInfo(MySqlBinaryLogIndexInfo FirstBinaryLog, MySqlBinaryLogIndexInfo LastBinaryLog, Guid ChainId) : BackupSpecificInfo;
