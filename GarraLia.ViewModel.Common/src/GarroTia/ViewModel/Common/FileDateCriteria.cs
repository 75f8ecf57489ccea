/*
 * Which file date a filter tests: modified, created or deleted.
 */
namespace GarroTia.ViewModel.Common
{
    public enum FileDateCriteria
    {
        Modified,
        Created,
        Deleted,
    }
}
