/*
 * Pairs a saveset id with an HTTP request and opens that request's body stream as soon as it is
 * built, so a report can be written to it. Dispose closes the stream and drops it.
 */
using System;
using System.IO;
using System.Net;

namespace GarroTia.Communication.Protocols
{
    public class ReportUpload : GarraLia.ServiceCommon.Protocols.IReportUpload
    {
        private readonly HttpWebRequest _request;
        private readonly long _saveSetID;
        private Stream _stream;

        public ReportUpload(long saveSetID, HttpWebRequest request)
        {
            _saveSetID = saveSetID;
            _request = request;
            // The request stream is taken here, so the method, headers and length must already be
            // set on the request. HttpWebRequest rejects header changes once the stream has been
            // obtained.
            _stream = request.GetRequestStream();
        }

        public HttpWebRequest Request
        {
            get { return _request; }
        }

        public long SaveSetID
        {
            get { return _saveSetID; }
        }

        public Stream GetStream()
        {
            return _stream;
        }

        #region IDisposable

        public void Dispose()
        {
            // Once the stream is set to null, GetStream returns null, and a second Dispose finds
            // nothing to close.
            _stream?.Close();
            _stream?.Dispose();
            _stream = null;
        }

        #endregion
    }
}
