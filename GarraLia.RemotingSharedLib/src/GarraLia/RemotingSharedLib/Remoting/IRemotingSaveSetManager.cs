using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.RemotingSharedLib.Remoting
{
    /// <summary>
    /// A saveset manager that holds instances of remoting savesets currently under management.
    /// </summary>
    public interface IRemotingSaveSetManager
    {
        /// <summary>
        /// The default saveset preferences for the saveset.
        /// </summary>
        ISaveSetPreferences DefaultSaveSetPreferences { get; }

        /// <summary>
        /// Creates a saveset that does not save to the database. Used for
        /// communication between client and server, such as folder browsing.
        /// </summary>
        IRemotingSaveSet CreateDummyRemotingSaveSet();

        /// <summary>
        /// Gets the saveset remoting instance could match the specified database ID.
        /// </summary>
        /// <param name="saveSetId">the database id of the saveset.</param>
        IRemotingSaveSet GetRemotingSaveSet(long saveSetId);

        /// <summary>
        /// Returns a list of configured savesets.
        /// </summary>
        IList<IRemotingSaveSet> GetSaveSetList();

        /// <summary>
        /// Searches a list of savesets and returns the first encountered current
        /// saveset whose name matches the parameter.
        /// </summary>
        /// <param name="saveSetName">name of the saveset</param>
        IRemotingSaveSet FindSaveSet(string saveSetName);

        /// <summary>
        /// Renames a saveset in the database.
        /// </summary>
        /// <param name="saveSetId">the database id of the saveset.</param>
        /// <param name="newName">the new name.</param>
        void RenameSaveSet(long saveSetId, string newName);

        /// <summary>
        /// Asynchronous loading of savesets.
        /// </summary>
        [OneWay]
        void LoadSaveSetsAsync(IRemotingClient client);
    }
}
