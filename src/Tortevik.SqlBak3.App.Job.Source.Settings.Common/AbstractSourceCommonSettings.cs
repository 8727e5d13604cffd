using System;

namespace Tortevik.SqlBak3.App.Job.Source.Settings.Common
{
    public abstract class AbstractSourceCommonSettings
    {
        #region Methods for internal use

        /// <summary>
        /// Internal abstract, so a concrete subclass can only be written inside this assembly.
        /// </summary>
        internal abstract String GetDefaultName();

        #endregion
    } // end of class
} // end of namespace
