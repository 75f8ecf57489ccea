/*
 * Exposes the inherited client-item data access under the report-items interface, adding no
 * behavior of its own.
 */
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.DataAccess.Repositories
{
    class ClientReportItemsRepository : ClientItemsRepository,
        IClientReportItemsRepository
    {
        public ClientReportItemsRepository(SqliteBaseRepository sqliteRepository)
            : base(sqliteRepository)
        {
        }
    }
}
