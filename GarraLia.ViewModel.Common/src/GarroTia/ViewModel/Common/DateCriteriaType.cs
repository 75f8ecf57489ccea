/*
 * Whether a date filter matches before or after the given date.
 */
namespace GarroTia.ViewModel.Common
{
    public enum DateCriteriaType
    {
        Before,
        After,
    }
}
