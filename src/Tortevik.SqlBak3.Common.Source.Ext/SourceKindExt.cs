/*
 * Resolves a source kind to the source types and the single object kind linked to it, using the
 * generic EnumerateEnumLinks lookup on the enum value.
 */
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tortevik.SqlBak3.Common.Source.Ext
{
    public static class SourceKindExt
    {
        public static IEnumerable<SourceTypeEnum> EnumerateSourceTypes(this SourceKindEnum sourceKind) => sourceKind.EnumerateEnumLinks<SourceTypeEnum, SourceKindEnum>();

        public static SourceObjectKindEnum GetObjectKind(this SourceKindEnum sourceKind)
        {
            var res = sourceKind.EnumerateEnumLinks<SourceObjectKindEnum, SourceKindEnum>();
            try
            {
                // Single throws InvalidOperationException when there are zero or several links;
                // the catch then inspects the sequence again to report which case applied.
                return res.Single();
            }
            catch (InvalidOperationException exc)
            {
                if (!res.Any())
                    throw new InvalidOperationException($"\"{sourceKind}\" source data type not found at \"{typeof(SourceKindEnum)}\" type.", exc);

                // Exactly one link means the exception did not come from the count check, so it is
                // rethrown unchanged.
                if (res.Count() == 1)
                    throw;
                else
                    throw new InvalidOperationException($"\"{sourceKind}\" source dara type found more then once at \"{typeof(SourceKindEnum)}\" type.", exc);
            }
        }
    }
}
