/*
 * Implements IUIHost on top of NLog so that shadow-copy code written for a console host can log
 * instead. Plain, header and verbose output go to Info, warnings to Warn, and errors to Error.
 * Indentation and command execution are accepted but do nothing. GetIndent returns null, and
 * ShouldContinue always answers true, so prompts never block. VerboseOutputEnabled and
 * IsWordWrapEnabled are stored but not consulted by any method here.
 */
namespace GarraLia.IOSystem.ShadowCopy
{
    using System;
    using System.Linq;
    using NLog;

    internal class NLogHost : IUIHost
    {
        /// <summary>
        ///     logger
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #region ConsoleHost UI compatability methods

        public IDisposable GetIndent()
        {
            return null;
        }

        public void ExecCommand(string execCommand, string args)
        {
        }
        #region IUIHost members

        public bool VerboseOutputEnabled { get; set; }

        public bool IsWordWrapEnabled { get; set; }

        public void WriteLine()
        {
            _logger.Info("");
        }

        /// <summary>
        /// Logs one Info line per row. The label column is as wide as the longest label, and the
        /// value column is fixed at 150. The table needs at least one label, because Max throws on
        /// an empty sequence. The addRowSpace argument has no effect.
        /// </summary>
        public void WriteTable(StringTable table, int columnSpacing = 3, bool addRowSpace = false)
        {
            var colwidth1 = table.Labels.Max(text => text.Length);

            var colspacing = columnSpacing;
            for (var i = 0; i < table.Count; i++)
            {
                _logger.Info(StringFormatter.FormatInColumns(0,
                    colspacing,
                    new StringFormatter.ColumnInfo(colwidth1, table.Labels[i]),
                    new StringFormatter.ColumnInfo(150, table.Values[i])
                    ));
            }
        }
        public void PushIndent()
        {
        }

        public void PopIndent()
        {
        }

        public void WriteHeader(string message, params object[] args)
        {
            LogFormat(message, args);
        }

        /// <param name="message">format message</param>
        /// <param name="args">args</param>
        public void WriteLine(string message, params object[] args)
        {
            LogFormat(message, args);
        }

        /// <param name="message">warning message</param>
        /// <param name="args">args</param>
        public void WriteWarning(string message, params object[] args)
        {
            LogWarning(message, args);
        }

        /// <param name="message">error message</param>
        /// <param name="args">args</param>
        public void WriteError(string message, params object[] args)
        {
            LogError(message, args);
        }

        /// <param name="message">verbose message</param>
        /// <param name="args">args</param>
        public void WriteVerbose(string message, params object[] args)
        {
            // Verbose messages are logged at Info regardless of VerboseOutputEnabled.
            LogFormat(message, args);
        }

        public bool ShouldContinue()
        {
            return true;
        }

        /// <summary>
        /// With no arguments, the message goes through the single-string overload. Otherwise it is
        /// passed with the arguments as a format. The two helpers below follow the same pattern at
        /// Error and Warn.
        /// </summary>
        private void LogFormat(string message, object[] args)
        {
            if (args.Length == 0)
            {
                _logger.Info(message);
            }
            else
            {
                _logger.Info(message, args);
            }
        }

        private void LogError(string message, object[] args)
        {
            if (args.Length == 0)
            {
                _logger.Error(message);
            }
            else
            {
                _logger.Error(message, args);
            }
        }

        private void LogWarning(string message, object[] args)
        {
            if (args.Length == 0)
            {
                _logger.Warn(message);
            }
            else
            {
                _logger.Warn(message, args);
            }
        }

        #endregion
        #endregion
    }
}
