/*
 * Collects counts and byte sizes for each named action during a backup or restore run, then
 * produces two data-contract payloads for it. A Reporting instance holds one mutable dictionary of
 * ActionDetail entries keyed by action name. IncrementAction adds to an entry, and SetAction
 * overwrites it. The BeginReport and EndReport properties build new objects each time they are
 * read, so EndReport reflects the counters at the moment of reading. ReportActions supplies the
 * action-name keys and the string values used for the report type, the result and the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GarraLia.ServiceCommon.Protocols.Data
{
	public class Reporting
	{
		public String ReportId { get; set; }
		public String Method { get; set; }
		public String ReportType { get; set; }
		public String ResultType { get; set; }
		public DateTime StartDateUtc { get; set; }
		public DateTime EndDateUtc { get; set; }

		/// <summary>
		/// Built anew on every read. SoftwareCode and Version are fixed literals, and StartDateUtc
		/// is the construction time unless a caller has set it since.
		/// </summary>
		public BeginReport BeginReport
		{
			get
			{
				return new BeginReport
				{
					Method = Method,
					ReportId = ReportId,
					SoftwareCode = "pro",
					StartDateUtc = StartDateUtc,
					Type = ReportType,
					Version = "6.0.0",
				};
			}
		}

		/// <summary>
		/// ToList copies the current entries into a new list, but the ActionDetail objects are
		/// shared. Later calls that change an existing action therefore also change a report
		/// already returned. EndDateUtc stays default(DateTime) unless it was set before this is
		/// read.
		/// </summary>
		public EndReport EndReport
		{
			get
			{
				return new EndReport
				{
					FinishDateUtc = EndDateUtc,
					ReportId = ReportId,
					ReportActions = _actions.Values.ToList(),
					ReportResult = ResultType
				};
			}
		}

		/// <summary>
		/// Holds one ActionDetail per distinct action name, compared with the default
		/// case-sensitive string comparer. A null name throws ArgumentNullException on lookup.
		/// </summary>
		private readonly Dictionary<string, ActionDetail> _actions = new Dictionary<string, ActionDetail>();

		public Reporting()
		{
			StartDateUtc = DateTime.UtcNow;
		}

		/// <summary>
		/// The first call for a name creates an entry with Count 1 and sizes 0, and each later call
		/// adds 1. For example, three calls with FilesScanned leave Count 3.
		/// </summary>
		public void IncrementAction(string action)
		{
			if (!_actions.ContainsKey(action))
			{
				_actions.Add(action, new ActionDetail
				{
					ActionType = action,
					Count = 1
				});
			}
			else
			{
				_actions[action].Count += 1;
			}
		}

		/// <summary>
		/// Sizes accumulate across calls. Calls with (10, 40) and then (5, 20) leave Count 2,
		/// Compressed 15 and Uncompressed 60. Mixing in the one-argument overload raises Count
		/// without touching the sizes.
		/// </summary>
		public void IncrementAction(string action, long compressedSize, long uncompressedSize)
		{
			if (!_actions.ContainsKey(action))
			{
				_actions.Add(action, new ActionDetail
				{
					ActionType = action,
					Count = 1,
					Compressed = compressedSize,
					Uncompressed = uncompressedSize
				});
			}
			else
			{
				_actions[action].Count += 1;
				_actions[action].Compressed += compressedSize;
				_actions[action].Uncompressed += uncompressedSize;
			}
		}

		/// <summary>
		/// Replaces instead of adding. After SetAction(name, 7, 100, 300) the entry holds exactly
		/// those values, whatever was counted for that name before.
		/// </summary>
		public void SetAction(string action, long count, long compressedSize, long uncompressedSize)
		{
			if (!_actions.ContainsKey(action))
			{
				_actions.Add(action, new ActionDetail
				{
					ActionType = action,
					Count = count,
					Compressed = compressedSize,
					Uncompressed = uncompressedSize
				});
			}
			else
			{
				_actions[action].Count = count;
				_actions[action].Compressed = compressedSize;
				_actions[action].Uncompressed = uncompressedSize;
			}
		}
	}

	/// <summary>
	/// Only members marked DataMember are serialized, and each goes under the wire name given in
	/// its attribute.
	/// </summary>
	[DataContract]
	public class BeginReport
	{
		[DataMember(Name = "reportClientStartDate")]
		public DateTime StartDateUtc { get; set; }
		[DataMember(Name = "reportUid")]
		public string ReportId { get; set; }
		[DataMember(Name = "method")]
		public string Method { get; set; }
		[DataMember(Name = "type")]
		public string Type { get; set; }
		[DataMember(Name = "version")]
		public string Version { get; set; }
		[DataMember(Name = "softwareCode")]
		public string SoftwareCode { get; set; }
	}

	[DataContract]
	public class EndReport
	{
		[DataMember(Name = "clientFinishDate")]
		public DateTime FinishDateUtc { get; set; }
		[DataMember(Name = "reportUid")]
		public string ReportId { get; set; }
		[DataMember(Name = "reportActions")]
		public List<ActionDetail> ReportActions { get; set; }
		[DataMember(Name = "reportResult")]
		public string ReportResult { get; set; }
	}

	/// <summary>
	/// One element of the reportActions list: the action name, and its count and sizes under the
	/// short wire names.
	/// </summary>
	[DataContract]
	public class ActionDetail
	{
		[DataMember(Name = "type")]
		public string ActionType { get; set; }
		[DataMember(Name = "number")]
		public long Count { get; set; }
		[DataMember(Name = "sizeC")]
		public long Compressed { get; set; }
		[DataMember(Name = "sizeU")]
		public long Uncompressed { get; set; }
	}

	/// <summary>
	/// Action names used as dictionary keys in Reporting, along with the values assigned to
	/// ReportType, ResultType and Method.
	/// </summary>
	public static class ReportActions
	{
		public static string FilesScanned = "FilesScanned";
		public static string FilesNew = "FilesNew";
		public static string FilesModified = "FilesModified";
		public static string FilesToSave = "FilesToSave";
		public static string FilesSaved = "FilesSaved";
		public static string FilesFailed = "FilesFailed";
		public static string FilesDeleted = "FilesDeleted";
		public static string FilesTotal = "FilesTotal";
		public static string FilesInUse = "FilesInUse";
		public static string FilesTorestore = "FilesToRestore";
		public static string FilesRestored = "FilesRestored";
		public static string FilesNotFound = "FilesNotfound";
		public static string FilesBackupUnknownError = "FilesBackupUnknownError";
		public static string FilesRestoreUnknownError = "FilesRestoreUnknownError";
		public static string FilesStockSizeTooSmall = "FilesStockSizeTooSmall";
		public static string FilesPathTooLong = "FilesPathTooLong";
		public static string FilesAvailableFreeSpace = "FilesAvailableFreeSpace";
		public static string FilesInvalidUploadedFileSize = "FilesInvalidUploadedFileSize";
		public static string FilesAccessDenied = "FilesAccessDenied";
		public static string FilesServerError = "FilesServerError";
		public static string FilesBadCheckSum = "FilesBadCheckSum";
		public static string FilesCommunicationLost = "FilesCommunicationLost";
		public static string FilesManualStop = "FilesManualStop";
		public static string FilesTooManyOpenConnections = "FilesTooManyOpenConnections";
		public static string FilesNetworkShareUnavailable = "FilesNetworkShareUnavailable";
		public static string FilesDirectoryNotFound = "FilesDirectoryNotFound";
		public static string FilesInvalidFile = "FilesInvalidFile";

		// Backup result types.
		public static string ResultTypeComplete = "COMPLETE_BACKUP";
		public static string ResultTypeUncomplete = "UNCOMPLETE_BACKUP";

		// Report types.
		public static string ReportTypeBackup = "backup";
		public static string ReportTypeRestore = "restauration";

		// Report methods.
		public static string ReportMethodAuto = "auto";
		public static string ReportMethodManual = "manuel";
	}
}
