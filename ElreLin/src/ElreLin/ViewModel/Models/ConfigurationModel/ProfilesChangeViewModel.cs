/*
 * Backs the configuration page that lists impersonation profiles and path mappings and applies
 * changes to them through the remoting client. SetOriginalValues reloads both lists from the
 * server, wrapping each entry in a child view model. Each child's Dirty change is relayed as this
 * page's Dirty notification. Deletions are removed from the visible lists right away but kept in
 * the DeletedProfiles and DeletedPaths lists until ApplyChanges. ApplyChanges first synchronizes
 * the configuration, then validates every affected path, and only when all pass saves profiles,
 * paths and deletions before asking the server to store the configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.ViewModel;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
    public class ProfilesChangeViewModel : ConfigurationViewModelBase
    {
        #region fields

        private ObservableCollection<PathCredentialsViewModel> _paths =
            new ObservableCollection<PathCredentialsViewModel>();

        private ObservableCollection<ImpersonationCredentialsViewModel> _profiles =
            new ObservableCollection<ImpersonationCredentialsViewModel>();

        /// <summary>
        /// Deleted items are held here until ApplyChanges saves them; SetOriginalValues replaces
        /// both lists, dropping pending deletions.
        /// </summary>
        List<ImpersonationCredentialsViewModel> DeletedProfiles; 
        List<PathCredentialsViewModel> DeletedPaths; 


        private ImpersonationCredentialsViewModel _selectedProfile;
        private PathCredentialsViewModel    _selectedPath;

        private GarroTiaCommandDelegate _addPath;
        private GarroTiaCommandDelegate<PathCredentialsViewModel>   _deletePath;

        private GarroTiaCommandDelegate _addProfile;
        private GarroTiaCommandDelegate _deleteProfile;
        private GarroTiaCommandDelegate _validateProfile;
        private GarroTiaCommandDelegate _changeProfilServiceCommand;
        #endregion

        #region ctor

        public ProfilesChangeViewModel(IViewModelSelector modelSelector) : base(modelSelector)
        {
            // Loads the current profiles and paths from the server, then tells the view to re-read
            // Dirty.
            SetOriginalValues();
            OnPropertyChanged("Dirty");
        }

        public override bool Save()
        {
            // Save falls through to the base class only when Validate passes.
            if (Validate() == false)
                return false;
            return base.Save();
        }

        #endregion

        public override bool IsDirty
        {
            get { return Dirty; }
        }

        /// <summary>
        /// Rebuilds everything from the server, which discards all edits and pending deletions.
        /// </summary>
        public override void CancelChanges()
        {
            SetOriginalValues();
            OnPropertyChanged("Dirty");
        }

        protected override void SetOriginalValues()
        {
            // Pending deletions are reset before reloading, so a cancel or reload forgets them.
            DeletedProfiles = new List<ImpersonationCredentialsViewModel>();
            DeletedPaths = new List<PathCredentialsViewModel>();
            var p = _modelSelector.RemotingClientInstance.GetKnownIdentities();
            // Profiles must be built before Paths, because each path looks up its profile by id in
            // this collection while it is being constructed.
            Profiles = new ObservableCollection<ImpersonationCredentialsViewModel>
                (p.Select(p0 => {
                                            var u = new ImpersonationCredentialsViewModel(p0, false);
                                            u.PropertyChanged += obj_PropertyChanged;
                                            return u;
                                }));
            var e = _modelSelector.RemotingClientInstance.GetPathIdentities();
            Paths = new ObservableCollection<PathCredentialsViewModel>
                (e.Select(p1 => {
                                    // Every path receives the same Profiles collection, so it sees
                                    // profile removals and offers the same choices.
                                    var u = new PathCredentialsViewModel(_modelSelector, p1, Profiles);
                                    u.PropertyChanged +=obj_PropertyChanged;
                                    return u;
                                }));
            SelectedProfile = Profiles.FirstOrDefault();
            SelectedPath = Paths.FirstOrDefault();

        }

        void obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Dirty changes are relayed, so the page's aggregate Dirty is re-read whenever
            // any child's Dirty changes.
            if (e.PropertyName == "Dirty")
                OnPropertyChanged("Dirty");
        }

        protected Boolean Validate()
        {
            return true;
        }

        void DeleteProfile()
        {
            if (_selectedProfile == null)
                return;
            // Paths still using the profile need a Yes from the user before the delete goes ahead;
            // No leaves everything unchanged.
            var assigned = Paths.Any(p => p.SelectedProfile == _selectedProfile);
            if (assigned)
                if (GetService<IDialogService>().ShowMessage(Strings.profiles_deleteerror, Strings.profiles_title, MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                    return;
            // Paths using the profile are deleted with it; they are marked deleted and queued so
            // ApplyChanges removes them remotely.
            var lsPathsToDelete = Paths.Where(p => p.SelectedProfile == _selectedProfile).ToList();
            if (lsPathsToDelete.Count > 0)
            {
                lsPathsToDelete.ForEach(p => p.Deleted = true);
                DeletedPaths.AddRange(lsPathsToDelete);
                lsPathsToDelete.ForEach(p => Paths.Remove(p));
            }
            _selectedProfile.Deleted = true;
            DeletedProfiles.Add(_selectedProfile);
            // Removing the profile raises the collection's change event, so the paths still
            // subscribed to it lose this profile as their selection.
            Profiles.Remove(_selectedProfile);
            SelectedProfile = Profiles.FirstOrDefault();
            OnPropertyChanged("Dirty");
        }

        void AddProfile()
        {
            // A new profile gets a fresh id and is marked new; its constructor leaves it clean, so
            // ApplyChanges skips it until it is edited.
            var p = new ImpersonationCredentialsViewModel(new ImpersonationCredentials(Guid.NewGuid()), true);
            p.PropertyChanged += obj_PropertyChanged;
            Profiles.Add(p);
            SelectedProfile = Profiles.LastOrDefault();

        }

        void DeletePath(PathCredentialsViewModel path)
        {
            // Paths and profiles removed here are queued rather than discarded, so their remote
            // records can still be removed later.
            if (path == null)
                return;
            path.Deleted = true;
            DeletedPaths.Add(path);
            Paths.Remove(path);
            // When the selected path is removed, the selection moves to the first remaining path,
            // or null if none is left.
            if (path == _selectedPath)
                SelectedPath = Paths.FirstOrDefault();
            OnPropertyChanged("Dirty");
        }

        void AddPath()
        {
            // A new path needs a profile to point at, so nothing is added while the profile list
            // is empty.
            if (Profiles.Count == 0)
                return;
            var p = new PathCredentialsViewModel(_modelSelector, _selectedProfile, Profiles);
            p.PropertyChanged += obj_PropertyChanged;
            Paths.Add(p);
            SelectedPath = Paths.LastOrDefault();
            // A new path is dirty because it has no record yet, so the page's Dirty is
            // re-announced.
            OnPropertyChanged("Dirty");
        }

        void ValidateProfile()
        {
            string ErrorMessage;
            if (_selectedProfile == null)
                return;
            // The profile's own credentials are checked first; if they fail, that message is shown
            // and the paths are not tested.
            if (_selectedProfile.IsValid(out ErrorMessage) == false)
            {
                GetService<IDialogService>().ShowMessage(ErrorMessage, Strings.profiles_invalidcredentials,
                                                         MessageBoxButton.OK);
                return;
            }

            var error = new StringBuilder();
            error.AppendFormat(Strings.profiles_pathaccesserror, _selectedProfile.FullLoginName);
            error.AppendLine();
            error.AppendLine();
            bool errors = false;
            // Each path using this profile is checked, and every failing path is listed in one
            // message instead of one dialog per path.
            Paths.ToList().ForEach(
                p =>
                {
                    if (p.SelectedProfile == _selectedProfile && p.IsValid(out ErrorMessage) == false)
                    {
                        error.AppendLine(p.Path);
                        errors = true;
                    }
                });
            if (errors)
                GetService<IDialogService>().ShowMessage(error.ToString(), Strings.profiles_invalidcredentials,
                                                         MessageBoxButton.OK);
        }

        public override void ApplyChanges()
        {
            string errmessage;
            if (_modelSelector.SynchronizeConfiguration() == false)
            {
                // When the configuration cannot be synchronized, local edits are dropped and the
                // lists reload from the server.
                CancelChanges();
                return;
            }
            var modifiedprofiles = Profiles.Where(p => p.Dirty).ToList();
            var modifiedpaths = Paths.Where(p => p.Dirty).ToList();
            var badpaths = new List<PathCredentialsViewModel>();
            // A dirty profile can invalidate paths that are themselves unchanged, so every path
            // using a modified profile is checked as well.
            modifiedprofiles.ForEach(u =>
                {
                    var u1 = u;
                    var pp = Paths.Where(p => p.SelectedProfile == u1 && p.IsValid(out errmessage) == false).ToList();
                    if (pp.Count > 0)
                        badpaths.AddRange(pp);
                });
            // Union lists a path found by both checks only once. Any failure shows one message and
            // aborts before anything is saved.
            var error = badpaths.Union(modifiedpaths.Where(p => p.IsValid(out errmessage) == false)).ToList();
            if (error.Count > 0)
            {
                var s = new StringBuilder();
                s.AppendLine(Strings.profiles_userpatherrorinfo);
                s.AppendLine();
                s.AppendLine();
                error.ForEach(p => s.AppendFormat(Strings.profiles_userpatherror, p.FullLoginName, p.Path).AppendLine());
                GetService<IDialogService>().ShowMessage(s.ToString(), Strings.profiles_invalidcredentials,
                                                  MessageBoxButton.OK);
                return;
            }
            // Profiles are saved before paths, so a path that refers to a newly added profile is
            // sent after that profile's identity.
            modifiedprofiles.ForEach((u) => u.Save());
            modifiedpaths.ForEach((p) => p.Save());
            // Deleted profiles that were never saved send nothing; the queues are cleared so that
            // a second apply does not repeat the removals.
            DeletedProfiles.ForEach((u) => u.Save());
            DeletedProfiles.Clear();
            DeletedPaths.ForEach((p) => p.Save());
            DeletedPaths.Clear();
            // Stores the updated configuration on the server after all individual updates have
            // been sent.
            _modelSelector.RemotingClientInstance.SaveConfiguration();
            OnPropertyChanged("Dirty");
        }


        public override object GetActionContext()
        {
            return new { };
        }

        public ImpersonationCredentialsViewModel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                // Unlike the child setters, this always notifies, even when the same profile is
                // assigned again.
                _selectedProfile = value;
                OnPropertyChanged("SelectedProfile");
            }
        }

        public PathCredentialsViewModel SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }


        public ObservableCollection<PathCredentialsViewModel> Paths
        {
            get { return _paths; }
            set
            {
                _paths = value;
                OnPropertyChanged("Paths");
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

        public bool Dirty
        {
            get
            {
                // The page is dirty while any deletion is pending or any profile or path reports
                // Dirty; a new path counts because its Dirty includes IsNew.
                if (DeletedProfiles.Count > 0 || DeletedPaths.Count > 0 ||
                    Profiles.Any(p => p.Dirty) || Paths.Any(p => p.Dirty))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Each command below is created once, on first read, and bound to its handler.
        /// </summary>
        public ICommand AddPathCommand
        {
            get
            {
                if (_addPath == null)
                {
                    _addPath = new GarroTiaCommandDelegate();
                    _addPath.ExecuteTargets += AddPath;
                }
                return _addPath;
            }
        }

        public ICommand DeletePathCommand
        {
            get
            {
                if (_deletePath == null)
                {
                    _deletePath = new GarroTiaCommandDelegate<PathCredentialsViewModel>();
                    _deletePath.ExecuteTargets += DeletePath;
                }
                return _deletePath;
            }
        }


        public ICommand AddProfileCommand
        {
            get
            {
                if (_addProfile == null)
                {
                    // This command carries the HistoryCommand name of the profile-add action,
                    // unlike the add-path and delete commands.
                    _addProfile = new GarroTiaCommandDelegate(HistoryCommand.ADPROFILEADD.ToString());
                    _addProfile.ExecuteTargets += AddProfile;
                }
                return _addProfile;
            }
        }

        public ICommand DeleteProfileCommand
        {
            get
            {
                if (_deleteProfile == null)
                {
                    _deleteProfile = new GarroTiaCommandDelegate();
                    _deleteProfile.ExecuteTargets += DeleteProfile;
                }
                return _deleteProfile;
            }
        }

        public ICommand ValidateProfileCommand
        {
            get
            {
                if (_validateProfile == null)
                {
                    _validateProfile = new GarroTiaCommandDelegate();
                    _validateProfile.ExecuteTargets += ValidateProfile;
                }
                return _validateProfile;
            }
        }


        public ICommand ChangeProfilServiceCommand
        {
            get
            {
                if(_changeProfilServiceCommand ==  null)
                {
                    // Created with the HistoryCommand name of the service-change action; its
                    // execute target is an empty action.
                    _changeProfilServiceCommand = new GarroTiaCommandDelegate(HistoryCommand.ADPROFILESERVICECHANGE.ToString());
                    _changeProfilServiceCommand.ExecuteTargets += () => { };
                }
                return _changeProfilServiceCommand;
            }
        }
    }
}
