namespace GarraLia.ShellExtensionHandler
{
    using System;

    /// <summary>The shell event arg.</summary>
    public class ShellEventArg : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="ShellEventArg"/> class.</summary>
        /// <param name="commandType">The command Type.</param>
        /// <param name="parameters">The parameters.</param>
        public ShellEventArg(ShellCommandType commandType, string[] parameters)
        {
            // Parameters is stored as given, not copied, so handlers see the same array the
            // listener built from the message.
            this.CommandType = commandType;
            this.Parameters = parameters;
        }

        /// <summary>Gets or sets the command.</summary>
        public ShellCommandType CommandType { get; private set; }

        /// <summary>Gets or sets the parameters.</summary>
        public string[] Parameters { get; private set; }
    }
}
