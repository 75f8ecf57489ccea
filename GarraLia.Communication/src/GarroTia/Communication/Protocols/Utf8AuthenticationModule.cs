using System;
using System.Net;
using System.Text;

namespace GarroTia.Communication.Protocols
{
    internal class Utf8AuthenticationModule
    {
        private const string MMyAuthType = "Basic";

        public static Authorization GetAuthorization(WebRequest request, ICredentials credentials)
        {
            string domain = credentials.GetCredential(request.RequestUri, MMyAuthType).Domain;
            string userName = credentials.GetCredential(request.RequestUri, MMyAuthType).UserName;
            string password = credentials.GetCredential(request.RequestUri, MMyAuthType).Password;

            string usernamePassword = (domain == "" ? "" : domain + "\\") + userName + ":" + password;

            // UTF-8 keeps non-ASCII characters in user names and passwords intact before encoding.
            string authenticationString = Convert.ToBase64String(Encoding.UTF8.GetBytes(usernamePassword));

            // Passing true marks the authorization as finished, so no further challenge exchange
            // follows.
            return new Authorization("Basic " + authenticationString, true, MMyAuthType);
        }
    }
}
