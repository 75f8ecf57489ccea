// Stand-in for the storage and account server that GarraLia.Communication talks to, written for this
// project's tests and runs. This file: save sets and their backup config, block and sequence frames
// (stored by hash), the referential check, begin/end/error of a backup with its report and snapshot,
// snapshots, restore downloads and restore reports, save-set logs and alert mails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    public static class SaveSets
    {
        private const string Ws = "/backup-ws/backup";
        private const string B = "/backup/rest";
        private const string R = "/restore/rest";

        private static string Folder(long id, params string[] parts) => Path.Combine(new[] { Store.PathOf("savesets", id.ToString()) }.Concat(parts).ToArray());

        /// <summary>The save set named by the route's {id}, if it belongs to the caller's account.</summary>
        private static JObject Get(Req req)
        {
            var saveSet = long.TryParse(req["id"], out var id) ? Store.Read(Folder(id, "saveset.json")) : null;
            if (saveSet == null || (string)saveSet["_account"] != req.Account.Key) throw new HttpError(404, "save set " + req["id"] + " not found");
            return saveSet;
        }

        private static long Id(JObject saveSet) => (long)saveSet["id"];
        private static void Save(JObject saveSet) => Store.Write(Folder(Id(saveSet), "saveset.json"), saveSet);

        /// <summary>The wire form: without the fields this server keeps for itself ("_" prefix).</summary>
        private static JObject Wire(JObject stored)
        {
            var copy = (JObject)stored.DeepClone();
            foreach (var p in copy.Properties().Where(p => p.Name.StartsWith("_")).ToList()) p.Remove();
            return copy;
        }

        private static IEnumerable<JObject> OfComputer(Req req, string computerId)
        {
            var folder = Store.PathOf("savesets");
            if (!Directory.Exists(folder)) return Enumerable.Empty<JObject>();
            return Directory.GetDirectories(folder).Select(d => Store.Read(Path.Combine(d, "saveset.json")))
                .Where(s => s != null && (string)s["_account"] == req.Account.Key && (string)s["_computer"] == computerId)
                .OrderBy(Id);
        }

        public static void Register(Router r)
        {
            r.Public("GET", B + "/public/alivetest", req => Reply.Ok());
            r.Public("GET", R + "/public/alivetest", req => Reply.Ok());

            // --- Save sets ---
            r.Auth("PUT", Ws + "/computer/{cid}/saveset", req =>
            {
                RequireComputer(req);
                var sent = req.Json;
                if (OfComputer(req, req["cid"]).Any(s => (string)s["status"] == "OPEN" && (string)s["name"] == (string)sent["name"]))
                    return Reply.ApiError(53703, "A save set named " + sent["name"] + " exists");
                var id = Store.NextId(Store.PathOf("savesets"));
                var config = (JObject)Store.BackupConfig().DeepClone();
                config["saveSetId"] = id;
                var saveSet = new JObject
                {
                    ["name"] = sent["name"], ["id"] = id, ["creationDate"] = Store.Now(), ["closeDate"] = null, ["status"] = "OPEN",
                    ["storageType"] = sent["storagetype"], ["sizeUncompressed"] = 0, ["fileCount"] = 0, ["saveSetConfigDTO"] = config,
                    ["savesetType"] = sent["savesettype"], ["savesetVersion"] = sent["version"],
                    ["_account"] = req.Account.Key, ["_computer"] = req["cid"], ["_validated"] = false
                };
                Save(saveSet);
                return Reply.Json(config);
            });
            r.Auth("GET", Ws + "/computer/{cid}/savesets", req =>
            {
                RequireComputer(req);
                return Reply.Json(new JArray(OfComputer(req, req["cid"]).Where(s => (string)s["status"] == "OPEN").Select(Wire)));
            });
            r.Auth("GET", Ws + "/computer/{cid}/historysavesets", req =>
            {
                RequireComputer(req);
                return Reply.Json(new JArray(OfComputer(req, req["cid"]).Select(Wire)));
            });
            r.Auth("POST", Ws + "/saveset/{id}/validate", req =>
            {
                var saveSet = Get(req);
                saveSet["_validated"] = true;
                saveSet["status"] = "OPEN";
                Save(saveSet);
                return Reply.Ok();
            });
            r.Auth("POST", Ws + "/saveset/{id}/rename", req =>
            {
                var saveSet = Get(req);
                var name = req.Q("name");
                if (OfComputer(req, (string)saveSet["_computer"]).Any(s => Id(s) != Id(saveSet) && (string)s["status"] == "OPEN" && (string)s["name"] == name))
                    return Reply.ApiError(1, "Duplicate save set name " + name);
                saveSet["name"] = name;
                Save(saveSet);
                return Reply.Ok();
            });
            r.Auth("DELETE", Ws + "/saveset/{id}/delete", req =>
            {
                var saveSet = Get(req);
                saveSet["status"] = "CLOSE";
                saveSet["closeDate"] = Store.Now();
                Save(saveSet);
                return Reply.Ok();
            });
            r.Auth("PUT", Ws + "/saveset/{id}/computer/{cid}", req =>
            {
                var saveSet = Get(req);
                RequireComputer(req);
                saveSet["_computer"] = req["cid"];
                Save(saveSet);
                return Reply.Ok();
            });
            r.Auth("PUT", Ws + "/saveset/{id}/lastAnalysisDate", req =>
            {
                var saveSet = Get(req);
                saveSet["_lastAnalysisDate"] = req.Q("timestamp");
                Save(saveSet);
                return Reply.Ok();
            });
            r.Auth("GET", Ws + "/saveset/{id}/lastAnalysisDate", req =>
            {
                var timestamp = (string)Get(req)["_lastAnalysisDate"];
                return timestamp == null ? Reply.NotFound("last analysis date") : Reply.Text(timestamp);
            });
            r.Auth("GET", B + "/saveset/{id}/config", req => Reply.Json(Get(req)["saveSetConfigDTO"]));

            // --- Blocks and sequences: frames of [version byte][hash + int32 size]... and their content ---
            foreach (var kind in new[] { "block", "sequence" })
            {
                r.Auth("POST", B + "/saveset/{id}/" + kind, req => StoreFrame(req, Get(req), kind + "s"));
                r.Auth("GET", B + "/saveset/{id}/" + kind, req =>
                {
                    var index = Folder(Id(Get(req)), kind + "s.idx");
                    return Reply.Bytes(File.Exists(index) ? File.ReadAllBytes(index) : new byte[0]);
                });
                r.Auth("POST", R + "/saveset/{id}/async/" + kind, req => FetchByHash(Get(req), kind + "s", req.Body));
            }
            r.Auth("GET", B + "/saveset/{id}/check", req =>
            {
                var check = Store.Read(Folder(Id(Get(req)), "check.json"));
                return Reply.Json(check ?? new JObject { ["blockHash"] = null, ["sequenceHash"] = null });
            });

            // --- A backup run: begin, then end (snapshot + report) or error ---
            r.Auth("PUT", B + "/saveset/{id}/schedule/{task}/begin/{uuid}", req =>
            {
                var saveSet = Get(req);
                var begin = req.Json;
                WriteReport(saveSet, req["uuid"], new JObject
                {
                    ["reportUid"] = req["uuid"], ["reportClientStartDate"] = begin["clientDate"], ["reportMethod"] = begin["reportMethod"],
                    ["reportType"] = begin["reportType"], ["version"] = req.Header("X-SoftVersion"), ["softwareCode"] = req.Header("X-Client-Id"),
                    ["reportActions"] = new JArray(), ["scheduleUid"] = req["task"], ["scheduleCron"] = begin["cronSchedule"],
                    ["scheduleFrequency"] = begin["scheduleFrequency"]
                });
                return Reply.Ok();
            });
            r.Auth("POST", B + "/saveset/{id}/schedule/{task}/end/{uuid}", req =>
            {
                var saveSet = Get(req);
                var parts = req.Parts();
                var dto = Store.Parse(Part(parts, "dto"));
                var schedule = Store.Parse(Part(parts, "schedule"));
                var id = Id(saveSet);

                var snapshotId = Store.NextId(Folder(id, "snapshots"));
                var snapshot = new JObject
                {
                    ["snapshotId"] = snapshotId, ["snapshotDate"] = dto["clientDate"], ["hash"] = dto["snapshotHashRaw"],
                    ["scheduledBackupUID"] = req["task"], ["UUID"] = req["uuid"], ["IsDisconnected"] = false,
                    ["snapshotSize"] = dto["snapshotFilesSize"], ["snapshotFilesCount"] = dto["snapshotFilesCount"],
                    ["_dbVersion"] = dto["snapshotDbVersion"], ["_schedule"] = schedule
                };
                Store.Write(Folder(id, "snapshots", snapshotId + ".json"), snapshot);
                File.WriteAllBytes(Folder(id, "snapshots", snapshotId + ".zip"), Part(parts, "snapshot"));

                Store.Write(Folder(id, "check.json"), new JObject { ["blockHash"] = dto["blockHashRef"], ["sequenceHash"] = dto["sequenceHashRef"] });
                EndReport(saveSet, req["uuid"], dto, parts);

                saveSet["sizeUncompressed"] = dto["snapshotFilesSize"];
                saveSet["fileCount"] = dto["snapshotFilesCount"];
                Save(saveSet);
                return Reply.Json(new JObject { ["snapshotId"] = snapshotId, ["saveSetSizeUncompressed"] = saveSet["sizeUncompressed"] });
            });
            r.Auth("POST", B + "/saveset/{id}/schedule/{task}/error/{uuid}", req =>
            {
                var saveSet = Get(req);
                var multipart = (req.Raw.ContentType ?? "").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase);
                var parts = multipart ? req.Parts() : new Dictionary<string, byte[]>();
                EndReport(saveSet, req["uuid"], multipart ? Store.Parse(Part(parts, "dto")) : req.Json, parts);
                return Reply.Ok();
            });
            r.Auth("POST", B + "/saveset/{id}/report/error", req =>
            {
                var saveSet = Get(req);
                var dto = req.Json;
                EndReport(saveSet, (string)dto["reportUid"], dto, new Dictionary<string, byte[]>());
                return Reply.Ok();
            });
            r.Auth("POST", B + "/saveset/{id}/log", req =>
            {
                var saveSet = Get(req);
                var path = Folder(Id(saveSet), "logs", Store.Safe(req.Q("fileName") ?? Store.Now()) + ".log");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, req.Body);
                return Reply.Ok();
            });
            r.Auth("GET", B + "/offline/demand/current", req => Reply.NotFound("offline demand"));

            // --- Snapshots ---
            r.Auth("GET", Ws + "/saveset/{id}/snapshot/list", req => Reply.Json(new JArray(Snapshots(Id(Get(req))).Select(Wire))));
            r.Auth("GET", Ws + "/saveset/{id}/snapshot/{sid}", req =>
            {
                var zip = Folder(Id(Get(req)), "snapshots", Store.Safe(req["sid"]) + ".zip");
                return File.Exists(zip) ? Reply.Bytes(File.ReadAllBytes(zip), "application/zip") : Reply.NotFound("snapshot " + req["sid"]);
            });
            r.Auth("GET", Ws + "/saveset/{id}/schedule/{task}/snapshot/lasthash", req =>
            {
                var last = LastOfTask(Id(Get(req)), req["task"]);
                return last == null ? Reply.NotFound("snapshot") : Reply.Text(Store.Hex(Convert.FromBase64String((string)last["hash"])));
            });
            r.Auth("GET", Ws + "/saveset/{id}/schedule/{task}/snapshot/last", req =>
            {
                var id = Id(Get(req));
                var last = LastOfTask(id, req["task"]);
                return last == null ? Reply.NotFound("snapshot") : Reply.Bytes(File.ReadAllBytes(Folder(id, "snapshots", last["snapshotId"] + ".zip")), "application/zip");
            });
            r.Auth("POST", B + "/saveset/{id}/snapshot/{sid}", req =>
            {
                var id = Id(Get(req));
                var path = Folder(id, "snapshots", Store.Safe(req["sid"]) + ".json");
                var snapshot = Store.Read(path);
                if (snapshot == null) return Reply.NotFound("snapshot " + req["sid"]);
                var parts = req.Parts();
                var dto = Store.Parse(Part(parts, "dto"));
                snapshot["hash"] = dto["Hash"];
                snapshot["_dbVersion"] = dto["Version"];
                Store.Write(path, snapshot);
                File.WriteAllBytes(Path.ChangeExtension(path, ".zip"), Part(parts, "snapshot"));
                return Reply.Ok();
            });
            r.Auth("DELETE", Ws + "/saveset/{id}/schedule/{task}/snapshot/{sid}", req =>
            {
                var id = Id(Get(req));
                var snapshot = Snapshots(id).FirstOrDefault(s => (string)s["snapshotId"] == req["sid"] && SameTask(s, req["task"]));
                if (snapshot == null) return Reply.NotFound("snapshot " + req["sid"]);
                DeleteSnapshot(id, snapshot);
                return Reply.Json(StorageInfo(id));
            });
            r.Auth("DELETE", Ws + "/saveset/{id}/schedule", req =>
            {
                var id = Id(Get(req));
                var tasks = (req.Q("uids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var snapshot in Snapshots(id).Where(s => tasks.Any(t => SameTask(s, t))).ToList()) DeleteSnapshot(id, snapshot);
                return Reply.Json(StorageInfo(id));
            });

            // --- Reports ---
            r.Auth("GET", Ws + "/saveset/{id}/report", req =>
            {
                var folder = Folder(Id(Get(req)), "reports");
                var reports = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Select(Store.Read).Select(Wire) : Enumerable.Empty<JObject>();
                // A report not yet ended, or a run without a schedule, leaves fields the client reads as non-nullable: leave them out.
                foreach (var report in reports = reports.ToList())
                    foreach (var empty in report.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList()) empty.Remove();
                return Reply.Json(new JArray(reports.OrderBy(j => (string)j["reportClientStartDate"])));
            });
            r.Auth("POST", Ws + "/savesets/{id}/report/{uuid}/alert/sendmail", req =>
            {
                var saveSet = Get(req);
                Mail.Write(req.Account, $"alert for save set {saveSet["name"]} ({Id(saveSet)}), report {req["uuid"]}", req.Text);
                return Reply.Ok();
            });
            r.Auth("POST", Ws + "/ntfsFastScan/alert/reportUID/{uuid}", req =>
            {
                Mail.Write(req.Account, "NTFS fast scan alert, report " + req["uuid"], req.Text);
                return Reply.Ok();
            });

            // --- Restore reports (the client's job id goes in the "jobid" header) ---
            r.Auth("PUT", R + "/saveset/{id}/report", req =>
            {
                var saveSet = Get(req);
                var begin = req.Json;
                WriteReport(saveSet, (string)begin["reportUid"], new JObject
                {
                    ["reportUid"] = begin["reportUid"], ["reportClientStartDate"] = begin["clientDate"], ["reportMethod"] = begin["reportMethod"],
                    ["reportType"] = begin["reportType"], ["version"] = req.Header("X-SoftVersion"), ["softwareCode"] = req.Header("X-Client-Id"),
                    ["reportActions"] = new JArray(), ["_jobId"] = req.Header("jobid")
                });
                return Reply.Ok();
            });
            r.Auth("POST", R + "/saveset/{id}/report/endreport", req =>
            {
                var saveSet = Get(req);
                var parts = req.Parts();
                var dto = Store.Parse(Part(parts, "dto"));
                EndReport(saveSet, (string)dto["reportUid"], dto, parts);
                return Reply.Ok();
            });
            r.Auth("GET", R + "/offline/demand/{demand}", req => Reply.NotFound("offline demand " + req["demand"]));
        }

        private static void RequireComputer(Req req)
        {
            if (!File.Exists(req.Account.PathOf("computers", Store.Safe(req["cid"]) + ".json"))) throw new HttpError(404, "computer " + req["cid"] + " not found");
        }

        private static byte[] Part(Dictionary<string, byte[]> parts, string name)
        {
            if (!parts.TryGetValue(name, out var data)) throw new HttpError(400, "multipart part '" + name + "' missing");
            return data;
        }

        /// <summary>Splits a frame by its header and keeps each value under its hash (once).</summary>
        private static Reply StoreFrame(Req req, JObject saveSet, string kind)
        {
            var parts = req.Parts();
            var header = Part(parts, "header");
            var content = Part(parts, "content");
            var hashLength = Store.HashLength((JObject)saveSet["saveSetConfigDTO"]);
            var folder = Folder(Id(saveSet), kind);
            Directory.CreateDirectory(folder);

            var records = new List<Tuple<byte[], int, int>>();
            long offset = 0;
            for (var pos = 1; pos + hashLength + 4 <= header.Length; pos += hashLength + 4)
            {
                var hash = new byte[hashLength];
                Buffer.BlockCopy(header, pos, hash, 0, hashLength);
                var size = BitConverter.ToInt32(header, pos + hashLength);
                if (size < 0 || offset + size > content.Length) return Reply.Status(400, "frame content shorter than its header");
                records.Add(Tuple.Create(hash, (int)offset, size));
                offset += size;
            }
            using (var index = new FileStream(Folder(Id(saveSet), kind + ".idx"), FileMode.Append))
            {
                foreach (var record in records)
                {
                    var path = Path.Combine(folder, Store.Hex(record.Item1));
                    if (File.Exists(path)) continue;
                    using (var file = File.Create(path)) file.Write(content, record.Item2, record.Item3);
                    index.Write(record.Item1, 0, record.Item1.Length);
                }
            }
            return Reply.Ok();
        }

        /// <summary>For each requested hash: an int32 length, then the stored value (length 0 when unknown).</summary>
        private static Reply FetchByHash(JObject saveSet, string kind, byte[] hashes)
        {
            var hashLength = Store.HashLength((JObject)saveSet["saveSetConfigDTO"]);
            using (var output = new MemoryStream())
            using (var writer = new BinaryWriter(output))
            {
                for (var pos = 0; pos + hashLength <= hashes.Length; pos += hashLength)
                {
                    var hash = new byte[hashLength];
                    Buffer.BlockCopy(hashes, pos, hash, 0, hashLength);
                    var path = Folder(Id(saveSet), kind, Store.Hex(hash));
                    var data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                    writer.Write(data.Length);
                    writer.Write(data);
                }
                writer.Flush();
                return Reply.Bytes(output.ToArray());
            }
        }

        private static void WriteReport(JObject saveSet, string uid, JObject report)
        {
            if (string.IsNullOrEmpty(uid)) throw new HttpError(400, "report without reportUid");
            Store.Write(Folder(Id(saveSet), "reports", Store.Safe(uid) + ".json"), report);
        }

        /// <summary>Closes a report with an end/error DTO (EndReport) and keeps its detail zip.</summary>
        private static void EndReport(JObject saveSet, string uid, JObject dto, Dictionary<string, byte[]> parts)
        {
            if (string.IsNullOrEmpty(uid)) uid = (string)dto["reportUid"];
            var path = Folder(Id(saveSet), "reports", Store.Safe(uid) + ".json");
            var report = Store.Read(path) ?? new JObject { ["reportUid"] = uid, ["reportClientStartDate"] = dto["clientDate"] };
            report["reportClientFinishDate"] = dto["clientDate"];
            report["reportActions"] = dto["reportActions"] ?? new JArray();
            report["reportResultType"] = dto["reportResultType"];
            WriteReport(saveSet, uid, report);
            if (parts.TryGetValue("reportdetails", out var details)) File.WriteAllBytes(Path.ChangeExtension(path, ".zip"), details);
        }

        private static List<JObject> Snapshots(long id)
        {
            var folder = Folder(id, "snapshots");
            if (!Directory.Exists(folder)) return new List<JObject>();
            return Directory.GetFiles(folder, "*.json").Select(Store.Read).OrderBy(s => (long)s["snapshotId"]).ToList();
        }

        private static bool SameTask(JObject snapshot, string task) => Guid.TryParse(task, out var t) && Guid.TryParse((string)snapshot["scheduledBackupUID"], out var s) && s == t;

        private static JObject LastOfTask(long id, string task) => Snapshots(id).LastOrDefault(s => SameTask(s, task));

        private static void DeleteSnapshot(long id, JObject snapshot)
        {
            File.Delete(Folder(id, "snapshots", snapshot["snapshotId"] + ".json"));
            File.Delete(Folder(id, "snapshots", snapshot["snapshotId"] + ".zip"));
        }

        /// <summary>StorageInfo: bytes of stored blocks, and the file count of the newest snapshot left.</summary>
        private static JObject StorageInfo(long id)
        {
            var blocks = new DirectoryInfo(Folder(id, "blocks"));
            var used = blocks.Exists ? blocks.GetFiles().Sum(f => f.Length) : 0;
            var last = Snapshots(id).LastOrDefault();
            return new JObject { ["storageused"] = used, ["filecount"] = last == null ? 0 : (long)last["snapshotFilesCount"] };
        }
    }
}
