using System;
using System.IO;

namespace GarraLia.RemotingSharedLib.Utils
{
    public class CustomApplicationPathHelper
    {
        public static string GetCustomApplicationId(string path)
        {
            return GetVirtualPath(path, 1);
        }

        public static string GetVMwareVmUuid(string path)
        {
            return GetVirtualPath(path, 2);
        }

        public static string CreateVMwareVirtualPath(string appId, string vmName)
        {
            return string.Format(@"{0}\{1}\{2}", "Custom Applications", appId, vmName);
        }

        /// <summary>
        /// Empty segments are dropped, so a leading separator does not shift indexes. "Custom
        /// Applications\app\vm" gives "app" at index 1 and "vm" at index 2. Too few segments gives
        /// null. The backslash that CreateVMwareVirtualPath writes splits on every OS.
        /// </summary>
        private static string GetVirtualPath(string path, int index)
        {
            string[] parts = path.Split(new[] { '\\', Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            
            if (parts.Length > index)
            {
                return parts[index];
            }

            return null;
        }
    }
}
