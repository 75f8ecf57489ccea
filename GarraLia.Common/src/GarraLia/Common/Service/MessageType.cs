/*
 * Message categories taken by IDialogService.ShowMessage; None is the default, zero.
 */
namespace GarraLia.Common.Service
{
    public enum MessageType
    {
        None,
        Info,
        OK,
        Error,
        Warning,
        Update,
        Question,
        Exclamation,
        Information,
        Standard
    }
}
