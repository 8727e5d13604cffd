namespace Tortevik.SqlBak3.App.Job.Source.Settings.MsSql
{
    /// <summary>
    /// Mutable, unlike the init-only settings around it. Both names start as null.
    /// </summary>
    public class MsSqlDatabaseFileSettings
    {
        #region Properties

        public string LogicalName { get; set; } = null;

        public string PhysicalName { get; set; } = null;

        #endregion
    } // end of class
} // end of namespace
