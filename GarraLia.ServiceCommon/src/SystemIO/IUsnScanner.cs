namespace GarraLia.ServiceCommon.SystemIO
{
    using System;
    using System.Collections.Generic;
    using SystemIO;

    /// <summary>
    /// Call Init and check its return code before EnumChange. The usnJournalId can be null, and the
    /// nextUsn and stopUsn arguments bound the range read. Dispose releases the scanner.
    /// </summary>
    public interface IUsnScanner : IDisposable
    {
        /// <summary>
        /// Init a change journal scanner
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <param name="usnJournalId"></param>
        /// <param name="nextUsn"></param>
        /// <param name="stopUsn"></param>
        /// <returns></returns>
        UsnJournalReturnCode Init(string driveLetter, ulong? usnJournalId, long nextUsn, long stopUsn);
        /// <summary>
        /// Iterate over changes
        /// </summary>
        IEnumerable<UsnChange> EnumChange();
        /// <summary>
        /// Log changes journal
        /// </summary>
        void LogChangeJournal();
        /// <summary>
        /// Scanned drive letter
        /// </summary>
        string DriveLetter { get; }
    }

	/// <summary>
	/// Change journal event kind
	/// </summary>
	public enum ChangeJournalEvent
	{
		/// <summary>
		/// First member, so it is the default value.
		/// </summary>
		Unknown,
		Created,
		Modified,
		Deleted,
		Renamed,
		// The names DirectoryEnumerator reads the scanner's Deleted and Renamed events under.
		Delete = Deleted,
		Rename = Renamed
	}
}
