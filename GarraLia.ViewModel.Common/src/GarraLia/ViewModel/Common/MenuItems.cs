using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Identifiant des viewModel dans le mainwindow.
    /// The short names used by the GarraLia main window (Dashboard, Restore, Account, ...) name
    /// the same screens as the older *View names, so they share their values: TestAccount returns
    /// DashboardView/RestoreView/ComputerParkView and the main window compares the result with
    /// Dashboard/Restore/Account. Attach and Contact are the support links.
    /// </summary>
    public enum MenuItems
    {
        None = -1,
        DashboardView = 0,
        ComputerParkView = 1,
        SaveSetBackupListView = 2,
        SaveSetWizardView = 3,
        RestoreView = 4,
        EventsView = 7,
        ReportsView = 8,
        GeneralView = 9,
        ProtectionView = 10,
        PerformanceView = 11,
        RestorationView = 12,
        ProfilesView = 13,
        FileGroupsView = 14,
        ConnectionView = 15,
        TransfersView = 16,
        PlanificationView = 17,
        ExecutionOptionsView = 18,
        AlertsOptionView = 19,
        BMRSaveSetWizardView = 20,
        ConfigurationImport = 21,
        ConfigurationExport = 22,
        DisconnectedView=23,
        CustomApplicationsView=24,
        SystematicExtensionsView=25,
        RunDiagnostic=26,
        Attach = 27,
        Contact = 28,
        Dashboard = DashboardView,
        Account = ComputerParkView,
        BackupsList = SaveSetBackupListView,
        SaveSets = SaveSetWizardView,
        Backup = SaveSetWizardView,
        Backupbmr = BMRSaveSetWizardView,
        Restore = RestoreView,
        Reports = ReportsView,
        Protection = ProtectionView,
        Performance = PerformanceView,
        Profiles = ProfilesView,
        FileGroups = FileGroupsView,
        Connection = ConnectionView,
        Transfers = TransfersView,
        Execution = ExecutionOptionsView,
        Alert = AlertsOptionView,
        Disconnected = DisconnectedView,
        CustomApplications = CustomApplicationsView,
        SystematicExtensions = SystematicExtensionsView,
        Diagnostic = RunDiagnostic,
    }

}
