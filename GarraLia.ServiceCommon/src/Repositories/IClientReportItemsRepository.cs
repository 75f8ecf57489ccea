namespace GarraLia.ServiceCommon.Repositories
{
    /// <summary>
    /// Read-side view of a report database (a snapshot copy kept for one report): the same
    /// queries as IClientItemsRepository.
    /// </summary>
    public interface IClientReportItemsRepository : IClientItemsRepository
    {
    }
}
