/*
 * Typed variant of the command delegate whose execute and can-execute handlers receive the command
 * parameter converted to T. A null parameter becomes default(T). A T that implements IConvertible
 * is converted with Convert.ChangeType, so the string "5" becomes 5 for int. Any other T is cast
 * directly, which throws when the types don't match.
 */
using System;
using System.Linq;

namespace GarraLia.ViewModel.Common
{
    public class GarroTiaCommandDelegate<T> : GarroTiaCommandDelegate
    {
        public GarroTiaCommandDelegate()
        {
        }

        public GarroTiaCommandDelegate(string name) : base(name)
        {
        }

        public event Func<T, bool> CanExecuteTargets;
        public event Action<T> ExecuteTargets;

        public override bool CanExecute(object parameter)
        {
            var t = CanExecuteTargets;
            if (t == null)
                return true;
            var subs = t.GetInvocationList();
            var param = Convert(parameter);
            // With no handlers the command is enabled; otherwise all must return true, and All
            // stops calling handlers at the first false.
            return subs.Cast<Func<T, bool>>().All(target => target(param));
        }

        protected override void OnExecute(object parameter)
        {
            var a = ExecuteTargets;
            // When no handler is attached, the null-conditional call skips Convert, so the
            // parameter is never converted.
            a?.Invoke(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (typeof(IConvertible).IsAssignableFrom(typeof(T)))
                return (T)System.Convert.ChangeType(parameter, typeof(T));
            return (T) parameter;
        }
    }
}
