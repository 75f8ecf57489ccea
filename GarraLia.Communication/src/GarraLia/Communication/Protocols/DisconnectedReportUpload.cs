/*
 * Wraps a caller-supplied stream as an IReportUpload: GetStream returns it, and Dispose closes and
 * disposes it once and then clears it, so GetStream afterwards returns null.
 */
using System.IO;
using GarraLia.ServiceCommon.Protocols;

namespace GarraLia.Communication.Protocols
{
    internal class DisconnectedReportUpload : IReportUpload
    {
        private Stream _stream;
        public DisconnectedReportUpload(Stream stream)
        {
            _stream = stream;
        }

        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Close();
                _stream.Dispose();
                _stream = null;
            }
        }

        public Stream GetStream()
        {
            return _stream;
        }
    }
}
