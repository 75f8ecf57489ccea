namespace GarraLia.ViewModel.Common
{
    using System.Windows.Media;
    using GarraLia.Common.Service;
    using GarraLia.Common.Utils.Win32;
    using RemotingSharedLib.Business.Preferences;

    /// <summary>Class containing the view model for a file extension</summary>
    public class FileExtensionViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>File extension</summary>
        private string _data;

        /// <summary>Filegroup, the file extension belongs to</summary>
        private FileGroup _filegroup;

        /// <summary>Deleted state</summary>
        private bool _deleted;

        /// <summary>File extension</summary>
        private string _extension;

        /// <summary>Small icon</summary>
        private ImageSource _icon;

        /// <summary>Description</summary>
        private string _description;

        /// <summary>Dirty state</summary>
        private bool _dirty;

        /// <summary>Selected state</summary>
        private bool _isSelected;

        #endregion

        #region Initialization

        /// <summary>Initializes the filegroup viewmodel</summary>
        /// <param name="group">Backing filegroup model</param>
        /// <param name="extension">File extension</param>
        public FileExtensionViewModel(FileGroup group, string extension)
        {
            _filegroup = group;
            _data = extension;
            SetOriginalValues();
            // Constructor assignments set Dirty through the setters, so it is cleared afterwards.
            Dirty = false;
        }

        /// <summary>Sets the filegroup properties from the backing model</summary>
        private void SetOriginalValues()
        {
            // _data keeps the value last saved, used both for undo and to find the entry to
            // replace in the group.
            Extension = _data;
            Deleted = false;
        }
        #endregion

        #region Properties

        /// <summary>Gets or sets Deleted</summary>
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

        /// <summary>Gets or sets the file extension</summary>
        public string Extension
        {
            get
            {
                return _extension;
            }
            set
            {
                if (_extension != value)
                {
                    _extension = value;
                    OnPropertyChanged("Extension");
                    // Clearing the description makes the getter look it up again for the new
                    // extension.
                    Description = null;
                    Dirty = true;
                }
            }
        }

        /// <summary>Gets the small icon</summary>
        public ImageSource Icon
        {
            get
            {
                if (_icon == null)
                {
                    var fileIconService = GetService<IFileIconService>();
                    _icon = fileIconService.GetSmallIcon(_extension);
                }
                return _icon;
            }
            set
            {
                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        /// <summary>Gets the description</summary>
        public string Description
        {
            get
            {
                if (_description == null)
                {
                    _description = FileUtil.GetExtensionDescription(_extension);
                }
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>Gets or sets a value indicating whether the group has been modified</summary>
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }

        /// <summary>Gets or sets a value indicating whether the file extension is selected</summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        #endregion

        #region Methods

        /// <summary>Reinitializes data to matched original values</summary>
        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        /// <summary>Checks if the file extension is valid</summary>
        /// <param name="errorMessage">Error message to display</param>
        /// <returns>True if the file extension is valid</returns>
        public bool IsValid(out string errorMessage)
        {
            errorMessage = "";
            if (Deleted)
                return true;
            // A valid extension starts with a dot and has at least one more character; ".txt"
            // passes, "." and "txt" do not. Deleted entries are not checked.
            if ((_extension != null) && (_extension.Length > 1) && _extension.StartsWith("."))
                return true;
            errorMessage = string.Format(Strings.filegroups_extensionformaterror, Extension);
            return false;
        }

        /// <summary>Saves changes in the file 'group</summary>
        public void Save()
        {
            if (!Dirty)
                return;

            if (_deleted)
            {
                // Removing only when present avoids failing on an entry already gone from the
                // group.
                if (_filegroup.Extensions.Contains(_data))
                    _filegroup.Extensions.Remove(_data);
            }
            else if (!_filegroup.Extensions.Contains(_data))
                _filegroup.Extensions.Add(Extension);
            else if (_data != Extension)
            {
                // Renaming replaces the old entry rather than adding a duplicate.
                _filegroup.Extensions.Remove(_data);
                _filegroup.Extensions.Add(Extension);
            }
            // The saved text becomes the new baseline for CancelChanges and later saves.
            _data = Extension;
            Dirty = false;
        }
        #endregion
    }
}
