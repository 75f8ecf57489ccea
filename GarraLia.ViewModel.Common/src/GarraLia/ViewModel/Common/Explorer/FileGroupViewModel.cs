/*
 * Backs an edit dialog for one file group: its custom name, its list of file extensions and a
 * deleted flag, all staged on the view model until Save copies them into the wrapped FileGroup and
 * sends it through the remoting client. SetOriginalValues rebuilds the editable state from that
 * FileGroup; the constructor, CancelChanges and Save each call it. The add, delete and modify
 * extension commands change only the staged list. The Dirty getter combines a local flag, the
 * extensions removed since the last load and each extension's own Dirty value. OnClose saves only
 * when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Localization;
using GarraLia.ViewModel.Common;
using System.Windows;
using System.Windows.Input;

namespace GarraLia.ViewModel.Common.Explorer
{
    public class FileGroupViewModel : ViewModelBase, IDialogViewModel
    {
        #region [fields]
        private readonly IRemotingClient _remotingClient;
        private readonly FileGroup _data;
        private readonly DialogButton _okButton;
        private readonly DialogButton _cancelButton;
        private string _newExtension;
        private string _customName;
        private bool _deleted;
        private FileExtensionViewModel _selectedExtension;
        private bool _dirty;
        /// <summary>
        /// Extensions removed since the last load stay here so that Dirty stays true and Save can
        /// still call Save on each of them.
        /// </summary>
        private List<FileExtensionViewModel> _deletedExtensions = new List<FileExtensionViewModel>();
        private ObservableCollection<FileExtensionViewModel> _extensions = new ObservableCollection<FileExtensionViewModel>();
        #endregion

        #region [constructor s]
        public FileGroupViewModel(FileGroup group)
            : this(group, null)
        {

        }

        public FileGroupViewModel(FileGroup group, IRemotingClient remotingClient)
        {
            _remotingClient = remotingClient;
            _data = group;

            _okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok };
            _cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };

            Buttons = new[] { _okButton, _cancelButton };

            NewExtension = string.Empty;
            // This runs after NewExtension and before the reset below, because both NewExtension
            // and the CustomName setter mark the group dirty.
            SetOriginalValues();
            Dirty = false;
        }

        #endregion

        #region [private method s]
        /// <summary>
        /// Discards all staged edits and reloads name and extensions from the wrapped group, so any
        /// change not yet copied into _data is lost. Each rebuilt extension is hooked so that its
        /// Dirty change reaches the group.
        /// </summary>
        private void SetOriginalValues()
        {
            CustomName = _data.CustomName;
            _deletedExtensions = new List<FileExtensionViewModel>();

            Extensions = new ObservableCollection<FileExtensionViewModel>(
                _data.Extensions.Select(p => new FileExtensionViewModel(_data, p)));

            foreach (var ext in Extensions)
            {
                ext.PropertyChanged += extension_PropertyChanged;
            }

            SelectedExtension = Extensions.FirstOrDefault();
        }

        /// <summary>
        /// Re-raises only the child's Dirty change, so bindings read the combined Dirty getter
        /// again.
        /// </summary>
        private void extension_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Dirty")
            {
                OnPropertyChanged("Dirty");
            }
        }
        #endregion

        #region [public propertie s and method s]   
        public string Id
        {
            get
            {
                return _data.Id;
            }
        }

        /// <summary>
        /// A group with a resource key keeps its stored CustomName, because Save skips copying the
        /// edited name into it.
        /// </summary>
        public bool HasResourceKey
        {
            get
            {
                return !string.IsNullOrEmpty(_data.ResourceKey);
            }
        }

        public string CustomName
        {
            get
            {
                return _customName;
            }
            set
            {
                if (_customName != value)
                {
                    _customName = value;
                    OnPropertyChanged("CustomName");
                    OnPropertyChanged("DisplayName");
                    Dirty = true;
                }
            }
        }

        public string DisplayName
        {
            get
            {
                return _data.DisplayName;
            }
        }

        public bool Deleted
        {
            get
            {
                return _deleted;
            }
            set
            {
                if (_deleted != value)
                {
                    _deleted = value;
                    OnPropertyChanged("Deleted");
                    Dirty = true;
                }
            }
        }

        public ObservableCollection<FileExtensionViewModel> Extensions
        {
            get
            {
                return _extensions;
            }
            set
            {
                _extensions = value;
                OnPropertyChanged("Extensions");
            }
        }

        public FileExtensionViewModel SelectedExtension
        {
            get
            {
                return _selectedExtension;
            }
            set
            {
                _selectedExtension = value;
                OnPropertyChanged("SelectedExtension");
            }
        }

        /// <summary>
        /// The getter returns true whatever _dirty holds while the group has no Id yet, has
        /// extensions removed, or has any extension reporting Dirty. Setting Dirty to false clears
        /// only the local flag, so for a new group without an Id it still reads true.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (string.IsNullOrEmpty(Id) || _deletedExtensions.Count > 0 || Extensions.Any(p => p.Dirty))
                {
                    return true;
                }
                return _dirty;
            }
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }

        #region [commands]
        public string NewExtension
        {
            get
            {
                return _newExtension;
            }
            // This sets the backing flag without raising its own event, then raises
            // PropertyChanged with an empty name, which WPF treats as a change to every property.
            set
            {
                _newExtension = value;
                _dirty = true;
                OnPropertyChanged("");
            }
        }

        private GarroTiaCommandDelegate<bool> _addExtension;
        /// <summary>
        /// Created on first access and cached, so AddExtension is attached only once. The bool
        /// parameter chooses between the popup and the NewExtension text.
        /// </summary>
        public ICommand AddExtensionCommand
        {
            get
            {
                if (_addExtension == null)
                {
                    _addExtension = new GarroTiaCommandDelegate<bool>(HistoryCommand.AddExtensionGroupFile.ToString());
                    _addExtension.ExecuteTargets += AddExtension;
                }
                return _addExtension;
            }
        }

        /// <summary>
        /// Normalises the text to lower case with a leading dot, so " TXT " becomes ".txt" and
        /// "txt" becomes ".txt". A duplicate only shows a message naming the extension and the
        /// group, and the list is left unchanged. A new entry starts dirty, is selected, and clears
        /// the input text.
        /// </summary>
        private void AddExtension(bool displayPopup)
        {
            string extension;
            if (displayPopup)
            {
                var popup = new SimpleTextInputViewModel(
                    Strings.filegroups_newfileextension,
                    Strings.filegroups_fileextension,
                    "");
                var dialogResult = GetService<IDialogService>().Show(popup);
                // Only an explicit false result cancels the add.
                if (dialogResult == false)
                {
                    return;
                }
                extension = popup.InputText.ToLower().Trim();
            }
            else
            {
                extension = NewExtension.ToLower().Trim();
            }

            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }

            if (Extensions.Any(p => p.Extension.ToLower() == extension))
            {
                GetService<IDialogService>().ShowMessage(
                    string.Format(Strings.filegroups_extensionexists, extension, CustomName));
                return;
            }

            var ext = new FileExtensionViewModel(_data, extension) { Dirty = true };
            ext.PropertyChanged += extension_PropertyChanged;
            Extensions.Add(ext);
            SelectedExtension = Extensions.LastOrDefault();
            NewExtension = string.Empty;
            Dirty = true;
        }

        private GarroTiaCommandDelegate _deleteExtension;
        public ICommand DeleteExtensionCommand
        {
            get
            {
                if (_deleteExtension == null)
                {
                    _deleteExtension = new GarroTiaCommandDelegate(HistoryCommand.DeleteExtensionGroupFile.ToString());
                    _deleteExtension.ExecuteTargets += DeleteExtension;
                }
                return _deleteExtension;
            }
        }

        /// <summary>
        /// Selected items are gathered first and removed in a second loop, because removing them
        /// from _extensions inside the Where enumeration would change the collection during
        /// enumeration. Each one is flagged Deleted and kept in _deletedExtensions instead of being
        /// dropped.
        /// </summary>
        private void DeleteExtension()
        {
            var extsToremove = new List<FileExtensionViewModel>();
            foreach (var fileExtensionViewModel in _extensions.Where(e => e.IsSelected))
            {
                fileExtensionViewModel.Deleted = true;
                extsToremove.Add(fileExtensionViewModel);
                Dirty = true;
            }
            foreach (var dextension in extsToremove)
            {
                _extensions.Remove(dextension);
                _deletedExtensions.Add(dextension);
            }
            if (extsToremove.Count > 0)
            {
                SelectedExtension = Extensions.FirstOrDefault();
            }
        }

        private GarroTiaCommandDelegate _modifyExtension;
        public ICommand ModifyExtensionCommand
        {
            get
            {
                if (_modifyExtension == null)
                {
                    _modifyExtension = new GarroTiaCommandDelegate(HistoryCommand.ModifyExtensionGroupFile.ToString());
                    _modifyExtension.ExecuteTargets += ModifyExtension;
                }
                return _modifyExtension;
            }
        }

        /// <summary>
        /// Does nothing without a selection. The edited text gets the same lower case and leading
        /// dot handling as in AddExtension. The duplicate check compares with the stored Extension
        /// values as they are and includes the selected entry itself, so entering an unchanged
        /// value shows the exists message.
        /// </summary>
        private void ModifyExtension()
        {
            if(_selectedExtension == null) return;

            var popup = new SimpleTextInputViewModel(
                Strings.filegroups_modifyfileextension,
                Strings.filegroups_fileextension,
                _selectedExtension.Extension);
            var dialogResult = GetService<IDialogService>().Show(popup);
            if (dialogResult == true)
            {
                var extension = popup.InputText.ToLower().Trim();

                if (!extension.StartsWith("."))
                {
                    extension = "." + extension;
                }

                if (Extensions.Any(p => p.Extension == extension))
                {
                    GetService<IDialogService>().ShowMessage(
                        string.Format(Strings.filegroups_extensionexists, extension, CustomName));
                    return;
                }

                _selectedExtension.Extension = extension;
                Dirty = true;
            }
        }

        #endregion

        #region [methods]
        /// <summary>
        /// Reloading before the two resets matters: setting Deleted back to false marks the group
        /// dirty, and the final assignment clears that flag.
        /// </summary>
        public void CancelChanges()
        {
            SetOriginalValues();
            Deleted = false;
            Dirty = false;
        }

        /// <summary>
        /// A deleted group is always valid. Otherwise the message begins with a heading naming the
        /// group, then gives one line per invalid extension, each after a blank line. Each failing
        /// extension is checked a second time because the out variable is shared across the lambda
        /// calls, so this second call produces that extension's own message.
        /// </summary>
        public bool IsValid(out string errorMessage)
        {
            string fileExtensionErrorMessage;
            errorMessage = "";
            if (Deleted)
            {
                return true;
            }

            var invalideExtensions = Extensions.Where(p => !p.IsValid(out fileExtensionErrorMessage)).ToList();
            if (invalideExtensions.Count > 0)
            {
                var strmessage = new System.Text.StringBuilder();
                strmessage.AppendFormat(Strings.filegroups_invalidextensions, CustomName);
                strmessage.AppendLine();
                invalideExtensions.ForEach(p =>
                {
                    strmessage.AppendLine();
                    p.IsValid(out fileExtensionErrorMessage);
                    strmessage.AppendLine(fileExtensionErrorMessage);
                });

                errorMessage = strmessage.ToString();
                return false;
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Reports whether any save set has a selection filter whose Criteria is "Type" and whose
        /// Operand equals the group id. The first match gives the save set name and filter.
        /// Operation starts as the value cast from -1 and is set to Backup only on a match. Without
        /// a client the result is always false.
        /// </summary>
        private bool GroupIsUsed(string groupId, out string saveSetName, out FileFilter filter, out OperationType operation)
        {
            saveSetName = string.Empty;
            filter = null;
            operation = (OperationType)(-1);

            if (_remotingClient == null)
            {
                return false;
            }

            foreach (var savesetInstance in _remotingClient.SaveSetServerManager.GetSaveSetList())
            {
                var matchingfilter = savesetInstance.GetFileFiltersForSelection().FirstOrDefault(bf => bf.Criteria == "Type" && bf.Operand == groupId);
                if (matchingfilter != null)
                {
                    saveSetName = savesetInstance.SaveSetName;
                    filter = matchingfilter;
                    operation = OperationType.Backup;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A clean group returns at once. With a client, a deleted group that has an Id is removed
        /// unless a save set still uses it, and a deleted group without an Id is never sent to the
        /// server. A kept group gets its name, an Id and its extensions written, then is added or
        /// updated. Without a client nothing is written. In each case except the in-use one, the
        /// staged state is then reloaded from _data and marked clean.
        /// </summary>
        public void Save()
        {
            if (!Dirty)
            {
                return;
            }
            if (_remotingClient != null)
            {
                if (Deleted)
                {
                    if (!string.IsNullOrEmpty(_data.Id))
                    {
                        string savesetName;
                        FileFilter filter;
                        OperationType operation;

                        if (GroupIsUsed(_data.Id, out savesetName, out filter, out operation))
                        {
                            var operationName = operation == OperationType.Backup
                                ? Strings.backup.ToLower()
                                : Strings.restoration.ToLower();
                            GetService<IDialogService>().ShowMessage(
                                string.Format(Strings.group_deletion_error, operationName, savesetName),
                                Strings.group_deletion_error_Title,
                                MessageBoxButton.OK,
                                MessageType.Warning);
                            // Returning while still dirty skips the reload, so the staged deletion
                            // and other edits stay in place.
                            Dirty = true;
                            return;
                        }

                        _remotingClient.RemoveFileGroup(_data);
                    }

                }
                else
                {
                    if (!HasResourceKey)
                    {
                        _data.CustomName = CustomName;
                    }
                    // A new group receives a GUID string as its Id before being sent, so a later
                    // Save of the same group updates it rather than adding it again.
                    if (string.IsNullOrEmpty(_data.Id))
                    {
                        _data.Id = Guid.NewGuid().ToString();
                    }

                    // Removed extensions are saved too, carrying their Deleted flag, before the
                    // current list is saved and the group is sent.
                    _deletedExtensions.ForEach(p =>
                    {
                        p.Save();
                    });
                    foreach (var ext in _extensions)
                    {
                        ext.Save();
                    }
                    _remotingClient.AddOrUpdateFileGroup(_data);
                }
            }
            SetOriginalValues();
            Dirty = false;
        }

        #endregion

        #endregion

        #region IDialogViewModel interface members
        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons { get; set; }

        public void OnShow() { }

        /// <summary>
        /// Only a true result saves; cancelling leaves the staged edits until CancelChanges or the
        /// next SetOriginalValues.
        /// </summary>
        public void OnClose(bool? result)
        {
            if (result == true)
            {
                Save();
            }
        }

        public void OnClosing(System.ComponentModel.CancelEventArgs e, bool? result)
        {

        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;
        /// <summary>
        /// Copies the handler into a local before the null check, so a subscriber removed on
        /// another thread between the check and the call does not cause a null call.
        /// </summary>
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = CloseRequested;
            if (handler != null)
            {
                handler(this, new CloseRequestedEventArgs(dialogResult));
            }
        }

        #endregion

        /// <summary>
        /// Returns an anonymous snapshot of the Id, the current name, the display name and the
        /// extension strings.
        /// </summary>
        public override object GetActionContext()
        {
            return new
            {
                Id = Id,
                originalName = CustomName,
                DisplayName = DisplayName,
                extensions = Extensions.Select(s => s.Extension).ToArray()
            };
        }
    }
}
