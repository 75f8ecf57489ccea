// Stand-in for the storage and account server that GarraLia.Communication talks to, written for this
// project's tests and runs. This file: the front on the public port, in front of the HttpListener.
//
// Why: the client sends some PUTs with no body and no Content-Length (SetLastAnalysisDate,
// AttachSaveSetToComputer, MigrateUserInfoEncryption; its GetResponse adds "Content-Length: 0" for POST
// only), and Mono's HttpListener answers those with 411 before any handler runs. The front copies each
// connection to the HttpListener's inner port unchanged, except that the request head gets
// "Content-Length: 0" when a PUT/POST has neither Content-Length nor Transfer-Encoding, and
// "Connection: close" so that every request arrives on its own connection and passes through here.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StorageServer
{
    public static class Front
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>A free port on 127.0.0.1 for the inner HttpListener.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Start(int publicPort, int innerPort)
        {
            var listener = new TcpListener(IPAddress.Loopback, publicPort);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Relay(client, innerPort));
                }
            }) { IsBackground = true, Name = "front" }.Start();
        }

        private static void Relay(TcpClient client, int innerPort)
        {
            using (client)
            using (var inner = new TcpClient())
            {
                try
                {
                    var outside = client.GetStream();
                    var head = ReadHead(outside);
                    if (head == null) return;
                    inner.Connect(IPAddress.Loopback, innerPort);
                    var inside = inner.GetStream();
                    var patched = Latin1.GetBytes(Patch(head));
                    inside.Write(patched, 0, patched.Length);

                    // The body (if any) goes in; the reply comes out until the HttpListener closes.
                    new Thread(() => { try { outside.CopyTo(inside); } catch (Exception) { } }) { IsBackground = true }.Start();
                    inside.CopyTo(outside);
                }
                catch (Exception)
                {
                    // The client or the listener went away: nothing left to relay.
                }
            }
        }

        /// <summary>The request line and headers, up to and including the blank line; null when the client closed first.</summary>
        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0 || head.Length > 65536) return null;
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static string Patch(string head)
        {
            var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var method = lines[0].Split(' ')[0].ToUpperInvariant();
            bool Has(string name) => lines.Any(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            var bodyLess = (method == "PUT" || method == "POST") && !Has("Content-Length") && !Has("Transfer-Encoding");
            lines.RemoveAll(l => l.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase) || l.StartsWith("Keep-Alive:", StringComparison.OrdinalIgnoreCase));
            if (bodyLess) lines.Add("Content-Length: 0");
            lines.Add("Connection: close");
            return string.Join("\r\n", lines) + "\r\n\r\n";
        }
    }
}
