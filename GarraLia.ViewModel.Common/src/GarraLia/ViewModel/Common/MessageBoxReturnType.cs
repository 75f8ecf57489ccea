/*
 * The answer returned by OpenMessageBox and OpenPasswordChangeBox: Ok, Yes, No or Cancel.
 */
namespace GarraLia.ViewModel.Common
{
    public enum MessageBoxReturnType
    {
        Ok,
        Yes,
        No,
        Cancel,
    }
}
