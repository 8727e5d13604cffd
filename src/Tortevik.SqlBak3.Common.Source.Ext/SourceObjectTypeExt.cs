/*
 * Lists the known object types and maps an object type to its single linked source type, and from
 * there to an object kind. The known-types list is built once from the enum values and cached in a
 * static field. The object-kind lookup goes from object type to source type, then to source kind,
 * then to object kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortevik.SqlBak3.Common.Backup;
using Tortevik.SqlBak3.Common.EventHandler;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.SqlBak3.Common.Backup.Ext;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Source.Ext
{
    public static class SourceObjectTypeExt
    {
        #region Fields

        /// <summary>
        /// Filled on the first call with no lock, so racing first calls each build an equal array
        /// and the last store wins.
        /// </summary>
        private static SourceObjectTypeEnum[]? _knownSourceObjectTypes;

        #endregion Fields

        #region Methods

        public static IEnumerable<SourceObjectTypeEnum> EnumerateKnownObjectTypes()
        {
            var res = _knownSourceObjectTypes;
            if (res == null)
            {
                // Value 0 is excluded, so an enum with members 0, 1 and 2 yields only 1 and 2.
                res = Enum.GetValues<SourceObjectTypeEnum>().Where(p => (short)p != 0).ToArray();
                _knownSourceObjectTypes = res;
            }

            return res;
        }

        public static SourceTypeEnum GetSourceType(this SourceObjectTypeEnum objectType)
        {
            var res = objectType.EnumerateEnumLinks<SourceTypeEnum, SourceObjectTypeEnum>();
            try
            {
                return res.Single();
            }
            catch (InvalidOperationException exc)
            {
                if (!res.Any())
                    throw new InvalidOperationException($"\"{objectType}\" object type not found at \"{typeof(SourceTypeEnum)}\" type.", exc);

                if (res.Count() == 1)
                    throw;
                else
                    throw new InvalidOperationException($"\"{objectType}\" source type found more then once at \"{typeof(SourceTypeEnum)}\" type.", exc);
            }
        }

        public static SourceObjectKindEnum GetObjectKind(this SourceObjectTypeEnum objectType) => objectType.GetSourceType().GetObjectKind();

        #endregion Methods
    }
}
