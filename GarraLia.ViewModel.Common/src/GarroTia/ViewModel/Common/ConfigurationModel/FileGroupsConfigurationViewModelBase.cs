/*
 * Lets the user edit the list of file groups fetched from the remote client, holding additions,
 * edits and deletions in memory until ApplyChanges saves them. SetOriginalValues reloads the
 * groups, wraps each one in a FileGroupViewModel and hooks its PropertyChanged, so a group's
 * "Dirty" change is raised again on this model. The add and delete commands change Groups and
 * _deletedGroups, and together these two collections decide the aggregate Dirty flag. ApplyChanges
 * first synchronizes the configuration and validates every group, then saves the groups, reloads
 * them, logs a user action and saves the configuration. CancelChanges throws away pending edits by
 * reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.ViewModel.Common.Explorer;
using GarroTia.ViewModel.Common.MainWindow;
using GarroTia.ViewModel.Common.MMC.Explorer;
using GarroTia.ViewModel.Common.Wizard;
using GarroTia.ViewModel.Common.Wizard.SaveSet;
using System.Collections.ObjectModel;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
    public class FileGroupsConfigurationViewModelBase : ConfigurationViewModelBase
    {
        /// <summary>
        /// The group the view has selected; DeleteGroup acts on this one and does nothing while it
        /// is null.
        /// </summary>
        private FileGroupViewModel _selectedGroup;
        private GarroTiaCommandDelegate _addGroup;
        private GarroTiaCommandDelegate _deleteGroup;
        private GarroTiaCommandDelegate _applyChanges;
        /// <summary>
        /// Groups taken out of Groups but not yet saved, each with Deleted set. ApplyChanges calls
        /// Save on each of them, and the SetOriginalValues call that follows replaces the list with
        /// an empty one.
        /// </summary>
        private List<FileGroupViewModel> _deletedGroups = new List<FileGroupViewModel>();
        private ObservableCollection<FileGroupViewModel> _groups = new ObservableCollection<FileGroupViewModel>();

        public FileGroupsConfigurationViewModelBase(IViewModelSelector modelselector)
            : base(modelselector)
        {
            SetOriginalValues();
        }

        /// <summary>
        /// Replaces Groups with a new collection built from the server's current groups, so every
        /// pending add, edit and delete is lost. After the reload the first group is selected, or
        /// nothing is selected if the server returns no groups.
        /// </summary>
        protected override void SetOriginalValues()
        {
            _deletedGroups = new List<FileGroupViewModel>();
            IEnumerable<FileGroup> groups = _modelSelector.RemotingClientInstance.GetFileGroups();

            Groups = new ObservableCollection<FileGroupViewModel>(groups.Select(p => new FileGroupViewModel(p, _modelSelector.RemotingClientInstance)));
            foreach (var g in Groups)
            {
                g.PropertyChanged += group_PropertyChanged;
            }
            SelectedGroup = Groups.FirstOrDefault();
        }

        /// <summary>
        /// Only "Dirty" is passed on, so that bindings re-read this model's aggregate Dirty
        /// whenever a single group changes.
        /// </summary>
        void group_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Dirty")
            {
                OnPropertyChanged("Dirty");
            }
        }

        public override void ApplyChanges()
        {
            // If synchronization fails, local edits are discarded and nothing is validated or
            // saved.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }
            string message;
            // One invalid group blocks the whole save. The out variable is overwritten on every
            // call, so the loop below calls IsValid again to get each failing group's own message.
            var invalidGroups = Groups.Where(p => !p.IsValid(out message)).ToList();
            if (invalidGroups.Count > 0)
            {
                StringBuilder strmessage = new StringBuilder();
                strmessage.AppendLine(Localization.Strings.filegroups_grouperrors);
                invalidGroups.ForEach(p =>
                {
                    strmessage.AppendLine();
                    p.IsValid(out message);
                    strmessage.AppendLine(message);
                });
                GetService<IDialogService>().ShowMessage(strmessage.ToString());
                return;
            }

            // The remaining groups are saved before the deleted ones.
            foreach (var g in Groups)
            {
                g.Save();
            }
            _deletedGroups.ForEach(p => p.Save());
            // The groups are reloaded before logging, so GetActionContext describes them as the
            // server now returns them.
            SetOriginalValues();
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.PrepareConfigurationfiles, this.GetActionContext());
            this._modelSelector.RemotingClientInstance.SaveConfiguration();
            OnPropertyChanged("Dirty");
        }
         public ObservableCollection<FileGroupViewModel> Groups
        {
            get
            {
                return _groups;
            }
            set
            {
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

         public FileGroupViewModel SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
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
                // Any pending deletion counts as a change. A newly added group counts only if its
                // own Dirty reports true, which is why AddGroup also raises "Dirty" itself.
                return _deletedGroups.Count > 0 || Groups.Any(p => p.Dirty);
            }
        }

        private void AddGroup()
        {
            SimpleTextInputViewModel inputModel = new SimpleTextInputViewModel(Localization.Strings.filegroups_newgroupname, Localization.Strings.filegroups_groupname, string.Empty);

            bool? r = GetService<IDialogService>().Show(inputModel);
            if (r == true)
            {
                // Duplicate check: the input is uppercased and trimmed, then compared with each
                // DisplayName uppercased but not trimmed. For example " docs " becomes "DOCS" and
                // matches an existing "Docs". The stored name keeps the original case and is only
                // trimmed.
                string newgroup = inputModel.InputText.ToUpper().Trim();
                if (Groups.Any(p => p.DisplayName.ToUpper() == newgroup))
                {
                    GetService<IDialogService>().ShowMessage(string.Format(Localization.Strings.filegroups_groupnameexists, inputModel.InputText));
                    return;
                }

                var newFG = new FileGroupViewModel(new FileGroup
                {
                    CustomName = inputModel.InputText.Trim(),
                    Id = string.Empty,
                    Extensions = new List<string>()
                },
                _modelSelector.RemotingClientInstance);
                newFG.PropertyChanged += group_PropertyChanged;

                Groups.Add(newFG);

                // The new group was appended, so the last item is the one just added.
                SelectedGroup = Groups.LastOrDefault();
                OnPropertyChanged("Dirty");
            }
        }

        private void DeleteGroup()
        {
            if (_selectedGroup != null)
            {
                _selectedGroup.Deleted = true;
                _deletedGroups.Add(_selectedGroup);
                Groups.Remove(_selectedGroup);
                // After removal, selection moves to the first remaining group, or to null if the
                // list is now empty.
                SelectedGroup = Groups.FirstOrDefault();
                OnPropertyChanged("Dirty");
            }
        }

        public ICommand AddGroupCommand 
        {
            get
            {
                // Each command is built on first read and reused after that. It carries its
                // HistoryCommand name and runs AddGroup or DeleteGroup when executed.
                if (_addGroup == null)
                {
                    _addGroup = new GarroTiaCommandDelegate(HistoryCommand.AddFilegroup.ToString());
                    _addGroup.ExecuteTargets += AddGroup;
                }
                return _addGroup;
            }
        }

        public ICommand DeleteGroupCommand 
        {
            get
            {
                if (_deleteGroup == null)
                {
                    _deleteGroup = new GarroTiaCommandDelegate(HistoryCommand.DeleteFilegroup.ToString());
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
                    _applyChanges = new GarroTiaCommandDelegate(HistoryCommand.Save.ToString());
                    _applyChanges.ExecuteTargets += ApplyChanges;
                }
                return _applyChanges;
            }
        }
        #region implementations of ConfigurationViewModelBase

        public override bool IsDirty
        {
            get { return this.Dirty; }
        }

        public override void CancelChanges()
        {
            SetOriginalValues();
            OnPropertyChanged("Dirty");
        }

        public override object GetActionContext()
        {
            // Logs an anonymous object holding each group's own action context, in the current
            // order of Groups.
            return new { FileGroups = this.Groups.Select(g=>g.GetActionContext()).ToArray() }; 
        }
        #endregion
    }
}
