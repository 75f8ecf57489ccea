/*
 * Typed variant of the command that passes the converted command parameter to its handlers. Its
 * events hide the base events of the same names, and its overrides of CanExecute and OnExecute use
 * them. The base Execute pipeline still provides connection checks, logging and error handling.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Linq;

    public class GarroTiaCommandDelegate<T> : GarroTiaCommandDelegate
    {
        #region Constructors

        public GarroTiaCommandDelegate()
        {
        }

        public GarroTiaCommandDelegate(string name)
            : base(name)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// These events replace the base CanExecuteTargets and ExecuteTargets for this type;
        /// handlers added here are not touched by the base Dispose.
        /// </summary>
        public event Func<T, bool> CanExecuteTargets;

        public event Action<T> ExecuteTargets;

        #endregion

        #region Public methods

        public override bool CanExecute(object parameter)
        {
            Func<T, bool> canExecuteTargets = this.CanExecuteTargets;
            if (canExecuteTargets == null)
            {
                return true;
            }

            var targets = canExecuteTargets.GetInvocationList();
            // A null parameter becomes default(T), for example 0 when T is int.
            var convertedParameter = parameter == null ? default(T) : Convert(parameter);
            return targets.Cast<Func<T, bool>>().All(target => target(convertedParameter));
        }

        protected override void OnExecute(object parameter)
        {
            Action<T> executeTargets = this.ExecuteTargets;
            // With no handlers the call is skipped and the parameter is never converted.
            executeTargets?.Invoke(parameter == null ? default(T) : Convert(parameter));
        }

        #endregion

        #region Private methods

        private static T Convert(object parameter)
        {
            // Types that implement IConvertible go through ChangeType, so the string "5" becomes
            // the int 5. Other types are cast directly, which throws InvalidCastException when the
            // parameter is not a T.
            return typeof(IConvertible).IsAssignableFrom(typeof(T)) ? (T)System.Convert.ChangeType(parameter, typeof(T)) : (T)parameter;
        }

        #endregion
    }
}
