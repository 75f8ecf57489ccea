/*
 * Records user commands in an in-memory list mirrored to an XML file in the Eventlogs folder under
 * common application data, and uploads that file on request. The constructor resolves the file
 * system from the container and sets the file path. It also moves a file left in a relative logs
 * folder into place and loads any saved list. AddCommand appends a command and rewrites the whole
 * file, unless the current UTC time is before StartLoggingDate. SendUserCommands uploads the file,
 * deletes it and starts a new empty list. Every method here takes one static lock shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.Business.Logs
{
    public class UserCommandLogger
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The list is serialized under a root element named UserCommands instead of the default
        /// name for List&lt;T&gt;.
        /// </summary>
        private readonly XmlSerializer _commandSerializer =
            new XmlSerializer(typeof(List<UserCommand>), new XmlRootAttribute("UserCommands"));

        private static readonly object _lock = new object();
        /// <summary>
        /// Stays empty until ReadContent runs in the constructor; FlushContent and SendUserCommands
        /// use the path it sets.
        /// </summary>
        private string _filePath = string.Empty;
        private List<UserCommand> _commands;
        private const string UserCommandFileName = "UserCommandCounters.xml";
        private readonly IUnityContainer _container;

        public DateTime StartLoggingDate { get; set; }

        [Dependency]
        public IHttpProtocolProvider HttpProtocolProvider { get; set; }

        public UserCommandLogger(IUnityContainer container)
        {
            _container = container;
            lock (_lock)
            {
                _commands = ReadContent();
            }
        }

        public void AddCommand(UserCommand command)
        {
            lock (_lock)
            {
                // The comparison uses UTC time; with the default StartLoggingDate, commands are
                // recorded from the start.
                if (DateTime.UtcNow < StartLoggingDate)
                    return;

                _commands.Add(command);
                FlushContent();
            }
        }

        public void FlushContent()
        {
            lock (_lock)
            {
                // A write failure is only logged; the command stays in the list and is written
                // again with the next flush.
                try
                {
                    var settings = new XmlWriterSettings { Indent = true };
                    using (var writer = XmlWriter.Create(this._filePath, settings))
                    {
                        this._commandSerializer.Serialize(writer, this._commands);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error while flushing user command counters");
                }
            }
        }

        public void SendUserCommands()
        {
            lock (_lock)
            {
                if (!System.IO.File.Exists(this._filePath)) 
                    return;

                using (var fileStream = System.IO.File.OpenRead(this._filePath))
                {
                    this.HttpProtocolProvider.SendUserCommandsLog(fileStream);
                }
                    
                // The file is deleted and the list cleared only after the upload returns; if the
                // send throws, both are kept.
                System.IO.File.Delete(_filePath);
                _commands = new List<UserCommand>();
            }
        }

        private List<UserCommand> ReadContent()
        {
            var fileSystem = _container.Resolve<IFileSystem>();
            // The path is set before the try block so it is known even when reading fails.
            this._filePath = System.IO.Path.Combine(fileSystem.CommonApplicationData, "Eventlogs", UserCommandFileName);
            try
            {
                var folder = System.IO.Path.Combine(fileSystem.CommonApplicationData, "Eventlogs");
                if (!System.IO.Directory.Exists(folder))
                    System.IO.Directory.CreateDirectory(folder);

                // Migration runs before the existence check, so a moved old file is loaded in this
                // same call.
                MigrateUserCommandLogger();
                if (System.IO.File.Exists(_filePath))
                {
                    using (var reader = XmlReader.Create(this._filePath))
                    {
                        return (List<UserCommand>)this._commandSerializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("{0} : {1}", _filePath, ex.Message);
            }

            return new List<UserCommand>();
        }

        private void MigrateUserCommandLogger()
        {
            // The constructor already holds this lock; C# locks are re-entrant, so taking it again
            // here does not block.
            lock (_lock)
            {
                // The old location is relative to the current working directory.
                var oldFilepath = System.IO.Path.Combine("logs", UserCommandFileName);
                if (System.IO.File.Exists(oldFilepath))
                {
                    try
                    {
                        System.IO.File.Move(oldFilepath, _filePath);
                        // The logs folder is removed only when it has no files left; any failure
                        // is caught and logged below.
                        if (System.IO.Directory.GetFiles("logs").Length == 0)
                            System.IO.Directory.Delete("logs");
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "can't move file " + _filePath);
                    }
                }
            }
        }
    }
}
