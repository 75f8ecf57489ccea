/*
 * Report work item built from a file, a directory or an existing work item, with a deletion
 * reason; Path gives the file's full name, else the directory's, else an empty string.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.ProcessToolbox.WorkItems
{
	public class ReportFileWorkItem : FileWorkItem
	{
        public FileDeletionReason DeletionReason { get; set; }
		private readonly IDirectoryInfo _directoryInfo;

		public string Path
        {
            get { return FileInfo == null ? (_directoryInfo == null ? "" : _directoryInfo.FullName) : FileInfo.FullName; }
        }

		public ReportFileWorkItem(IDirectoryInfo di)
		{
			_directoryInfo = di;
		}

		/// <summary>
		/// ItemId and State are copied from the file info through the base copy.
		/// </summary>
		public ReportFileWorkItem(IFileInfo fi) : base(new FileWorkItem { ItemId = fi.Id, State = fi.State})
		{
			FileInfo = fi;
		}

        public ReportFileWorkItem(FileWorkItem item, FileDeletionReason deletionReason = FileDeletionReason.NotDeleted) : base(item)
        {
            DeletionReason = deletionReason;
        }
	}
}
