/*
 * Result of importing a configuration: a Config flag plus the imported save sets.
 */
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    public interface IImportConfigResult
    {
        bool Config { get; set; }
        IList<SaveSetElement> SaveSets { get; set; }
    }
}
