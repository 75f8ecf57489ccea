using System;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Config import result
    /// </summary>
    [Serializable]
    public class ImportConfigResult : IImportConfigResult
    {
        #region IImportConfigResult Members

        /// <summary>
        /// Restored global application configuration.
        /// </summary>
        public bool Config { get; set; }

        /// <summary>
        /// List of save set which configuration we tried to restore.
        /// </summary>
        public IList<SaveSetElement> SaveSets { get; set; }

        #endregion
    }
}
