/*
 * Wraps a request and its open body stream for one saveset, so callers can write the upload body
 * and keep the request to read the response.
 */
using System.IO;
using System.Net;
using GarraLia.ServiceCommon.Protocols;
#pragma warning disable CS1591

namespace GarraLia.Communication.Protocols
{
    public class ReportUpload : IReportUpload
    {
        private readonly HttpWebRequest _request;
        private readonly long _saveSetID;
        private Stream _stream;

        public ReportUpload(long saveSetID, HttpWebRequest request)
        {
            _saveSetID = saveSetID;
            _request = request;
            // The stream is opened here, so the request's headers must already be set before
            // construction.
            _stream = request.GetRequestStream();
        }

        public HttpWebRequest Request => _request;

        public long SaveSetID => _saveSetID;

        public Stream GetStream()
        {
            return _stream;
        }

        /// <summary>
        /// Dispose can be called more than once, and GetStream returns null afterwards.
        /// </summary>
        public void Dispose()
        {
            _stream?.Close();
            _stream?.Dispose();
            _stream = null;
        }
    }
}
