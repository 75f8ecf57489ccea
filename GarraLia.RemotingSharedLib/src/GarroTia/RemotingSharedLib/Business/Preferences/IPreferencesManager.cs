/*
 * Declares the contract for reading and writing preferences: application preferences, per-save-set
 * preferences, save-set info, backup selections, filters, schedule tasks, file groups and custom
 * applications, plus configuration versioning, server synchronisation, import, export and
 * migration. Most save-set members take a long save-set id. The five read methods for save-set
 * data take an optional imported flag, while the matching setters and deletes take none. The
 * interface fixes no call order, so which steps must come before others rests with the
 * implementation.
 */
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Utils;
using System.Collections.Generic;
using System.IO;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    public interface IPreferencesManager
    {
        List<FileGroup> FileGroups
        {
            get;
            set;
        }

        ImpersonationConfig ImpersonationConfig
        {
            get;
            set;
        }

        IApplicationPreferences LoadApplicationPreferences();

        /// <summary>
        /// The default of false is compiled into each call made through this interface. A caller
        /// that omits the argument therefore passes false, whatever default an implementation
        /// declares, and changing it here needs those callers rebuilt.
        /// </summary>
        ISaveSetPreferences LoadSaveSetPreferences(long saveSetId, bool imported = false);

        ISaveSetPreferences GetDefaultSaveSetPreferences();

        SaveSetInfo GetSaveSetInfo(long saveSetId, bool imported = false);

        void GetConfigurationFromServer();

        List<FileGroup> GetDefaultFileGroups();

        IEnumerable<ISelectionItem> GetBackupSelectionItems(long saveSetId, bool imported = false);

        IEnumerable<ISelectionFilter> GetBackupFilters(long saveSetId, bool imported = false);

        IList<IScheduleTask> GetScheduleTasks(long saveSetId, bool imported = false);

        void DeleteSaveSet(long saveSetId);

        void DeleteAllSelectionItems(long saveSetId);

        void DeleteBackupSelectionItems(long saveSetId);

        bool SynchronizeConfiguration();

        void UpdateConfigurationVersion();

        bool SaveConfiguration(bool sendToServer);

        void SendConfigurationToServer();

        string LocalVersion
        {
            get;
            set;
        }

        long LocalVersionNumber
        {
            get;
        }

        /// <summary>
        /// Returns a long for a version given as text, the same type LocalVersionNumber exposes,
        /// while LocalVersion itself stays settable text.
        /// </summary>
        long GetVersionNumber(string version);

        void CheckSaveSetConfig(IEnumerable<SaveSetElement> existingSavesets);

        void SetApplicationPreferences(IApplicationPreferences pref);

        void SetSaveSetInfo(SaveSetInfo saveSetInfo);

        /// <summary>
        /// Flat overload of SetSaveSetInfo that takes each field as its own parameter instead of a
        /// SaveSetInfo object.
        /// </summary>
        void SetSaveSetInfo(long saveSetId, string saveSetName, string computerId, string version, bool isBackupOffline, int backupOrder, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType);

        void SetSaveSetPreferences(ISaveSetPreferences preferences, long saveSetId);

        void SetIsBackupOffline(long saveSetId, bool value);

        void SetScheduleTasks(long saveSetId, IList<IScheduleTask> tasksList);

        void SaveBackupSelection(long saveSetId, IList<ISelectionItem> selectionFiles);

        void SaveBackupFilters(long saveSetId, IList<ISelectionFilter> selectionfilters);

        bool ConfigExists
        {
            get;
        }

        void TestAndCreateTempFolder();

        IImportConfigResult ImportConfiguration(Stream stream);

        void SetImportedConfiguration();

        void ExportConfiguration(string filePath, IList<SaveSetElement> saveSetElements, bool config);

        void MigrateConfiguration();

        IEnumerable<CustomApplication> GetCustomApplications();

        void SetCustomApplications(IEnumerable<CustomApplication> customApplications);

        CustomApplication GetCustomApplication(string path);

        List<string> SystematicExtensions
        {
            get;
            set;
        }

        void UpdateConfigurationBread(IConfiguration conf, ConfigureChange changes);
    }
}
