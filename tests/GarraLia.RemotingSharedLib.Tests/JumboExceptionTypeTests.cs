using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GarraLia.RemotingSharedLib.Exceptions;
using Xunit;

namespace GarraLia.RemotingSharedLib.Tests
{
    public class JumboExceptionTypeTests
    {
        /// <summary>
        /// Answers one request on 127.0.0.1 with the given status, header and body, and returns
        /// the exception the client request throws.
        /// </summary>
        private static Exception RequestFailure(int status, string body, params string[] headers)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                var server = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = status;
                    for (int i = 0; i < headers.Length; i += 2)
                        context.Response.AddHeader(headers[i], headers[i + 1]);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });

                var request = WebRequest.Create("http://127.0.0.1:" + port + "/ws");
                var failure = Record.Exception(() => request.GetResponse().Dispose());
                server.Wait(5000);
                return failure;
            }
            finally
            {
                listener.Close();
            }
        }

        [Theory]
        [InlineData(400, "", "X-Jumbo-Error-Code", "53701", "Error-Code", "7", ServerError.ReportNotFound)]
        [InlineData(500, "", "ApiCode", "x", "Error-Code", "7", ServerError.InvalidPassword)]
        [InlineData(500, "<error code=\"4\"/>", "ApiCode", "", "Other", "", ServerError.ComputerNameAlreadyExist)]
        public void ServerErrorsAreDecodedFromHeadersThenBody(int status, string body, string header1, string value1,
            string header2, string value2, ServerError code)
        {
            var jumbo = JumboExceptionType.FromException(RequestFailure(status, body, header1, value1, header2, value2));

            Assert.Equal(code, jumbo.ErrorCode);
            Assert.Equal("Jumbo exception Code=" + code, jumbo.ErrorMessage);
        }

        [Fact]
        public void ApiCodeComesWithABase64Utf8Message()
        {
            var text = "Saveset déjà présent";
            var failure = RequestFailure(500, "<error code=\"4\"/>",
                "ApiCode", "1", "ApiMessage", Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), "Error-Code", "7");

            var jumbo = JumboExceptionType.FromException(failure);

            Assert.Equal(ServerError.DuplicateSaveset, jumbo.ErrorCode);
            Assert.Equal(text, jumbo.ErrorMessage);
        }

        [Fact]
        public void OtherFailuresAreNotDecoded()
        {
            Assert.Null(JumboExceptionType.FromException(RequestFailure(404, "", "ApiCode", "7")));
            // A body that is not XML is kept as text only when the response stream can seek,
            // which a live response stream cannot.
            Assert.Null(JumboExceptionType.FromException(RequestFailure(500, "proxy down")));
            Assert.Null(JumboExceptionType.FromException(new InvalidOperationException()));
        }
    }
}
