/*
 * Edits the list of systematic file extensions held by the remoting client. Two parallel stores
 * are kept: _data, a FileGroup of plain extension strings that ApplyChanges sends back, and
 * Extensions, the FileExtensionViewModel wrappers the view shows. Add, modify and delete update
 * both stores. Dirty is true when the page's own flag is set or any wrapper reports Dirty, and
 * each wrapper's Dirty change is forwarded as this object's Dirty notification. CancelChanges
 * rebuilds both stores from the client, and GetActionContext exposes the current extension
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class SystematicExtConfigurationViewModelBase : ConfigurationViewModelBase, IDialogViewModel
    {
        #region Private Members

        /// <summary>
        /// Holds the strings that ApplyChanges sends; add, modify and delete must change them
        /// alongside Extensions.
        /// </summary>
        private FileGroup _data;

        private FileExtensionViewModel _selectedExtension;
        private bool _dirty;

        private GarroTiaCommandDelegate _addExtension;
        private GarroTiaCommandDelegate _deleteExtension;
        private GarroTiaCommandDelegate _modifyExtension;

        /// <summary>
        /// SetOriginalValues replaces this collection rather than refilling it, so the Extensions
        /// setter's notification is what rebinds the view.
        /// </summary>
        private ObservableCollection<FileExtensionViewModel> _extensions = new ObservableCollection<FileExtensionViewModel>();

        #endregion

        #region Ctors

        public SystematicExtConfigurationViewModelBase(IViewModelSelector modelselector) : base(modelselector)
        {
            SetOriginalValues();
            Dirty = false;
        }

        /// <summary>
        /// Builds a new FileGroup and new wrappers on each call and selects the first extension, or
        /// null when the client returns none.
        /// </summary>
        protected override sealed void SetOriginalValues()
        {
            _data = new FileGroup();
            _data.Extensions.AddRange(_modelSelector.RemotingClientInstance.GetSystematicExtensions());

            Extensions = new ObservableCollection<FileExtensionViewModel>(_data.Extensions.Select(p => new FileExtensionViewModel(_data, p)));
            foreach (var extension in Extensions)
            {
                // This subscription lets a change to one extension's Dirty reach bindings on this
                // object's Dirty.
                extension.PropertyChanged += extension_PropertyChanged;
            }

            SelectedExtension = Extensions.FirstOrDefault();
        }

        private void extension_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Dirty is forwarded; other wrapper property changes stay local.
            if (e.PropertyName == "Dirty")
            {
                OnPropertyChanged("Dirty");
            }
        }

        #endregion

        #region ViewModelProps

        public ObservableCollection<FileExtensionViewModel> Extensions
        {
            get { return _extensions; }
            set
            {
                _extensions = value;
                OnPropertyChanged("Extensions");
            }
        }

        public FileExtensionViewModel SelectedExtension
        {
            get { return _selectedExtension; }
            set
            {
                _selectedExtension = value;
                OnPropertyChanged("SelectedExtension");
            }
        }

        public bool Dirty
        {
            get
            {
                // Combines both sources, so setting Dirty to false still reads true while any
                // wrapper is dirty; that is why ApplyChanges clears the wrappers first.
                if (Extensions.Any(p => p.Dirty))
                {
                    return true;
                }
                return _dirty;
            }
            set { SetProperty(ref _dirty, value, "Dirty"); }
        }

        #endregion

        #region Commands

        public System.Windows.Input.ICommand AddExtensionCommand
        {
            get
            {
                // Each command is built once, on first read, and then returned from its field.
                if (_addExtension != null)
                {
                    return _addExtension;
                }

                _addExtension = new GarroTiaCommandDelegate(HistoryCommand.configuration_fileextensions_add.ToString());
                _addExtension.ExecuteTargets += AddExtension;
                return _addExtension;
            }
        }

        public System.Windows.Input.ICommand DeleteExtensionCommand
        {
            get
            {
                if (_deleteExtension != null)
                {
                    return _deleteExtension;
                }

                _deleteExtension = new GarroTiaCommandDelegate(HistoryCommand.configuration_fileextensions_delete.ToString());
                _deleteExtension.ExecuteTargets += DeleteExtension;
                // Enabled only while SelectedExtension is set, though DeleteExtension itself acts
                // on every wrapper with IsSelected.
                _deleteExtension.CanExecuteTargets += () => SelectedExtension != null;
                return _deleteExtension;
            }
        }

        public System.Windows.Input.ICommand ModifyExtensionCommand
        {
            get
            {
                if (_modifyExtension != null)
                {
                    return _modifyExtension;
                }

                _modifyExtension = new GarroTiaCommandDelegate(HistoryCommand.configuration_fileextensions_modify.ToString());
                _modifyExtension.ExecuteTargets += ModifyExtension;
                _modifyExtension.CanExecuteTargets += () => SelectedExtension != null;
                return _modifyExtension;
            }
        }

        private void AddExtension()
        {
            var extensionInputTextViewModel = new SimpleTextInputViewModel(Strings.filegroups_newfileextension, Strings.filegroups_fileextension, "");
            if (GetService<IDialogService>().Show(extensionInputTextViewModel) == false)
            {
                return;
            }

            // Normalizes the input: " TXT " becomes "txt" after ToLower and Trim, then ".txt";
            // input that already starts with a dot keeps its single dot.
            var newextension = extensionInputTextViewModel.InputText.ToLower().Trim();
            if (!newextension.StartsWith(".")) newextension = "." + newextension;

            // Existing extensions are lowercased for the comparison, so an existing ".TXT" rejects
            // ".txt".
            if (Extensions.Any(p => p.Extension.ToLower() == newextension))
            {
                GetService<IDialogService>().ShowMessage(String.Format(Strings.SystematicExt_extensionexists, newextension));
                return;
            }

            var f = new FileExtensionViewModel(_data, newextension);
            // Marked Dirty and subscribed like loaded wrappers, so the new entry keeps the page
            // dirty until ApplyChanges.
            f.Dirty = true;
            f.PropertyChanged += extension_PropertyChanged;

            Extensions.Add(f);
            _data.Extensions.Add(newextension);

            // Add appends, so the last item is the new extension.
            SelectedExtension = Extensions.LastOrDefault();
            Dirty = true;
        }

        private void DeleteExtension()
        {
            if (GetService<IDialogService>().ShowMessage(Strings.configuration_SystematicExtensionsWarning, Strings.configuration_SystematicExtensionstitle, MessageBoxButton.YesNo, MessageType.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            // Items are gathered first because removing from _extensions while enumerating its
            // Where query would throw.
            var filtered = new List<FileExtensionViewModel>();

            foreach (var item in _extensions.Where(e => e.IsSelected))
            {
                item.Deleted = true;
                filtered.Add(item);

                Dirty = true;
            }

            foreach (var item in filtered)
            {
                _extensions.Remove(item);
                // _data is updated by string value, removing the matching extension text.
                _data.Extensions.Remove(item.Extension);
            }

            // If no wrapper had IsSelected set, nothing is removed, Dirty is not set and the
            // selection stays.
            if (filtered.Count > 0) SelectedExtension = Extensions.FirstOrDefault();
        }

        private void ModifyExtension()
        {
            if (_selectedExtension == null) return;

            var extensionInputTextViewModel = new SimpleTextInputViewModel(Strings.filegroups_modifyfileextension, Strings.filegroups_fileextension, _selectedExtension.Extension);
            if (GetService<IDialogService>().Show(extensionInputTextViewModel) == true)
            {
                var newextension = extensionInputTextViewModel.InputText.ToLower().Trim();
                // Uses the same normalization as AddExtension.
                if (!newextension.StartsWith(".")) newextension = "." + newextension;

                if (Extensions.Any(p => p.Extension == newextension))
                {
                    GetService<IDialogService>().ShowMessage(String.Format(Strings.SystematicExt_extensionexists, newextension));
                    return;
                }

                // The old text is removed from _data before the wrapper changes, and the new text
                // is added after, so _data holds the new value instead of the old one.
                _data.Extensions.Remove(_selectedExtension.Extension);
                _selectedExtension.Extension = newextension;
                _data.Extensions.Add(_selectedExtension.Extension);
                Dirty = true;
            }
        }
        #endregion

        #region Overrides

        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public override bool IsDirty => Dirty;

        public override void ApplyChanges()
        {
            // Wrappers are cleared first; otherwise the Dirty getter would still return true after
            // the flag below is reset.
            foreach (var e in this.Extensions)
            {
                e.Dirty = false;
            }
            // Sends the strings in _data, not the wrappers.
            _modelSelector.RemotingClientInstance.SetSystematicExtensions(_data.Extensions);

            Dirty = false;
        }
        #endregion

        #region IDialogViewModel Members

        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons { get; set; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
            // Only a confirmed close (true) calls Save; false or null closes without it.
            if (result == true)
            {
                Save();
            }
        }

        public void OnClosing(System.ComponentModel.CancelEventArgs e, bool? result)
        {
        }

        #endregion
        #region IDialogHost Members

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // Raised only when there are subscribers; the dialog result travels in
            // CloseRequestedEventArgs.
            if (CloseRequested != null)
            {
                CloseRequested(this, new CloseRequestedEventArgs(dialogResult));
            }
        }

        #endregion

        public override object GetActionContext()
        {
            // Returns an array snapshot of the current extension strings in display order, read
            // from the wrappers rather than from _data.
            return new OutputVariableContext<string[]>(_extensions.Select(s => s.Extension).ToArray());
        }
    }
}
