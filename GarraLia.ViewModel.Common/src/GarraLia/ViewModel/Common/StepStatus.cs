namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Status of diagnostic execution
    /// </summary>
    public enum StepStatus
    {
        Waiting=0,
        InProgress=1,
        Succeeded=2,
        Failed=3,
        Canceled=4,
        Warning=5
    }
}
