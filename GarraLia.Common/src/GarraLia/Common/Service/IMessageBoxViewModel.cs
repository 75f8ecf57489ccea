/*
 * Extends the dialog view-model contract with a read-only MessageBoxResult Result.
 */
using System.Windows;

namespace GarraLia.Common.Service
{
   public interface IMessageBoxViewModel: IDialogViewModel
    {
        MessageBoxResult Result { get; }
    }
    
}
