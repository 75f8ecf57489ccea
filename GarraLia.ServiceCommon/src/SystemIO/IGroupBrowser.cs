namespace GarraLia.ServiceCommon.SystemIO
{
    using System;
    using System.Collections.Generic;
    using Information;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Filesystem;
    using RemotingSharedLib.Business.SaveSetContent;
    using RemotingSharedLib.Impersonation;

    /// <summary>
    /// Browse a group
    /// </summary>
    public interface IGroupBrowser : IDisposable
    {
        /// <summary>
        /// Gets next group branch content
        /// </summary>
        /// <param name="timeout">Max allowed processing time</param>
        /// <returns>Group items</returns>
        List<GroupItem> GetGroupItems(int timeout);

        /// <summary>
        /// Gets next group files
        /// </summary>
        /// <param name="timeout">Max allowed processing time</param>
        /// <returns>Group file in the current context</returns>
        List<FileItem> GetGroupFileItems(int timeout);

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
