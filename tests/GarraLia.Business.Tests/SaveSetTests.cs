using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Repositories;
using Unity;
using Xunit;

namespace GarraLia.Business.Tests
{
    public class SaveSetTests
    {
        /// <summary>
        /// The licence check before a backup: refused once the subscription ended more than 30
        /// days ago, unless the edition is pro.
        /// </summary>
        [Theory]
        [InlineData(-31.5, false, false)]
        [InlineData(-29, false, true)]
        [InlineData(10, false, true)]
        [InlineData(-400, true, true)]
        public void CheckLicence_refuses_past_30_days_after_subscription_end(double daysFromEnd, bool isPro, bool expected)
        {
            var container = new UnityContainer();
            container.RegisterInstance(new SoftwareConfig { IsProVersion = isPro });
            container.RegisterInstance(Fake.Of<ISaveSetRepository>());
            var userInfo = Fake.Of<IUserInfo>(new Dictionary<string, Func<object[], object>>
            {
                ["get_SubscriptionEndDate"] = a => DateTime.Now.AddDays(daysFromEnd)
            });
            container.RegisterInstance(Fake.Of<IServiceConfig>(new Dictionary<string, Func<object[], object>>
            {
                ["get_UserInfo"] = a => userInfo
            }));

            var saveSet = new SaveSet(container, "Documents", 1);

            Assert.Equal(expected, saveSet.CheckLicence());
        }
    }
}
