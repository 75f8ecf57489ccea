/*
 * Wraps a callback that runs at disposal, for cleanup at the end of a using block.
 */
using System;


namespace GarraLia.Utils
{
    public class DisposableAction : IDisposable
    {
        private readonly Action _action;

        public DisposableAction(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// A null action does nothing, and each call runs the action again.
        /// </summary>
        public void Dispose()
        {
          if (_action != null)
            _action.Invoke();
        }
    }
}
