/*
 * Edits two linked lists loaded from the remoting client: credential profiles, and path entries
 * that each point at one profile. Each item's PropertyChanged is hooked so that a child's "Dirty"
 * change is re-raised here. Removed items are marked Deleted and kept in side lists until they are
 * saved. ApplyChanges checks the paths affected by edits, then saves changed and deleted items
 * before saving the configuration. CancelChanges reloads everything from the client, which drops
 * all pending edits.
 */
namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using GarroTia.Common.Service;
    using GarroTia.Common.Properties;
    using GarroTia.RemotingSharedLib;
    using GarroTia.RemotingSharedLib.Business;
    using GarroTia.RemotingSharedLib.Impersonation;
    using GarroTia.RemotingSharedLib.Business.UserContent;
    using GarroTia.RemotingSharedLib.Business.ReportContent;
    using System.ComponentModel;
    using GarroTia.ViewModel.Common;
    using GarroTia.ViewModel.Common.ConfigurationModel;

    public class ProfilesChangeViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// Profiles taken out of Profiles but not yet saved. They count toward Dirty, are saved
        /// with Deleted set in ApplyChanges, and are replaced by an empty list on every reload.
        /// </summary>
        private List<ImpersonationCredentialsViewModel> DeletedProfiles;
        /// <summary>
        /// Same role as DeletedProfiles, for path entries.
        /// </summary>
        private List<PathCredentialsViewModel> DeletedPaths;
        /// <summary>
        /// Starts empty so Paths is never null, but SetOriginalValues replaces it with a new
        /// collection on each load.
        /// </summary>
        private ObservableCollection<PathCredentialsViewModel> _paths = new ObservableCollection<PathCredentialsViewModel>();
        private ObservableCollection<ImpersonationCredentialsViewModel> _profiles = new ObservableCollection<ImpersonationCredentialsViewModel>();
        private ImpersonationCredentialsViewModel _selectedProfile;
        private PathCredentialsViewModel _selectedPath;

        private GarroTiaCommandDelegate _addPath;
        private GarroTiaCommandDelegate<PathCredentialsViewModel> _deletePath;
        private GarroTiaCommandDelegate _addProfile;
        private GarroTiaCommandDelegate _deleteProfile;
        private GarroTiaCommandDelegate _validateProfile;
        private GarroTiaCommandDelegate _changeProfilServiceCommand;

        public ProfilesChangeViewModel(IViewModelSelector modelSelector)
              : base(modelSelector)
        {
            // The lists must exist before Dirty is read, because the Dirty getter dereferences the
            // deleted lists; raising the event afterwards makes bindings pick up the loaded state.
            this.SetOriginalValues();
            this.OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// The base save runs only when Validate passes; a false result stops the save.
        /// </summary>
        public override bool Save()
        {
            if (!this.Validate())
                return false;

            return base.Save();
        }
        public override bool IsDirty
        {
            get { return this.Dirty; }
        }

        public override void CancelChanges()
        {
            // Discards edits by building fresh item view models from the client and empty deleted
            // lists; the notification then lets Dirty be re-read.
            this.SetOriginalValues();
            this.OnPropertyChanged("Dirty");
        }

        protected override void SetOriginalValues()
        {
            this.DeletedProfiles = new List<ImpersonationCredentialsViewModel>();
            this.DeletedPaths = new List<PathCredentialsViewModel>();

            // Profiles are built first because each path view model is given the Profiles
            // collection when it is created.
            var remCredentials = this._modelSelector.RemotingClientInstance.GetKnownIdentities();
            this.Profiles = new ObservableCollection<ImpersonationCredentialsViewModel>(
               remCredentials.Select(p =>
               {
                   var profile = new ImpersonationCredentialsViewModel(p, false);
                   profile.PropertyChanged += obj_PropertyChanged;
                   return profile;
               })
               );

            var remPathCredentials = this._modelSelector.RemotingClientInstance.GetPathIdentities();
            this.Paths = new ObservableCollection<PathCredentialsViewModel>(
               remPathCredentials.Select(p =>
               {
                   var path = new PathCredentialsViewModel(this._modelSelector, p, this.Profiles);
                   path.PropertyChanged += obj_PropertyChanged;
                   return path;
               })
               );

            // With an empty list, both selections end up null.
            this.SelectedProfile = this.Profiles.FirstOrDefault();

            this.SelectedPath = this.Paths.FirstOrDefault();
        }

        /// <summary>
        /// Only "Dirty" is forwarded; other property changes on items do not reach this class's
        /// listeners.
        /// </summary>
        private void obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Dirty")
                this.OnPropertyChanged("Dirty");
        }

        protected bool Validate()
        {
            return true;
        }

        /// <summary>
        /// If any path uses the selected profile, the user confirms with Yes/No, and No aborts. On
        /// Yes those paths go too. For example, a profile used by two paths puts both in
        /// DeletedPaths and the profile in DeletedProfiles.
        /// </summary>
        private void DeleteProfile()
        {
            if (this._selectedProfile == null) return;

            if (this.Paths.Any(p => p.SelectedProfile == this._selectedProfile))
            {
                if (base.GetService<IDialogService>().ShowMessage(Strings.profiles_deleteerror, Strings.profiles_invalidcredentials, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
            }

            // The matches are copied with ToList because they are then removed from Paths; a lazy
            // query would enumerate the collection while it is being changed.
            var deletepaths = this.Paths.Where(p => p.SelectedProfile == this._selectedProfile).ToList();
            if (deletepaths.Count > 0)
            {
                deletepaths.ForEach(p => p.Deleted = true);
                this.DeletedPaths.AddRange(deletepaths);
                deletepaths.ForEach(p => this.Paths.Remove(p));
            }

            this._selectedProfile.Deleted = true;
            this.DeletedProfiles.Add(this._selectedProfile);
            this.Profiles.Remove(this._selectedProfile);
            // Selection moves to the first remaining profile, or to null if none are left.
            this.SelectedProfile = this.Profiles.FirstOrDefault();
            this.OnPropertyChanged("Dirty");
        }

        private void AddProfile()
        {
            // Each new profile gets a fresh Guid and is selected at once. Being the last item
            // added, LastOrDefault picks it.
            var profile = new ImpersonationCredentialsViewModel(new ImpersonationCredentials(Guid.NewGuid()), true);
            profile.PropertyChanged += obj_PropertyChanged;
            this.Profiles.Add(profile);
            this.SelectedProfile = this.Profiles.LastOrDefault();
        }


        /// <summary>
        /// A null argument is ignored. The selection moves only when the removed path was the
        /// selected one.
        /// </summary>
        private void DeletePath(PathCredentialsViewModel path)
        {
            if (path == null) return;

            path.Deleted = true;
            this.DeletedPaths.Add(path);
            this.Paths.Remove(path);

            if (path == this._selectedPath)
                this.SelectedPath = this.Paths.FirstOrDefault();

            this.OnPropertyChanged("Dirty");
        }

        private void AddPath()
        {
            // A path needs a profile to point at, so nothing is added while the profile list is
            // empty. The new path starts linked to the selected profile.
            if (this.Profiles.Count == 0) return;

            var path = new PathCredentialsViewModel(this._modelSelector, this._selectedProfile, this.Profiles);
            path.PropertyChanged += obj_PropertyChanged;
            this.Paths.Add(path);
            this.SelectedPath = this.Paths.LastOrDefault();
            this.OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// First the profile itself is checked and its own message shown if it fails. Otherwise
        /// every path linked to it is checked, and the paths that fail are listed together in a
        /// single message. Nothing is shown when everything passes.
        /// </summary>
        private void ValidateProfile()
        {
            string ErrorMessage;

            if (this._selectedProfile == null) return;

            if (!this._selectedProfile.IsValid(out ErrorMessage))
            {
                base.GetService<IDialogService>().ShowMessage(ErrorMessage, Strings.profiles_invalidcredentials, MessageBoxButton.OK);
            }
            else
            {
                var error = new System.Text.StringBuilder();
                error.AppendFormat(Strings.profiles_pathaccesserror, this._selectedProfile.FullLoginName);
                error.AppendLine();
                error.AppendLine();
                bool errors = false;

                this.Paths.ToList().ForEach(p =>
                {
                    if (p.SelectedProfile == this._selectedProfile)
                    {
                        // The path's error text overwrites ErrorMessage and goes unused; only the
                        // path is added to the list.
                        if (!p.IsValid(out ErrorMessage))
                        {
                            error.AppendLine(p.Path);
                            errors = true;
                        }
                    }
                });

                if (errors)
                    base.GetService<IDialogService>().ShowMessage(error.ToString(), Strings.profiles_invalidcredentials, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// If synchronising the configuration fails, pending edits are dropped by reloading.
        /// </summary>
        public override void ApplyChanges()
        {
            if (!this._modelSelector.SynchronizeConfiguration())
            {
                this.CancelChanges();
                return;
            }

            var appPreferences = this._modelSelector.RemotingClientInstance.ApplicationPreferences;
            string errmessage;

            var dirtyusers = this.Profiles.Where(p => p.Dirty).ToList();
            var dirtypaths = this.Paths.Where(p => p.Dirty).ToList();

            var badpaths = new List<PathCredentialsViewModel>();

            // Paths are checked in two groups: every path linked to a changed profile, even if the
            // path itself is unchanged, and every changed path. Union merges them, so a changed
            // path linked to a changed profile is listed only once under default equality.
            dirtyusers.ForEach(u =>
            {
                var result = this.Paths.Where(p => p.SelectedProfile == u && !p.IsValid(out errmessage)).ToList();
                if (result.Count > 0)
                    badpaths.AddRange(result);
            });

            var int_bad_paths = badpaths.Union(dirtypaths.Where(p => !p.IsValid(out errmessage))).ToList();

            // When any path fails, the error list is shown and nothing is saved, so all edits stay
            // pending and Dirty stays true.
            if (int_bad_paths.Count > 0)
            {
                var error = new System.Text.StringBuilder();
                error.AppendLine(Strings.profiles_userpatherrorinfo);
                error.AppendLine();
                error.AppendLine();

                int_bad_paths.ForEach(p => error.AppendFormat(Strings.profiles_userpatherror, p.SelectedProfile.FullLoginName, p.Path).AppendLine());

                base.GetService<IDialogService>().ShowMessage(error.ToString(), Strings.profiles_invalidcredentials, MessageBoxButton.OK);
            }
            else
            {
                // Save order: changed profiles, changed paths, deleted profiles, deleted paths,
                // then the whole configuration. Emptying the deleted lists lets Dirty return to
                // false.
                dirtyusers.ForEach(u => u.Save());
                dirtypaths.ForEach(p => p.Save());
                this.DeletedProfiles.ForEach(u => u.Save());
                this.DeletedProfiles.Clear();
                this.DeletedPaths.ForEach(p => p.Save());
                this.DeletedPaths.Clear();

                this._modelSelector.RemotingClientInstance.SaveConfiguration();

                this.OnPropertyChanged("Dirty");
            }
        }

        /// <summary>
        /// Returns a new ProfileChange object as the action context.
        /// </summary>
        public override object GetActionContext()
        {
            return new ProfileChange();
        }

        #region Properties


        public ImpersonationCredentialsViewModel SelectedProfile
        {
            get
            {
                return this._selectedProfile;
            }
            set
            {
                this._selectedProfile = value;
                this.OnPropertyChanged("SelectedProfile");
            }
        }

        public PathCredentialsViewModel SelectedPath
        {
            get
            {
                return this._selectedPath;
            }
            set
            {
                this._selectedPath = value;
                this.OnPropertyChanged("SelectedPath");
            }
        }


        public ObservableCollection<PathCredentialsViewModel> Paths
        {
            get
            {
                return this._paths;
            }
            set
            {
                this._paths = value;
                this.OnPropertyChanged("Paths");
            }
        }

        public ObservableCollection<ImpersonationCredentialsViewModel> Profiles
        {
            get
            {
                return this._profiles;
            }
            set
            {
                this._profiles = value;
                this.OnPropertyChanged("Profiles");
            }
        }

        /// <summary>
        /// True as soon as anything has been deleted or any remaining profile or path reports
        /// Dirty; it is computed on each read and has no backing field.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (this.DeletedProfiles.Count > 0
                   || this.DeletedPaths.Count > 0
                   || this.Profiles.Any(p => p.Dirty)
                   || this.Paths.Any(p => p.Dirty))
                    return true;

                return false;
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// All commands here are created on first access and cached; some are named after history
        /// commands.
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
                    _addProfile = new GarroTiaCommandDelegate(HistoryCommand.CUSTOM_PROFILE_CHANGE_ADDUSER.ToString());
                    _addProfile.ExecuteTargets += this.AddProfile;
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

        /// <summary>
        /// Running this command does nothing.
        /// </summary>
        public ICommand ChangeProfilServiceCommand
        {
            get
            {
                if (_changeProfilServiceCommand == null)
                {
                    _changeProfilServiceCommand = new GarroTiaCommandDelegate(HistoryCommand.CUSTOM_PROFILE_CHANGE_CHANGESVC.ToString());
                    _changeProfilServiceCommand.ExecuteTargets += delegate { }; //dummy to force canexecute event
                }
                return _changeProfilServiceCommand;
            }
        }
        #endregion Commands
    }
}
