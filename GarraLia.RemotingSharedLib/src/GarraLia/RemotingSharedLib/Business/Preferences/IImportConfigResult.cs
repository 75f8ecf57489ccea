/*
 * Result of a configuration import: a general-configuration flag plus the imported custom
 * applications and save sets.
 */
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    public interface IImportConfigResult
    {
        bool Config { get; set; }
        IList<ImportCustomApplication> CustomApplications { get; set; }
        IList<SaveSetElement> SaveSets { get; set; }
    }
}
