namespace GarraLia.ServiceCommon.SystemIO
{
	using System.Collections.Generic;
	using RemotingSharedLib.Business.CustomApplications;
	using RemotingSharedLib.Business.Filesystem;
	using VMWare;

	/// <summary>
	/// Custom application groups in a backup selection. PrepareSelection reports a pre-execution
	/// failure as a returned exception, so callers check the result for non-null as well as
	/// catching. CheckVMIntegrationToolsOK accepts either a group item or a VM.
	/// </summary>
	public interface ICustomApplications
	{
		/// <summary>
		/// Cleanup selection
		/// </summary>
		void CleanSelection(IGroupItem group, IFileSystem fileSystem);

		/// <summary>
		/// Check if VM integration tools are OK
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		bool CheckVMIntegrationToolsOK(CustomGroupItem item);

		/// <summary>
		/// Check if VM integration tools are OK
		/// </summary>
		/// <param name="vm"></param>
		/// <returns></returns>
		bool CheckVMIntegrationToolsOK(IVmMachine vm);

		/// <summary>
		/// Prepare selection
		/// </summary>
		/// <param name="item">Item to prepare</param>
		/// <returns>Exception if pre execution failed</returns>
		System.Exception PrepareSelection(CustomGroupItem item);

		/// <summary>
		/// Check if there is group items
		/// </summary>
		/// <returns></returns>
		bool HasGroupItems();

		/// <summary>
		/// Get groups
		/// </summary>
		/// <param name="paths"></param>
		/// <returns></returns>
		IEnumerable<GroupItem> GetApplications(IList<string> paths);

		/// <summary>
		/// Test a custom application configuration
		/// </summary>
		/// <param name="customApplication"></param>
		void TestCustomApplication(CustomApplication customApplication);
	}
}
