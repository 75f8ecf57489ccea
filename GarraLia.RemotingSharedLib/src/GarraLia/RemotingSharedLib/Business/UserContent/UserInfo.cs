/*
 * Models a user's account data from JSON. Small classes map the encryption key fields, the report
 * alert, the storage limits, the login and the profile access rights, each through its
 * JsonProperty keys. UserInfo holds one of each plus a subscription end date. GetMaxLocalStorage
 * is the only logic: it scales an online limit by Storage.LocalRatio.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarraLia.RemotingSharedLib.Business.UserContent
{
	#region Encryption

	[Serializable]
    public class Encryption
	{
		#region JSON Read-only properties

		[JsonProperty("cipherKey")]
        public String CipherKey { get; set; }

		[JsonProperty("cipherKeySignature")]
        public String CipherKeySignature { get; set; }

		/// <summary>
		/// The mode travels as its enum member name through StringEnumConverter.
		/// </summary>
		[JsonProperty("encryptionMode")]
		[JsonConverter(typeof(StringEnumConverter))]
        public EncryptionMode EncryptionMode { get; set; }

		[JsonProperty("encryptionVersion")]
		public Int32 EncryptionVersion { get; set; }
		#endregion
	}
	#endregion

	#region Report Alerts
	[Serializable]
    public class ReportAlert
	{
		#region JSON Read-only properties

		[JsonProperty("sendReportType")]
		[JsonConverter(typeof(StringEnumConverter))]
        public SendReportType SendReportType { get; set; }
		#endregion

		#region Properties

		[JsonProperty(PropertyName = "mailAddress")]
        public String MailAddress { get; set; }

	    #endregion
	}
    #endregion

	#region Storages
	[Serializable]
	public class Storage
	{
		#region Json Read-only properties

		[JsonProperty(PropertyName = "storageMax")]
		public Int64 MaximumSpace { get; set; }

		/// <summary>
		/// Whole-number multiplier read by UserInfo.GetMaxLocalStorage; as an Int32 it cannot hold
		/// a fractional ratio.
		/// </summary>
		[JsonProperty(PropertyName = "localStorageRatio")]
		public Int32 LocalRatio { get; set; }

		#endregion
	}

	#endregion

	#region UserDetail
	[Serializable]
    public class UserDetail
	{
		#region JSON read-only properties

		[JsonProperty("login")]
        public String Login { get; set; }

		#endregion
	}
	#endregion

	[Serializable]
	public class UserProfileAccess
	{
		#region Properties

		[JsonProperty("restrictedAccess")]
        public Boolean IsRestrictedAccess { get; set; }

		/// <summary>
		/// The JSON key mail maps to AdministratorEmail here.
		/// </summary>
		[JsonProperty("mail")]
        public String AdministratorEmail { get; set; }

		[JsonProperty("authorizeBackup")]
        public Boolean AuthorizeBackup { get; set; }

		[JsonProperty("authorizeRestore")]
        public Boolean AuthorizeRestore { get; set; }

		[JsonProperty("password")]
        public String Password { get; set; }

		#endregion
	}

	/// <summary>
	/// The account details the client reads from the server, one request per part.
	/// </summary>
	[Serializable]
	public class UserInfo : IUserInfo
	{
		public UserDetail UserDetail { get; set; }

		public UserProfileAccess UserProfile { get; set; }

		public Encryption Encryption { get; set; }

		public DateTime SubscriptionEndDate { get; set; }

		public Storage Storage { get; set; }

		public ReportAlert ReportAlert { get; set; }

		/// <summary>
		/// The server's localStorageRatio is the multiplier from the online to the local limit.
		/// </summary>
		public long GetMaxLocalStorage(long maxOnlineStorage)
		{
			// An online limit of 10,000 with LocalRatio 3 gives 30,000. Storage must be set first
			// or this throws, and the long multiplication is unchecked by default, so a huge limit
			// wraps around instead of failing.
			return maxOnlineStorage * Storage.LocalRatio;
		}
	}
}
