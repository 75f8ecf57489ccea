/*
 * Batches hashed data items into one frame held by a header and content writer backed by temp
 * files, then sends the frame and records its hashes. AddItem skips hashes already in the frame,
 * opens the writer on first use and keeps running totals of original and stored sizes.
 * SendDataFrame hands both streams to a caller-supplied sender and reports progress to the
 * counting service. Afterwards it always closes the writer and resets the batch, so the next
 * AddItem starts a fresh frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ProcessToolbox.Modules
{
    public class DataFrameStore
    {
        #region private properties
        private readonly IProcessControl _processControl;
        private readonly ICountingService _countingService;

        private readonly ILogger _log;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Hashes in the current frame, compared with ByteArrayComparer rather than by array
        /// reference; cleared after each send attempt.
        /// </summary>
        private readonly HashSet<byte[]> _hashSet;
        /// <summary>
        /// Original and stored byte totals of the current frame, reset together with it.
        /// </summary>
        private long _realSize;
        private long _compressedSize;

        private readonly HeaderContentWriter _writer;
        #endregion

        #region setter and getter
        public long ContentSize
        {
            get
            {
                // Zero when no writer exists.
                return _writer?.Length ?? 0;
            }
        }
        #endregion

        #region ctor
        public DataFrameStore(IProcessControl processControl, ILogger log, IFileSystem fileSystem, byte frameFormatVersion, ICountingService countingService)
        {
            _processControl = processControl;
            _countingService = countingService;
            _log = log;
            _fileSystem = fileSystem;
            _hashSet = new HashSet<byte[]>(new ByteArrayComparer());
            _writer = new HeaderContentWriter(frameFormatVersion, _fileSystem);
        }
        #endregion ctor

        #region functions
        public void SendDataFrame(IHashRepository hashDatabase, Action<IProcessControl, Stream, Stream, ProgressHandler> dataSenderFunction, bool bcountTranfereSize = false)
        {
            // Nothing is sent while the writer is closed, that is before the first AddItem of a
            // frame.
            if (_writer.IsOpen)
            {
                try
                {
                    _processControl.CheckStopEvents(0);
                    // Get streams from blockStoreStream
                    _writer.GetStreams(out var headerStream, out var contentStream);

                    // Update countracker
                    _countingService?.BeginTransferTarget(contentStream.Length);

                    // OnSendData is the progress callback handed to the sender; it forwards each
                    // update to SetTransferProgress.
                    dataSenderFunction.Invoke(_processControl, headerStream, contentStream, OnSendData);
                    // Hashes reach the repository only when the sender returns without throwing.
                    hashDatabase.AddRange(_hashSet);
                    if (bcountTranfereSize)
                    {
                        _countingService?.AddTransferedSize(_realSize, _compressedSize);
                    }

                    _log.Info("header contents packets sent (size {0})", _compressedSize);
                }
                catch (Exception ex)
                {
                    var e = ExceptionDefinition.Create(ex, true);

                    _log.Error(ex, "Cannot send header contents packets ({0})", ex.Message);
                    // Other errors are logged and swallowed, so the frame's items are dropped and
                    // their hashes are not recorded; fatal errors and a disappeared item are
                    // rethrown.
                    if (e.Fatal || e.FileState == FileState.ItemDisappeared)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on success and failure alike, resetting the writer, hash set, transfer
                    // state and sizes for the next frame.
                    _writer.Close(true);
                    _hashSet.Clear();

                    _countingService?.EndTransfer(true);
                    _realSize = 0;
                    _compressedSize = 0;
                }
            }
        }

        /// <summary>
        /// Add item if not yet exists
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="data"></param>
        /// <param name="originalSize"></param>
        /// <returns>True if item has been added</returns>
        public bool AddItem(byte[] hash, byte[] data, int originalSize)
        {
            // Duplicates within the frame are neither written nor counted.
            if (_hashSet.Contains(hash)) return false;

            if (!_writer.IsOpen)
            {
                _writer.Open(_fileSystem.Path.GetTempFilename(), _fileSystem.Path.GetTempFilename());
            }

            _writer.Write(hash, data);
            _hashSet.Add(hash);

            // originalSize is the caller's figure for the raw data, while data.Length is what is
            // actually written.
            _realSize += originalSize;
            _compressedSize += data.Length;

            return true;
        }

        private void OnSendData(ProgressEventArgs e)
        {
            _countingService?.SetTransferProgress(e.Processed, e.Target);
        }

        public bool ContainsHash(byte[] hash)
        {
            return _hashSet.Contains(hash);
        }
        #endregion
    }
}
