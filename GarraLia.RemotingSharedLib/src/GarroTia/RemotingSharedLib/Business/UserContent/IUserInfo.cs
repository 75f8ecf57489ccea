/*
 * Declares a user's account data: storage space, subscription, encryption, report, access and
 * profile objects, options, a storage-limit flag and a local storage ratio. BackupLocalAllowed is
 * read-only. CreateReportXml returns an XmlDocument, and GetMaxLocalStorage takes an online
 * maximum and returns a long.
 */
using System.Collections.Generic;
using System.Xml;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    public interface IUserInfo
    {
        StorageSpace StorageSpace { get; set; }
        Subscription Subscription { get; set; }
        Encryption Encryption { get; set; }
        Report Report { get; set; }
        int LocalStorageRatio { get; set; }
        bool BackupLocalAllowed
        {
            get;
        }

        ApplicationAccess ApplicationAccess { get; set; }

        bool IsLimitedStorage { get; set; }

        UserProfileAccess UserProfile { get; set; }
        List<string> Options { get; set; }
        XmlDocument CreateReportXml();

        long GetMaxLocalStorage(long maxOnlineStorage);
    }
}
