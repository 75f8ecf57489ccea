/*
 * Edits one set of impersonation credentials (user name, domain, password) for a configuration
 * screen and writes them back through the remoting client. The constructor and CancelChanges load
 * the wrapped record's values into editable fields, and every real change to those fields raises
 * property notifications and sets Dirty. IsValid asks the remoting client to check the edited
 * values before anything is stored. Save then removes, adds or updates the identity remotely
 * depending on the Deleted, IsNew and Dirty flags, and clears Dirty.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.ViewModel;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
    public class ImpersonationCredentialsViewModel : ViewModelBase
    {
        /// <summary>
        /// The record being edited; its fields are only overwritten in Save, so the UI edits live
        /// in the private string fields until then.
        /// </summary>
        private readonly ImpersonationCredentials _data;
        private bool _isnew;

        private string _userName;
        private string _domain;
        private string _password;
        private bool _dirty;
        private bool _deleted;
        private bool _displayPassword;
        private GarroTiaCommandDelegate _passwordVisible;

        public ImpersonationCredentialsViewModel(ImpersonationCredentials credentials, bool isnew)
        {
            _data = credentials;
            _isnew = isnew;
            // Loading goes through the property setters, which mark the model dirty, so Dirty is
            // reset right afterwards to leave a freshly built model clean.
            SetOriginalValues();
            Dirty = false;
        }

        /// <summary>
        /// Copies the stored values into the editable fields and clears the delete mark; it leaves
        /// Dirty set by the setters, so callers reset Dirty themselves.
        /// </summary>
        public void SetOriginalValues()
        {
            UserName = _data.UserName;
            Domain = _data.Domain;
            Password = _data.Password;
            Deleted = false;
        }

        private void passwordVisible()
        {
            DisplayPassword = !DisplayPassword;
        }

        public Boolean IsNew
        {
            get { return _isnew; }
            set
            {
                _isnew = value;
                OnPropertyChanged("IsNew");
            }
        }

        public string FullLoginName
        {
            get { return (((Domain == null) || (Domain.Length == 0)) ? UserName : Domain + "\\" + UserName); }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                // Only a real change notifies and marks the model dirty; FullLoginName is also
                // notified because it is built from UserName and Domain.
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                    OnPropertyChanged("FullLoginName");
                    Dirty = true;
                }
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                if (_domain != value)
                {
                    _domain = value;
                    OnPropertyChanged("Domain");
                    OnPropertyChanged("FullLoginName");
                    Dirty = true;
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                    Dirty = true;
                }
            }
        }

        public Boolean Dirty
        {
            get { return _dirty; }
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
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

        public Guid Id
        {
            get { return _data.Id; }
        }

        public Boolean DisplayPassword
        {
            get { return _displayPassword; }
            set
            {
                _displayPassword = value;
                OnPropertyChanged("DisplayPassword");
            }
        }

        /// <summary>
        /// The command is created once, on first read, and toggles DisplayPassword each time it
        /// runs.
        /// </summary>
        public ICommand PasswordVisibleCommand
        {
            get
            {
                if (_passwordVisible == null)
                {
                    _passwordVisible = new GarroTiaCommandDelegate();
                    _passwordVisible.ExecuteTargets += passwordVisible;
                }
                return _passwordVisible;
            }
        }

        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public Boolean IsValid(out string errorMessage)
        {
            errorMessage = "";
            // Deleted or unchanged credentials count as valid without any remote call.
            if (Deleted == false && Dirty)
            {
                try
                {
                    // A separate record holds the edited values, so _data stays unchanged until
                    // Save.
                    var t = new ImpersonationCredentials {Domain = _domain, UserName = _userName, Password = _password};
                    return GetService<IRemotingClient>().CheckCredentials(t);
                }
                catch (Win32Exception e)
                {
                    // Only a Win32Exception becomes a message and a false result; any other
                    // exception from the check reaches the caller.
                    errorMessage = e.Message;
                    return false;
                }
            }
            return true;
        }

        public void Save()
        {
            if (Deleted)
            {
                // A profile that was never saved has nothing to remove remotely, so deleting a new
                // profile sends nothing.
                if (IsNew == false)
                    GetService<IRemotingClient>().RemoveKnownIdentity(_data);
            }
            else if (Dirty)
            {
                _data.UserName = UserName;
                _data.Domain = Domain;
                _data.Password = Password;
                GetService<IRemotingClient>().AddOrUpdateKnownIdentity(_data);
                // Once saved, the identity exists remotely, so a later delete must go through
                // RemoveKnownIdentity.
                IsNew = false;
            }
            // Dirty is cleared in every branch, including when nothing was sent.
            Dirty = false;
        }
    }
}
