/*
 * Groups two Person records, client and reseller, with a MarketingProduct under the JSON keys
 * client, reseller and marketingProductInfo. The last key differs from its property name.
 */
using System;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    [Serializable]
    public class ReportStatusInfo
    {
        [JsonProperty("client")]
        public Person Client { get; set; }

        [JsonProperty("reseller")]
        public Person Reseller { get; set; }

        [JsonProperty("marketingProductInfo")]
        public MarketingProduct MarketingProduct { get; set; }
    }
}
