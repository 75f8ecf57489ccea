using System;
using System.IO;
using System.Linq;
using System.Text;
using GarraLia.Communication.Protocols;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Exceptions;
using Unity;
using Xunit;

namespace GarraLia.Communication.Tests
{
    public class HttpProtocolProviderTests
    {
        private static HttpProtocolProvider Provider(LocalServer server) =>
            Fake.Container(server.Uri, new LocalApplicationPref { AccessToken = "token-1" }).Resolve<HttpProtocolProvider>();

        [Fact]
        public void GetSaveSetConfig_RequestsRouteUnderUserUriAndParsesReply()
        {
            using (var server = new LocalServer(r => (200,
                "{\"saveSetId\":42,\"hashType\":\"SHA-1\",\"blockLength\":65536,\"cipherPadding\":\"PKCS5Padding\",\"frameFormatVersion\":2}")))
            {
                var config = Provider(server).GetSaveSetConfig(42);

                var seen = server.Requests.Single();
                Assert.Equal("GET /backup/rest/saveset/42/config", seen.Method + " " + seen.Path);
                Assert.Equal("Bearer token-1", seen.Headers["Authorization"]);
                Assert.Equal("GarroTia", seen.Headers["X-Client-Id"]);
                Assert.Equal(42, config.SaveSetId);
                Assert.Equal("SHA-1", config.HashType);
                Assert.Equal(65536, config.BlockLength);
                Assert.Equal(2, config.FrameFormatVersion);
            }
        }

        [Fact]
        public void CreateComputer_PostsJsonBodyAndParsesReply()
        {
            using (var server = new LocalServer(r => (200, "{\"id\":\"c-7\",\"name\":\"PC1\",\"address\":\"10.0.0.5\"}")))
            {
                var computer = Provider(server).CreateComputer("PC1", "10.0.0.5");

                var seen = server.Requests.Single();
                Assert.Equal("POST /backup-ws/backup/account/computer", seen.Method + " " + seen.Path);
                Assert.Equal("{\"computerAdresse\":\"10.0.0.5\",\"computerName\":\"PC1\"}", seen.Text);
                Assert.Equal("c-7", computer.Id);
            }
        }

        [Fact]
        public void SendBlocks_PostsChunkedMultipartWithHeaderThenContent()
        {
            // A frame as the backup builds it: version byte, then hash + Int32 size per block;
            // the content holds the blocks in header order.
            var block1 = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var block2 = Encoding.ASCII.GetBytes("second block");
            var header = new MemoryStream();
            using (var w = new BinaryWriter(header, Encoding.ASCII, true))
            {
                w.Write((byte)2);
                w.Write(Enumerable.Repeat((byte)0xA1, 20).ToArray()); w.Write(block1.Length);
                w.Write(Enumerable.Repeat((byte)0xB2, 20).ToArray()); w.Write(block2.Length);
            }
            var content = new MemoryStream(block1.Concat(block2).ToArray());
            header.Position = 0;

            using (var server = new LocalServer(r => (200, "")))
            {
                Provider(server).SendBlocks(null, header, content, 42, null);

                var seen = server.Requests.Single();
                Assert.Equal("POST /backup/rest/saveset/42/block", seen.Method + " " + seen.Path);
                Assert.Equal("chunked", seen.Headers["Transfer-Encoding"]);
                var boundary = seen.Headers["Content-Type"].Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
                // Latin-1 maps every byte to one char, so the binary parts survive the split.
                var body = Encoding.GetEncoding("ISO-8859-1").GetString(seen.Body);
                var parts = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
                Assert.Equal("--\r\n", parts.Last());
                var sent = parts.Skip(1).Take(parts.Length - 2).Select(p =>
                {
                    var split = p.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    return (head: p.Substring(0, split), data: Encoding.GetEncoding("ISO-8859-1").GetBytes(p.Substring(split + 4, p.Length - split - 6)));
                }).ToList();
                Assert.Equal(2, sent.Count);
                Assert.Contains("name=\"header\"", sent[0].head);
                Assert.Contains("Content-Length: " + header.Length, sent[0].head);
                Assert.Equal(header.ToArray(), sent[0].data);
                Assert.Contains("name=\"content\"", sent[1].head);
                Assert.Equal(content.ToArray(), sent[1].data);
            }
        }

        [Theory]
        [InlineData(401, typeof(AuthenticationException))]
        [InlineData(403, typeof(SuspendedAccountException))]
        [InlineData(450, typeof(SuspendedAccountException))]
        [InlineData(408, typeof(CommunicationLostException))]
        [InlineData(503, typeof(CommunicationLostException))]
        [InlineData(504, typeof(CommunicationLostException))]
        [InlineData(410, typeof(UpdateNotAvailableException))]
        public void ErrorStatus_MapsToException(int status, Type expected)
        {
            using (var server = new LocalServer(r => (status, "error text")))
            {
                var ex = Record.Exception(() => Provider(server).GetSaveSetConfig(42));
                Assert.IsType(expected, ex);
            }
        }

        [Fact]
        public void CheckComputerSerial_UnknownComputerIsNotFound()
        {
            using (var server = new LocalServer(r => (404, "")))
            {
                Assert.Throws<ComputerVerificationException>(() => Provider(server).CheckComputerSerial("SERIAL-1"));
                Assert.Equal("/backup-ws/backup/account/checkcomputer/SERIAL-1", server.Requests.Single().Path);
            }
        }
    }
}
