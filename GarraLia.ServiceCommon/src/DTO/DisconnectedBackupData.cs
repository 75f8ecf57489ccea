using Newtonsoft.Json;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.SystemIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GarraLia.ServiceCommon.DTO
{
    /// <summary>
    /// Pair of hashes kept for one block or one sequence: one over its header and one over its
    /// content.
    /// </summary>
    [Serializable]
    public class FrameHashes
    {
        [JsonProperty("Header")]
        public byte[] Header { get; set; }

        [JsonProperty("Content")]
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// Données de sauvegarde hors ligne.
    /// </summary>
    [Serializable]
    public class DisconnectedBackupData
    {
        /// <summary>
        /// Index du prochain bloc à partir de la liste des hash de blocs déjà présents.
        /// </summary>
        [JsonIgnore]
        public int BlockIndex => BlocksHashes.Count + 1;

        /// <summary>
        /// Index de la prochaine rame à partir de la liste des hash de rames déjà présentes.
        /// </summary>
        [JsonIgnore]
        public int SequenceIndex => SequencesHashes.Count + 1;

        /// <summary>
        /// Liste des hash des blocs déjà créés.
        /// </summary>
        [JsonProperty("BlockReferentialHash")]
        public byte[] BlockReferentialHash { get; set; }

        /// <summary>
        /// Liste des hash des blocs déjà créés.
        /// </summary>
        [JsonProperty("SequenceReferentialHash")]
        public byte[] SequenceReferentialHash { get; set; }

        /// <summary>
        /// Liste des snapshots déjà présents.
        /// </summary>
        [JsonProperty("SnapShots")]
        public List<SnapshotElement> SnapShots { get; set; }

        /// <summary>
        /// Liste des identifiants uniques de sauvegarde.
        /// </summary>
        [JsonProperty("UUIDs")]
        public Dictionary<string, UuidData> UUIDs { get; set; }

        /// <summary>
        /// Liste des snapshots de base.
        /// </summary>
        [JsonProperty("BaseSnapshots")]
        public Dictionary<Guid, string> BaseSnapshots { get; set; }

        /// <summary>
        /// Liste des hash de blocs déjà créés.
        /// </summary>
        [JsonProperty("BlocksHashes")]
        public List<FrameHashes> BlocksHashes { get; }

        /// <summary>
        /// Liste des hash des rames déjà créées.
        /// </summary>
        [JsonProperty("SequencesHashes")]
        public List<FrameHashes> SequencesHashes { get; }
        
        /// <summary>
        /// Both hash lists are get-only, so they are created here; BlockIndex and SequenceIndex
        /// depend on them never being null.
        /// </summary>
        public DisconnectedBackupData()
        {
            BlocksHashes = new List<FrameHashes>();
            SequencesHashes = new List<FrameHashes>();
        }

        /// <summary>
        /// Load disconnected backup data from a file.
        /// </summary>
        /// <param name="filesystem">file system.</param>
        /// <param name="platformFactory">platform factory.</param>
        /// <param name="path">The file path.</param>
        /// <returns>Read DTO from file.</returns>
        public static DisconnectedBackupData LoadFromFile(IFileSystem filesystem, IServicePlatformFactory platformFactory, string path)
        {
            DisconnectedBackupData disconnectedBackupData;
            // A missing file is not an error: the caller gets null and has to start from a new
            // instance.
            if (filesystem.File.Exists(false, path))
            {
                using (var stream = filesystem.File.OpenRead(false, path))
                {
                    // The whole file is read into one buffer sized from the stream length, so it
                    // must fit in memory and stay below the maximum array size.
                    var data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    // The file holds only the locally encrypted UTF-8 JSON, so it has to be
                    // decrypted before it can be deserialized.
                    var decryptedData = platformFactory.Crypto.LocalDecrypt(data);
                    var json = Encoding.UTF8.GetString(decryptedData);
                    disconnectedBackupData = JsonConvert.DeserializeObject<DisconnectedBackupData>(json);
                }
            }
            else
            {
                return null;
            }

            return disconnectedBackupData;
        }

        /// <inheritdoc/>
        public void SaveToFile(IFileSystem filesystem, IServicePlatformFactory platformFactory, string path)
        {
            // FileMode.Create truncates an existing file, so a failure during encryption or
            // writing can leave the earlier data lost.
            using (var stream = filesystem.File.Open(path, FileMode.Create, FileAccess.Write))
            {
                // SaveToFile reverses the steps of LoadFromFile: serialize, encode as UTF-8,
                // encrypt locally, then write.
                var json = JsonConvert.SerializeObject(this);
                var data = Encoding.UTF8.GetBytes(json);
                var cryptedData = platformFactory.Crypto.LocalEncrypt(data);
                stream.Write(cryptedData, 0, cryptedData.Length);
            }
        }

        /// <summary>
        /// Add block hashes item.
        /// </summary>
        public void AddBlockHashes(byte[] headerHash, byte[] contentHash)
        {
            // Each added entry raises BlockIndex by one; with 3 entries the next block index is 4,
            // because indexes start at 1.
            BlocksHashes.Add(new FrameHashes
            {
                Header = headerHash,
                Content = contentHash
            });
        }

        /// <summary>
        /// Add sequence hashes item.
        /// </summary>
        public void AddSequenceHashes(byte[] headerHash, byte[] contentHash)
        {
            // Each added entry raises SequenceIndex by one, starting from 1 for an empty list.
            SequencesHashes.Add(new FrameHashes
            {
                Header = headerHash,
                Content = contentHash
            });
        }
    }
}
