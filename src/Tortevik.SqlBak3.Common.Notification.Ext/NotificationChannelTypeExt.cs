/*
 * Lists each NotificationChannelTypeEnum value except Unknown, building the array on the first
 * call and reusing the cached array afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Tortevik.SqlBak3.Common.Notification.Ext;

[PublicAPI]
public static class NotificationChannelTypeExt {
    private static NotificationChannelTypeEnum[]? _knownNotificationChannelTypes;

    public static IEnumerable<NotificationChannelTypeEnum> EnumerateKnownNotificationChannelTypes() {
        // Enum.GetValues yields values in order of their underlying numbers, so the cached array
        // keeps that order.
        return _knownNotificationChannelTypes ??= Enum.GetValues<NotificationChannelTypeEnum>()
            .Where(static p => p != NotificationChannelTypeEnum.Unknown)
            .ToArray();
    }
}
