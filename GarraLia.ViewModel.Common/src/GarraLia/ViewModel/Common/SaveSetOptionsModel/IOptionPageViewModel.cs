using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;

namespace GarraLia.ViewModel.Common.SaveSetOptionsModel 
{
    /// <summary>
    /// One options page that can be checked, saved to a save set and reloaded.
    /// </summary>
    public interface IOptionPageViewModel
    {
        /// <summary>
        /// si valeur non valide, retourne le message d'erreur
        /// </summary>
        bool IsValid(out string errorMessage, out bool isWarning);
        
        void Save(IRemotingSaveSet remotingSaveset);
        
        void Reload();

    }
}
