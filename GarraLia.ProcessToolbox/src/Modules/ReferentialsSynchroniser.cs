/*
 * Verifies the local block and sequence hash referentials against checksums supplied by the
 * server, and rebuilds any copy that does not match. For each referential the local repository is
 * opened and its stored checksum compared with the expected hash; on a match the open repository
 * is returned as is. Otherwise it is closed, its directory deleted, or moved aside to a temp path
 * when deletion fails, then reopened and refilled from batches of hashes fetched through a
 * delegate.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using ResolveInfo = Unity.DependencyAttribute;

#endregion

namespace GarraLia.ProcessToolbox.Modules
{
    public partial class ReferentialsSynchroniser
    {
        #region Service Injection

        [ResolveInfo]
        public ILogger Log { get; set; }

        [ResolveInfo]
        public IFileSystem FileSystem { get; set; }

        [ResolveInfo]
        public ICryptoService CryptoService { get; set; }

        [ResolveInfo]
        public ICommProvider CommunicationTransport { get; set; }

        [ResolveInfo]
        public IProcessControl ProcessControl { get; set; }

        [ResolveInfo]
        public ISaveSetRepository SaveSetRepository { get; set; }

        #endregion Service Injection

        /// <summary>
        /// Fetches the expected checksums once and uses them for both referentials; both
        /// repositories come back open for the caller.
        /// </summary>
        public void SynchroniseReferentials(out IHashRepository blockRepository, out IHashRepository sequenceRepository)
        {
            ProcessControl.CheckStopEvents(0);
            var checksums = CommunicationTransport.GetReferentialHashes();
            blockRepository = CheckBlockReferential(checksums);
            sequenceRepository = CheckSequenceReferential(checksums);
        }

        /// <summary>
        /// getReferential receives the hash length and yields batches of hashes; referentialName is
        /// used only in log messages.
        /// </summary>
        private IHashRepository CheckReferential(ICryptoService cryptoService, byte[] expectedHash,
            Func<int, IEnumerable<IEnumerable<byte[]>>> getReferential, string repositoryPath, string referentialName)
        {
            IHashRepository database = null;
            try
            {
                database = SaveSetRepository.OpenHashRepository(repositoryPath, cryptoService);
                var hash = database.Checksum;
                // A null or empty expected hash never accepts the local copy, forcing a rebuild. A
                // null local Checksum makes SequenceEqual throw, which the catch treats as
                // corruption.
                if (!expectedHash.IsNullOrEmpty() && hash.SequenceEqual(expectedHash))
                {
                    Log.Info("Local {0} checked successfully", referentialName);
                    return database;
                }
                // Closed before its directory is removed below.
                database?.CloseConnection();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Local " + referentialName + " is corrupted");
                database?.CloseConnection();
            }
            // The server's cleaned marker only adds a warning; the rebuild runs the same way.
            if (expectedHash != null && expectedHash.SequenceEqual(OoConstants.HashRefCleaned))
            {
                Log.Warn("{0} was cleaned", referentialName.Capitalize());
            }
            try
            {
                if (FileSystem.Directory.Exists(false, repositoryPath))
                {
                    FileSystem.Directory.Delete(repositoryPath, true, true);
                }
            }
            catch (Exception ex)
            {
                // Any earlier temp copy is removed first so the move has a free target; an
                // exception in this fallback propagates to the caller.
                Log.Error(ex, "Cannot remove directory " + repositoryPath);
                var tempPath = repositoryPath + "temp";
                if (FileSystem.Directory.Exists(false, tempPath))
                {
                    FileSystem.Directory.Delete(tempPath, true, true);
                }
                if (FileSystem.Directory.Exists(false, repositoryPath))
                {
                    FileSystem.Directory.Move(repositoryPath, tempPath);
                }
            }

            // Reopened on the now-cleared path, then filled from the server.
            database = SaveSetRepository.OpenHashRepository(repositoryPath, cryptoService);
            RebuildReferential(database, cryptoService, getReferential, referentialName);
            return database;
        }

        /// <summary>
        /// Adds each batch as it is enumerated; on failure it logs and rethrows, leaving the
        /// database open with whatever batches were already added.
        /// </summary>
        private void RebuildReferential(IHashRepository database, ICryptoService cryptoService,
            Func<int, IEnumerable<IEnumerable<byte[]>>> getReferential, string referentialName)
        {
            try
            {
                var dbCount = getReferential(cryptoService.HashLength);
                foreach (var data in dbCount)
                {
                    database.AddRange(data);
                }
                Log.Info("Referential {0} rebuild from server", referentialName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error downloading " + referentialName);
                throw;
            }
            Log.Info("{0} is downloaded from server", referentialName.Capitalize());
        }
    }
}
