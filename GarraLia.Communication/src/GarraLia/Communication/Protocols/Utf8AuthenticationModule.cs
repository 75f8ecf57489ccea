/*
 * Builds a Basic Authorization value from credentials encoded as UTF-8, putting "domain\" before
 * the user name when the domain is non-empty. For example, an empty domain with user "a" and
 * password "b" gives "a:b", sent as "Basic YTpi".
 */
using System;
using System.Net;
using System.Text;

namespace GarraLia.Communication.Protocols
{
	internal class Utf8AuthenticationModule
	{
		private const String MMyAuthType = "Basic";

		public static Authorization GetAuthorization(WebRequest request, ICredentials credentials)
		{
			var domain = credentials.GetCredential(request.RequestUri, MMyAuthType).Domain;
			var userName = credentials.GetCredential(request.RequestUri, MMyAuthType).UserName;
			var password = credentials.GetCredential(request.RequestUri, MMyAuthType).Password;
			var fullUsername = (domain == "" ? "" : domain + "\\") + userName + ":" + password;

			string encodedCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(fullUsername));
		
			return new Authorization("Basic " + encodedCredentials, true, MMyAuthType);
		}
	}
}
