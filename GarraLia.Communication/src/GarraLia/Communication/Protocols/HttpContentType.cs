/*
 * Holds MIME content-type strings as constants. MultipartFormDataBoundary ends at "boundary=", so
 * a boundary value has to be appended to it.
 */
namespace GarraLia.Communication.Protocols
{
    internal static class HttpContentType
    {
        public const string ApplicationByteStream = "application/octet-stream";
        public const string ApplicationZipReport = "application/zip-report";
        public const string ApplicationZipFileGroups = "application/zip-filegroups";
        public const string ApplicationJson = "application/json";
        public const string ApplicationSoftware = "application/jumbo-software";
        public const string BinaryByteStream = "binary/octet-stream";
        public const string MultipartFormDataBoundary = "multipart/form-data;boundary=";
        public const string TextPlain = "text/plain";
        public const string TextXml = "text/xml";
        public const string TextXmlSavesetReportFull = "text/xml-saveset-report-full";
        public const string TextSavesetClientLog = "text/saveset-client-log";
    }
}
