namespace GarraLia.ServiceCommon.SystemIO
{
    using System.Collections.Generic;
    using RemotingSharedLib.Business.Filesystem;
    using RemotingSharedLib.Business.SaveSetContent;
    using RemotingSharedLib.Service;

    /// <summary>
    /// Browsing is token based. StartLoadingGroup returns a branch token, and GetNextGroupItems is
    /// called repeatedly with that token; it can return empty or null if no group was loaded for
    /// it. StopLoadingGroup with the same token destroys that browser.
    /// </summary>
    public interface IGroupBrowserManager
    {
        /// <summary>
        /// Start loading a given group
        /// </summary>
        /// <param name="path">Group path</param>
        /// <returns>Branch token</returns>
        long StartLoadingGroup(string path);

        /// <summary>
        /// Gets next content of a group
        /// </summary>
        /// <param name="branchToken">Branch token</param>
        /// <param name="timeout">Max allowed processing time</param>
        /// <returns>Group content (empty or null if no group was previously loaded)</returns>
        List<GroupItem> GetNextGroupItems(long branchToken, int timeout);

        /// <summary>
        /// Destroy a previously created browser with same token
        /// </summary>
        void StopLoadingGroup(long branchToken);

        /// <summary>
        /// Gets application selection roots
        /// </summary>
        /// <param name="virtualPath">Virtual path</param>
        List<string> GetGroupSelectionRoots(string virtualPath);

        /// <summary>
        /// Check group selection components
        /// </summary>
        /// <param name="selection">User selection</param>
        /// <param name="excludedVirtualPath">Virtual path that should not be backed up</param>
        /// <param name="components">Components</param>
        void CheckGroupSelectionComponents(IList<ISelectionItem> selection, List<string> excludedVirtualPath, IList<VssSelectedComponent> components);
    }
}
