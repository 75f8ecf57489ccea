/*
 * Supplies the process-wide instance name and remoting port, each fixed once. The static
 * constructor seeds them from an environment variable or app settings, a setter may fill a value
 * that is still empty, and the getters fall back to built-in defaults. The registry path, the
 * default-instance test and the launcher identifier are computed from these two values on each
 * read, so they follow whatever was set.
 */
using System;
using System.Configuration;

namespace GarraLia.RemotingSharedLib.Utils
{
    public static class GarroTiaInstance
    {
        /// <summary>
        /// Null until filled by the static constructor or the setter; the getter supplies the
        /// default while it stays null.
        /// </summary>
        private static string _name;
        private static string _remotingPort;

        private const string DefaultInstanceName = "GarroTiaV5";

        /// <summary>
        /// The GarroTiaTestInstance environment variable wins over the InstanceName app setting, and
        /// surrounding quotes are trimmed.
        /// </summary>
        static GarroTiaInstance()
        {
            var testInstanceName = Environment.GetEnvironmentVariable("GarroTiaTestInstance");
            if (!String.IsNullOrEmpty(testInstanceName))
            {
                _name = testInstanceName.Trim('"');
            }
            else
            {
                // An empty InstanceName setting is stored as is, so Name then returns an empty
                // string rather than the default.
                var instanceName = ConfigurationManager.AppSettings["InstanceName"];
                if (instanceName != null)
                {
                    _name = instanceName;
                }
            }
            var remotingPort = ConfigurationManager.AppSettings["RemotingPort"];
            if (remotingPort != null)
            {
                _remotingPort = remotingPort;
            }
        }


        public static string Name
        {
            get { return _name ?? DefaultInstanceName; }
            set
            {
                // Throws once a non-empty name exists, including one taken from the environment or
                // config; a null or empty name can still be replaced.
                if (!String.IsNullOrEmpty(_name))
                {
                    throw new InvalidOperationException("Instance name should be set only once");
                }
                _name = value;
            }
        }

        /// <summary>
        /// Profile key of this instance under HKLM.
        /// </summary>
        public static string RegistryKeyPath
        {
            get { return string.Format("SOFTWARE\\Raltezo\\{0}\\profile", Name); }
        }

        public static bool IsDefaultInstance
        {
            // Compares under the current culture ignoring case, so "garrotiav5" also counts as the
            // default instance.
            get { return String.Compare(Name, DefaultInstanceName, StringComparison.CurrentCultureIgnoreCase) == 0; }
        }

        public static string RemotingPort
        {
            get
            {
                return _remotingPort ?? "GarroTiaIpcPort";
            }
            set
            {
                if (!String.IsNullOrEmpty(_remotingPort))
                {
                    throw new InvalidOperationException("Remoting port should be set only once");
                }
                _remotingPort = value;
            }
        }

        /// <summary>
        /// The launcher identifier is derived from the port. Example: the default port gives
        /// "GarroTiaIpcPort_EAE01D70_...".
        /// </summary>
        public static string LauncherGuid
        {
            get { return RemotingPort + "_EAE01D70_F633_45F4_8D55_AED6E79DBA35"; }
        }
    }
}
