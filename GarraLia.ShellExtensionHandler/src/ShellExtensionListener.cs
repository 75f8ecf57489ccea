/*
 * Serves a named pipe on a worker thread: a client sends a request, the loop parses it with
 * ShellExtensionMessage.Parse, and ProcessMessage either writes back a text reply or raises
 * ShellCommand. Start launches NamePipeListener, which reuses one message-mode pipe instance open
 * only to the current user, rebuilding it after any failure. Stop connects as a client and sends
 * an Exit message so the loop ends, then joins the worker and aborts it after 20 seconds.
 * IsEnabled is read for each message, so clearing it makes requests go unanswered while the pipe
 * stays open.
 */
namespace GarraLia.ShellExtensionHandler
{
    using System;
    using System.IO.Pipes;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using GarraLia.Localization;
    using GarraLia.RemotingSharedLib.Utils;

    /// <summary>The shell extension listener.</summary>
    public class ShellExtensionListener : IDisposable
    {
        /// <summary>The shell extension pipe.</summary>
        private const string ShellExtensionPipe = "GarraLiaShellExtension";

        /// <summary>The buffer size.</summary>
        private const int BufferSize = 4096;

        /// <summary>The product name.</summary>
        private readonly string _productName;

        /// <summary>The worker.</summary>
        private Thread _worker;

        /// <summary>The time out.</summary>
        private readonly TimeSpan _timeOut = TimeSpan.FromSeconds(20);

        /// <summary>Initializes a new instance of the <see cref="ShellExtensionListener"/> class.</summary>
        /// <param name="productName">
        ///   Name of the product.
        /// </param> 
        public ShellExtensionListener(string productName)
        {
            this._productName = productName;
            // Enabled from construction, so requests are handled as soon as Start runs.
            this.IsEnabled = true;
        }

        /// <summary>The shell command.</summary>
        public event EventHandler<ShellEventArg> ShellCommand;

        /// <summary>The dispose.</summary>
        public void Dispose()
        {
            // Dispose only ends the worker; the pipe instance is disposed by the listener loop's
            // own finally block.
            this.Stop();
        }

        /// <summary>The start.</summary>
        public void Start()
        {
            // The worker runs NamePipeListener until an Exit message arrives, so Stop is needed to
            // end it.
            this._worker = ThreadHelper.CreateThread(this.NamePipeListener);
            this._worker.Name = "Shell Command Listener";
            this._worker.Start();
        }

        public void WaitListenerStarted()
        {
            // Connect has no timeout here, so this blocks until the worker has created a pipe
            // instance. The empty write reads back as an empty string, Parse returns null,
            // ProcessMessage ignores it and the loop keeps running.
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(ShellExtensionPipe))
            {
                byte[] connectMessage = new byte[0];
                pipeClient.Connect();
                pipeClient.Write(connectMessage, 0, connectMessage.Length);
            }
        }

