namespace GarraLia.ShellExtensionHandler
{
    /// <summary>The shell command type.</summary>
    public enum ShellCommandType
    {
        /// <summary>The unknown command.</summary>
        UnknownCommand = 0,

        /// <summary>The exit.</summary>
        Exit = 1,

        /// <summary>The get product name.</summary>
        GetProductName = 1000,

        /// <summary>The get add to saveset.</summary>
        GetAddToSaveset = 1001,

        /// <summary>The get create new saveset.</summary>
        GetCreateNewSaveset = 1002,

        /// <summary>The add to saveset.</summary>
        AddToSaveset = 2000,

        /// <summary>The create new saveset.</summary>
        CreateNewSaveset = 2001
    }
}
