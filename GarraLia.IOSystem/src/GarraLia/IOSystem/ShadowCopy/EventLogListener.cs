/*
 * Relays new entries from a Windows event log to an IUIHost while the listener is alive. The
 * constructor subscribes to EntryWritten only when the named source exists, and otherwise leaves
 * the listener inert. Each incoming entry is formatted once and routed to the host by its
 * severity. Dispose removes the subscription, and a second call does nothing.
 */
namespace GarraLia.IOSystem.ShadowCopy
{
    using System;
    using System.Diagnostics;

    public class EventLogListener : IDisposable
    {
        /// <summary>
        /// Stays null when the source is missing or setup fails, which is what Dispose checks.
        /// </summary>
        private EventLog _eventLog;
        private IUIHost _host;

        public const string Application = "Application";

        public EventLogListener(IUIHost host, string eventLogName)
        {
            _host = host;
            // Setup failures are only reported as a warning, so a listener is still constructed.
            try
            {
                if (EventLog.SourceExists(eventLogName))
                {
                    _eventLog = new EventLog(eventLogName);
                    _eventLog.EntryWritten += ApplicationLogWritten;
                    // No entries are delivered until this is set.
                    _eventLog.EnableRaisingEvents = true;
                }
            }
            catch (Exception ex)
            {
                host.WriteWarning("Cannot write message from event log ({0})", ex.Message);
            }
        }

        void ApplicationLogWritten(object sender, EntryWrittenEventArgs e)
        {
            if (e.Entry != null)
            {
                string message = string.Format("{0} Event : {1} - {2}", _eventLog.LogDisplayName, e.Entry.Source, e.Entry.Message);
                // Only Error, Warning and Information entries reach the host; other entry types
                // are dropped.
                switch (e.Entry.EntryType)
                {
                    case EventLogEntryType.Error:
                        this._host.WriteError(message);
                        break;
                    case EventLogEntryType.Warning:
                        this._host.WriteWarning(message);
                        break;
                    case EventLogEntryType.Information:
                        this._host.WriteLine(message);
                        break;
                }
            }
        }

        public void Dispose()
        {
            if (_eventLog != null)
            {
                _eventLog.EntryWritten -= ApplicationLogWritten;
                _eventLog = null;
            }
        }
    }
}
