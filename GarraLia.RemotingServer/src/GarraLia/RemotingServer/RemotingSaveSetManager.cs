/*
 * Hands out remoting facades for the service's save sets. Each lookup asks the injected
 * IServiceSaveSetManager for the service object and resolves an IRemotingSaveSet from the Unity
 * container with that object passed in an OrderedParametersOverride, so callers get the wrapper
 * rather than the service object. Lookups that find nothing return null instead of a wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Unity;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;

namespace GarraLia.RemotingServer
{
	public class RemotingSaveSetManager : MarshalByRefObject, IRemotingSaveSetManager
	{
		/// <summary>
		/// Both dependencies are filled by Unity property injection when the manager is resolved;
		/// every method here reads at least one of them.
		/// </summary>
		[Dependency]
		public IUnityContainer Container { get; set; }

		[Dependency]
		public IServiceSaveSetManager SaveSetManager { get; set; }

		/// <summary>
        /// Returns null so the lease of the remote object never expires
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public GarraLia.RemotingSharedLib.Business.Preferences.ISaveSetPreferences DefaultSaveSetPreferences
		{
			get
			{
				// Resolved on every read, so each get asks the preferences manager again instead
				// of returning a stored object.
				return Container.Resolve<IPreferencesManager>().GetDefaultSaveSetPreferences();
			}
		}

		public IRemotingSaveSet CreateDummyRemotingSaveSet()
		{
			IServiceSaveSet saveSet = this.SaveSetManager.CreateDummySaveSet();

			return Container.Resolve<IRemotingSaveSet>(new OrderedParametersOverride(saveSet));
		}

		public IRemotingSaveSet FindSaveSet(string saveSetName)
		{
			IServiceSaveSet saveSet = this.SaveSetManager.GetSaveSet(saveSetName);

			if (saveSet != null)
			{
				return Container.Resolve<IRemotingSaveSet>(new OrderedParametersOverride(saveSet));
			}

			// A lookup with no match yields null, not a wrapper around null.
			return null;
		}

		public IRemotingSaveSet GetRemotingSaveSet(long saveSetId)
		{
			IServiceSaveSet saveSet = this.SaveSetManager.GetSaveSet(saveSetId);
			
			if (saveSet != null)
			{
				return Container.Resolve<IRemotingSaveSet>(new OrderedParametersOverride(saveSet));
			}

			return null;
		}

		public IList<IRemotingSaveSet> GetSaveSetList()
		{
            // Wraps each service save set in list order. An empty service list gives an empty
            // list, and ToList runs the resolves now rather than when the caller enumerates.
            return this.SaveSetManager.GetSaveSetList()
                .Select(ss => Container.Resolve<IRemotingSaveSet>(new OrderedParametersOverride(ss)))
                .ToList();
		}

		public void LoadSaveSetsAsync(IRemotingClient client)
		{
			this.SaveSetManager.LoadSaveSetsAsync(client);
		}

		public void RenameSaveSet(long saveSetId, string newName)
		{
			this.SaveSetManager.RenameSaveSet(saveSetId, newName);
		}
	}
}
