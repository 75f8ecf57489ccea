namespace GarraLia.ServiceCommon.Repositories { public interface IClientReportItemsRepository : IClientItemsRepository {} }
