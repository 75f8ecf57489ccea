// Stand-in for the storage and account server that GarraLia.Communication talks to, written for this
// project's tests and runs (it replaces nothing in the product). This file: the request/reply plumbing
// (routing by path template, query strings, bearer tokens, JSON and multipart bodies).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    /// <summary>One incoming call: its route values, query, body (read before the handler runs) and account.</summary>
    public class Req
    {
        public HttpListenerRequest Raw;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public Dictionary<string, string> Query;
        public byte[] Body = new byte[0];
        public Account Account;

        public string this[string arg] => Args[arg];
        public string Header(string name) => Raw.Headers[name];
        public string Text => Encoding.UTF8.GetString(Body);
        public JObject Json => Store.Parse(Body);
        public string Q(string name) => Query.TryGetValue(name, out var v) ? v : null;

        /// <summary>The name=value pairs of a query string or a form body, URL-decoded.</summary>
        public static Dictionary<string, string> Pairs(string text)
        {
            var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (text ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                pairs[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            return pairs;
        }

        /// <summary>Parts of a multipart/form-data body, by part name (MultipartWebStream's format).</summary>
        public Dictionary<string, byte[]> Parts()
        {
            var contentType = Raw.ContentType ?? "";
            var at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0) throw new HttpError(400, "not a multipart body");
            var boundary = contentType.Substring(at + 9).Trim().Trim('"');
            return Multipart.Parse(Body, boundary);
        }
    }

    public class Reply
    {
        public int Code = 200;
        public string ContentType;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Reply Ok() => new Reply();
        public static Reply Status(int status, string text = "") => new Reply { Code = status, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(text) };
        public static Reply NotFound(string what) => Status(404, what + " not found");
        public static Reply Text(string text) => new Reply { ContentType = "text/plain;charset=UTF-8", Body = Encoding.UTF8.GetBytes(text) };
        public static Reply Bytes(byte[] data, string type = "application/octet-stream") => new Reply { ContentType = type, Body = data };
        public static Reply Json(JToken json, int status = 200) => new Reply { Code = status, ContentType = "application/json", Body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };
        /// <summary>A server error the client reads through its ApiCode header (JumboExceptionType).</summary>
        public static Reply ApiError(int apiCode, string message) => new Reply
        {
            Code = 400, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(message),
            Headers = { ["ApiCode"] = apiCode.ToString(), ["ApiMessage"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(message)) }
        };
    }

    public class HttpError : Exception
    {
        public readonly int Status;
        public HttpError(int status, string message) : base(message) { Status = status; }
    }

    public class Route
    {
        public string Method;
        public string[] Template;
        public bool NeedsAccount;
        public Func<Req, Reply> Handler;

        /// <summary>
        /// Segments match literally, "{name}" takes a whole segment, and "version{n}" takes a segment that
        /// starts with "version" (the client's config route has no slash before its number).
        /// </summary>
        public bool Match(string method, string[] segments, Dictionary<string, string> args)
        {
            if (method != Method || segments.Length != Template.Length) return false;
            for (var i = 0; i < segments.Length; i++)
            {
                var t = Template[i];
                var brace = t.IndexOf('{');
                if (brace < 0)
                {
                    if (!string.Equals(t, segments[i], StringComparison.OrdinalIgnoreCase)) return false;
                    continue;
                }
                var prefix = t.Substring(0, brace);
                if (!segments[i].StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
                args[t.Substring(brace + 1, t.Length - brace - 2)] = Uri.UnescapeDataString(segments[i].Substring(prefix.Length));
            }
            return true;
        }
    }

    public class Router
    {
        private readonly List<Route> _routes = new List<Route>();

        /// <summary>A route reached without a bearer token (sign-in, public pages, alive tests).</summary>
        public void Public(string method, string template, Func<Req, Reply> handler) => Add(method, template, handler, false);

        /// <summary>A route that needs "Authorization: Bearer" with an access token this server issued.</summary>
        public void Auth(string method, string template, Func<Req, Reply> handler) => Add(method, template, handler, true);

        private void Add(string method, string template, Func<Req, Reply> handler, bool needsAccount)
        {
            _routes.Add(new Route { Method = method, Template = Split(template), Handler = handler, NeedsAccount = needsAccount });
        }

        private static string[] Split(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        public Reply Handle(HttpListenerContext ctx)
        {
            var request = ctx.Request;
            var req = new Req { Raw = request, Query = Req.Pairs(request.Url.Query?.TrimStart('?')) };
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                req.Body = ms.ToArray();
            }

            var segments = Split(request.Url.AbsolutePath);
            foreach (var route in _routes)
            {
                var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!route.Match(request.HttpMethod, segments, args)) continue;
                req.Args = args;
                if (route.NeedsAccount)
                {
                    req.Account = Accounts.FromBearer(request.Headers["Authorization"]);
                    if (req.Account == null) return Reply.Status(401, "invalid or missing access token");
                }
                lock (Store.Sync)
                {
                    return route.Handler(req);
                }
            }
            return Reply.NotFound("route " + request.HttpMethod + " " + request.Url.AbsolutePath);
        }
    }

    /// <summary>Splits a multipart body: "--boundary", part headers, blank line, data, CRLF "--boundary" ... "--boundary--".</summary>
    public static class Multipart
    {
        public static Dictionary<string, byte[]> Parse(byte[] body, string boundary)
        {
            var parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                pos += delimiter.Length;
                if (pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-') break; // closing delimiter
                pos += 2; // CRLF after the delimiter
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), pos);
                if (headerEnd < 0) throw new HttpError(400, "truncated multipart header");
                var headers = Encoding.ASCII.GetString(body, pos, headerEnd - pos).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var dataStart = headerEnd + 4;
                string name = null;
                long? length = null;
                foreach (var line in headers)
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        var at = line.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                        if (at >= 0) name = line.Substring(at + 6, line.IndexOf('"', at + 6) - at - 6);
                    }
                    else if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        length = long.Parse(line.Substring(15).Trim());
                    }
                }
                // A part from a seekable stream gives its length; otherwise the data ends at the next delimiter.
                var dataEnd = length.HasValue ? dataStart + (int)length.Value : IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), dataStart);
                if (dataEnd < 0 || dataEnd > body.Length) throw new HttpError(400, "truncated multipart part " + name);
                var data = new byte[dataEnd - dataStart];
                Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                if (name != null) parts[name] = data;
                pos = IndexOf(body, delimiter, dataEnd);
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                if (data[i] != pattern[0]) continue;
                var j = 1;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
