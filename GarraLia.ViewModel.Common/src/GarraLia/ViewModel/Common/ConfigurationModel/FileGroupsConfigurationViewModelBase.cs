/*
 * Edits the list of named file groups and saves it through the remoting client. SetOriginalValues
 * rebuilds Groups from the saved file groups, wraps each in a FileGroupViewModel, listens for its
 * Dirty changes, clears the pending deletions and selects the first group. AddGroup and
 * DeleteGroup change only the in-memory collection; deleted groups are flagged and kept aside so
 * that ApplyChanges can still save them. ApplyChanges synchronizes the configuration and validates
 * every group, reporting all errors in one message. If every group is valid, it saves the
 * remaining and deleted groups, reloads, logs the action and saves the configuration. Dirty is
 * computed on demand, so each change raises its notification explicitly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingClient;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.ViewModel.Common.Explorer;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class FileGroupsConfigurationViewModelBase : ConfigurationViewModelBase
    {
        /// <summary>
        /// Groups removed since the last load; each has Deleted set and is saved on apply so that
        /// the deletion is stored.
        /// </summary>
        private List<FileGroupViewModel> _deletedGroups = new List<FileGroupViewModel>();

        private ObservableCollection<FileGroupViewModel> _groups = new ObservableCollection<FileGroupViewModel>();

        private FileGroupViewModel _selectedGroup;

        private GarroTiaCommandDelegate _addGroup;
        private GarroTiaCommandDelegate _deleteGroup;

        private GarroTiaCommandDelegate _applyChanges;

        public FileGroupsConfigurationViewModelBase(IViewModelSelector modelselector)
          : base(modelselector)
        {
            SetOriginalValues();
        }

        protected override void SetOriginalValues()
        {
            // A fresh list drops pending deletions, so a reload or cancel restores removed groups.
            _deletedGroups = new List<FileGroupViewModel>();

            IEnumerable<FileGroup> savedGroups = _modelSelector.RemotingClientInstance.GetFileGroups();
            Groups = new ObservableCollection<FileGroupViewModel>(savedGroups.Select(p => new FileGroupViewModel(p, _modelSelector.RemotingClientInstance)));

            foreach (var g in this.Groups)
            {
                // Each group is subscribed here; new groups are subscribed in AddGroup.
                g.PropertyChanged += this.group_PropertyChanged;
            }

            // Null when there are no saved groups.
            SelectedGroup = Groups.FirstOrDefault();
        }

        private void group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises a group's Dirty as this model's Dirty, because the computed property has
            // no setter of its own.
            if (e.PropertyName == "Dirty")
                OnPropertyChanged("Dirty");
        }

        public override void ApplyChanges()
        {
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }

            string message;
            // The messages are discarded here and recomputed below for each invalid group.
            var invalidGroups = Groups.Where(p => !p.IsValid(out message)).ToList();

            if (invalidGroups.Count > 0)
            {
                StringBuilder strmessage = new StringBuilder();
                strmessage.AppendLine(Strings.filegroups_grouperrors);
                // Each group's message follows a blank line under the shared heading.
                invalidGroups.ForEach(p =>
                {
                    strmessage.AppendLine();
                    p.IsValid(out message);
                    strmessage.AppendLine(message);
                });
                GetService<IDialogService>().ShowMessage(strmessage.ToString());
                // A single invalid group blocks the whole save: nothing is saved and the edits
                // stay in place.
                return;
            }

            foreach (FileGroupViewModel g in Groups)
            {
                g.Save();
            }

            // Deleted groups are saved after the remaining ones, each still carrying Deleted =
            // true.
            _deletedGroups.ForEach(p =>
            {
                p.Save();
            });

            // Reloading clears the pending deletions and rebuilds the groups from the stored
            // state, so Dirty turns false.
            SetOriginalValues();

            // The context is built after the reload, so it describes the saved groups.
            UserActionSerializer.AddUserAction(this._modelSelector.RemotingClientInstance, UserActionType.ModifyFileGroups, this.GetActionContext());
            _modelSelector.RemotingClientInstance.SaveConfiguration();
            // Dirty has no setter, so its change is announced here.
            OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// Add group to file groups
        /// </summary>
        private void AddGroup()
        {
            SimpleTextInputViewModel dlgtext = new SimpleTextInputViewModel(Strings.filegroups_newgroupname, Strings.filegroups_groupname, String.Empty);
            if (GetService<IDialogService>().Show(dlgtext) == true)
            {
                // The name is upper-cased and trimmed, then compared with each upper-cased display
                // name, so " docs " clashes with an existing "Docs".
                string name = dlgtext.InputText.ToUpper().Trim();
                if (Groups.Any(p => p.DisplayName.ToUpper() == name))
                {
                    GetService<IDialogService>().ShowMessage(String.Format(Strings.filegroups_groupnameexists, dlgtext.InputText));
                }
                else
                {
                    // A new group starts with an empty Id and no extensions and stays in memory
                    // until the next apply.
                    FileGroupViewModel group = new FileGroupViewModel(new FileGroup
                    {
                        CustomName = dlgtext.InputText.Trim(),
                        Id = String.Empty,
                        Extensions = new List<string>()
                    }, _modelSelector.RemotingClientInstance);
                    // Subscribed like the loaded groups, so later edits in the new group raise
                    // Dirty.
                    group.PropertyChanged += this.group_PropertyChanged;
                    Groups.Add(group);
                    // The new group is the last item, so it becomes the selection.
                    SelectedGroup = Groups.LastOrDefault();
                    this.OnPropertyChanged("Dirty");
                }
            }
        }

        /// <summary>
        /// Delete group in file groups
        /// </summary>
        private void DeleteGroup()
        {
            // Does nothing when no group is selected.
            if (_selectedGroup != null)
            {
                _selectedGroup.Deleted = true;
                _deletedGroups.Add(_selectedGroup);
                Groups.Remove(_selectedGroup);
                // The selection moves to the first remaining group, or to null if none remain.
                SelectedGroup = Groups.FirstOrDefault();
                this.OnPropertyChanged("Dirty");
            }
        }

        public ObservableCollection<FileGroupViewModel> Groups
        {
            get { return _groups; }
            set
            {
                // Replaces the collection without comparing values, so every load raises the
                // notification.
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

        public FileGroupViewModel SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                OnPropertyChanged("SelectedGroup");
            }
        }

        public bool Dirty
        {
            get
            {
                // True when any deletion is pending or any remaining group reports Dirty.
                return (_deletedGroups.Count > 0) || Groups.Any(p => p.Dirty);
            }
        }

        /// <summary>
        /// Gets a command which add a group to filegroups list
        /// </summary>
        public ICommand AddGroupCommand
        {
            get
            {
                if (_addGroup == null)
                {
                    _addGroup = new GarroTiaCommandDelegate(HistoryCommand.AddGroup.ToString());
                    _addGroup.ExecuteTargets += AddGroup;
                }
                return _addGroup;
            }
        }

        /// <summary>
        /// Gets a command which deletegroup in groups list
        /// </summary>
        public ICommand DeleteGroupCommand
        {
            get
            {
                if (_deleteGroup == null)
                {
                    _deleteGroup = new GarroTiaCommandDelegate(HistoryCommand.DeleteGroup.ToString());
                    _deleteGroup.ExecuteTargets += DeleteGroup;
                }

                return _deleteGroup;
            }
        }

        public ICommand ApplyChangesCommand
        {
            get
            {
                if (_applyChanges == null)
                {
                    _applyChanges = new GarroTiaCommandDelegate(HistoryCommand.ApplyChanges.ToString());
                    _applyChanges.ExecuteTargets += ApplyChanges;
                }
                return _applyChanges;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is not saved changes
        /// </summary>
        public override bool IsDirty => Dirty;

        public override void CancelChanges()
        {
            // Discards pending additions and deletions by reloading the saved groups.
            SetOriginalValues();
            OnPropertyChanged("Dirty");
        }

        public override object GetActionContext()
        {
            return new
            {
                Groups = Groups.Select(g => g.GetActionContext()).ToArray()
            };
        }
    }
}
