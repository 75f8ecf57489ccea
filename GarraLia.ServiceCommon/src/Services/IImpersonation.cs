namespace GarraLia.ServiceCommon.Services
{
    using System;
    using System.Collections.Generic;
    using RemotingSharedLib;
    using RemotingSharedLib.Impersonation;

    /// <summary>
    /// Interface for the impersonation aspect of the service
    /// </summary>
    public interface IImpersonation
    {
        /// <summary>
        /// Network share credentials requested event
        /// </summary>
        event EventHandler<NetworkShareCredentialsNeededEventArgs> NetworkShareCredentialsNeeded;

        /// <summary>
        /// Suppress impersonation
        /// </summary>
        /// <returns>The suppression context</returns>
        IDisposable Suppress();

        /// <summary>
        /// Suppress credentials prompting
        /// </summary>
        /// <returns>The suppression context</returns>
        IDisposable SuppressPromptCredentials();

        /// <summary>
        /// Revert to previous impersonation context (to use when impersonation is managed by Impersonator instead of IDispose)
        /// </summary>
        void Revert();

        /// <summary>
        /// Test if exception has to do with authentication
        /// </summary>
        /// <param name="ex">Encountered exception</param>
        /// <returns>True if is access exception</returns>
        bool IsAccessException(Exception ex);

        /// <summary>
        /// Mapped a remote path to the drive letter
        /// </summary>
        /// <param name="path">Path</param>
        void EnsureDriveMapped(string path);

        /// <summary>
        /// Gets whether the specified path has a credentials associated with it, and thus needs impersonation.
        /// </summary>
        /// <param name="path">Volume path</param>
        /// <param name="accessException">Access denied exception</param>
        /// <returns>True if it needs impersonation</returns>
        bool ForPath(string path, Exception accessException);

        /// <summary>
        /// Refresh network connections cached
        /// </summary>
        void RefreshDriveMappingCache();

        /// <summary>
        /// Refresh a user associated network connections cached
        /// </summary>
        /// <param name="sid">The user SID</param>
        void RefreshDriveMappingCache(string sid);

        /// <summary>
        /// Gets the drive mapping associated with a user
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <returns>The user drive mapping indexed with drive letters</returns>
        Dictionary<string, string> GetDriveMapping(string sid);

        /// <summary>
        /// Check credentials validity for a path, prompt for credentials if necessary
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <param name="credentials">Credentials to test</param>
        /// <returns>False if the credentials are not validated, true if the credentials are validated, null if the process had to be interrupted</returns>
        bool? CheckCredentials(string path, ImpersonationCredentials credentials);

        /// <summary>
        /// Check credentials validity for a path
        /// </summary>
        /// <param name="credentials">Credentials to test</param>
        /// <returns>False if the credentials are not validated</returns>
        bool CheckCredentials(ImpersonationCredentials credentials);

        /// <summary>
        /// Execute an action within the context of this object's logged on user
        /// </summary>
        /// <param name="action">Action to perform</param>
        /// <param name="path">Path to validate credentials for (null if not necessary)</param>
        void Execute(Action action, string path);

        /// <summary>
        /// Execute a function within the context of this object's logged on user
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">Function to perform</param>
        /// <param name="path">Path to validate credentials for (null if not necessary)</param>
        /// <returns>Function result</returns>
        T Execute<T>(Func<T> action, string path);

        /// <summary>
        /// Execute a function within the context of this object's logged on user
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">Function to perform</param>
        /// <param name="path">Path to validate credentials for (null if not necessary)</param>
        /// <param name="vssRoot">The vss root</param>
        /// <param name="pathRoot">The path root</param>
        /// <returns>Function result</returns>
        T Execute<T>(Func<T> action, string path, string vssRoot, string pathRoot);

        /// <summary>
        /// Gets the identity of the current thread
        /// </summary>
        /// <returns>The SID if impersonation is enabled, username otherwise</returns>
        string GetCurrentIdentity();

        /// <summary>
        /// Create a windows impersonation context for the specified cred
        /// </summary>
        /// <returns>Disposable impersonation context</returns>
        IDisposable CreateWindowsImpersonationContext(Guid credId);

        /// <summary>
        /// Start the process within the impersonation context
        /// </summary>
        /// <param name="command"></param>
        /// <param name="cred"></param>
        void StartProcess(string command, ImpersonationCredentials cred);
    }
}
