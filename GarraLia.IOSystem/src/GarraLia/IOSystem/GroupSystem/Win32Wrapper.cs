/*
 * Runs a command in a separate helper executable and returns its text reply. CallWrapper starts
 * the helper from the entry assembly's folder, passing a newly generated pipe name as its only
 * argument, and logs whatever the helper writes to standard output and error. GetResponse then
 * connects to that named pipe, sends the command and reads the reply. Failures on the pipe are
 * logged and become an empty string, while a failure to start the process propagates to the
 * caller.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;

namespace GarraLia.IOSystem.GroupSystem
{
    internal class Win32Wrapper
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public string CallWrapper(string commandName)
        {
            // A new GUID on each call keeps concurrent calls from connecting to each other's
            // pipes.
            string pipeName = Guid.NewGuid().ToString();
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "GarraLia.W32Wrapper.exe"),
                Arguments = pipeName,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            _logger.Info("Execute command : " + startInfo.FileName + " " + startInfo.Arguments);

            using (var program = new Process())
            {
                program.StartInfo = startInfo;
                program.OutputDataReceived += (sender, e) =>
                {
                    _logger.Info("[Script output] {0}", e.Data);
                };
                program.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        _logger.Info("[Script error] {0}", e.Data);
                    }
                };

                program.Start();
                // Reading asynchronously drains the redirected streams while the pipe exchange
                // runs.
                program.BeginOutputReadLine();
                program.BeginErrorReadLine();

                return GetResponse(pipeName, commandName);
            }
        }

        private string GetResponse(string pipeName, string command)
        {
            using (var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None))
            {
                try
                {
                    // Waits up to 60 seconds for the helper to open the pipe; a timeout throws and
                    // is logged below.
                    pipeClient.Connect(60000);

                    // Send command
                    var outBuffer = Encoding.ASCII.GetBytes(command + "\n");
                    pipeClient.Write(outBuffer, 0, outBuffer.Length);

                    // Wait response
                    using (var reader = new StreamReader(pipeClient))
                    {
                        // Reads until the helper closes its end of the pipe.
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, "Cannot get response for '{0}' command", command);
                }
            }

            return String.Empty;
        }
    }
}
