/*
 * Serializable selection item that names a custom application file by its path, and can also keep
 * the file object it was built from.
 */
using System;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.SystemIO {
    [Serializable]
    public class CustomApplicationItem : SelectionItem {
        public CustomApplicationItem(string fileName, FileAttributeType type)
            : base(fileName, type) {
        }

        /// <summary>
        /// A null file throws here, because FullName is read before the base constructor runs; the
        /// path-only constructor leaves File null.
        /// </summary>
        public CustomApplicationItem(IFileInfo file, FileAttributeType type) : base(file.FullName, type) {
            File = file;
        }

        public IFileInfo File { get; set; }
    }
}
