/*
 * Lets a view model receive the holder window view model that hosts it.
 */
namespace GarraLia.ViewModel.Common
{
    public interface IHoldedViewModel
    {
        HolderWindowViewModel HolderWindow { get; set; }
    }
}
