/*
 * Runs the client side of OAuth against the server at the user's preferred URI. It builds the
 * authorize URL with a fresh state, checks the redirect and trades its code for tokens; it can
 * also get tokens from a username and password, or refresh them. Every token call posts a form
 * body through CreateRequest, with Basic client authentication and proxy settings.
 * ReadResponseToken then parses the JSON credentials or turns an error body into an
 * OAuthException. SetClientSecret must run before any of these, because the client id and secret
 * come from the fields it sets.
 */
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib.OAuth;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using GarraLia.Utils.Extensions.Core;
using Unity;

using IPreferencesManager = GarraLia.ServiceCommon.Business.Preferences.IPreferencesManager;

namespace GarraLia.Communication.OAuth
{
	public class OAuthServiceProvider: IOAuthProvider
	{
		/// Set by the client
		[Dependency]
		public IUnityContainer Container { get; set; }

		/// <summary>
		/// Resolved from the container at each access, so every read of a preference goes through
		/// Resolve again.
		/// </summary>
		public IPreferencesManager Preferences => Container.Resolve<IPreferencesManager>();

		public void SetClientSecret(string clientId, string clientSecret)
		{
			_clientId = clientId;
			_clientSecret = clientSecret;
		}

		public void GetLoginUrl(out Uri startUri, out string state) {
			var baseUri = new Uri(Preferences.LocalPref.UserURI.EnsureEndsWith("/"));
		    
			// A new GUID on each call; the caller must keep it and pass it to
			// GetTokenFromRedirect, which rejects a redirect carrying any other value.
			state = Guid.NewGuid().ToString();

			// The redirect_uri here is the RedirectUrl constant, and GetTokenFromRedirect accepts
			// only URIs that start with it, so the two must stay in step.
			startUri = new Uri(baseUri, (
			    AuthorizePath +
			    "?workspace=" + Preferences.LocalPref.UserWorkspace +
			    "&client_id=" + _clientId +
			    "&redirect_uri=" + RedirectUrl +
			    "&response_type=code" +
			    "&state=" + state +
			    "&locale=" + GetLocale() +
			    "&hideToolbar=true"));
		}

		public OAuthTokenCredentials GetTokenFromRedirect(Uri redirectUri, string state)
		{
			// A null URI is an error, while a URI that is not the redirect only returns null, so a
			// caller can offer every navigated URI and treat null as not finished yet.
			if ( redirectUri == null )
			{
				throw new OAuthException("Not redirected to redirection URL", null);
			}

			if ( !redirectUri.AbsoluteUri.StartsWith(RedirectUrl) )
			{
				return null;
			}

			var queryParams = ParseQueryString(redirectUri);
			// Only the first value of each key is used; a missing key gives null.
			string actualState = queryParams.GetValues("state")?.FirstOrDefault();
			string code = queryParams.GetValues("code")?.FirstOrDefault();

			// A missing state gives null, which fails this ordinal comparison against any non-null
			// expected state.
			if ( actualState != state )
			{
				throw new OAuthException("Invalid state in redirection URL", null);
			}

			if ( string.IsNullOrEmpty(code) )
			{
				throw new OAuthException("No authorization code in redirection URL", null);
			}

			return GetToken(code, state);
		}

		public OAuthTokenCredentials GetTokenFromCredentials(string username, string password)
		{
			// Username and password are URL-encoded and the scope is left empty; the client id and
			// secret go in this body as well as in the Basic header that CreateRequest adds.
			var body = "grant_type=password" +
					  "&username=" + WebUtility.UrlEncode(username) +
					  "&password=" + WebUtility.UrlEncode(password) +
					  "&scope=" +
					  "&client_id=" + _clientId +
					  "&client_secret=" + _clientSecret;

			// The workspace is URL-encoded into the {0} of TokenFromCredPath, so only this grant
			// carries the workspace in the token URL.
			var request = CreateRequest(body, string.Format(TokenFromCredPath, WebUtility.UrlEncode(Preferences.LocalPref.UserWorkspace)));
			return ReadResponseToken(request);
		}

