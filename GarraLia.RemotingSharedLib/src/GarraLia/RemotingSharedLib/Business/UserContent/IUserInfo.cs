/*
 * Read-only view of the user's account: storage, subscription end, encryption, report alerts and
 * profile access.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.UserContent
{
    public interface IUserInfo
    {
        Storage Storage { get; }

        DateTime SubscriptionEndDate { get; }

        Encryption Encryption { get; }

        ReportAlert ReportAlert { get; }

        UserProfileAccess UserProfile { get; }

        long GetMaxLocalStorage(long maxOnlineStorage);
    }
}
