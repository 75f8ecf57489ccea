using GarraLia.ServiceCommon.SystemIO;
using System.Globalization;
using System.IO;
using Unity;

namespace GarraLia.ServiceCommon.Business
{
    /// <summary>
    /// Helper class to construct save set paths.
    /// </summary>
    public class SaveSetPathHelper
    {
        /// <summary>
        /// Gets or sets the file system.
        /// </summary>
        [Dependency]
        public IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Gets the path to the folder containing the SQLite files for save sets.
        /// </summary>
        public string SaveSetFolderPath
        {
            get
            {
                // Every save set folder lives under CommonApplicationData\SaveSets.
                return Path.Combine(FileSystem.CommonApplicationData, "SaveSets");
            }
        }

        /// <summary>
        /// Gets the path to the folder containing the SQLite file for a given save set.
        /// </summary>
        /// <param name="saveSetId">The save set id.</param>
        /// <returns>The path to the folder.</returns>
        public string GetDatabaseFolderPath(long saveSetId)
        {
            // The invariant culture keeps the folder name digits-only on every locale; for
            // example, 42 gives SaveSets\42.
            return Path.Combine(SaveSetFolderPath, saveSetId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets the path to the folder containing the disconnected SQLite file for a given save set.
        /// </summary>
        /// <param name="saveSetId">The save set id.</param>
        /// <returns>The path to the folder.</returns>
        public string GetDisconnectedDatabaseFolderPath(long saveSetId)
        {
            // The disconnected database sits in a subfolder of the save set's own folder, for
            // example SaveSets\42\Disconnected.
            return Path.Combine(SaveSetFolderPath, saveSetId.ToString(CultureInfo.InvariantCulture), "Disconnected");
        }
    }
}
