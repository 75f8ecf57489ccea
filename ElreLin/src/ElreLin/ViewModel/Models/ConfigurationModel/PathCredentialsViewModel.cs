/*
 * Edits one mapping from a path to an impersonation profile, where the profile is picked from a
 * collection shared with the rest of the configuration page. An existing mapping is loaded from
 * its record by looking up the profile by id; a new mapping starts with no record and an empty
 * path, and counts as dirty until saved. Removal of profiles from the shared collection is watched
 * so that a mapping never keeps pointing at a profile that is gone. IsValid checks the profile's
 * current, possibly unsaved, credentials against the path through the remoting client, and Save
 * sends a removal or an add-or-update.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.ViewModel;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
    public class PathCredentialsViewModel : ViewModelBase
    {
        /// <summary>
        /// Null for a mapping that has not been saved yet; IsNew and Dirty depend on this.
        /// </summary>
        private PathCredentials _data;
        private readonly IViewModelSelector _modelSelector;
        private Boolean _deleted;
        private ObservableCollection<ImpersonationCredentialsViewModel> _profiles;

        private ImpersonationCredentialsViewModel _selectedProfile;
        private string _path;
        private Boolean _dirty;

        public PathCredentialsViewModel(IViewModelSelector modelSelector, PathCredentials credentials,
                                        ObservableCollection<ImpersonationCredentialsViewModel> profiles)
        {
            _modelSelector = modelSelector;
            _data = credentials;
            _profiles = profiles;
            // Subscribing to the shared collection lets the mapping drop its profile when that
            // profile is removed.
            _profiles.CollectionChanged += ProfilesCollectionChanged;
            SetOriginalValues();
            Dirty = false;
        }

        public PathCredentialsViewModel(IViewModelSelector modelSelector, ImpersonationCredentialsViewModel profile,
                                        ObservableCollection<ImpersonationCredentialsViewModel> profiles)
        {
            _modelSelector = modelSelector;
            _data = null;
            // No record means IsNew is true, so this mapping reports Dirty even after Dirty is set
            // to false below.
            _profiles = profiles;
            _profiles.CollectionChanged += ProfilesCollectionChanged;
            SelectedProfile = profile;
            Path = string.Empty;
            Dirty = false;
        }

        void ProfilesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the same profile while it is still in the collection (the setter then does
            // nothing); once it has been removed, the lookup yields null, which notifies and marks
            // the mapping dirty.
            SelectedProfile = _profiles.FirstOrDefault(p => p == SelectedProfile);
        }

        public void SetOriginalValues()
        {
            if (_data != null)
            {
                // Yields null when no profile in the shared collection has the stored id, and the
                // name properties then show "Unknown".
                SelectedProfile = _profiles.FirstOrDefault(p => p.Id == _data.CredentialsId);
                Path = _data.Path;
            }
            Deleted = false;
        }

        public Boolean Deleted
        {
            get { return _deleted; }
            set
            {
                _deleted = value;
                OnPropertyChanged("Deleted");
            }
        }

        public ObservableCollection<ImpersonationCredentialsViewModel> Profiles
        {
            get { return _profiles; }
            set
            {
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
                    // UserName, Domain and FullLoginName are read from the selected profile, so
                    // they are notified along with it.
                    OnPropertyChanged("UserName");
                    OnPropertyChanged("Domain");
                    OnPropertyChanged("FullLoginName");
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
            set
            {
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged("Path");
                    Dirty = true;
                }
            }
        }

        public Boolean Dirty
        {
            // A mapping without a record stays dirty until Save creates one.
            get { return _dirty | IsNew; }
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }

        public Boolean IsNew
        {
            get { return _data == null; }
        }

        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public Boolean IsValid(out string errorMessage)
        {
            errorMessage = "";
            // Validation runs when the mapping is not deleted and either it or its profile has
            // unsaved edits.
            if (!Deleted & (Dirty || (SelectedProfile != null && SelectedProfile.Dirty)))
            {
                if (_selectedProfile == null)
                {
                    errorMessage = String.Format(Strings.profiles_pathnotassociated, Path);
                    return false;
                }
                // Uses the profile's edited fields, so unsaved profile changes are tested against
                // the path.
                var credentials = new ImpersonationCredentials
                    {
                        UserName = _selectedProfile.UserName,
                        Domain = _selectedProfile.Domain,
                        Password = _selectedProfile.Password
                    };
                Boolean? ret = _modelSelector.RemotingClientInstance.CheckCredentials(Path, credentials);
                // A null result is treated as an unreachable host and reported as invalid; a plain
                // false result leaves the message empty.
                if (!ret.HasValue)
                {
                    errorMessage = Strings.remote_host_unreachable;
                    return false;
                }
                return ret.Value;
            }
            return true;
        }

        public void Save()
        {
            if (Deleted)
            {
                // A mapping that was never saved has no record, so nothing is sent when it is
                // deleted.
                if (_data != null)
                    _modelSelector.RemotingClientInstance.RemovePathIdentity(_data);
            }
            else if (Dirty)
            {
                // Creating the record here makes IsNew false from now on.
                if (_data == null)
                    _data = new PathCredentials();
                _data.Path = Path;
                // Expects a selected profile; a mapping without one fails IsValid before saving.
                _data.CredentialsId = _selectedProfile.Id;
                _modelSelector.RemotingClientInstance.AddOrUpdatePathIdentity(_data);
            }
            Dirty = false;
        }
    }
}
