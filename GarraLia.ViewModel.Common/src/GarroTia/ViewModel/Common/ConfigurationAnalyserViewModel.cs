using GarraLia.ViewModel.Common;
namespace GarroTia.ViewModel.Common {
    /// <summary>
    /// Has no members beyond what ViewModelBase gives.
    /// </summary>
    public class ConfigurationAnalyserViewModel : ViewModelBase {
        
    }//End of class
}//End of namespace
