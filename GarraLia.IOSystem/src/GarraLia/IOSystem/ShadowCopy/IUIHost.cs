/*
 * Output and interaction contract for a console-style host: indented lines, headers, tables,
 * warnings, errors, verbose lines, running a command and a continue check.
 */
using System;

namespace GarraLia.IOSystem.ShadowCopy
{
    public interface IUIHost
    {
        bool VerboseOutputEnabled { set; get; }
        bool IsWordWrapEnabled { set; get; }

        void WriteLine();

        IDisposable GetIndent();
        void ExecCommand(string execCommand, string args);

        /// <summary>
        /// When callers omit them, columnSpacing defaults to 3 and addRowSpace to false.
        /// </summary>
        void WriteTable(StringTable table, int columnSpacing = 3, bool addRowSpace = false);

        void PushIndent();
        void PopIndent();

        void WriteHeader(string message, params object[] args);
        void WriteLine(string message, params object[] args);
        void WriteWarning(string message, params object[] args);
        void WriteError(string message, params object[] args);
        void WriteVerbose(string message, params object[] args);

        bool ShouldContinue();
    }
}
