using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;

namespace GarraLia.ProcessToolbox.Modules
{
    /// <summary>
    /// Settings for a backup scan: the selection, the filters applied to each item in it, which
    /// file kinds to include, and the shadow-copy components chosen.
    /// </summary>
    public class ScanParametersBackup
    {
        /// <summary>
        /// Selection to scan
        /// </summary>
        public IList<ISelectionItem> Selection { get; set; }

        /// <summary>
        /// Filters to apply on each item in selection
        /// </summary>
        public IList<ISelectionFilter> Filters { get; set; }
        public bool IncludeHiddenFiles { get; set; }
        public bool IncludeSystemFiles { get; set; }
        public bool IncludeAccessDeniedFiles { get; set; }
        public IEnumerable<VssSelectedComponent> VssComponents { get; set; }
    }
}
