/*
 * Unit for a planning frequency: hours or minutes.
 */
namespace GarraLia.ViewModel.Common.PlanningModel
{
    public enum FrequencyMode
    {
        Hour,
        Minute
    }
}
