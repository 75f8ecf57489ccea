/*
 * Adds no members of its own: it reuses every ClientItemsRepository query under the
 * IClientReportItemsRepository interface.
 */
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.DataAccess.Repositories
{
    internal class ClientReportItemsRepository : ClientItemsRepository, IClientReportItemsRepository
    {
        #region constructor

        public ClientReportItemsRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository)
        {
        }

        #endregion
    }
}
