using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using Unity;
using NLog;

namespace GarraLia.ProcessToolbox.Modules
{
    /// <summary>
    /// Checking server associated to client machine
    /// </summary>
    public class ServerAuthentication : IProcessTask
    {
        private readonly string _serialNumber;
        private readonly long _saveSetId;
        private readonly bool _checkComputer;
        private readonly ICommProvider _commProvider;
        /// <summary>
        /// Logging interface instance
        /// </summary>
        [Dependency]
        public ILogger Log { get; set; }

        /// <summary>
        /// Persistence interface instance
        /// </summary>
        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerAuthentication"/> class.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="saveSetId"></param>
        /// <param name="checkComputer"></param>
        /// <param name="commProvider"></param>
        public ServerAuthentication(string serialNumber, long saveSetId, bool checkComputer, ICommProvider commProvider)
        {
            _serialNumber = serialNumber;
            _saveSetId = saveSetId;
            _checkComputer = checkComputer;
            _commProvider = commProvider;
        }

        /// <summary>
        /// set the Computer ID object if don't anyone has been set
        /// </summary>
        public void Start()
        {
            // When checking is off, no server call is made and the save set is left unchanged.
            if (!_checkComputer)
            {
                return;
            }

            Log.Info("Checking computer association");
            // The serial is checked with the server before the save set is read, so whatever the
            // server does with an unknown serial happens even when the save set already has a
            // computer.
            var computerElt = _commProvider.CheckComputerSerial(_serialNumber);
            var saveSet = PreferencesManager.GetSaveSetInfo(_saveSetId, false);
            // An existing ComputerID is never overwritten; only an empty or null one is filled in
            // and saved.
            if (string.IsNullOrEmpty(saveSet.ComputerID))
            {
                saveSet.ComputerID = computerElt.Id;
                PreferencesManager.SetSaveSetInfo(saveSet);
                Log.Warn("Saveset {0} now associated to computer '{1}'", saveSet.SaveSetName, _serialNumber);
            }
        }
        public void Cancel()
        {

        }
    }
}
