/*
 * Restores with blocks and sequences read from files under a given path, while reports still go
 * through the HTTP provider inherited from RestoreCommProvider. Blocks and sequences each keep
 * their content files under that path and a hash index under the temp folder. Each index is
 * created on first use, after any leftover directory is deleted, and removed again in
 * FinalizeOperation. Dispose runs FinalizeOperation, then releases both content finders.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.RemotingSharedLib;
using Newtonsoft.Json;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.RemotingSharedLib.Business;
using NLog;
using GarraLia.Communication.BackupLocal;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using Unity;
using GarraLia.ServiceCommon.Services;
using System.Security.Cryptography;
using System.Linq;
using GarraLia.ServiceCommon;

namespace GarraLia.Communication.Protocols {
	public class RestoreOfflineCommProvider : RestoreCommProvider {
		#region Constructors

		public RestoreOfflineCommProvider(string restoreName, IHttpProtocolProvider protocolProvider, long savesetId,
			IUnityContainer container, string path, byte cipherVersion)
			: base(restoreName, protocolProvider, savesetId, container) {
			_logger = LogManager.GetCurrentClassLogger();
			_cipherVersion = cipherVersion;
			// Content files live under the given path, while their hash indexes are rebuilt under
			// the temp folder.
			_blockPath = Filesystem.Path.Combine(path, "content");
			_sequencePath = Filesystem.Path.Combine(path, "sequence");
			_blockRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "content");
			_sequenceRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "sequence");

			_blocContentFinder = new ContentFinder(Filesystem, _blockPath, _cipherVersion);
			_sequenceContentFinder = new ContentFinder(Filesystem, _sequencePath, _cipherVersion);
		}

		/// <summary>
		/// Replaces the download of the base class: each hash is looked up in the local index.
		/// Progress counts blocks against blocks.Count, and a missing or failing block yields null.
		/// </summary>
		public override IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler) {
			long count = 0, bTarget = blocks.Count;
			if ( _blockRepo == null ) {
				if ( Filesystem.Directory.Exists(false, _blockRepoPath) ) {
					Filesystem.Directory.Delete(_blockRepoPath, true, true);
				}
				Filesystem.Directory.CreateDirectory(_blockRepoPath);
				_blockRepo = MainContainer.Resolve<BackupLocalHelper>().OpenHashRepository(_blockRepoPath, CryptoService);
				_blocContentFinder.InitialiseHashRepository(_blockRepo, CryptoService.HashLength);
			}

			var eventArgs = new ProgressEventArgs(
				"OnWriteProgress",
				Math.Min(count, bTarget),
				bTarget);

			foreach ( byte[] hash in blocks ) {
				byte[] decrypt = null;
				// Reference comparison: only the same array instance repeated back to back reuses
				// the cached block.
				if ( _lastBlocHash != hash ) {
					if ( _blockRepo.Exists(hash) ) {
						try {
							IHeaderIndexData data = _blockRepo.GetDataValue(hash);
							HeaderContentReader contentReader = _blocContentFinder.GetContentReader(data);
							decrypt = CryptoService.DecryptAndDecompress(contentReader.ReadContent(data), hash);
						} catch ( Exception ex ) {
							_logger.Error(ex, "Error in Block " + hash.ToHexString());
						}
					} else {
						_logger.Error("Error Block " + hash.ToHexString() + " not found!");
					}
					_lastBlocHash = hash;
					_lastBlock = decrypt;
				} else {
					decrypt = _lastBlock;
				}

				// Since && short-circuits, count only grows when a handler is given.
				if ( progressHandler != null && ++count != 0 ) {
					eventArgs.Processed = Math.Min(count, bTarget);
					progressHandler(eventArgs);
				}

				yield return decrypt;
			}
		}

		/// <summary>
		/// Yields one list of block hashes per requested sequence, in input order, cut out of the
		/// sequence content with the hash length.
		/// </summary>
		public override IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences) {
			// Resolved from the container here, while block reads use the CryptoService property.
			ICryptoService crypto = MainContainer.Resolve<ICryptoService>();
			if ( _sequenceRepo == null ) {
				if ( Filesystem.Directory.Exists(false, _sequenceRepoPath) ) {
					Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
				}
				Filesystem.Directory.CreateDirectory(_sequenceRepoPath);
				_sequenceRepo = MainContainer.Resolve<BackupLocalHelper>().OpenHashRepository(_sequenceRepoPath, crypto);
				_sequenceContentFinder.InitialiseHashRepository(_sequenceRepo, crypto.HashLength);
			}

			foreach ( byte[] hash in sequences ) {
				IHeaderIndexData data = _sequenceRepo.GetDataValue(hash);
				// A missing sequence yields an empty list rather than stopping, which keeps the
				// output aligned with the input order.
				if ( data == null ) {
					_logger.Error("Sequence with hash " + hash.ToHex() + " not found");
					yield return new List<byte[]>();
					continue;
				}

				HeaderContentReader contentReader = _sequenceContentFinder.GetContentReader(data);
				List<byte[]> blocks = new List<byte[]>(contentReader.ReadContent(data).Slice(crypto.HashLength));

				yield return blocks;
			}
		}

		/// <summary>
		/// Each index directory is deleted only if its repository was opened. The content finders
		/// stay alive, so a later read can reopen the indexes.
		/// </summary>
		public override void FinalizeOperation(IProcessControl processControl = null) {
			if ( _blockRepo != null ) {
				_blockRepo.Dispose();
				_blockRepo = null;
				if ( Filesystem.Directory.Exists(false, _blockRepoPath) ) {
					Filesystem.Directory.Delete(_blockRepoPath, true, true);
				}
			}

			if ( _sequenceRepo != null ) {
				_sequenceRepo.Dispose();
				_sequenceRepo = null;
				if ( Filesystem.Directory.Exists(false, _sequenceRepoPath) ) {
					Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
				}
			}

			base.FinalizeOperation(processControl);
		}

		/// <summary>
		/// Finalizing first closes the indexes before the content finders they were handed to are
		/// disposed.
		/// </summary>
		public override void Dispose() {
			FinalizeOperation();

			_blocContentFinder?.Dispose();
			_sequenceContentFinder?.Dispose();

			base.Dispose();
		}

		#endregion

		#region Private

		private readonly string _blockPath;
		private readonly string _sequencePath;
		private readonly string _blockRepoPath;
		private readonly string _sequenceRepoPath;
		private readonly byte _cipherVersion;
		private IHashDataRepository<IHeaderIndexData> _blockRepo;
		private IHashDataRepository<IHeaderIndexData> _sequenceRepo;
		private ContentFinder _blocContentFinder;
		private ContentFinder _sequenceContentFinder;
		/// <summary>
		/// Hash and result of the last decoded block, used to skip decoding when the same array
		/// repeats.
		/// </summary>
		private byte[] _lastBlocHash;
		private byte[] _lastBlock;

		#endregion
	}
}
