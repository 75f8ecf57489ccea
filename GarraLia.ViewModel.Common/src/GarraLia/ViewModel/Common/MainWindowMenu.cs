/*
 * Top-level main window menus with fixed values from None (0) to Support (14). SelectMenuItem and
 * GotoView take one of these together with a MenuItems value.
 */
namespace GarraLia.ViewModel.Common
{
    public enum MainWindowMenu
    {
        None = 0,
        Dashboard = 1,
        Backup = 2,
        Restore = 3,
        Planning = 4,
        Configuration = 5,
        Advanced = 6,
        Transfers = 7,
        Archive = 8,
        Share = 9,
        ImportExport = 10,
        Diagnostic = 11,
        Reports = 12,
        Status = 13,
        Support = 14,
    }
}
