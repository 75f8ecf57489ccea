// Stand-in for the storage and account server that GarraLia.Communication talks to, written for this
// project's tests and runs. This file: sign-in (OAuth token and authorize routes), the account's own
// data (user detail, profile, encryption, subscription, storage, alerts), workspace edition, computers,
// configuration sync, and the plain stand-ins for the update server, the control station ("bread")
// and the password page.
//
// How an account is created: the test or run set-up writes accounts/<workspace>/<login>.json in the
// data folder (at least {"password":"..."}); see Store.cs for its fields. This server never creates one.
// Sign-in with that login and password (or a refresh token / authorization code this server issued)
// gives an access token; every other non-public route needs it as "Authorization: Bearer <token>".
//
// Licence-bearing answers come only from the data folder: no subscriptionEndDate in the account file
// means not paid (0 = 1970-01-01); no workspaces/<ws>.json means not pro, not perso, licence checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    public class Account
    {
        public string Workspace;
        public string Login;

        public string FilePath => Store.PathOf("accounts", Store.Safe(Workspace), Store.Safe(Login) + ".json");
        public JObject Data => Store.Read(FilePath) ?? new JObject();
        public string PathOf(params string[] parts) => Path.Combine(new[] { Store.PathOf("accounts", Store.Safe(Workspace), Store.Safe(Login)) }.Concat(parts).ToArray());
        public string Key => Workspace + "/" + Login;
    }

    public static class Accounts
    {
        private const string Ws = "/backup-ws/backup";

        private static string Workspace(string ws) => string.IsNullOrEmpty(ws) ? "default" : ws;

        public static Account Find(string workspace, string login)
        {
            if (string.IsNullOrEmpty(login)) return null;
            var account = new Account { Workspace = Workspace(workspace), Login = login };
            return File.Exists(account.FilePath) ? account : null;
        }

        public static Account FromBearer(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            var token = ReadToken(authorization.Substring(7).Trim(), "access");
            return token == null ? null : Find((string)token["workspace"], (string)token["login"]);
        }

        private static JObject ReadToken(string token, string kind)
        {
            if (string.IsNullOrEmpty(token) || token.Any(c => !char.IsLetterOrDigit(c))) return null;
            var json = Store.Read(Store.PathOf("tokens", token + ".json"));
            return json != null && (string)json["kind"] == kind ? json : null;
        }

        private static string NewToken(Account account, string kind)
        {
            var token = Guid.NewGuid().ToString("N");
            Store.Write(Store.PathOf("tokens", token + ".json"), new JObject { ["kind"] = kind, ["workspace"] = account.Workspace, ["login"] = account.Login });
            return token;
        }

        private static Reply Tokens(Account account) => Reply.Json(new JObject
        {
            ["access_token"] = NewToken(account, "access"),
            ["refresh_token"] = NewToken(account, "refresh"),
            ["expires_in"] = 3600,
            ["token_type"] = "bearer"
        });

        private static Reply OAuthError(string error, string description) =>
            Reply.Json(new JObject { ["error"] = error, ["error_description"] = description }, 400);

        private static Account SignIn(string workspace, string login, string password)
        {
            var account = Find(workspace, login);
            return account != null && (string)account.Data["password"] == password ? account : null;
        }

        private static JObject Computer(Req req, string arg = "cid")
        {
            var computer = Store.Read(req.Account.PathOf("computers", Store.Safe(req[arg]) + ".json"));
            if (computer == null) throw new HttpError(404, "computer " + req[arg] + " not found");
            return computer;
        }

        private static JObject Stored(Req req, string file, JObject whenAbsent) => Store.Read(req.Account.PathOf(file)) ?? whenAbsent;

        public static void Register(Router r)
        {
            // --- Sign-in (OAuthServiceProvider) ---
            r.Public("POST", "/auth/oauth/token", req =>
            {
                var form = Req.Pairs(req.Text);
                form.TryGetValue("grant_type", out var grant);
                switch (grant)
                {
                    case "password":
                        var account = SignIn(req.Q("workspace"), form.TryGetValue("username", out var u) ? u : null, form.TryGetValue("password", out var p) ? p : null);
                        return account == null ? OAuthError("invalid_grant", "Bad credentials") : Tokens(account);
                    case "refresh_token":
                    case "authorization_code":
                        var kind = grant == "refresh_token" ? "refresh" : "code";
                        var value = form.TryGetValue(grant == "refresh_token" ? "refresh_token" : "code", out var t) ? t : null;
                        var token = ReadToken(value, kind);
                        var owner = token == null ? null : Find((string)token["workspace"], (string)token["login"]);
                        if (owner == null) return OAuthError("invalid_grant", "Invalid " + kind);
                        File.Delete(Store.PathOf("tokens", value + ".json"));
                        return Tokens(owner);
                    default:
                        return OAuthError("unsupported_grant_type", "Unsupported grant type " + grant);
                }
            });

            // The browser login: a plain form that hands an authorization code to the redirect URL.
            r.Public("GET", "/auth/oauth/authorize", req => LoginPage(req.Q("workspace"), req.Q("redirect_uri"), req.Q("state"), ""));
            r.Public("POST", "/auth/oauth/authorize", req =>
            {
                var form = Req.Pairs(req.Text);
                string F(string key) => form.TryGetValue(key, out var v) ? v : "";
                var account = SignIn(F("workspace"), F("username"), F("password"));
                if (account == null) return LoginPage(F("workspace"), F("redirect_uri"), F("state"), "Bad credentials");
                var reply = Reply.Status(302);
                reply.Headers["Location"] = F("redirect_uri") + "?code=" + NewToken(account, "code") + "&state=" + Uri.EscapeDataString(F("state"));
                return reply;
            });
            r.Public("GET", "/auth/api/password/change", req => Reply.Text("Password change is not offered by this server"));

            // --- Workspace edition (no token: the client removes it) ---
            r.Public("GET", Ws + "/public/workspace/{ws}", req =>
            {
                var edition = Store.Read(Store.PathOf("workspaces", Store.Safe(Workspace(req["ws"])) + ".json")) ?? new JObject();
                var answer = new JObject
                {
                    ["IsProVersion"] = false, ["IsPersoVersion"] = false, ["IsMultiPoste"] = false, ["CheckLicence"] = true,
                    ["ComputerMax"] = null, ["ExistWebClient"] = false, ["CanChangePassword"] = false
                };
                answer.Merge(edition);
                return Reply.Json(answer);
            });

            // --- The account's own data ---
            r.Auth("GET", Ws + "/account/userdetail", req => Reply.Json(new JObject { ["login"] = req.Account.Login }));
            r.Auth("GET", Ws + "/subscription/endDate", req => Reply.Text(((long?)req.Account.Data["subscriptionEndDate"] ?? 0L).ToString()));
            r.Auth("GET", Ws + "/account/storage", req =>
            {
                var data = req.Account.Data;
                return Reply.Json(new JObject { ["storageMax"] = (long?)data["storageMax"] ?? -1L, ["localStorageRatio"] = (int?)data["localStorageRatio"] ?? 0 });
            });
            r.Auth("GET", Ws + "/account/encryption", req => Reply.Json(Stored(req, "encryption.json", new JObject { ["encryptionMode"] = "NONE", ["encryptionVersion"] = 0 })));
            r.Auth("POST", Ws + "/account/encryption", req => { Store.Write(req.Account.PathOf("encryption.json"), req.Json); return Reply.Ok(); });
            r.Auth("PUT", Ws + "/account/encryption/migrate", req =>
            {
                var encryption = Stored(req, "encryption.json", new JObject { ["encryptionMode"] = "NONE" });
                encryption["encryptionVersion"] = 1;
                Store.Write(req.Account.PathOf("encryption.json"), encryption);
                return Reply.Ok();
            });
            r.Auth("GET", Ws + "/account/alert", req => Reply.Json(Stored(req, "alert.json", new JObject { ["sendReportType"] = "NONE" })));
            r.Auth("POST", Ws + "/account/alert", req => { Store.Write(req.Account.PathOf("alert.json"), req.Json); return Reply.Ok(); });

            // Restricted-access profile (UserProfileAccess); the password arrives as the client's SHA-1.
            r.Auth("GET", Ws + "/profile/{profile}", req => Reply.Json(Stored(req, "profile_" + Store.Safe(req["profile"]) + ".json", new JObject { ["restrictedAccess"] = false })));
            r.Auth("POST", Ws + "/profile/{profile}", req =>
            {
                var profile = req.Json;
                profile["restrictedAccess"] = true;
                Store.Write(req.Account.PathOf("profile_" + Store.Safe(req["profile"]) + ".json"), profile);
                return Reply.Ok();
            });
            r.Auth("DELETE", Ws + "/profile/{profile}", req => { File.Delete(req.Account.PathOf("profile_" + Store.Safe(req["profile"]) + ".json")); return Reply.Ok(); });
            r.Auth("POST", Ws + "/profile/{profile}/check", req =>
            {
                var profile = Store.Read(req.Account.PathOf("profile_" + Store.Safe(req["profile"]) + ".json"));
                if (profile == null) return Reply.NotFound("profile");
                var sent = req.Json;
                var same = string.Equals((string)profile["mail"], (string)sent["mail"], StringComparison.OrdinalIgnoreCase)
                           && string.Equals((string)profile["password"], (string)sent["password"], StringComparison.OrdinalIgnoreCase);
                return same ? Reply.Ok() : Reply.ApiError(53702, "Not allowed for account");
            });
            r.Auth("POST", Ws + "/profile/{profile}/reset", req =>
            {
                Mail.Write(req.Account, "profile password reset for " + req["profile"], "");
                return Reply.Ok();
            });

            // --- Computers ---
            r.Auth("GET", Ws + "/account/checkcomputer/{serial}", req =>
            {
                var computer = ListComputers(req.Account).FirstOrDefault(c => (string)c["address"] == req["serial"]);
                return computer == null ? Reply.NotFound("computer") : Reply.Json(computer);
            });
            r.Auth("POST", Ws + "/account/computer", req =>
            {
                var sent = req.Json;
                var folder = req.Account.PathOf("computers");
                var computer = new JObject { ["id"] = Store.NextId(folder).ToString(), ["name"] = sent["computerName"], ["address"] = sent["computerAdresse"] };
                Store.Write(Path.Combine(folder, computer["id"] + ".json"), computer);
                return Reply.Json(computer);
            });
            r.Auth("GET", Ws + "/account/computers", req => Reply.Json(new JArray(ListComputers(req.Account))));
            r.Auth("POST", Ws + "/computer/{cid}", req =>
            {
                var computer = Computer(req);
                var sent = req.Json;
                computer["name"] = sent["computerName"];
                computer["address"] = sent["computerAdresse"];
                Store.Write(req.Account.PathOf("computers", Store.Safe(req["cid"]) + ".json"), computer);
                return Reply.Ok();
            });
            r.Auth("DELETE", Ws + "/computer/{cid}", req =>
            {
                Computer(req);
                File.Delete(req.Account.PathOf("computers", Store.Safe(req["cid"]) + ".json"));
                return Reply.Ok();
            });
            r.Auth("POST", Ws + "/computer/{cid}/software", req => KeepFile(req, "software.json"));
            r.Auth("POST", Ws + "/computerinfo/{cid}", req => KeepFile(req, "systeminfo.json"));
            r.Auth("PUT", Ws + "/computers/{cid}/historylog", req => KeepFile(req, "historylog.log", append: true));
            r.Auth("PUT", Ws + "/computers/{cid}/tracking", req => KeepFile(req, "tracking.log", append: true));

            // --- Configuration sync: the client's Configuration JSON, and its "Version" (C<n> / S<n>) ---
            r.Auth("POST", Ws + "/computer/{cid}/config/version{schema}", req =>
            {
                Computer(req);
                var version = (string)req.Json["Version"];
                Store.Write(ComputerPath(req, "config.meta.json"), new JObject { ["Version"] = version, ["schema"] = req["schema"] });
                return KeepFile(req, "config.json");
            });
            r.Auth("GET", Ws + "/computer/{cid}/config", req =>
            {
                Computer(req);
                var path = ComputerPath(req, "config.json");
                return File.Exists(path) ? Reply.Bytes(File.ReadAllBytes(path), "application/json") : Reply.NotFound("configuration");
            });
            r.Auth("GET", Ws + "/computer/{cid}/config/version", req =>
            {
                Computer(req);
                var meta = Store.Read(ComputerPath(req, "config.meta.json"));
                return meta == null ? Reply.NotFound("configuration") : Reply.Text((string)meta["Version"]);
            });

            // --- Update server: no update is ever offered ---
            r.Auth("POST", Ws + "/computer/{cid}/update/info", req => Reply.Json(new JObject { ["version"] = "", ["critical"] = null }));
            r.Auth("POST", Ws + "/computer/{cid}/update/download", req => Reply.Status(410, "No software update"));

            // --- Control station ("bread"): nothing is ever pending ---
            r.Public("GET", "/bread/rest/public/computer/{cid}/adbaction/hasnext", req => Reply.Text("false"));
            r.Auth("GET", "/bread/rest/adbaction/nextaction", req => Reply.Json(JValue.CreateNull()));
            r.Auth("PUT", "/bread/rest/adbaction/action/{id}/state/{state}", req => Reply.NotFound("control station action " + req["id"]));

            // --- Logs sent outside a save set ---
            r.Auth("POST", Ws + "/valnevio/submitLogMigration", req =>
            {
                Store.Append(req.Account.PathOf("logs", Store.Safe(req.Q("filename") ?? "migration.log")), req.Text);
                return Reply.Ok();
            });
        }

        public static List<JObject> ListComputers(Account account)
        {
            var folder = account.PathOf("computers");
            if (!Directory.Exists(folder)) return new List<JObject>();
            return Directory.GetFiles(folder, "*.json").Select(Store.Read)
                .OrderBy(c => long.TryParse((string)c["id"], out var id) ? id : 0).ToList();
        }

        private static string ComputerPath(Req req, string file) => req.Account.PathOf("computers", Store.Safe(req["cid"]), file);

        private static Reply KeepFile(Req req, string file, bool append = false)
        {
            Computer(req);
            var path = ComputerPath(req, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (append)
                using (var stream = new FileStream(path, FileMode.Append)) stream.Write(req.Body, 0, req.Body.Length);
            else
                File.WriteAllBytes(path, req.Body);
            return Reply.Ok();
        }

        private static Reply LoginPage(string workspace, string redirect, string state, string message)
        {
            string E(string s) => WebUtility.HtmlEncode(s ?? "");
            var html = new StringBuilder()
                .Append("<html><body><h3>Sign in (stand-in storage server)</h3><p>").Append(E(message)).Append("</p>")
                .Append("<form method=\"post\" action=\"/auth/oauth/authorize\">")
                .Append("<input type=\"hidden\" name=\"workspace\" value=\"").Append(E(workspace)).Append("\"/>")
                .Append("<input type=\"hidden\" name=\"redirect_uri\" value=\"").Append(E(redirect)).Append("\"/>")
                .Append("<input type=\"hidden\" name=\"state\" value=\"").Append(E(state)).Append("\"/>")
                .Append("Login <input name=\"username\"/> Password <input type=\"password\" name=\"password\"/> <input type=\"submit\"/>")
                .Append("</form></body></html>").ToString();
            return Reply.Bytes(Encoding.UTF8.GetBytes(html), "text/html;charset=UTF-8");
        }
    }

    /// <summary>Alert mails the client asks the server to send: written to mail.log (and the console).</summary>
    public static class Mail
    {
        public static void Write(Account account, string subject, string body)
        {
            var entry = $"{Store.Now()} to {account.Key}: {subject}{Environment.NewLine}{body}{Environment.NewLine}";
            Store.Append(Store.PathOf("mail.log"), entry);
            Console.WriteLine("mail: " + subject);
        }
    }
}
