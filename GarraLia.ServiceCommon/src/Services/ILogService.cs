/*
 * Logging contract with four levels, each taking a format string with arguments; Error also takes
 * the exception.
 */
using System;

namespace GarraLia.ServiceCommon.Services
{
    public interface ILogService
    {
        void Debug(string format, params object[] parameters);

        void Info(string format, params object[] parameters);

        void Warn(string format, params object[] parameters);

        void Error(Exception ex, string format, params object[] parameters);
    }
}
