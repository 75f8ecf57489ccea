namespace GarraLia.ShellExtensionHandler
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>The shell extension message.</summary>
    public class ShellExtensionMessage
    {
        /// <summary>The separator.</summary>
        private const char Separator = '\n';

        /// <summary>The _unicode without bom.</summary>
        private readonly Encoding _unicodeWithoutBom = new UnicodeEncoding(false, false);

        /// <summary>Initializes a new instance of the <see cref="ShellExtensionMessage"/> class.</summary>
        public ShellExtensionMessage()
        {
            this.Parameters = new string[0];
        }

        /// <summary>Gets or sets the type.</summary>
        public ShellCommandType Type { get; set; }

        /// <summary>Gets or sets the parameters.</summary>
        public IEnumerable<string> Parameters { get; set; }

        /// <summary>The parse.</summary>
        /// <param name="messageText">The message text.</param>
        /// <returns>The GarraLia.ShellExtensionHandler.ShellExtensionMessage.</returns>
        public static ShellExtensionMessage Parse(string messageText)
        {
            ShellExtensionMessage result = null;
            // Empty parts are removed, so blank lines and the separators written by GetBuffer do
            // not become parameters.
            string[] commands = messageText.Split(Separator).Where(s => !string.IsNullOrEmpty(s)).ToArray();
            ShellCommandType commandType;
            // Empty text or a first part that is not a defined numeric command gives null, not an
            // exception.
            if (commands.Length != 0 && TryParseCommandType(commands.First(), out commandType))
            {
                result = new ShellExtensionMessage { Type = commandType, Parameters = commands.Skip(1).ToArray() };
            }

            return result;
        }

        /// <summary>
        /// Tries the parse command type.
        /// </summary>
        /// <param name="value">The string value</param>
        /// <param name="commandType">The command type.</param>
        /// <returns>Result of parse</returns>
        private static bool TryParseCommandType(string value, out ShellCommandType commandType)
        {
            int commandValue;
            // Only numeric text is accepted; Enum.IsDefined rejects numbers such as 5 that are not
            // declared members.
            if (int.TryParse(value, out commandValue) && Enum.IsDefined(typeof(ShellCommandType), commandValue))
            {
                commandType = (ShellCommandType)Enum.Parse(typeof(ShellCommandType), value);
                return true;
            }
            commandType = ShellCommandType.UnknownCommand;
            return false;
        }

        /// <summary>The get buffer.</summary>
        /// <returns>The System.Byte[].</returns>
        public byte[] GetBuffer()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream, this._unicodeWithoutBom))
                {
                    // Layout is the numeric type then a separator, e.g. "1000\n" followed by
                    // "name\n\r\n" for each parameter.
                    writer.Write("{0}{1}", (int)this.Type, Separator);
                    foreach (var parameter in this.Parameters)
                    {
                        // WriteLine adds a line break after each separator; Parse drops the empty
                        // part, but each parameter after the first starts with the leftover "\r".
                        writer.WriteLine("{0}{1}", parameter, Separator);
                    }
                }

                // GetBuffer returns the whole internal array, which can have zero bytes after the
                // text; the reader trims them.
                return stream.GetBuffer();
            }
        }
    }
}
