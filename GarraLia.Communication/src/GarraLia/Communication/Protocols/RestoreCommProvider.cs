/*
 * Restores over the HTTP protocol provider: it fetches a saveset's data blocks, decrypts them, and
 * posts begin, end and error reports as JSON. GetBlocksByHash downloads the whole reply into a
 * temp file, then yields blocks lazily in request order, one per length-prefixed entry. The temp
 * file is deleted in a finally block, which runs when enumeration ends or the enumerator is
 * disposed. Reports use the UUID, SavesetId and JobId held by the base class.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.RemotingSharedLib;
using Newtonsoft.Json;
using System.Linq;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using NLog;
using Unity;
using GarraLia.ServiceCommon.Reports;

namespace GarraLia.Communication.Protocols
{
	public class RestoreCommProvider : CommProviderBase, IRestoreCommProvider
	{
		public RestoreCommProvider(string restoreName, IHttpProtocolProvider protocolProvider, long savesetId, IUnityContainer container)
            : base(restoreName, savesetId, protocolProvider, container, false) {
				_logger = LogManager.GetCurrentClassLogger();
		}

		/*
		 * Return data block :
		 * 4 bytes (Int) : size of data block
		 * size of data block : data block
		 * 
		 * Return data :
		 * For each hash:
		 * 	4 bytes (Int) : size of data block
		 * 	size of data block : data block
		*/
		public virtual IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler)
		{
			// The method is an iterator, so nothing, not even the download, runs until the first
			// MoveNext.
			string tempfile = Filesystem.Path.GetTempFilename();
		    try {
		        using ( Stream tempStream = Filesystem.File.Create(tempfile) ) {
		            ProtocolProvider.GetBlocksByHash(processControl, target, blocks, SavesetId, JobId, tempStream, progressHandler);

		            var eventArgs = new ProgressEventArgs(
		                "OnWriteProgress", 
		                Math.Min(tempStream.Length, target), 
		                target);
		            // The byte count of the reply, capped at target, is used as the scale for
		            // progress.
		            long remaining = Math.Min(tempStream.Length, target);

		            tempStream.Position = 0;
		            using ( BinaryReader reader = new BinaryReader(tempStream) ) {
		                int blocCount = 0;
		                while ( tempStream.Position < tempStream.Length ) {
		                    byte[] block = null;

		                    // May throw exception if cancel requested => do this before receiving the data
		                    if ( progressHandler != null && tempStream.Length > 0 ) {
		                        // Processed runs from remaining up to twice remaining: with a
		                        // 1000-byte reply and target 2000, remaining is 1000, and at
		                        // position 500 Processed is 1000 + 500*1000/1000 = 1500.
		                        eventArgs.Processed = remaining + (tempStream.Position*remaining)/tempStream.Length;
		                        progressHandler(eventArgs);
		                    }

		                    // Each entry starts with a 4-byte little-endian length; a size of zero
		                    // or less consumes only that length and yields null for the entry.
		                    int size = reader.ReadInt32();
		                    if ( size > 0 ) {
		                        try {
		                            // The i-th requested hash is the key for the i-th entry, so
		                            // the reply must list blocks in the order of the blocks
		                            // argument. A cryptographic failure is logged and yields null.
		                            block = CryptoService.DecryptAndDecompress(reader.ReadBytes(size), blocks[blocCount]);
		                        } catch ( System.Security.Cryptography.CryptographicException ce ) {
		                            _logger.Error(ce, "Error Cryptographic on Block " + blocks[blocCount].ToHexString());
		                        }
		                    }

		                    // The index advances for every entry, empty or failed, to keep replies
		                    // aligned with requested hashes.
		                    blocCount++;

		                    yield return block;
		                }
		            }
		        }
		    } finally {
		        Filesystem.File.Delete(tempfile);
		    }
		}

		/// <summary>
		/// EndTime is used as ticks for ClientDate; the JSON end report and the report stream are
		/// sent together to the protocol provider.
		/// </summary>
		public virtual void SendRestorationReport(RestorationsInfo reportsInfo, Stream reportStream, ProgressHandler onSendFile)
		{
			var endData = new EndReport
			{
				UID = UUID,
				Actions = reportsInfo.GetEndReportActions().ToArray(),
				ClientDate = new DateTime(reportsInfo.EndTime),
				Result = (int)reportsInfo.Result
			};

			LogReportAction("Restore report action", endData.Actions);
			using ( StreamReader jsonOutputStream = GetStreamReaderFromJson(endData) )
				ProtocolProvider.SendRestorationReport(SavesetId, JobId, jsonOutputStream, reportStream, onSendFile);
		}

		public virtual void EndOfflineRestore(long demandId)
		{
			ProtocolProvider.EndOfflineRestore(demandId);
		}

		/// <summary>
		/// The begin report's ClientDate is built from begintime as ticks.
		/// </summary>
		public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime) {
			var beginData = new BeginReport();
			beginData.UID = UUID;
			beginData.Method = reportMethod;
			beginData.Type = reportType;
			beginData.ClientDate = new DateTime(begintime);

		    using ( var jsonOutputStream = GetStreamReaderFromJson(beginData) )
		        ProtocolProvider.SendBeginRestoreReport(SavesetId, JobId, jsonOutputStream);
		}

	    /// <summary>
	    /// Unlike the other reports, this one is sent with the report's Type and without a JobId.
	    /// </summary>
	    public override void SendErrorReport(ReportInfo reportInfo, Stream reportStream) {
	        var errorData = new EndReport();
	        errorData.UID = UUID;
	        errorData.Actions = reportInfo.GetEndReportActions().ToArray();
            errorData.ClientDate = new DateTime( reportInfo.EndTime );
            errorData.Result = (int) reportInfo.Result;
 
            using (var jsonOutputStream = GetStreamReaderFromJson(errorData))
                ProtocolProvider.SendErrorReport(SavesetId, reportInfo.Type, jsonOutputStream);
        }

		/// <summary>
		/// Nothing is held here; RestoreOfflineCommProvider overrides this to release its
		/// repositories.
		/// </summary>
		public override void FinalizeOperation(IProcessControl processControl = null) {
		}
	}
}
