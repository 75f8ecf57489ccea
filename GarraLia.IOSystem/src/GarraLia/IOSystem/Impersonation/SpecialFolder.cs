using System;
using System.IO;

namespace GarraLia.IOSystem.Impersonation
{
    /// <summary>
    /// The service's data folder. It defaults to "GarraLia" under the machine-wide application data
    /// folder; the service start replaces it with the registry value DataFolder when that is set.
    /// </summary>
    public static class SpecialFolder
    {
        private static string _commonApplicationData;

        public static string CommonApplicationData
        {
            get
            {
                return _commonApplicationData ??
                       (_commonApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarraLia"));
            }
            set { _commonApplicationData = value; }
        }
    }
}
