/*
 * Wraps one stored impersonation identity (user name, domain and password) for editing, and keeps
 * the edited values apart from the wrapped ImpersonationCredentials object until Save copies them
 * back. Each editable setter raises change notices and sets Dirty, and CancelChanges reloads the
 * values from the wrapped object. IsValid asks the remoting client to check the edited
 * credentials. Save then removes, adds or updates the identity through the same client, depending
 * on the Deleted, IsNew and Dirty flags. A command toggles password visibility, and that toggle
 * does not affect Dirty.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GarroTia.ViewModel.Common;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.ViewModel.Common.MenuModel;
using GarroTia.RemotingSharedLib.DataSerialization;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.ViewModel.Common.Exceptions;
using GarroTia.Common.Service;
using System.Windows;
using GarroTia.ViewModel.Common.ConfigurationModel;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    public class ImpersonationCredentialsViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped identity. Only Save writes to it, so until then it holds the last saved
        /// values that CancelChanges restores.
        /// </summary>
        readonly ImpersonationCredentials _data;

        bool _isnew;
        string _userName;
        string _domain;
        string _password;
        bool _dirty;
        bool _deleted;
        bool _displayPassword;
        GarroTiaCommandDelegate _passwordVisible;

        public ImpersonationCredentialsViewModel(ImpersonationCredentials credentials, bool isnew)
        {
            _data = credentials;
            _isnew = isnew;
            SetOriginalValues();
            // Loading the original values goes through the setters, which mark the model dirty, so
            // the flag is cleared afterwards.
            Dirty = false;
        }

        public void SetOriginalValues()
        {
            UserName = _data.UserName;
            Domain = _data.Domain;
            Password = _data.Password;
            // Restoring the values also undoes a pending delete mark.
            Deleted = false;
        }

        void passwordVisible()
        {
            DisplayPassword = !DisplayPassword;
        }


        public bool IsNew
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
            get
            {
                // A null or empty domain gives the bare user name; for example, domain CORP and
                // user jdoe give CORP\jdoe.
                if (Domain == null || Domain.Length == 0)
                    return UserName;
                return Domain + "\\" + UserName;
            }
        }

        public string UserName 
        { 
            get { return _userName; }
            set { 
                if (_userName != value)
                {
                    _userName = value; 
                    OnPropertyChanged("UserName");
                    // FullLoginName is built from the user name, so bindings to it are notified as
                    // well.
                    OnPropertyChanged("FullLoginName");
                    Dirty = true;
                }
            }
        }
        public string Domain
        {
            get { return _domain; }
            set { 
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
            set { 
                if (_password != value) 
                {
                    _password = value; 
                    OnPropertyChanged("Password");
                    Dirty = true;
                }
            }
        }
        public bool Dirty 
        { 
            get { return _dirty; } 
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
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
                _deleted = value;
                OnPropertyChanged("Deleted");
            }
        }
        public Guid Id
        {
            get { return _data.Id; }
        }
        public bool DisplayPassword
        {
            get { return _displayPassword; }
            set
            {
                _displayPassword = value;
                OnPropertyChanged("DisplayPassword");
            }
        }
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

        public void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        public bool IsValid(out string errorMessage)
        {
            errorMessage = "";
            bool res;
            // Identities that are deleted or unchanged need no check and are reported valid. A
            // fresh ImpersonationCredentials is built so that the wrapped object is not touched
            // before Save.
            if (!Deleted && Dirty)
            {
                try
                {
                    ImpersonationCredentials privateData = new ImpersonationCredentials() { Domain = _domain, UserName = _userName, Password = _password };
                    res = GetService<GarroTia.RemotingSharedLib.IRemotingClient>().CheckCredentials(privateData);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // A Win32Exception from the check becomes a false result carrying its message;
                    // any other exception reaches the caller.
                    errorMessage = ex.Message;
                    res = false;
                }
            }
            else
                return true;
            return res;
        }

        public void Save()
        {
            if (Deleted)
            {
                // An identity still marked new has not been added through this model, so nothing
                // is removed from the client.
                if (!IsNew)
                    GetService<GarroTia.RemotingSharedLib.IRemotingClient>().RemoveKnownIdentity(_data);
            }
            else if(Dirty)
            {
                _data.UserName = UserName;
                _data.Domain = Domain;
                _data.Password = Password;
                GetService<GarroTia.RemotingSharedLib.IRemotingClient>().AddOrUpdateKnownIdentity(_data);
                // After the first add, a later delete of this identity goes through
                // RemoveKnownIdentity.
                IsNew = false;
            }
            // Cleared on every path, including a delete, while Deleted itself stays set.
            Dirty = false;
        }
    }
}
