namespace GarraLia.ServiceCommon.Services
{
	using RemotingSharedLib.Business;
	using RemotingSharedLib.Business.SaveSetContent;
	using Reports;

	/// <summary>
	/// Counter interface
	/// </summary>
	public interface ICountingService
	{
		/// <summary>
		/// Handle file type counter
		/// </summary>
		/// <param name="fileState"></param>
		void IncrementFileCounter(FileState fileState);

		/// <summary>
		/// Increment group counter
		/// </summary>
		/// <param name="toBackup"></param>
		void IncrementGroupCounter(FileState toBackup);

		/// <summary>
		/// Increment volume counter
		/// </summary>
		/// <param name="toBackup"></param>
		void IncrementVolumeCounter(FileState toBackup);

		/// <summary>
		/// Increment folder counter
		/// </summary>
		/// <param name="itemState"></param>
		void IncrementFolderCounter(FileState itemState);

		/// <summary>
		/// Add a file to the given counter (also the internal file counter)
		/// </summary>
		/// <param name="fileState"></param>
		/// <param name="originalSize"></param>
		void AddSize(FileState fileState, long originalSize);

		/// <summary>
		/// Add file size to global counter
		/// </summary>
		/// <param name="originalSize"></param>
		/// <param name="compressedSize"></param>
		void AddTransferedSize(long originalSize, long compressedSize);

		/// <summary>
		/// Handle file type counter
		/// </summary>
		/// <param name="fileState"></param>
		long GetCounter(FileState fileState);

		/// <summary>
		/// Handle file type counter
		/// </summary>
		/// <param name="fileState"></param>
		long GetOriginalSize(FileState fileState);

		/// <summary>
		/// Fill report with file type counter
		/// </summary>
		/// <param name="reportInfo"></param>
		void FillReport(BackupsInfo reportInfo); 
		
		/// <summary>
		/// Fill report with file type counter
		/// </summary>
		/// <param name="reportInfo"></param>
		void FillReport(RestorationsInfo reportInfo);

		/// <summary>
		/// Current scanned directory
		/// </summary>
		string CurrentScannedDirectory { get; set; }

		/// <summary>
		/// Current processed file
		/// </summary>
		string CurrentProcessedFile { get; set; }

		/// <summary>
		/// Start processing a file
		/// </summary>
		/// <remarks>
		/// Reset the progress counter for the file
		/// </remarks>
		void StartProcessingFile(string file, long target, bool belongToGroup);

		/// <summary>
		/// Start processing a group
		/// </summary>
		/// <param name="name"></param>
		void StartProcessingGroup(string name);

		/// <summary>
		/// Start processing a volume
		/// </summary>
		/// <param name="name"></param>
		void StartProcessingVolume(string name);

		/// <summary>
		/// Stop processing a file
		/// </summary>
		/// <remarks>
		/// Leave current progress to 100%
		/// </remarks>
		void StopProcessingFile();
	 
		/// <summary>
		/// Stop processing a group
		/// </summary>
		void StopProcessingGroup();
	 
		/// <summary>
		/// Stop processing a volume
		/// </summary>
		void StopProcessingVolume();

		/// <summary>
		/// Current file index
		/// </summary>
		int CurrentIndex { get; }

		/// <summary>
		/// Current progress on an item
		/// </summary>
		/// <remarks>
		/// Blocks manager *will* update that
		/// </remarks>
		void BeginTransferTarget(long target);

		/// <summary>
		/// End item transfer
		/// </summary>
		void EndTransfer(bool isBackup);

		/// <summary>
		/// Global transfer info
		/// </summary>
		/// <remarks>
		/// Blocks manager *will* update that
		/// </remarks>
		void UpdateGlobalTransfer(int fileCount, long transferSize);

		/// <summary>
		/// Current file size
		/// </summary>
		/// <remarks>
		/// Blocks manager *will* update that
		/// </remarks>
		void SetTransferProgress(long processed, long target);

		/// <summary>
		/// Current processed file part size
		/// </summary>
		long TransferCurrentSize { get; }

		/// <summary>
		/// Current target file part size
		/// </summary>
		long TransferTargetSize { get; }

		/// <summary>
		/// Total  processed file part size
		/// </summary>
		long TotalProcessed { get; }

		/// <summary>
		/// Transferred files size
		/// </summary>
		long GlobalTransferredSize { get; }

		/// <summary>
		/// Count total progression across all groups/volumes
		/// </summary>
		/// <param name="processed">Files count</param>
		void AddGlobalProcessed(long processed);

		/// <summary>
		/// Indicate if a block has been processed
		/// </summary>
		/// <remarks>
		/// Used for stream speed throttling
		/// </remarks>
		int BlockIndex { get; }

		/// <summary>
		/// Increment volume used space
		/// </summary>
		/// <param name="size"></param>
		void AddVolumeUsedSpace(ulong size);
	}
}