		public OAuthTokenCredentials RefreshToken(string refreshToken)
		{
			var body = "grant_type=refresh_token" +
					  "&refresh_token=" + refreshToken;

			var request = CreateRequest(body, TokenPath);
			// The refresh token is passed on only so that error messages can say this was a
			// refresh request.
			return ReadResponseToken(request, refreshToken);
		}
		
		private OAuthTokenCredentials GetToken(string code, string state)
		{
			// The redirect_uri must match the one sent in the authorize URL, so the same constant
			// is encoded here.
			var body = "grant_type=authorization_code"
			           + "&code=" + code
			           + "&state=" + state
			           + "&redirect_uri=" + WebUtility.UrlEncode(RedirectUrl);

			var request = CreateRequest(body, TokenPath);
			return ReadResponseToken(request);
		}
        
		/// <summary>
		/// The query argument is a relative path, optionally with a query, resolved against
		/// UserURI. The body is written before returning, so the caller can only read the response
		/// afterwards.
		/// </summary>
		private HttpWebRequest CreateRequest(string body, string query)
		{
			// The trailing slash on UserURI makes query append to the base instead of replacing its last segment.
			var url = new Uri(new Uri(Preferences.LocalPref.UserURI.EnsureEndsWith("/")), query);

			var request = (HttpWebRequest) WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";

			// The Basic header carries the client id and secret on every token request, including
			// the refresh and code grants.
			var authHeader = GetBasicAuthHeaderParam(_clientId, _clientSecret);
			request.Headers.Add(HttpRequestHeader.Authorization, authHeader);
			SetProxy(request);

			// Disposing the writer flushes the body and closes the request stream, which must
			// happen before GetResponse is called in ReadResponseToken.
			using ( var content = request.GetRequestStream() )
			using ( var writer = new StreamWriter(content) )
			{
				writer.Write(body);
			}

			return request;
		}

		/// <summary>
		/// Returns the deserialized credentials. Failures are wrapped in a plain Exception, except
		/// server error bodies, which become an OAuthException.
		/// </summary>
		private OAuthTokenCredentials ReadResponseToken(HttpWebRequest request, string refreshToken = null)
		{
		    try {
		        using ( var response = request.GetResponse() ) {
		            if ( response == null || !request.HaveResponse ){
		                throw new Exception("Failed to get tokens response. The response is null. " + (refreshToken != null ? "Refresh token request." : ""));
                    }
		                
		            using ( var stream = response.GetResponseStream() ) {
		                if ( stream == null ){
		                    throw new Exception("Failed to get tokens response. The response stream is null. " + (refreshToken != null ? "Refresh token request." : ""));
                        }
		                    
		                using ( var reader = new StreamReader(stream) ) {
                            string contents = "";
		                    try {
		                        contents = reader.ReadToEnd();
		                        // Contents is read first so that a deserialization failure can
		                        // include the raw body in its message.
		                        return JsonConvert.DeserializeObject<OAuthTokenCredentials>(contents);
		                    } catch ( Exception ex ) {
		                        throw new Exception("Failed to get tokens response. Error when deserialize content: Content= "+ contents +". " + (refreshToken != null ? "Refresh token request." : ""),ex);
		                    }
		                }
		            }
		        }
		    } catch ( WebException ex ) {
		        // A WebException without a response, such as a connection failure, has no error
		        // body to parse, so it is wrapped in a plain Exception.
		        if ( ex.Response == null )
		            throw new Exception("Failed to get webexception tokens response. The exception response is null. " + (refreshToken != null ? "Refresh token request." : ""),ex);

		        // An HTTP error status arrives as a WebException with a response; its body is read
		        // as an OAuthErrorResponse and rethrown with the error code and description.
		        using ( var stream = ((HttpWebResponse)ex.Response).GetResponseStream() ) {
		            if ( stream == null )
		                throw new Exception("Failed to get webexception tokens response. The response stream is null. " + (refreshToken != null ? "Refresh token request." : ""));

		            using ( var reader = new StreamReader(stream) ) {
		                var error = JsonConvert.DeserializeObject<OAuthErrorResponse>(reader.ReadToEnd());
		                throw new OAuthException(error.Error, error.Description, null);
		            }
		        }
		    }
		}

