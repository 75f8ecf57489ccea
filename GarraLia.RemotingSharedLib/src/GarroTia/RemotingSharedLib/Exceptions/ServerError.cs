namespace GarroTia.RemotingSharedLib.Exceptions
{
    /// <summary>
    /// Error codes exchanged with the server. The numbers must match the server's numbers. The low
    /// values are client-facing conditions, and the five-digit values are server codes.
    /// </summary>
    public enum ServerError
    {
        DuplicateSaveset = 1,
        InMaintenance = 2,
        InvalidSaveSetVersion = 3,
        ComputerNameAlreadyExist = 4,
        EmptyMigrationPassphrase = 5,
        ClientVersionCompatibility = 6,
        InvalidPassword = 7,

        //erreurs relatives aux rapports

        ReportNotFound = 53701,

        ReportItemNotFound = 52001,

        //no computer was found accorded to the computer serial specified
        InvalidComputerSerial = 50806,

        //This allow all server unhandled runtime error of the server to be proclaimed
        UnhandledRuntime = 50007,

    }
}
