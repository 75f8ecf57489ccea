/*
 * Holds a server error code with an optional message and rebuilds one from a failed web request.
 * FromException handles only a WebException: it returns an instance already stored in its Data,
 * or, for a 500 or 400 response, tries the ParseV6ErrorCode headers, then the ParseV5Head headers,
 * then an XML body with a code attribute, then the raw body text, returning null otherwise.
 * ErrorMessage picks the most specific text that was found.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
    public class JumboExceptionType
    {
        private ServerError _errorCode;

        private readonly string _message;

        [XmlIgnore]
        private string RawMErrorMessage { get; set; }

        [XmlIgnore]
        public string ErrorMessage
        {
            get
            {
                if (!String.IsNullOrEmpty(_message))
                    return _message;
                if (!String.IsNullOrEmpty(RawMErrorMessage))
                    return RawMErrorMessage;
                // Reached when neither message nor raw body is set; the enum is formatted by name
                // when the code has a member, otherwise as the number.
                return string.Format("Jumbo exception Code={0}", ErrorCode);
            }
        }

        public ServerError ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public JumboExceptionType()
        {
        }

        public JumboExceptionType(ServerError errorCode, string message = "")
        {
            ErrorCode = errorCode;
            _message = message;
        }

        public static JumboExceptionType FromException(Exception ex)
        {
            if (ex is WebException)
            {
                // An instance already stored under this key is returned without reading the
                // response.
                if (ex.Data.Contains("JumboException"))
                {
                    return (JumboExceptionType)ex.Data["JumboException"];
                }

                var response = ((WebException)ex).Response as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.InternalServerError ||
                        response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // Each parser returns null when its format is absent, so ?? tries them in
                        // this order and may still end with null.
                        return ParseV6ErrorCode(response) ?? ParseV5Head(response) ?? ParseJumboException(response);
                    }
                }
            }

            return null;
        }

        private static JumboExceptionType ParseV6ErrorCode(HttpWebResponse response)
        {
            var apiCode = response.Headers["ApiCode"];
            int apiCodeVal;

            // ApiCode must parse as an int, e.g. "42" gives (ServerError)42; the optional
            // ApiMessage header holds Base64 of UTF-8 message text.
            if (!string.IsNullOrEmpty(apiCode) && int.TryParse(apiCode, out apiCodeVal))
            {
                var message = "";
                if (!String.IsNullOrEmpty(response.Headers["ApiMessage"]))
                {
                    var apiMessage = Convert.FromBase64String(response.Headers["ApiMessage"]);
                    message = Encoding.UTF8.GetString(apiMessage);
                }
                return new JumboExceptionType((ServerError)apiCodeVal, message);
            }
            return null;
        }

        private static JumboExceptionType ParseV5Head(HttpWebResponse response)
        {
            // X-Jumbo-Error-Code wins whenever present, even if non-numeric; no message is set, so
            // ErrorMessage falls back to the generic code text.
            var errorCode = response.Headers["X-Jumbo-Error-Code"] ?? response.Headers["Error-Code"];
            int errorCodeVal;

            if (!string.IsNullOrEmpty(errorCode) && int.TryParse(errorCode, out errorCodeVal))
            {
                return new JumboExceptionType((ServerError)errorCodeVal);
            }
            return null;
        }

        private static JumboExceptionType ParseJumboException(HttpWebResponse response)
        {
            try
            {
                var resStream = response.GetResponseStream();
                if (resStream != null)
                {
                    // Rewinding lets the XML load from the start if the body was read before.
                    if (resStream.CanSeek)
                        resStream.Seek(0, SeekOrigin.Begin);

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(resStream);

                    // Only a code attribute on the root counts; a root without it gives null, and
                    // the raw body is then not tried.
                    if (doc.DocumentElement != null && doc.DocumentElement.HasAttribute("code"))
                    {
                        return new JumboExceptionType((ServerError)
                            int.Parse(doc.DocumentElement.Attributes["code"].Value));
                    }
                }

                return null;
            }
            catch
            {
                // Reached when the body is not well-formed XML or code is not an int; the body
                // text is then kept instead.
                return GetRawMessageException(response);
            }
        }

        private static JumboExceptionType GetRawMessageException(HttpWebResponse response)
        {
            JumboExceptionType ex = null;

            try
            {
                var resStream = response.GetResponseStream();

                if (resStream != null && resStream.CanSeek)
                {
                    resStream.Seek(0, SeekOrigin.Begin);

                    using (var reader = new StreamReader(resStream))
                    {
                        ex = new JumboExceptionType { RawMErrorMessage = reader.ReadToEnd() };
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure still yields an instance, with the exception message in place of
                // the body.
                ex = new JumboExceptionType { RawMErrorMessage = "Unknown jumbo exception : " + e.Message };
            }

            return ex;
        }
    }
}
