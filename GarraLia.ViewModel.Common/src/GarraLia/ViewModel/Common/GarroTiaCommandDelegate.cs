/*
 * Acts as a WPF command whose run is the combined call of subscribed handlers and whose
 * availability requires every subscribed predicate to return true. Execute shows an optional wait
 * cursor, restarts the restricted-access timer and may test the remoting connection through the
 * shared static ViewModelSelector. It then logs the command name with the current screen and calls
 * OnExecute. Failures become user-facing reactions: restart requests, a process exit for suspended
 * accounts, authentication or connection-lost dialogs, or a generic error dialog. Dispose detaches
 * the handlers from both events.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.Logger;
using GarraLia.RemotingClient;
using Unity;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// ICommand can be overloaded with an inherited class
    /// Could be disposed when not needed
    /// </summary>
    public class GarroTiaCommandDelegate : IDisposable, ICommand
    {
        /// <summary>
        /// Optional predicate; when it returns true during Execute, CheckConnection is turned off.
        /// </summary>
        private readonly Func<bool> _ignoreCheckConnetion;
        [InjectionConstructor]
        public GarroTiaCommandDelegate()
        {
        }

        public GarroTiaCommandDelegate(string name)
        {
            Name = name;
        }

        public GarroTiaCommandDelegate(string name, Func<bool> ignoreCheckConnetion)
        {
            Name = name;
            _ignoreCheckConnetion = ignoreCheckConnetion;
        }
        public string Name { get; set; }


        /// <summary>
        /// Static, so every command instance shares one selector; most uses check it for null
        /// first.
        /// </summary>
        public static IViewModelSelector ViewModelSelector { get; set; }

        public bool CheckConnection { get; set; }


        #region In vie

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own
        /// global triggers, not when CanExecuteTargets changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            var canExecuteDelegate = CanExecuteTargets;
            if (canExecuteDelegate == null)
            {
                return true;
            }

            // Each predicate is invoked separately because invoking a multicast Func<bool>
            // directly returns only the last result; All stops at the first false, so predicates
            // returning true then false give false.
            return canExecuteDelegate.GetInvocationList().Cast<Func<bool>>().All(target => target());
        }

        public void Execute(object parameter)
        {
            // A null from GetWaitCursor is allowed here, since using skips disposal of null.
            using (GetWaitCursor())
            {
                try
                {
                    // The timer is left alone while restarting or while an OAuth screen is shown.
                    if (ViewModelSelector?.CurrentViewModel != null && !ViewModelSelector.IsRestarting && !(ViewModelSelector.CurrentViewModel is OAuthViewModelBase))
                    {
                        ViewModelSelector.SetRestrictedAccessTimer();
                    }

                    if (_ignoreCheckConnetion != null)
                    {
                        // The result is written back to the property, so once the predicate
                        // returns true, later executions also skip the connection test even if the
                        // predicate changes.
                        CheckConnection = CheckConnection && !_ignoreCheckConnetion.Invoke();
                    }

                    if (CheckConnection)
                    {
                        if (ViewModelSelector?.CurrentViewModel != null && !ViewModelSelector.IsRestarting && !(ViewModelSelector.CurrentViewModel is OAuthViewModelBase))
                        {
                            ViewModelSelector.RemotingClientInstance.TestConnection();
                        }
                    }

                    // log user command
                    if (ViewModelSelector != null && !string.IsNullOrEmpty(Name))
                    {
                        // ScreenName is the runtime type name of the current view model, or empty
                        // when there is none.
                        ViewModelSelector.RemotingClientInstance.AddUserCommand(new GarraLia.RemotingSharedLib.Business.UserCommand()
                                                                                {
                                                                                    CommandName = Name,
                                                                                    ScreenName = ViewModelSelector.CurrentViewModel != null ? ViewModelSelector.CurrentViewModel.GetType().Name : string.Empty
                                                                                });
                    }

                    OnExecute(parameter);
                }
                catch (Exception e)
                {
                    // This branch does not return, so a remoting failure still falls through to
                    // the dialog checks below.
                    if (e is RemotingException && ViewModelSelector != null && !ViewModelSelector.IsRestarting)
                    {
                        ViewModelSelector.RemotingClientInstance.RaiseOnRestartNeeded();
                    }

                    if (e is GarraLia.RemotingSharedLib.Business.Exceptions.SuspendedAccountException)
                    {
                        // The process exits with code 0 from the message callback, and the return
                        // prevents any further dialog for this failure.
                        ViewModelSelector.ShowMessage(Strings.login_identify, Strings.login_suspended_account, () =>
                                               {
                                                   Environment.Exit(0);
                                               });
                        return;
                    }

                    if (e is GarraLia.RemotingSharedLib.Business.Exceptions.AuthenticationException && ViewModelSelector != null && !ViewModelSelector.IsRestarting)
                    {
                        IDialogService instance = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>();
                        // After the bad-password error is shown, the client is told about the
                        // authentication failure, and no generic dialog follows.
                        instance.ShowError(e, Strings.login_badPassword, Strings.login_identify);
                        ViewModelSelector.RemotingClientInstance.RaiseOnAuthenticationException();

                        return;
                    }

                    //Display exception popup only if the command not failing silently
                    if ((e.InnerException is WebException) || ((e is RemotingSharedLib.Exceptions.CommunicationLostException)))
                    {
                        // A connection loss is recognised by an inner WebException or a
                        // CommunicationLostException, and this message is shown even during a
                        // restart, unlike the generic branch.
                        if (ViewModelSelector != null)
                        {
                            var instance = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>();
                            instance.ShowMessage(Strings.wait_connectionLost, Strings.error_networkErrorMessageTitle, MessageBoxButton.OK, MessageType.Error);
                        }
                    }

                    else if (ViewModelSelector != null && !ViewModelSelector.IsRestarting)
                    {
                        IDialogService instance = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>();
                        instance.ShowError(e);
                    }
                }
            }
        }

        /// <summary>
        /// Show wait cursor while the command runs
        /// </summary>
        /// <returns></returns>
        private IDisposable GetWaitCursor()
        {
            // The cursor appears only when ShowWaitCursor is set and the service locator resolves
            // a cursor service; the returned handle restores it on disposal.
            if (ShowWaitCursor)
            {
                var result = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICursorService>();
                if (result != null)
                    return result.ShowWaitCursor();
            }
            return null;
        }

        /// <summary>
        /// By default, runs all ExecuteTargets handlers in subscription order; overriding replaces
        /// that behaviour but keeps the checks, logging and error handling in Execute.
        /// </summary>
        protected virtual void OnExecute(object parameter)
        {
            // Copying the delegate means an unsubscribe between the null check and the call cannot
            // make the call fail.
            var executeDelegate = ExecuteTargets;
            if (executeDelegate != null)
            {
                executeDelegate();
            }
        }

        public bool ShowWaitCursor { get; set; }

        public event Action ExecuteTargets;
        public event Func<bool> CanExecuteTargets;


        /// <summary>
        /// Resource strings for the messages come from a single shared instance.
        /// </summary>
        public LocalizedStrings Strings
      {
          get { return LocalizedStrings.Instance; }
      }

        /// <summary>
        /// After disposal CanExecute returns true, and Execute still logs and checks but runs no
        /// handler.
        /// </summary>
        public void Dispose()
        {
            if (ExecuteTargets != null)
            {
                // The loop walks a snapshot of the invocation list, so removing entries while
                // iterating is allowed.
                foreach (var target in ExecuteTargets.GetInvocationList())
                {
                    ExecuteTargets -= target as Action;
                }
            }
            if (CanExecuteTargets != null)
            {
                foreach (var target in CanExecuteTargets.GetInvocationList())
                {
                    CanExecuteTargets -= target as Func<bool>;
                }
            }
        }
        #endregion In vie
    }
}
