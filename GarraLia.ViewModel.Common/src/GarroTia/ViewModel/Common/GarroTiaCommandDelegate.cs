/*
 * Implements a WPF command whose enablement and work come from subscribers to its
 * CanExecuteTargets and ExecuteTargets events. Execute can optionally test the remote connection
 * first. It records named commands with the current screen through the static ViewModelSelector
 * and then runs OnExecute. Any exception is turned into a restart request, an exit, a dialog or
 * nothing, depending on its type. CanExecuteChanged rides on CommandManager.RequerySuggested, so
 * re-evaluation follows WPF's own requery cycle.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using GarroTia.Common.Service;
    using Localization;
    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Exceptions;
    using RemotingSharedLib.Exceptions;

    public class GarroTiaCommandDelegate : IDisposable, ICommand
    {
        /// <summary>
        /// Optional predicate; when it returns true during Execute, the connection test is turned
        /// off.
        /// </summary>
        private readonly Func<bool> _ignoreCheckConnetion;

        [InjectionConstructor]
        public GarroTiaCommandDelegate()
        {
        }

        public GarroTiaCommandDelegate(string name)
        {
            this.Name = name;
        }

        public GarroTiaCommandDelegate(string name, Func<bool> ignoreCheckConnetion)
        {
            this.Name = name;
            this._ignoreCheckConnetion = ignoreCheckConnetion;
        }

        #region Public methods
        public string Name { get; set; }

        /// <summary>
        /// Static, so one selector is shared by every command instance and must be assigned before
        /// commands run.
        /// </summary>
        public static IViewModelSelector ViewModelSelector { get; set; }

        public bool CheckConnection { get; set; }

        public event EventHandler CanExecuteChanged
        {
            // WPF holds these handlers only weakly, so subscribers must keep their own reference
            // to stay subscribed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            Func<bool> canExecuteTargets = this.CanExecuteTargets;
            // Every handler in the invocation list must return true. Invoking the event directly
            // would return only the last handler's result.
            return canExecuteTargets == null || canExecuteTargets.GetInvocationList().Cast<Func<bool>>().All(target => target());
        }
        public void Execute(object parameter)
        {
            using (this.GetWaitCursor())
            {
                try
                {
                    if (this._ignoreCheckConnetion != null)
                    {
                        // The result is written back to the property. Once the predicate returns
                        // true, CheckConnection stays false for later runs.
                        this.CheckConnection = this.CheckConnection && !this._ignoreCheckConnetion();
                    }

                    if (this.CheckConnection && ViewModelSelector.CurrentViewModel != null && !(ViewModelSelector.CurrentViewModel is LoginViewModelBase))
                    {
                        // If the test throws, control goes straight to the catch below and
                        // OnExecute never runs.
                        ViewModelSelector.RemotingClientInstance.TestConnection();
                    }

                    if (ViewModelSelector != null && !string.IsNullOrEmpty(this.Name))
                    {
                        // Only named commands are recorded, tagged with the current view model's
                        // type name or an empty screen name.
                        ViewModelSelector.RemotingClientInstance.AddUserCommand(new UserCommand
                        {
                            CommandName = this.Name,
                            ScreenName = ViewModelSelector.CurrentViewModel != null ? ViewModelSelector.CurrentViewModel.GetType().Name : string.Empty
                        });
                    }

                    // Runs last, after the connection test and logging, so failures in either
                    // prevent the command's own work.
                    this.OnExecute(parameter);
                }
                catch (Exception ex)
                {
                    if (ex is System.Runtime.Remoting.RemotingException && ViewModelSelector != null && !ViewModelSelector.IsRestarting)
                    {
                        ViewModelSelector.RemotingClientInstance.RaiseOnRestartNeeded();
                    }

                    if (ex is SuspendedAccountException)
                    {
                        // A suspended account shows a message whose callback ends the process.
                        ViewModelSelector.ShowMessage(Strings.login_identify, Strings.login_suspended_account, () => Environment.Exit(0));
                    }
                    else if (ex is AuthenticationException && ViewModelSelector != null)
                    {
                        ServiceLocator.Current.GetInstance<IDialogService>()
                            .ShowError(ex, Strings.login_badPassword, Strings.login_identify);
                        ViewModelSelector.RemotingClientInstance.RaiseOnAuthenticationException();
                    }
                    else if ((ex.InnerException is System.Net.WebException) || ex is CommunicationLostException)
                    {
                        if (ViewModelSelector != null)
                        {
                            ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(Strings.wait_connectionLost, Strings.error_networkErrorMessageTitle, MessageBoxButton.OK, MessageType.Info);
                        }
                    }
                    else if (ViewModelSelector != null && !ViewModelSelector.IsRestarting)
                    {
                        // Any other exception is shown as an error, except during a restart, when
                        // it is silently dropped.
                        ServiceLocator.Current.GetInstance<IDialogService>().ShowError(ex);
                    }
                }
            }
        }

        #endregion

        #region Private methods
        #region Wait cursor
        private IDisposable GetWaitCursor()
        {
            // Returns null when no wait cursor is wanted; a using block accepts null and then
            // disposes nothing.
            return this.ShowWaitCursor ? ServiceLocator.Current.GetInstance<ICursorService>()?.ShowWaitCursor() : null;
        }

        #endregion
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Removes every subscribed handler from both events so the command no longer keeps
            // their targets alive.
            if (this.ExecuteTargets != null)
            {
                foreach (Delegate target in this.ExecuteTargets.GetInvocationList())
                {
                    this.ExecuteTargets -= target as Action;
                }
            }

            if (this.CanExecuteTargets != null)
            {
                foreach (Delegate target in this.CanExecuteTargets.GetInvocationList())
                {
                    this.CanExecuteTargets -= target as Func<bool>;
                }
            }
        }

        #endregion
        protected virtual void OnExecute(object parameter)
        {
            // Copied to a local so the null check and the call use the same delegate even if
            // handlers change in between.
            Action executeTargets = this.ExecuteTargets;
            if (executeTargets != null)
            {
                executeTargets();
            }
        }

        #region Properties
        
        public event Action ExecuteTargets;

        public event Func<bool> CanExecuteTargets;

        public bool ShowWaitCursor { get; set; }

        public LocalizedStrings Strings => LocalizedStrings.Instance;

        #endregion
    }
}
