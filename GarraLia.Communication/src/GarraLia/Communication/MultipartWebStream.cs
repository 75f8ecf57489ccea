using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils.IO;

namespace GarraLia.Communication
{
    /// <summary>
    /// http://www.w3.org/TR/html401/interact/forms.html#h-17.13.4
    /// </summary>
    public class MultipartWebStream
    {
        private readonly Stream _requestStream;
        private readonly string _targetName;

        /// <summary>
        /// A new GUID per instance, e.g. 36 characters with hyphens; it must not appear in any
        /// part's data.
        /// </summary>
        private readonly string _boundary;
        private const string HeaderContentDisposition = "Content-Disposition: form-data; name=\"{0}\"";
        private const string HeaderFileName = "filename=\"{0}\"";
        private const string HeaderContentType = "Content-Type: {0}";
      private const string HeaderContentLength = "Content-Length: {0}";

      private const string CarriageReturn = "\r\n";

        public  MultipartWebStream(HttpWebRequest request, long bps, string targetName = null)
        {
            _targetName = targetName;

            _boundary = Guid.NewGuid().ToString();

            // Unbuffered chunked sending streams the body without knowing its total length up
            // front.
            request.AllowWriteStreamBuffering = false;
            request.SendChunked = true;
            request.ContentType = "multipart/form-data;boundary=" + _boundary;
            // A bps of zero or less means no speed limit.
            _requestStream = bps > 0 ? new SpeedLimiterStream(request.GetRequestStream(), bps) : request.GetRequestStream();
        }

        public byte[] WritePart(IProcessControl processControl, string partName, Stream data, string contentType, ProgressHandler progressHandler, HashAlgorithm hashAlgorithm = null, string fileName = "")
        {
            var header = GetHeader(partName, data, contentType, fileName);

            // Each part opens with CRLF, "--", the boundary and CRLF; before the first part the
            // leading CRLF forms an empty preamble.
            Append(_requestStream, CarriageReturn + "--" + _boundary + CarriageReturn);
            Append(_requestStream, header);

            if (hashAlgorithm == null)
            {
                new StreamCopy { TargetName = _targetName }.CopyStream(processControl, data, _requestStream, progressHandler);
                // Returns null when no hash algorithm is given.
                return null;
            }

            // leaveOpen keeps the request stream usable after disposal, for later parts and the
            // closing boundary.
            using (var hashStream = new UploadHashStream(_requestStream, hashAlgorithm, true))
            {
                new StreamCopy { TargetName = _targetName }.CopyStream(processControl, data, hashStream, progressHandler);
                hashStream.CompleteHash();
                return hashStream.Hash;
            }
        }

        public byte[] WriteLastPart(IProcessControl processControl, string partName, Stream data, string contentType, ProgressHandler progressHandler, HashAlgorithm hashAlgorithm = null, string fileName = "")
        {
            var hash = WritePart(processControl, partName, data, contentType, progressHandler, hashAlgorithm, fileName);

            // The closing delimiter adds "--" after the boundary, so this must be the last write
            // on the request.
            Append(_requestStream, CarriageReturn + "--" + _boundary + "--" + CarriageReturn);
            // .NET Framework's GetResponse closes a request stream left open; Mono's waits for it,
            // so the body (and its final chunk) is closed here.
            _requestStream.Close();
            
            return hash;
        }

        /// <summary>
        /// Example: name "f", filename "a.bin", seekable 10-byte data gives: Content-Disposition:
        /// form-data; name="f";filename="a.bin" CRLF Content-Type: … CRLF Content-Length: 10 CRLF
        /// CRLF.
        /// </summary>
        private static string GetHeader(string partName, Stream data, string contentType, string fileName)
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat(HeaderContentDisposition, partName);

            
            if (!string.IsNullOrEmpty(fileName))
            {
                stringBuilder.Append(";");
                stringBuilder.AppendFormat(HeaderFileName, fileName);
            }

            stringBuilder.Append(CarriageReturn);
            stringBuilder.AppendFormat(HeaderContentType, contentType);

            if (data.CanSeek)
            {
                stringBuilder.Append(CarriageReturn);
                // Uses the full Length, not the bytes remaining from the current position.
                stringBuilder.AppendFormat(HeaderContentLength, data.Length);
            }

            stringBuilder.Append(CarriageReturn);
            stringBuilder.Append(CarriageReturn);

            return stringBuilder.ToString();
        }

        private static void Append(Stream requestStream, string message)
        {
            // ASCII turns non-ASCII characters in names and file names into '?'.
            var data = Encoding.ASCII.GetBytes(message);
            requestStream.Write(data, 0, data.Length);
        }

    }
}