        /// <summary>The stop.</summary>
        public void Stop()
        {
            // With no worker, Stop does nothing, so a second call or a call before Start has no
            // effect.
            if (this._worker != null)
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(ShellExtensionPipe))
                {
                    // Exit goes through the same read and parse path as client requests, which
                    // lets the worker leave its do-while loop.
                    byte[] buffer = new ShellExtensionMessage { Type = ShellCommandType.Exit }.GetBuffer();
                    try
                    {
                        pipeClient.Connect((int)this._timeOut.TotalMilliseconds);
                        pipeClient.Write(buffer, 0, buffer.Length);
                    }
                    catch
                    {
                        // If connecting or writing fails the worker cannot be told to exit, so it
                        // is aborted and cleared, which skips the join below.
                        this._worker.Abort();
                        this._worker = null;
                    }
                }
                if (this._worker != null)
                {
                    // Waits up to the same 20 seconds; the worker is cleared whether or not it
                    // finished.
                    bool isJoined = this._worker.Join(this._timeOut);
                    if (!isJoined)
                    {
                        this._worker.Abort();
                    }
                    this._worker = null;
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether is enabled.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Gets the strings.</summary>
        private static LocalizedStrings Strings
        {
            get
            {
                // Source of the localized menu texts returned by GetStringResponse.
                return LocalizedStrings.Instance;
            }
        }

        /// <summary>The read message.</summary>
        /// <param name="pipeServer">The pipe server.</param>
        /// <returns>The System.String.</returns>
        private string ReadMessage(NamedPipeServerStream pipeServer)
        {
            var sb = new StringBuilder();
            byte[] buffer = new byte[BufferSize];
            int count;
            do
            {
                // Reads in 4096-byte chunks until the message is complete or the client closed the
                // pipe; a 6000-byte message takes two reads, 4096 then 1904 bytes.
                count = pipeServer.Read(buffer, 0, buffer.Length);
                if (count > 0)
                {
                    // The sender's MemoryStream.GetBuffer can hand over unused zero bytes after
                    // the text, so trailing null characters are trimmed.
                    sb.Append(Encoding.Unicode.GetString(buffer, 0, count).TrimEnd('\0'));
                }
            }
            while (count > 0 && !pipeServer.IsMessageComplete);
            return sb.ToString();
        }

        /// <summary>
        /// Creates named pipe with next Security Attributes:
        /// Reader/Writer: allow the user account the application runs under
        /// </summary>
        /// <returns></returns>
        private NamedPipeServerStream CreateNamedPipe()
        {
            // Allow the current user access pipe for read/write.
            PipeSecurity ps = new PipeSecurity();
            SecurityIdentifier sId;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // The identity is disposed, but its SecurityIdentifier stays usable for the access
                // rule.
                sId = identity.User;
            }
            // Read and write access is granted only to the account this process runs under.
            ps.AddAccessRule(new PipeAccessRule(sId, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            // Message mode is what gives ReadMessage its IsMessageComplete boundary; more than one
            // server instance with this name is allowed.
            return new NamedPipeServerStream(
                ShellExtensionPipe,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Message,
                PipeOptions.None,
                BufferSize,
                BufferSize,
                ps);
        }

        /// <summary>The name pipe listener.</summary>
        private void NamePipeListener()
        {
            // Declared outside the loop so the loop condition sees the last parsed message.
            ShellExtensionMessage message = null;
            NamedPipeServerStream pipeServer = null;
            try
            {
                do
                {
                    // The same instance serves client after client and is only recreated after a
                    // failure set it to null.
                    pipeServer = pipeServer ?? this.CreateNamedPipe();
                    try
                    {
                        try
                        {
                            // Blocks until a client, including Stop's Exit sender, connects.
                            pipeServer.WaitForConnection();
                            message = ShellExtensionMessage.Parse(this.ReadMessage(pipeServer));
                            this.ProcessMessage(pipeServer, message);
                        }
                        finally
                        {
                            // Disconnecting in finally frees the instance for the next client even
                            // when processing threw.
                            pipeServer.Disconnect();
                        }
                    }
                    catch
                    {
                        // Any error, from reading, processing or Disconnect, discards the
                        // instance; the next pass creates a fresh one.
                        pipeServer.Dispose();
                        pipeServer = null;
                    }
                }
                while (message == null || message.Type != ShellCommandType.Exit);
            }
            catch
            {
            }
            finally
            {
                if (pipeServer != null)
                {
                    // Disposes the instance still held when the loop ends after Exit.
                    pipeServer.Dispose();
                }
            }
        }

        /// <summary>The process message.</summary>
        /// <param name="pipeServer">The pipe server.</param>
        /// <param name="message">The message.</param>
        private void ProcessMessage(NamedPipeServerStream pipeServer, ShellExtensionMessage message)
        {
            // When disabled or when the text did not parse, nothing is written, so the client gets
            // no reply.
            if (this.IsEnabled && message != null)
            {
                ShellExtensionMessage response = null;
                switch (message.Type)
                {
                    case ShellCommandType.Exit:
                        break;
                    case ShellCommandType.GetProductName:
                    case ShellCommandType.GetAddToSaveset:
                    case ShellCommandType.GetCreateNewSaveset:
                        // Queries are answered with the same type and a single text parameter.
                        response = this.GetStringResponse(message.Type);
                        break;
                    case ShellCommandType.AddToSaveset:
                    case ShellCommandType.CreateNewSaveset:
                        // Commands get no reply; the lines after the type go to ShellCommand
                        // handlers on the worker thread.
                        this.OnShellCommand(message.Type, message.Parameters.ToArray());
                        break;

                    default:
                        // UnknownCommand is a defined value, so Parse can return it and it lands
                        // here; the listener loop catches the exception and rebuilds the pipe.
                        throw new ArgumentOutOfRangeException();
                }

                this.WriteMessage(pipeServer, response);
            }
        }

        /// <summary>The write message.</summary>
        /// <param name="pipeServer">The pipe server.</param>
        /// <param name="response">The response.</param>
        private void WriteMessage(NamedPipeServerStream pipeServer, ShellExtensionMessage response)
        {
            // Exit and commands leave the response null, so nothing is written for them.
            if (response != null)
            {
                byte[] buffer = response.GetBuffer();
                pipeServer.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>The get string response.</summary>
        /// <param name="type">The type.</param>
        /// <returns>The GarraLia.ShellExtensionHandler.ShellExtensionMessage.</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ArgumentOutOfRangeException">Throws when type does not exists.</exception>
        private ShellExtensionMessage GetStringResponse(ShellCommandType type)
        {
            string text;
            switch (type)
            {
                case ShellCommandType.GetProductName:
                    // The name passed to the constructor.
                    text = this._productName;
                    break;
                case ShellCommandType.GetAddToSaveset:
                    text = Strings.shell_add_to_saveset;
                    break;
                case ShellCommandType.GetCreateNewSaveset:
                    text = Strings.shell_create_new_saveset;
                    break;
                default:
                    // ProcessMessage sends only the three query types here.
                    throw new ArgumentOutOfRangeException("type");
            }

            return new ShellExtensionMessage { Type = type, Parameters = new[] { text } };
        }

        /// <summary>The on shell command.</summary>
        /// <param name="commandType">The command type.</param>
        /// <param name="parameters">The parameters.</param>
        protected virtual void OnShellCommand(ShellCommandType commandType, string[] parameters)
        {
            if (this.ShellCommand != null)
            {
                // Handlers run synchronously; an exception from one reaches the listener loop,
                // which disposes and recreates the pipe.
                this.ShellCommand(this, new ShellEventArg(commandType, parameters));
            }
        }
    }
}
