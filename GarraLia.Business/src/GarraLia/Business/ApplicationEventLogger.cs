/*
 * Stores application events in one XML file per month under an Eventlogs folder in common
 * application data, and reads them back filtered by date and save set. AddEvent first moves any
 * events.??????.xml files out of a relative logs folder. It then loads that month's list, appends
 * the event, rewrites the whole file, and raises EventAdded. GetEvents walks the month files from
 * the start date's month up to now. A static lock shared by every instance serializes the
 * migration, the read-modify-write and the reads within the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.RemotingSharedLib.Business;
using NLog;
using Unity;

namespace GarraLia.Business
{
    class ApplicationEventLogger : IApplicationEventLogger
    {
        /// <summary>
        /// Unity injects this; it must be set before AddEvent or GetEvents, which both read
        /// CommonApplicationData from it.
        /// </summary>
        [Dependency]
        public IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Built once and reused; the root element is named Events, which every month file must
        /// match to load.
        /// </summary>
        private static readonly XmlSerializer _eventsSerializer = new XmlSerializer(typeof(List<ApplicationEvent>), new XmlRootAttribute("Events"));
        /// <summary>
        /// Static, so separate logger instances still take turns on the same files.
        /// </summary>
        private static readonly object _eventLock = new object();
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The relative logs path resolves against the current working directory; each failed move
        /// is logged and skipped, and nothing happens when that folder is absent.
        /// </summary>
        private void MigrateEventLogger(string eventLoggerPath)
        {
            lock (_eventLock)
            {
                if (Directory.Exists("logs"))
                {
                    try
                    {
                        foreach (var fileName in Directory.GetFiles("logs", "events.??????.xml"))
                        {
                            try
                            {
                                File.Move(fileName, Path.Combine(eventLoggerPath, Path.GetFileName(fileName)));
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn(ex, "cann't move file {0}", fileName);
                            }
                        }

                        // Only files are counted, and a non-recursive delete of a folder holding
                        // subfolders throws, which the outer catch logs.
                        if (Directory.GetFiles("logs").Length == 0)
                        {
                            Directory.Delete("logs");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "cann't move folder {0}", eventLoggerPath);
                    }
                }
            }
        }

        public void AddEvent(ApplicationEvent appEvent, bool notify = true)
        {
            var folder = Path.Combine(FileSystem.CommonApplicationData, "Eventlogs");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            MigrateEventLogger(folder);

            // The month comes from Timestamp as stored, so a timestamp in the third month of a
            // year gives events.YYYY03.xml.
            var fileName = Path.GetFullPath(string.Format(@"{0}{1}events.{2:yyyyMM}.xml",
                                                            folder,
                                                            Path.DirectorySeparatorChar,
                                                            appEvent.Timestamp));

            lock (_eventLock)
            {
                List<ApplicationEvent> events = null;

                if (File.Exists(fileName))
                {
                    events = LoadEvents(fileName);
                }
                else
                {
                    events = new List<ApplicationEvent>();
                }

                // An unreadable month file is kept as it is, and the new event is not written.
                if (events == null) return;

                events.Add(appEvent);
                // The full list is written back, so each add costs a read and write of the whole
                // month.
                SaveEvents(fileName, events);
            }

            // Raised after the lock is released and skipped when notify is false.
            if (notify) OnEventAdded();
        }

        public IList<ApplicationEvent> GetEvents(DateTime fromDate, IList<ISaveSet> include)
        {
            var folder = Path.Combine(FileSystem.CommonApplicationData, "Eventlogs");
            // Converted to UTC for both the month walk and the per-event comparison.
            var from = fromDate.ToUniversalTime();
            var result = new List<ApplicationEvent>();

            // One file per month, read oldest first, so the events come back in the order they
            // were added.
            lock (_eventLock)
            {
                // Starts at the first day of the start month and includes the current month; a
                // start in the middle of a month two months back reads three files.
                for (var month = new DateTime(from.Year, from.Month, 1); month <= TimeService.UtcNow; month = month.AddMonths(1))
                {
                    var fileName = Path.Combine(folder, string.Format("events.{0:yyyyMM}.xml", month));
                    // Months with no events have no file and are skipped.
                    if (!File.Exists(fileName)) continue;

                    // Events of no save set are always kept; the others only for the given sets.
                    result.AddRange((LoadEvents(fileName) ?? new List<ApplicationEvent>()).Where(e => e.Timestamp >= from &&
                        (!e.SaveSetId.HasValue || include.Any(s => s.SaveSetID == e.SaveSetId.Value))));
                }
            }

            return result;
        }

        public event EventHandler EventAdded;
        protected virtual void OnEventAdded()
        {
            // Copying to a local keeps a handler removed between the check and the call from
            // causing a null call.
            var eh = EventAdded;
            if (eh != null) eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// Callers check that the file exists first; only deserialization errors are caught here.
        /// </summary>
        static List<ApplicationEvent> LoadEvents(string fileName)
        {
            var events = new List<ApplicationEvent>();
            using (var reader = XmlReader.Create(fileName))
            {
                try
                {
                    events = (List<ApplicationEvent>)_eventsSerializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    _logger.Error("{0} : {1}", fileName, ex.Message);
                    // An unreadable file gives null, so AddEvent does not write over its events.
                    return null;
                }
                return events;
            }
        }

        static void SaveEvents(string fileName, List<ApplicationEvent> list)
        {
            var fileDir = Path.GetDirectoryName(fileName);
            if (!String.IsNullOrEmpty(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }

            var settings = new XmlWriterSettings { Indent = true };
            // Replaces any existing file, writing indented XML.
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                _eventsSerializer.Serialize(writer, list);
            }
        }

    }
}
