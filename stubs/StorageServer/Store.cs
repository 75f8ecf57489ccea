// Stand-in for the storage and account server that GarraLia.Communication talks to, written for this
// project's tests and runs. This file: the data folder, where every answer comes from.
//
// Data folder layout (all JSON unless said):
//   backupconfig.json                 the backup config handed to each new save set (written with this
//                                     server's defaults on first start; edit it to change them)
//   workspaces/<ws>.json              optional edition of a workspace: {"IsProVersion":..,"IsPersoVersion":..,
//                                     "CheckLicence":..,"IsMultiPoste":..,"ComputerMax":..}; absent = not pro,
//                                     not perso, licence checked
//   accounts/<ws>/<login>.json        AN ACCOUNT EXISTS WHEN THIS FILE EXISTS (written by the test or run
//                                     set-up; the server never creates one): {"password":"...",
//                                     "subscriptionEndDate":<Java ms>, "storageMax":<bytes>, "localStorageRatio":..}.
//                                     No subscriptionEndDate = not paid (0, i.e. 1970). No storageMax = -1 (no quota).
//                                     <ws> is the workspace the client signs in with ("default" when empty);
//                                     <ws> and <login> are used as written when they hold only letters, digits,
//                                     '@', '.', '-', '_' (others are %-escaped, as Uri.EscapeDataString does).
//   accounts/<ws>/<login>/            what the server keeps for the account: encryption.json, alert.json,
//                                     profile.json, computers/<id>.json, computers/<id>/ (config, system info,
//                                     logs), logs/
//   tokens/<token>.json               issued access/refresh tokens and authorization codes
//   savesets/<id>/saveset.json        a save set (wire fields, plus "_"-prefixed fields kept by the server)
//   savesets/<id>/blocks/<hex hash>, blocks.idx        stored blocks and the concatenated hashes, in arrival order
//   savesets/<id>/sequences/<hex hash>, sequences.idx  the same for sequences
//   savesets/<id>/check.json          block/sequence referential hashes from the last ended backup
//   savesets/<id>/snapshots/<sid>.json + <sid>.zip     snapshots as uploaded
//   savesets/<id>/reports/<uid>.json + <uid>.zip       backup/restore reports and their detail zips
//   savesets/<id>/logs/               uploaded logs
//   mail.log                          alert mails the client asked the server to send
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    public static class Store
    {
        public static readonly object Sync = new object();
        public static string Root;

        public static string PathOf(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

        /// <summary>A name from the wire made safe as one file name (logins are often mail addresses).</summary>
        public static string Safe(string name) => string.IsNullOrEmpty(name) ? "_" : Uri.EscapeDataString(name).Replace("%40", "@");

        public static JObject Read(string path)
        {
            if (!File.Exists(path)) return null;
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        public static void Write(string path, JToken json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json.ToString(Formatting.Indented));
        }

        public static JObject Parse(byte[] body)
        {
            if (body == null || body.Length == 0) return new JObject();
            using (var reader = new JsonTextReader(new StringReader(System.Text.Encoding.UTF8.GetString(body))) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        public static void Append(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, text);
        }

        /// <summary>Next free number among the files/folders of a folder named by number (with any extension).</summary>
        public static long NextId(string folder)
        {
            if (!Directory.Exists(folder)) return 1;
            var ids = Directory.EnumerateFileSystemEntries(folder)
                .Select(p => long.TryParse(Path.GetFileNameWithoutExtension(p), out var id) ? id : 0);
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");

        public static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));

        /// <summary>The config given to new save sets; written once with this server's own choice.</summary>
        public static JObject BackupConfig()
        {
            var path = PathOf("backupconfig.json");
            var config = Read(path);
            if (config != null) return config;
            config = new JObject
            {
                ["hashType"] = "MD5", // the block hash is the AES IV of its block (16 bytes)
                ["compressionAlgo"] = "GZIP",
                ["blockAlgorithm"] = "rabin",
                ["contentSize"] = 4 * 1024 * 1024,
                ["maxSequenceFiles"] = 1000,
                ["blockLength"] = 64 * 1024,
                ["blockMin"] = 16 * 1024,
                ["blockMax"] = 256 * 1024,
                ["cipherAlgo"] = "AES",
                ["cipherMode"] = "CBC",
                ["cipherPadding"] = "PKCS5Padding",
                ["cipherKeySize"] = 256,
                ["frameFormatVersion"] = 1
            };
            Write(path, config);
            return config;
        }

        /// <summary>Hash length in bytes of a save set's hash type, as the client's CryptoService computes it.</summary>
        public static int HashLength(JObject config)
        {
            using (var algorithm = HashAlgorithm.Create((string)config["hashType"]))
            {
                if (algorithm == null) throw new HttpError(500, "unknown hash type " + config["hashType"]);
                return algorithm.HashSize / 8;
            }
        }
    }
}
