using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.BackupChain;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;

namespace Tortevik.SqlBak3.BackupChain.Builders;

/// <summary>
/// Построитель цепочки MySql бэкапов
/// </summary>
internal class MySqlBackupChainBuilder : AbstractBackupChainBuilder
{
    /// <inheritdoc />
    public MySqlBackupChainBuilder(ILogger logger) : base(logger)
    {
    }

    /// <inheritdoc />
    public override IAsyncEnumerable<T> GetBackupChainAsync<T>(IBackupChainBuilderContext<T> builderContext, DateTimeOffset? restorePoint)
    {
        // A local iterator, so a token passed through WithCancellation reaches GetBackupsAsync.
        return BuildBackupChainAsync();

        async IAsyncEnumerable<T> BuildBackupChainAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            T[] backups = await builderContext.GetBackupsAsync(SourceTypeEnum.MySql.EnumerateBackupTypes(), cancellationToken).ConfigureAwait(false);

            // Ограничиваем перечень полных бэкапов только теми, что были сделаны "до" restorePoint для исключения лишних
            T[] fullBackups = backups.Where(p => p.BackupType.GetBackupKind() == BackupKindEnum.Full && (restorePoint == null || p.BackupAt <= restorePoint.Value)).ToArray();

            // Ищем полный бэкап (последний)
            T? fullBackup = fullBackups.OrderByDescending(p => p.BackupAt).FirstOrDefault();

            // Ищем все остальные полные бэкапы (they are not restored: the newest full backup holds what they hold)
            T[] otherFullBackups = fullBackups.Where(p => !Equals(p, fullBackup)).ToArray();

            // Ищем дифференциальный бэкап
            BackupTypeEnum[] differentialBackupTypes = SourceTypeEnum.MySql.EnumerateBackupTypes().Where(p => p.GetBackupKind() == BackupKindEnum.Differential).ToArray();
            // The newest differential at or before the restore point.
            T? differentialBackup = backups
                .Where(p => (restorePoint == null || p.BackupAt <= restorePoint.Value) && differentialBackupTypes.Contains(p.BackupType))
                .OrderByDescending(p => p.BackupAt)
                .FirstOrDefault();

            T[] binLogBackups = Array.Empty<T>();

            // Вычисляем, есть ли необходимость в binlog бэкапах (нужно когда все полные или дифференциальные бэкапы были сделаны ДО точки восстановления)
            if (fullBackup != null)
            {
                // Binlogs start after the newer of the full and the differential. They are not cut
                // at the restore point. Example: full at 10:00, differential at 12:00, binlogs at
                // 11:00 and 13:00: only 13:00 is taken.
                T fullBackupForBinLog = differentialBackup != null && differentialBackup.BackupAt > fullBackup.BackupAt
                    ? differentialBackup
                    : fullBackup;

                binLogBackups = backups
                    .Where(p => p.BackupType == BackupTypeEnum.MySQL_BinaryLog && p.BackupAt > fullBackupForBinLog.BackupAt)
                    .OrderBy(p => p.BackupAt)
                    .ToArray();
            }

            // Формируем цепочку
            if (fullBackup != null)
            {
                // Полный последний бэкап
                yield return fullBackup;

                // Дифференциальный бэкап
                if (differentialBackup != null && differentialBackup.BackupAt > fullBackup.BackupAt)
                {
                    yield return differentialBackup;
                }

                // Все бин логи
                foreach (T backupItemInfo in binLogBackups)
                {
                    yield return backupItemInfo;
                }
            }

            // Полных бэкапов нет
            if (fullBackup == null)
            {
                // Цепочка может жить только при наличии дифференциальных бэкапов (реплика)
                if (differentialBackup != null)
                {
                    // Ищем все другие дифференциальные бэкапы (что были раньше последнего и могут относиться к одной цепочке)
                    T[] additionalDifferentialBackupItems = backups
                        .Where(p => p.BackupAt < differentialBackup.BackupAt && differentialBackupTypes.Contains(p.BackupType))
                        .OrderBy(p => p.BackupAt)
                        .ToArray();

                    // Все дифференциальные
                    foreach (T backupItemInfo in additionalDifferentialBackupItems)
                    {
                        yield return backupItemInfo;
                    }

                    // Последний дифференциальный бэкап
                    yield return differentialBackup;

                    // Ищем все бин логи (что были после последнего дифференциального бэкапа и могут относиться к одной цепочке)
                    binLogBackups = backups
                        .Where(p => p.BackupType == BackupTypeEnum.MySQL_BinaryLog && p.BackupAt > differentialBackup.BackupAt)
                        .OrderBy(p => p.BackupAt)
                        .ToArray();

                    // Все бин логи
                    foreach (T backupItemInfo in binLogBackups)
                    {
                        yield return backupItemInfo;
                    }
                }
            }
        }
    }
}
