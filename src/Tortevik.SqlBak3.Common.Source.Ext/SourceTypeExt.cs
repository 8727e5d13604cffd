/*
 * Maps a source type to what is linked to it: backup types and kinds, its single source kind,
 * object types, and event and maintenance handler types. The single-valued lookup throws
 * InvalidOperationException with a message naming the type when there are zero or several links.
 * Object kind resolves through the source kind. The list of known source types is cached the same
 * way as for object types.
 */
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.SqlBak3.Common.Source.MsSql;
using Tortevik.SqlBak3.Common.Source.MySql;
using Tortevik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlBak3.Common.Source.Ext
{
    public static class SourceTypeExt
    {
        static private SourceTypeEnum[]? _knownSourceTypes;

        public static IEnumerable<BackupTypeEnum> EnumerateBackupTypes(this SourceTypeEnum sourceType) => sourceType.EnumerateEnumLinks<BackupTypeEnum, SourceTypeEnum>();
        /// <summary>
        /// Several backup types that share one kind give that kind only once, because of Distinct.
        /// </summary>
        public static IEnumerable<BackupKindEnum> EnumerateBackupKinds(this SourceTypeEnum sourceType) => sourceType.EnumerateBackupTypes().Select(p => p.GetBackupKind()).Distinct();

        /// <summary>
        /// Enumerates the linked backup types again on every call; nothing is cached here.
        /// </summary>
        public static bool IsSupportedBackupKind(this SourceTypeEnum sourceType, BackupKindEnum backupKind) => sourceType.EnumerateBackupKinds().Contains(backupKind);

        public static SourceKindEnum GetSourceKind(this SourceTypeEnum sourceType)
        {
            var res = sourceType.EnumerateEnumLinks<SourceKindEnum, SourceTypeEnum>();
            try
            {
                return res.Single();
            }
            catch (InvalidOperationException exc)
            {
                if (!res.Any())
                    throw new InvalidOperationException($"\"{sourceType}\" source type not found at \"{typeof(SourceKindEnum)}\" type.", exc);

                // A single link means the caught exception came from somewhere other than the
                // count check, so it is rethrown as is.
                if (res.Count() == 1)
                    throw;
                else
                    throw new InvalidOperationException($"\"{sourceType}\" source type found more then once at \"{typeof(SourceKindEnum)}\" type.", exc);
            }
        }

        public static SourceObjectKindEnum GetObjectKind(this SourceTypeEnum sourceType) => sourceType.GetSourceKind().GetObjectKind();

        public static IEnumerable<SourceObjectTypeEnum> EnumerateObjectTypes(this SourceTypeEnum sourceType) => sourceType.EnumerateEnumLinks<SourceObjectTypeEnum, SourceTypeEnum>();

        public static IEnumerable<SourceTypeEnum> EnumerateKnownSourceTypes()
        {
            var res = _knownSourceTypes;
            if (res == null)
            {
                // Leaves out the zero member, which is not counted as a known source type.
                res = Enum.GetValues<SourceTypeEnum>().Where(p => (short)p != 0).ToArray();
                _knownSourceTypes = res;
            }

            return res;
        }

        /// <summary>
        /// Unlike GetSourceKind, these two return every linked handler type and do not check how
        /// many there are.
        /// </summary>
        public static IEnumerable<EventHandlerTypeEnum> EnumerateEventHandlerTypes(this SourceTypeEnum sourceType) => sourceType.EnumerateEnumLinks<EventHandlerTypeEnum, SourceTypeEnum>();
        public static IEnumerable<MaintenanceHandlerTypeEnum> EnumerateMaintenanceHandlerTypes(this SourceTypeEnum sourceType) => sourceType.EnumerateEnumLinks<MaintenanceHandlerTypeEnum, SourceTypeEnum>();
    }
}
