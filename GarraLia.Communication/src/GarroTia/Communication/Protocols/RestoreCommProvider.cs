/*
 * Talks to the server for a restore of one saveset, passing SavesetId and the provider's UUID to
 * ProtocolProvider. Begin, end and error reports are built as objects and turned into JSON readers
 * by GetStreamReaderFromJson. Each reader goes to the matching ProtocolProvider call and is
 * disposed only after that call returns. GetBlocksByHash downloads the requested blocks to a
 * temporary file, then yields them one at a time and deletes the file when enumeration ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using log4net;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;

namespace GarroTia.Communication.Protocols
{
    public class RestoreCommProvider : CommProviderBase, IRestoreCommProvider
    {
        public RestoreCommProvider(string restoreName, IHttpProtocolProvider protocolProvider, long savesetId, IUnityContainer container)
            : base(restoreName, savesetId, protocolProvider, container, false)
        {
            Logger = LogManager.GetLogger("RestoreCommProvider");
        }

        /// <summary>
        /// This is a lazy iterator: nothing is downloaded until the first MoveNext. The finally
        /// block runs when enumeration completes, throws, or the enumerator is disposed early, and
        /// foreach does that disposal. A caller that stops enumerating by hand must dispose the
        /// enumerator, or the temp file stays on disk.
        /// </summary>
        public virtual IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler)
        {
            var tempfile = Filesystem.Path.GetTempFilename();
            try
            {
                using (Stream tempStream = Filesystem.File.Create(tempfile))
                {
                    // The whole response is written to the temp file before the first block is
                    // yielded. Memory then holds one block at a time instead of the full download.
                    ProtocolProvider.GetBlocksByHash(processControl, target, blocks, SavesetId, tempStream, progressHandler);
                    var eventArgs = new ProgressEventArgs("OnWriteProgress", Math.Min(tempStream.Length, target), target);

                    var remaining = Math.Min(tempStream.Length, target);
                    // Writing leaves the position past the written data, so the stream is rewound
                    // before the records are read back.
                    tempStream.Position = 0;
                    using (var reader = new BinaryReader(tempStream))
                    {
                        while (tempStream.Position < tempStream.Length)
                        {
                            if (progressHandler != null && tempStream.Length != 0)
                            {
                                eventArgs.Processed = remaining + tempStream.Position*(remaining)/tempStream.Length;
                                progressHandler(this, eventArgs);
                            }
                            // Each record is a 32-bit length followed by that many bytes; for
                            // example, a prefix of 16 is followed by a 16-byte block. A cut-off
                            // length makes ReadInt32 throw EndOfStreamException, while cut-off
                            // data makes ReadBytes return a shorter array.
                            var count = reader.ReadInt32();
                            yield return reader.ReadBytes(count);
                        }
                    }
                }
            }
            finally
            {
                Filesystem.File.Delete(tempfile);
            }
        }

        public virtual void SendRestorationReport(RestorationsInfo reportsInfo, Stream reportStream, ProgressHandler onSendFile)
        {
            // EndTime is passed to new DateTime(long), which reads it as 100-nanosecond ticks, not
            // as seconds or milliseconds.
            var report = new EndReport
            {
                UID = UUID,
                Actions = reportsInfo.GetEndReportActions().ToArray(),
                ClientDate = new DateTime(reportsInfo.EndTime),
                Result = (int)reportsInfo.Result
            };
            LogReportAction("Restore report action", report.Actions);

            using (var reader = GetStreamReaderFromJson(report))
            {
                ProtocolProvider.SendRestorationReport(SavesetId, reader, reportStream, onSendFile);
            }
        }

        public virtual void EndOfflineRestore(long demandId)
        {
            ProtocolProvider.EndOfflineRestore(demandId);
        }

        #region OverridenMethods

        /// <summary>
        /// The begin report carries the report method and type instead of actions and a result. Its
        /// client date is also built from ticks.
        /// </summary>
        public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            var report = new BeginReport
            {
                UID = UUID,
                Method = reportMethod,
                Type = reportType,
                ClientDate = new DateTime(begintime)
            };

            using (var reader = GetStreamReaderFromJson(report))
            {
                ProtocolProvider.SendBeginRestoreReport(SavesetId, reader);
            }
        }

        /// <summary>
        /// Builds the same end report as SendRestorationReport, but sends it under reportInfo.Type
        /// and with no report body stream.
        /// </summary>
        public override void SendErrorReport(ReportInfo reportInfo, Stream reportStream)
        {
            var report = new EndReport
            {
                UID = UUID,
                Actions = reportInfo.GetEndReportActions().ToArray(),
                ClientDate = new DateTime(reportInfo.EndTime),
                Result = (int)reportInfo.Result
            };

            using (var reader = GetStreamReaderFromJson(report))
            {
                ProtocolProvider.SendErrorReport(SavesetId, reportInfo.Type, reader);
            }
        }

        #endregion
    }
}
