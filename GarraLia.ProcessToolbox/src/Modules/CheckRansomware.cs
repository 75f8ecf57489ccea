/*
 * Checks a canary file in the common application data folder before a task runs. The file is
 * hashed through the crypto service and the bytes are compared with a stored hex digest. If the
 * file is missing or altered, a ransomware alert is sent when enabled, the reason is logged and a
 * RansomwareException is thrown.
 */
using System.Linq;
using Unity;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using NLog;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ProcessToolbox.Modules
{
    /// <inheritdoc />
    /// <summary>
    /// This class uses a honey file (AKA Honeypot) to detect a really early stage of ransomware infection
    /// </summary>
    public class CheckRansomware : IProcessTask
    {
        private const string HoneypotFilename = "Honeypot.pdf";
        /// <summary>
        /// Compared byte by byte with the computed hash after conversion by FromHex.
        /// </summary>
        private const string HoneypotMD5 = "09FF48D02FC6AD954F884180010968BE";

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public IPreferencesManager AppPreferences { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public ICryptoService CryptoService { get; set; }

        [Dependency]
        public ReportInfo BackupsInfo { get; set; }

        public void Start()
        {
            var filename = FileSystem.Path.Combine(FileSystem.CommonApplicationData, HoneypotFilename);
            var hash = GetHash(filename);

            // The reason is built before the check so it is ready for the log line; when the hash
            // matches it goes unused.
            var reason = hash == null ? "not found" : "has invalid hash (found " + hash.ToHex() + " but expect " + HoneypotMD5 + ")";

            // A missing file and a mismatching hash lead to the same alert and exception.
            if (hash == null || !hash.SequenceEqual(HoneypotMD5.FromHex()))
            {
                // The alert is sent before logging and throwing, and SendMailAlert catches its own
                // errors, so a failed alert never replaces the RansomwareException.
                SendMailAlert();

                Log.Error("Honey pot file '" + filename + "' " + reason);
                throw new RansomwareException();
            }
        }

        private void SendMailAlert()
        {
            try
            {
                if (AppPreferences.ServerPref.IsRansomwareAlert)
                {
                    // The alert carries the report id of the current run.
                    var alert = new AlertInfo { ReportUniqueId = BackupsInfo.UUID, RansomwareDetected = new object() };
                    BackupParameters.CommunicationTransport.SendAlerts(alert);
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Cannot send ransomware mail alert, " + e.Message);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, otherwise the digest of its whole content;
        /// the stream is closed once hashing finishes.
        /// </summary>
        private byte[] GetHash(string honeypot)
        {
            if (!FileSystem.File.Exists(false, honeypot))
                return null;

            using (var stream = FileSystem.File.OpenRead(false, honeypot))
                return CryptoService.Hash(stream);
        }
    }
}
