/*
 * Binds a path to one of the impersonation profiles held in a shared observable collection, for
 * editing and saving through the remoting client of the view model selector. An instance either
 * wraps an existing PathCredentials record or starts with none. With no record it counts as new
 * and stays dirty until Save creates one. The selected profile supplies the user name, domain and
 * login name shown for the path. IsValid checks those credentials against the path, and Save then
 * adds, updates or removes the record.
 */
using System.Linq;
using GarroTia.ViewModel.Common;
using GarroTia.RemotingSharedLib;
using System.Collections.ObjectModel;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.ViewModel.Common.Exceptions;
using GarroTia.RemotingSharedLib.DataSerialization;
using GarroTia.ViewModel.Common.ConfigurationModel;
using GarroTia.RemotingSharedLib.Business;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    public class PathCredentialsViewModel : ViewModelBase
    {
        PathCredentials _data;
        readonly IViewModelSelector _modelSelector;

        bool _deleted;

        ObservableCollection<ImpersonationCredentialsViewModel> _profiles;
        ImpersonationCredentialsViewModel _selectedProfile;
        string _path;

        bool _dirty;

        public PathCredentialsViewModel(IViewModelSelector modelSelector, PathCredentials credentials, ObservableCollection<ImpersonationCredentialsViewModel> profiles)
        {
            _modelSelector = modelSelector;
            _data = credentials;
            _profiles = profiles;
            // The profile collection is the instance passed by the caller; subscribing to it lets
            // a removed profile clear the selection here.
            _profiles.CollectionChanged += ProfilesCollectionChanged;
            SetOriginalValues();
            Dirty = false;
        }
        /// <summary>
        /// Creates an unsaved mapping for the given profile with an empty path; _data stays null
        /// until Save.
        /// </summary>
        public PathCredentialsViewModel(IViewModelSelector modelSelector, ImpersonationCredentialsViewModel profile, ObservableCollection<ImpersonationCredentialsViewModel> profiles)
        {
            _modelSelector = modelSelector;
            _data = null;
            _profiles = profiles;
            _profiles.CollectionChanged += ProfilesCollectionChanged;
            SelectedProfile = profile;
            Path = string.Empty;
            // Clearing the flag does not make a new mapping clean, because the Dirty getter also
            // returns IsNew.
            Dirty = false;
        }

        void ProfilesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Keeps the current selection only while that same instance is still in the
            // collection. If it was removed, the selection becomes null, which marks this mapping
            // dirty and makes IsValid fail with the not-associated message.
            SelectedProfile = Profiles.FirstOrDefault(p => p == SelectedProfile);
        }

        public void SetOriginalValues()
        {
            if (_data != null)
            {
                // The profile is found by Id. When no profile in the collection has the stored
                // CredentialsId, the selection is null and the name properties show Unknown.
                SelectedProfile = Profiles.FirstOrDefault(p => p.Id == _data.CredentialsId);
                Path = _data.Path;
            }
            Deleted = false;
        }

        public bool Deleted
        {
            get
            {
                return _deleted;
            }
            set
            {
                _deleted = value;
                OnPropertyChanged("Deleted");
            }
        }
        public ObservableCollection<ImpersonationCredentialsViewModel> Profiles
        {
            get { return _profiles; }
            set { 
                _profiles = value;
                OnPropertyChanged("Profiles");
            }
        }
        public ImpersonationCredentialsViewModel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                if (_selectedProfile != value)
                {
                    _selectedProfile = value;
                    OnPropertyChanged("SelectedProfile");
                    OnPropertyChanged("UserName");
                    OnPropertyChanged("Domain");
                    OnPropertyChanged("FullLoginName");
                    // A change of profile changes the derived name properties, so they are
                    // notified and the mapping is marked dirty.
                    Dirty = true;
                }
            }
        }

        public string FullLoginName
        {
            get
            {
                if (_selectedProfile == null)
                    return "Unknown";
                return _selectedProfile.FullLoginName;
            }
        }
        public string UserName
        {
            get
            {
                if (_selectedProfile == null)
                    return "Unknown";
                return _selectedProfile.UserName;
            }
        }
        public string Domain
        {
            get
            {
                if (_selectedProfile == null)
                    return "Unknown";
                return _selectedProfile.Domain;
            }
        }

        public string Path
        {
            get { return _path; }
            set {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged("Path");
                    Dirty = true;
                }
            }
        }
        public bool Dirty 
        {
            // A new mapping reports dirty whatever the stored flag holds; for example, right after
            // the second constructor Dirty is true even though _dirty is false.
            get { return _dirty | IsNew; }
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }
        public bool IsNew
        {
            // Depends only on whether a PathCredentials record exists, so it turns false once Save
            // has created one.
            get { return _data == null; }
        }

        public void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public bool IsValid(out string errorMessage)
        {
            errorMessage = "";
            if (!Deleted)
            {
                // The check also runs when only the selected profile was edited, since the
                // profile's new credentials must still give access to this path.
                if (Dirty || (SelectedProfile != null && SelectedProfile.Dirty))
                {
                    if (_selectedProfile == null)
                    {
                        errorMessage = string.Format(Strings.profiles_pathnotassociated, Path);
                        return false;
                    }
                    ImpersonationCredentials privateData = new ImpersonationCredentials();
                    privateData.UserName = _selectedProfile.UserName;
                    privateData.Domain = _selectedProfile.Domain;
                    privateData.Password = _selectedProfile.Password;
                    // The client returns a nullable result. Null is reported with the
                    // unreachable-host message; otherwise the value itself decides validity.
                    var res = _modelSelector.RemotingClientInstance.CheckCredentials(Path, privateData);
                    if (!res.HasValue)
                    {
                        errorMessage = Strings.remote_host_unreachable;
                        return false;
                    }
                    return res.Value;

                }
            }
            return true;
        }

        public void Save()
        {
            if (Deleted)
            {
                // A mapping that was never saved has no record, so a delete only resets the flag.
                if (_data != null)
                {
                    _modelSelector.RemotingClientInstance.RemovePathIdentity(_data);
                }
            }
            else if(Dirty)
            {
                // The first save of a new mapping creates the record, after which IsNew is false.
                if (_data == null)
                    _data = new PathCredentials();
                _data.Path = Path;
                // The record stores the profile's Id, not its credentials.
                _data.CredentialsId = _selectedProfile.Id;
                _modelSelector.RemotingClientInstance.AddOrUpdatePathIdentity(_data);
            }
            // Cleared on every path; for a new mapping, Dirty now reads false because _data
            // exists.
            Dirty = false;
        }
    }
}