		/// <summary>
		/// Joins id and secret with a colon and encodes them as UTF-8 Base64: id "a" and secret "b"
		/// give "a:b", then "Basic YTpi".
		/// </summary>
		private static string GetBasicAuthHeaderParam(string clientId, string clientSecret)
		{
			var clientParam = clientId + ":" + clientSecret;
			byte[] clientBytes = Encoding.UTF8.GetBytes(clientParam);
			return "Basic " + Convert.ToBase64String(clientBytes);
		}

		/// <summary>
		/// Uri.Query begins with "?", which Substring(1) drops. Each pair splits only at its first
		/// '=' and is unescaped, and pairs without '=' are skipped: "?code=a%2Bb&amp;state=x=y"
		/// gives code "a+b" and state "x=y".
		/// </summary>
		private NameValueCollection ParseQueryString(Uri uri)
		{
			var queryParams = new NameValueCollection(4);

			var queryPart = uri.Query;
			if ( !string.IsNullOrEmpty(queryPart) )
			{
				var rawPairs = queryPart.Substring(1).Split('&');
				foreach ( var rawPair in rawPairs )
				{
					var parameter = rawPair.Split(new[] { '=' }, 2);
					if ( parameter.Length > 1 )
					{
						var name = Uri.UnescapeDataString(parameter[0]);
						var value = Uri.UnescapeDataString(parameter[1]);
						queryParams.Add(name, value);
					}
				}
			}
			return queryParams;
		}

		/// <summary>
		/// For example, a language preference of "en-US" is sent as "en_US".
		/// </summary>
		private string GetLocale()
		{
			// Replace - with _ to have nls scheme
			return Preferences.LocalPref.Language.Replace('-', '_');
		}

		/// <summary>
		/// Changes the request only when UseProxy is set. Proxy credentials are added only when
		/// both user name and password are non-empty, and the stored password is decrypted with
		/// LocalDecrypt first.
		/// </summary>
		private void SetProxy(HttpWebRequest request)
		{
			var servicePlatformFactory = Container.Resolve<ServiceCommon.IServicePlatformFactory>();
			// Check use proxy
			if ( Preferences.LocalPref.UseProxy )
			{
				var proxy = new WebProxy(Preferences.LocalPref.ProxyHostName,
					Preferences.LocalPref.ProxyTCPPort);

				if ( !string.IsNullOrEmpty(Preferences.LocalPref.ProxyUserName) && !string.IsNullOrEmpty(Preferences.LocalPref.ProxyPassword) )
				{
					proxy.UseDefaultCredentials = false;
					proxy.Credentials = new NetworkCredential(Preferences.LocalPref.ProxyUserName,
						servicePlatformFactory.Crypto.LocalDecrypt(Preferences.LocalPref.ProxyPassword),
						Preferences.LocalPref.ProxyDomain);
				}
				request.Proxy = proxy;
			}
        }

		#region Constants

		// For Android or iOS the redirect URL must starts with "com.raltezo.oauth://"
		// This is because Android use redirect to call the activity to complete the OAuth process.
		// Because the activity has to be triggered through android:scheme="xxx".
		// With Windows and Unix the redirect URL can have any value.
		// In addition the the redirect URL must end with "/"

		private const string RedirectUrl = "com.raltezo.oauth://complete/";
		/// <summary>
		/// The code and refresh grants post to TokenPath, while the password grant uses
		/// TokenFromCredPath with the workspace filled in.
		/// </summary>
		private const string AuthorizePath = "auth/oauth/authorize";
		private const string TokenPath = "auth/oauth/token";
		private const string TokenFromCredPath = "auth/oauth/token?workspace={0}";
		#endregion

		/// <summary>
		/// Set only by SetClientSecret.
		/// </summary>
		private string _clientId;
		private string _clientSecret;
	}
}
