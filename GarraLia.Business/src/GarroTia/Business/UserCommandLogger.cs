/*
 * Keeps a process-wide list of UserCommand records in memory and mirrors it to an XML file in an
 * Eventlogs folder under the common application data folder. The static constructor sets the file
 * path, moves an older copy out of a relative logs folder and loads any existing file. AddCommand
 * then appends a command and rewrites the whole file. SendUserCommands uploads the file through
 * the given protocol provider, deletes it and starts an empty list. AddCommand, FlushContent and
 * SendUserCommands share one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Protocols;
using log4net;

namespace GarroTia.Business
{
	public static class UserCommandLogger
	{
        private static readonly object _lock = new object();
        private static readonly ILog _logger = LogManager.GetLogger("UserCommandLogger");
        /// <summary>
        /// A single serializer is used for both reading and writing, with the root element
        /// UserCommands, so files written here deserialize back into the same list type.
        /// </summary>
        private static readonly XmlSerializer _commandSerializer = new XmlSerializer(typeof (List<UserCommand>), new XmlRootAttribute("UserCommands"));
        /// <summary>
        /// Stays empty until ReadContent sets it during static construction.
        /// </summary>
        private static string _filePath = String.Empty;

        /// <summary>
        /// Commands added while UtcNow is earlier than this value are dropped. The default
        /// DateTime.MinValue lets every command through.
        /// </summary>
        public static DateTime StartLoggingDate { get; set; }

        private static List<UserCommand> _commands;

        private const string UserCommandFileName = "UserCommandCounters.xml";

        private static void MigrateUserCommandLogger()
        {
            lock (_lock)
            {
                // This path is relative to the current working directory, so the old file is found
                // only when the process runs from the folder that holds it.
                string oldFilePath = Path.Combine("logs", UserCommandFileName);

                if (File.Exists(oldFilePath))
                {
                    try
                    {
                        // File.Move throws if the destination already exists. In that case the
                        // warning is logged and the old file stays where it is.
                        File.Move(oldFilePath, _filePath);

                        if (Directory.GetFiles("logs").Length == 0) // "logs" folder is empty, so we delete it
                        {
                            Directory.Delete("logs");
                        }
                    }
                    catch (Exception exception)
                    {
                       _logger.Warn(string.Format(@"cann't move file {0}", _filePath),exception);
                    }
                }
            }
        }

		static UserCommandLogger()
		{
            // The lock is reentrant for the same thread, so the nested lock in
            // MigrateUserCommandLogger does not block.
            lock (_lock)
            {
                _commands = ReadContent();
            }
        }

        private static List<UserCommand> ReadContent()
        {
            // The path is set before the try, so FlushContent and SendUserCommands still have a
            // target even when loading fails.
            _filePath = Path.Combine(SpecialFolder.CommonApplicationData, @"Eventlogs", UserCommandFileName);
            
            try
            {
                string eventLogsFolder = Path.Combine(SpecialFolder.CommonApplicationData, @"Eventlogs");

                if (!Directory.Exists(eventLogsFolder))
                {
                    Directory.CreateDirectory(eventLogsFolder);
                }

                MigrateUserCommandLogger();

                if (File.Exists(_filePath))
                {
                    using (XmlReader reader = XmlReader.Create(_filePath))
                    {
                        return (List<UserCommand>) _commandSerializer.Deserialize(reader);
                    }
                }
            }
            // ReSharper disable once CatchAllClause
            catch (Exception e)
            {
                _logger.ErrorFormat(@"{0} : {1}", _filePath, e.Message);
            }

            // Reached when no file exists or reading failed. An unreadable file is logged and
            // replaced by an empty list, which the next flush writes over.
            return new List<UserCommand>();
        }

        public static void AddCommand(UserCommand command)
        {
            lock (_lock)
            {
                if (DateTime.UtcNow < StartLoggingDate)
                    return;

                _commands.Add(command);
                // Every added command rewrites the entire file, so the cost of each call grows
                // with the number of stored commands.
                FlushContent();
            }
		}
        
        public static void FlushContent()
        {
            lock (_lock)
            {
                try
                {
                    var xmlSetting = new XmlWriterSettings { Indent = true };

                    using (XmlWriter writer = XmlWriter.Create(_filePath, xmlSetting))
                    {
                        _commandSerializer.Serialize(writer, _commands);
                    }
                }
                    // ReSharper disable once CatchAllClause
                catch (Exception exception)
                {
                    _logger.Error("Error while flushing user command counters", exception);
                }
            }
        }

        public static void SendUserCommands(IHttpProtocolProvider httpProtocolProvider)
        {
            lock (_lock)
            {
                // The file is sent and the list reset only when the file exists. If the send
                // throws, the file is kept and the exception propagates to the caller.
                if (File.Exists(_filePath))
                {
                    using (Stream stream = File.OpenRead(_filePath))
                    {
                        httpProtocolProvider.SendUserCommandsLog(stream);
                    }

                    File.Delete(_filePath);
                    _commands = new List<UserCommand>();
                }
            }
        }
	}
}
