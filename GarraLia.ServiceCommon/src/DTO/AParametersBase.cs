/*
 * Base for the parameter classes: temp folder, diagnostics flag and storage type shared by every
 * derived set.
 */
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ServiceCommon.DTO
{
    public abstract class AParametersBase
    {
        public string TempFolder { get; set; }
        public bool IsDiagnostics { get; set; }
        public SaveSetStorageType StorageType { get; set; }
    }
}
