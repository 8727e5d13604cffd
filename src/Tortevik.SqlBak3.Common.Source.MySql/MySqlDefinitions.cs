/*
 * Holds one fixed object-name string used for MySQL binary log items.
 */
namespace Tortevik.SqlBak3.Common.Source.MySql
{
    public static class MySqlDefinitions
    {
        #region Properties

        public const string MySqlBinaryLogObjectName = "my-bin-log";

        #endregion
    }
}
