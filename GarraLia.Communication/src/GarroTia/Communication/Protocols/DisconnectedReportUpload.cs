/*
 * Exposes a caller-supplied stream as a report upload; Dispose closes it and drops the reference,
 * so GetStream then returns null.
 */
using System.IO;
using GarraLia.ServiceCommon.Protocols;

namespace GarroTia.Communication.Protocols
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
            _stream?.Close();
            _stream?.Dispose();
            _stream = null;
        }

        public Stream GetStream()
        {
            return _stream;
        }
    }
}
