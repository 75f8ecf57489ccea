/*
 * XML root "Subscription" with the subscription start and end dates as the startDate and endDate
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable()]
    [XmlRoot("Subscription")]
    public class Subscription
    {
        [XmlAttribute(AttributeName = "startDate")]
        public DateTime SubscriptionStartDate { get; set; }

        [XmlAttribute(AttributeName = "endDate")]
        public DateTime SubscriptionEndDate { get; set; }
    }
}
