namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// nature of diagnostic
    /// </summary>
    public enum StepOperation 
    {
        Init = 0,
        Backup=1,
        Restore=2,
        FileCheck=3,
        Cleanup=4,
        MtuCheck=5
    }
}
