namespace GarraLia.RemotingSharedLib.Exceptions
{
    /// <summary>
    /// Server errors
    /// </summary>
    public enum ServerError
    {
        /// <summary>
        /// Duplicate save set
        /// </summary>
        DuplicateSaveset = 1,
        /// <summary>
        /// Server is in backup
        /// </summary>
        InMaintenance = 2,
        /// <summary>
        /// Server doesn't know how to read save set files
        /// </summary>
        InvalidSaveSetVersion = 3,
        /// <summary>
        /// ComputerName already exists
        /// </summary>
        ComputerNameAlreadyExist = 4,

        /// <summary>
        /// migration passPhrase empty
        /// </summary>
        EmptyMigrationPassphrase = 5,

        /// <summary>
        /// Vorsion of client used is not compatible with
        /// the server.
        /// </summary>
        ClientVersionCompatibility = 6,

        /// <summary>
        /// Invalid password
        /// </summary>
        InvalidPassword = 7,

        /// <summary>
        /// Report was not found.
        /// </summary>
        ReportNotFound = 53701,
        /// <summary>
        /// Report item was not found.
        /// </summary>
        ReportItemNotFound = 52001,
        /// <summary>
        /// Computer mother board serial is no valid anymore.
        /// </summary>
        InvalidComputerSerial = 50806,
        /// <summary>
        /// Unhandled runtime error.
        /// </summary>
        UnhandledRuntime = 50007,
        NotAllowedForAccount = 53702,
        SaveSetParamExist = 53703,
        DuplicatedName = DuplicateSaveset,
        Maintenance = InMaintenance,
    }
}
