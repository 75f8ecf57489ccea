/*
 * Edits one file extension that belongs to a file group and writes the edit back to that group on
 * Save. _data holds the extension as last saved, while Extension holds the edited value. Every
 * change to Extension or Deleted sets Dirty. CancelChanges copies _data back into the edit, and
 * Save applies the edit to the group's extension list and then makes it the new saved value.
 * Description and Icon are looked up lazily and cached.
 */
using System;
using System.Windows.Media;
using GarroTia.Common.Service;
using GarroTia.Common.Utils.Collections;
using GarroTia.Common.Utils.Win32;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.ViewModel.Common.Explorer;

namespace GarroTia.ViewModel.Common
{
    public class FileExtensionViewModel : ViewModelBase
    {
	    /// <summary>
	    /// Value of the extension as the group last held it; Save uses it to find the entry to
	    /// replace or remove.
	    /// </summary>
	    private string _data;
	    private FileGroup _filegroup;  
	    private bool _deleted;
	    private string _extension;
	    private ImageSource _icon;
	    private string _description;
	    private bool _dirty;
	    private bool _isSelected;

        public FileExtensionViewModel(FileGroup group, string extension)
        {
	        _filegroup = group;
	        _data = extension;

            // Goes through the property setters, which raise change notifications and set Dirty.
            SetOriginalValues();

            // Setting the original values marks the object as Dirty,
            // so it is reset on construction.
            Dirty = false;
        }

        private void SetOriginalValues()
        {
            Extension = _data;
	        Deleted = false;
        }

		public bool Deleted
		{
			get { return _deleted; }
			set
			{
				if (_deleted != value)
				{
					_deleted = value;
                    OnPropertyChanged();
			        Dirty = true;
				}
			}
		}

        public string Extension
        {
            get { return _extension; }
            set
            {
                if (_extension != value)
                {
                    _extension = value;
                    OnPropertyChanged();
                    // Clears the cached description so that the next read looks it up again for
                    // the new extension.
                    Description = null;
                    Dirty = true;
                }
            }
        }

	    public ImageSource Icon
	    {
			get
			{
				// Looked up from the icon service on first read and kept until the setter replaces
				// it.
				if (_icon == null)
				{
					IFileIconService service = GetService<IFileIconService>();
					_icon = service.GetSmallIcon(_extension);
				}
				return _icon;
			}
		    set
		    {
			    _icon = value;
			    OnPropertyChanged();
		    }
	    }

        public string Description
        {
            get
            {
                // null means "not looked up yet", so any null assignment forces a fresh lookup on
                // the next read.
                if ( _description == null )
                {
                    _description = FileUtil.GetExtensionDescription(_extension);
                }
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

	    public bool Dirty
	    {
		    get { return _dirty; }
		    set
		    {
                _dirty = value;
                OnPropertyChanged();
		    }
	    }

	    public bool IsSelected
	    {
		    get { return _isSelected; }
		    set
		    {
		        _isSelected = value;
                OnPropertyChanged();
		    }
	    }


        public void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public bool IsValid(out string errorMessage)
        {
            errorMessage = "";

            // Nothing to verify if we remove the item
			if (Deleted)
			{
				return true;
			}

            // Requires a leading dot and at least one more character: ".txt" passes, "." and "txt"
            // fail.
            if ( _extension != null && _extension.Length > 1 && _extension.StartsWith(".") )
            {
                return true;
            }
            else
            {
                errorMessage = string.Format(Strings.filegroups_extensionformaterror, Extension);
                return false;
            }
        }

        public void Save()
        {
            // Nothing to save
            if (!Dirty)
            {
                return;
            }

			// Delete item if selected
			if (_deleted)
			{
				// A deleted entry whose saved value is not in the group leaves the group
				// unchanged.
				if (_filegroup.Extensions.Contains(_data))
				{
					_filegroup.Extensions.Remove(_data);
				}
			}
			else
			// Add the extension if the group does not hold it yet
			if (!_filegroup.Extensions.Contains(_data))
            {
	            // The edited value is added, not _data, so a renamed entry that was missing from
	            // the group is added under its new name.
	            _filegroup.Extensions.Add(Extension);
            }
			else if (_data != Extension)
			{
				// Remove the item in order to keep the correct order
				_filegroup.Extensions.Remove(_data);
				// Removing the old value and adding the new one moves the renamed entry to the end
				// of the list.
				_filegroup.Extensions.Add(Extension);
			}

			// The saved value now matches the edit, so a later CancelChanges reverts to this
			// state.
			_data = Extension;
			// Set Dirty to false
			Dirty = false;
        }
    }

}
