/*
 * Links one path to a stored credential entry through its Id.
 */
using System;

namespace GarraLia.RemotingSharedLib.Impersonation
{
    [Serializable]
    public class PathCredentials
    {
        public string Path { get; set; }
        public Guid CredentialsId { get; set; }
    }
}
