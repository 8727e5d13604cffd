/*
 * Lists each JobTypeEnum value except Unknown, building the array on the first call and reusing
 * the cached array afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Tortevik.SqlBak3.Common.Jobs.Ext;

[PublicAPI]
public static class JobTypeExt {
    private static JobTypeEnum[]? _knownJobTypes;

    public static IEnumerable<JobTypeEnum> EnumerateKnownJobTypes() {
        return _knownJobTypes ??= Enum.GetValues<JobTypeEnum>()
            .Where(static p => p != JobTypeEnum.Unknown)
            .ToArray();
    }
}
