using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Identifiant des viewModel dans le mainwindow.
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
    }

}
