using System;
using CommonServiceLocator;
using GarraLia.Common.ViewModel;
using GarraLia.Localization;

// ReSharper disable once CheckNamespace
namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// This class is abstract.
    /// </summary>
    public abstract class ViewModelBase : ViewModelCore
    {
        /// <summary>
        /// The view model this one was navigated from, for going back. It is null when there is
        /// none.
        /// </summary>
        public ViewModelBase ComingFrom { get; set; }

        public virtual void OnExit()
        {
        }

        /// <summary>
        /// Derived view models override this to veto leaving, for example when there are unsaved
        /// changes.
        /// </summary>
        public virtual bool CanExit()
        {
            return true;
        }

        public virtual void Refresh()
        {
        }

        public TService GetService<TService>()
        {
            // Resolves through the global service locator, so a container must be configured
            // before any view model calls this.
            return ServiceLocator.Current.GetInstance<TService>();
        }

        public TService GetService<TService>(String name)
        {
            return ServiceLocator.Current.GetInstance<TService>(name);
        }

        public LocalizedStrings Strings => LocalizedStrings.Instance;

        public virtual Object GetActionContext()
        {
            return null;
        }

        /// <summary>
        /// Derived view models override this to drop unsaved edits.
        /// </summary>
        public virtual void CancelChanges()
        {
        }
    }
}
