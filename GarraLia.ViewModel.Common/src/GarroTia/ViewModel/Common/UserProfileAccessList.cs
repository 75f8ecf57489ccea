/*
 * A plain holder of boolean flags, one for each view or save-set action. Each flag can be set
 * independently, and none depends on another.
 */
namespace GarroTia.ViewModel.Common
{
    /// <summary>
    /// This type has no logic. Every property is an auto-property that defaults to false, so a new
    /// instance enables nothing until its flags are set.
    /// </summary>
    public class UserProfileAccessList
    {
        public bool EnableDashboardView { get; set; }
        public bool EnableComputerParkView { get; set; }
        public bool EnableSaveSetBackupListView { get; set; }
        public bool EnableSaveSetWizardView { get; set; }
        public bool EnableRestoreView { get; set; }
        public bool EnableEventsView { get; set; }
        public bool EnableReportsView { get; set; }
        public bool EnableConfigurationView { get; set; }
        public bool EnableTransfersView { get; set; }
        public bool EnablePlanificationView { get; set; }
        public bool EnableSaveSetLaunchBackupView { get; set; }
        public bool EnableSaveSetChangePlanificationView { get; set; }
        public bool EnableSaveSetBrowserView { get; set; }
        public bool EnableSaveSetAdvancedOptionsView { get; set; }
        public bool EnableSaveSetChangeSelectionView { get; set; }
        public bool EnableSaveSetDelete { get; set; }
        public bool EnableSaveSetRename { get; set; }
        public bool EnableSaveSetShow { get; set; }
        public bool EnableChangeBackupLocation { get; set; }
    }
}
