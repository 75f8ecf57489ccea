/*
 * Logging contract taking composite format strings with arguments at three levels; Error also
 * receives the exception.
 */
using System;

namespace GarraLia.RemotingSharedLib
{
    public interface ILogService
    {
        void Info(string format, params object[] parameters);
        void Warn(string format, params object[] parameters);
        void Error(Exception ex, string format, params object[] parameters);
    }
}
