/*
 * Shared constants for HTTP calls: content-type strings, custom request header names and timeout
 * values.
 */
namespace GarroTia.Communication.Protocols
{
    internal static class HttpContentType
    {
        public const string ApplicationByteStream = "application/octet-stream";
        public const string ApplicationZipReport = "application/zip-report";
        public const string ApplicationZipFileGroups = "application/zip-filegroups";
        public const string ApplicationJson = "application/json";
        public const string ApplicationSoftware = "application/jumbo-software";
        public const string BinaryByteStream = "binary/octet-stream";
        /// <summary>
        /// This value ends in "=", so the boundary text is appended directly after it.
        /// </summary>
        public const string MultipartFormDataBoundary = "multipart/form-data;boundary=";
        public const string TextPlain = "text/plain";
        public const string TextXml = "text/xml";
        public const string TextXmlSavesetReportFull = "text/xml-saveset-report-full";
        public const string TextSavesetClientLog = "text/saveset-client-log";
    }

    internal static class RequestHeaders
    {
        public const string SoftVersion = "X-SoftVersion";
        public const string OldPassword = "X-OldPassword";
        public const string NewPassword = "X-NewPassword";
        public const string UtcOffset = "X-UtcOffset";
    }

    internal static class Timeouts
    {
        /// <summary>
        /// 5*60*1000 gives 300,000, which is five minutes when read as milliseconds.
        /// </summary>
        public const int Short = 5*60*1000;
        /// <summary>
        /// 20*60*1000 gives 1,200,000, which is twenty minutes in milliseconds.
        /// </summary>
        public const int Long = 20*60*1000;
        /// <summary>
        /// 20*60*1000*60 gives 72,000,000, which is twenty hours in milliseconds. It stays below
        /// int.MaxValue (2,147,483,647), so the constant product does not overflow.
        /// </summary>
        public const int Transfert = 20*60*1000*60;
    }
}
