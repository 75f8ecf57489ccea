/*
 * Base for Castle DynamicProxy interceptors that retry a proxied call. It provides two shared
 * helpers: rewinding stream arguments so a retried call reads them from the start, and refreshing
 * the OAuth tokens kept in preferences. Token refreshes are serialised across all instances by one
 * static lock. Dependencies are injected as Unity properties.
 */
using System;
using System.IO;
using Castle.DynamicProxy;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using Unity;

namespace GarraLia.Communication.Interceptors
{
    public abstract class InterceptorBase : IInterceptor
    {
        /// <summary>
        /// Static, so every instance of every subclass shares it; concurrent failures refresh one
        /// after another.
        /// </summary>
        private static readonly object _refreshLockStatic = new object();

        internal readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        [Dependency]
        public IOAuthProvider OAuthProvider { get; set; }

        [Dependency]
        public IServicePlatformFactory ServicePlatformFactory { get; set; }

        [Dependency]
        public IPreferencesManager Preferences { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        public abstract void Intercept(IInvocation invocation);

        /// <summary>
        /// Streams that cannot seek are left where they are, so a retry sees them at their current
        /// position.
        /// </summary>
        internal void RewindStreams(IInvocation invocation)
        {
            foreach (var arg in invocation.Arguments)
            {
                if (arg is Stream s)
                {
                    if (s.CanSeek)
                    {
                        s.Seek(0, SeekOrigin.Begin);
                    }
                }
                else
                {
                    // For a StreamReader the base stream is moved, and any text the reader
                    // has already buffered is discarded.
                    if (arg is StreamReader sr && sr.BaseStream.CanSeek)
                    {
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);
                        sr.DiscardBufferedData();
                    }
                }
            }
        }

        /// <summary>
        /// If a stored password exists, it exchanges the user name and decrypted password for
        /// tokens. Otherwise it decrypts the stored refresh token and asks the provider for new
        /// tokens. Either way the new tokens are saved and true is returned. It returns false when
        /// neither a password nor a refresh token is stored, or after any exception. An
        /// OAuthException also clears the stored tokens and raises Disconnected when IMessage is
        /// registered; other exceptions are only logged.
        /// </summary>
        internal bool RefreshOAuthToken()
        {
            lock (_refreshLockStatic)
            {
                // Tags every log line of this attempt so concurrent attempts can be told apart.
                var refreshAttempt = Guid.NewGuid();
                Logger.Info($"{refreshAttempt} /Start OAuth refresh tokens");
                var unencryptedRefreshToken = string.Empty;

                try
                {
                    OAuthTokenCredentials credentials;

                    var localPref = Preferences.LocalPref;
                    if (!string.IsNullOrWhiteSpace(localPref.UserPassword))
                    {
                        // Migration of old authentication
                        credentials =
                            OAuthProvider.GetTokenFromCredentials(localPref.UserName,
                                ServicePlatformFactory.Crypto.LocalDecrypt(localPref.UserPassword));
                        SaveCredential(credentials);
                        Logger.Info($"{refreshAttempt} /Authentification migrated to OAuth, new access token expiration date is {credentials.TokenExpirationDateUtc.ToLocalTime()}");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(localPref.RefreshToken))
                        {
                            // Returning from inside the try still runs the finally block, so the
                            // end log line is written.
                            return false;
                        }

                        unencryptedRefreshToken = ServicePlatformFactory.Crypto.LocalDecrypt(localPref.RefreshToken);

                        Logger.Info($"{refreshAttempt} /Refresh access token");

                        credentials = OAuthProvider.RefreshToken(unencryptedRefreshToken);

                        Logger.Info($"{refreshAttempt} /Saving new tokens");

                        SaveCredential(credentials);
                        Logger.Info($"{refreshAttempt} /OAuth token is refreshed, new access token expiration date is {credentials.TokenExpirationDateUtc.ToLocalTime()}");
                    }

                    return true;
                }
                catch (OAuth.OAuthException ex)
                {
                    Logger.Warn(
                        $"{refreshAttempt} /Cannot refresh access token, {ex.Message}");

                    // Remove current stored credential and set setting to logout
                    SaveCredential(null);
                    if (Container.IsRegistered<IMessage>())
                    {
                        Container.Resolve<IMessage>().RaiseDisconnected();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"{refreshAttempt} / Cannot refresh OAuth token, {ex.Message}");
                }
                finally
                {
                    Logger.Info($"{refreshAttempt} /End of OAuth refresh tokens");
                }

                // Reached only after one of the catch blocks has run.
                return false;
            }
        }

        /// <summary>
        /// Delegates to IServiceConfig when it is registered. Otherwise it encrypts each token
        /// locally and writes both to preferences. null clears both tokens.
        /// </summary>
        private void SaveCredential(OAuthTokenCredentials credentials)
        {
            if (Container.IsRegistered<IServiceConfig>())
            {
                Container.Resolve<IServiceConfig>().SetPreferencesOAuthToken(credentials);
            }
            else
            {
                Preferences.SetLocalPrefAccessToken(credentials != null ? ServicePlatformFactory.Crypto.LocalEncrypt(credentials.AccessToken) : null);
                Preferences.SetLocalPrefRefreshToken(credentials != null ? ServicePlatformFactory.Crypto.LocalEncrypt(credentials.RefreshToken) : null);
            }
        }
    }

}
