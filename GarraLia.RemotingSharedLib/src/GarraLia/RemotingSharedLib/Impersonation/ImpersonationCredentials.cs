/*
 * One set of logon details identified by a Guid Id, new by default; ToString gives
 * Domain\UserName, or UserName alone when Domain is empty.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Impersonation
{
    [Serializable]
    public class ImpersonationCredentials : ICloneable
    {
        public ImpersonationCredentials()
        {
            Id = Guid.NewGuid();
        }

        public ImpersonationCredentials(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Json.NET writes only this value, under the name "Password"; the plain Password property
        /// is skipped.
        /// </summary>
        [JsonProperty("Password")]
        public string EncryptedPassword { get; set; }
        [JsonIgnore]
        public string Password { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Domain) ? UserName : Domain + @"\" + UserName;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
