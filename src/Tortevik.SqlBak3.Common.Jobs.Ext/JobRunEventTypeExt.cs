/*
 * Sorts job run event types into job, backup operation and restore operation groups by their short
 * value, and lists the event handler types linked to an event type.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Jobs.Ext;

[PublicAPI]
public static class JobRunEventTypeExt {
    /// <summary>
    /// Each group is a block of twenty values: 25 lies between 20 and 39, so it counts as a backup
    /// operation event.
    /// </summary>
    public static bool IsJobEvent(this JobRunEventTypeEnum value) => ((short)value).IsBetween((short)0, (short)19);
    public static bool IsBackupOperationEvent(this JobRunEventTypeEnum value) => ((short)value).IsBetween((short)20, (short)39);
    public static bool IsRestoreOperationEvent(this JobRunEventTypeEnum value) => ((short)value).IsBetween((short)40, (short)59);

    public static IEnumerable<EventHandlerTypeEnum> EnumerateEventHandlerTypes(this JobRunEventTypeEnum eventType) => eventType.EnumerateEnumLinks<EventHandlerTypeEnum, JobRunEventTypeEnum>();
}
