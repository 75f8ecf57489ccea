/*
 * Identifies the save set option pages: disconnected mode and script.
 */
namespace GarraLia.ViewModel.Common.SaveSetOptionsModel
{
    public enum OptionsPages
    {
        DisconnectedMode,
        Script
    }
}
