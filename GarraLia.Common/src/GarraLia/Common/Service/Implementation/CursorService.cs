/*
 * Replaces the WPF mouse override cursor and returns a disposable that puts back the cursor that
 * was there before. ShowWaitCursor loads a wait cursor by resource name on first use, caches it,
 * and passes it to SetCursor. InvalidateCursor clears the cache so that the next ShowWaitCursor
 * loads the cursor again. Callers dispose the returned object, usually in a using block, to undo
 * the change.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Utils;
using GarraLia.Common.Utils.Extensions;

namespace GarraLia.Common.Service.Implementation
{
    public class CursorService : ICursorService
    {
        private Cursor _waitCursor;
        private readonly string _cursorResourceName;

        public CursorService(string cursorResourceName)
        {
            _cursorResourceName = cursorResourceName;
        }

        public IDisposable SetCursor(Cursor cursor)
        {
            Cursor oldCursor = null;
            // The current override cursor is read through the dispatcher's InvokeIfNeeded, so it
            // can be compared with the requested one before anything changes.
            Application.Current.Dispatcher.InvokeIfNeeded(() => oldCursor = Mouse.OverrideCursor);
            // Null means there is nothing to undo. This lets nested calls stack: a second
            // ShowWaitCursor while the wait cursor is already shown returns null, so only the
            // outer dispose restores the original cursor, and a using block accepts null.
            if (oldCursor == cursor)
                return null;
            Application.Current.Dispatcher.InvokeIfNeeded(() => Mouse.OverrideCursor = cursor);
            return new CursorResetter(oldCursor);
        }

        public IDisposable ShowWaitCursor()
        {
            if (_waitCursor == null)
                _waitCursor = ResourceHelper.GetCursor(_cursorResourceName);

            return SetCursor(_waitCursor);
        }

        public void InvalidateCursor()
        {
            _waitCursor = null;
        }

        private class CursorResetter : IDisposable
        {
            private readonly Cursor _oldCursor;
            public CursorResetter(Cursor oldCursor)
            {
                _oldCursor = oldCursor;
            }

            public void Dispose()
            {
                var app = Application.Current;
                // Restoring is skipped when there is no current application, so disposing has no
                // effect then.
                if (app == null)
                    return;
                app.Dispatcher.InvokeIfNeeded(() => Mouse.OverrideCursor = _oldCursor);
            }
        }
    }
}
