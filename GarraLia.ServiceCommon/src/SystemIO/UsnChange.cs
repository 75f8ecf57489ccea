namespace GarraLia.ServiceCommon.SystemIO
{
	/// <summary>
	/// One change read from the change journal: the item's path and, for a rename, its former
	/// path in OldName.
	/// </summary>
	public class UsnChange
	{
		public string Path { get; set; }
		public string OldName { get; set; }
		public bool IsDirectory { get; set; }
		public ChangeJournalEvent ChangeType { get; set; }
	}
}
