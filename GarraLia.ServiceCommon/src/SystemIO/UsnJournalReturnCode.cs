namespace GarraLia.ServiceCommon.SystemIO
{
	/// <summary>
	/// Outcome of reading the NTFS change journal. Success and "not active" carry the Win32 codes
	/// (ERROR_SUCCESS, ERROR_JOURNAL_NOT_ACTIVE); the others are the journal reader's own codes.
	/// </summary>
	public enum UsnJournalReturnCode
	{
		USN_JOURNAL_SUCCESS = 0,
		USN_JOURNAL_NOT_ACTIVE = 1179,
		USN_JOURNAL_INVALID = 17001,
		USN_JOURNAL_NO_CHANGE = 17002,
		USN_JOURNAL_UNAVAILABLE = 17003
	}
}
