/*
 * Serializable product description read from the JSON keys typeName and isSlice; the Name property
 * is stored under the key typeName.
 */
using System;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    [Serializable]
    public class MarketingProduct
    {
        [JsonProperty("typeName")]
        public string Name { get; set; }

        [JsonProperty("isSlice")]
        public bool IsSlice { get; set; }
    }
}
