namespace GarraLia.ServiceCommon.SystemIO
{
	using System;
using System.Collections.Generic;
using RemotingSharedLib.Business;
using RemotingSharedLib.Business.Filesystem;
using RemotingSharedLib.Business.SaveSetContent;
using RemotingSharedLib.Impersonation;

	/// <summary>
    /// Browse volumes
    /// </summary>
    public interface IVolumeBrowser : IDisposable
    {
    	/// <summary>
    	/// Gets volume items
    	/// </summary>
    	/// <param name="timeout">Max allowed processing time</param>
    	/// <returns>Volumes</returns>
    	List<FileSystemItem> GetChildItems(int timeout);

    	/// <summary>
    	/// Gets the current state of an item
    	/// </summary>
    	/// <param name="path">Item to check</param>
    	/// <param name="type">Desktop or recent file</param>
    	/// <param name="predicate">Filter</param>
    	/// <returns>The state of the element at the specified path</returns>
    	FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null);
    }
}
