/*
 * Contract for setting a cursor or a wait cursor, each returning an IDisposable.
 */
using System;
using System.Windows.Input;

namespace GarraLia.Common.Service
{
    public interface ICursorService
    {
        IDisposable SetCursor(Cursor cursor);

        IDisposable ShowWaitCursor();

        void InvalidateCursor();
    }
}
