namespace GarraLia.ServiceCommon.SystemIO
{
	using System;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// Create group and volume browsers
	/// </summary>
	public interface IBrowserFactory
	{
		/// <summary>
		/// Create an application browser
		/// </summary>
		IGroupBrowser CreateApplicationBrowser();

		/// <summary>
		/// Create an application browser for a path
		/// </summary>
		/// <param name="path">Browsed path</param>
		/// <param name="selectionManager">Selection manager</param>
		IGroupBrowser CreateApplicationBrowser(string path, ISelectionManager selectionManager);

		/// <summary>
		/// Create a volume browser
		/// </summary>
		IVolumeBrowser CreateVolumeBrowser();

		/// <summary>
		/// Create a volume browser for a path
		/// </summary>
		/// <param name="path">Browsed path</param>
		/// <param name="selectionManager">Selection manager</param>
		/// <param name="predicate">Filter</param>
		/// <param name="scanOptions">Scan options</param>
		IVolumeBrowser CreateVolumeBrowser(string path, ISelectionManager selectionManager, Predicate<IFilterable> predicate, ScanOptions scanOptions);
	}
}
