/*
 * Maps computers to JSON: ComputerElement carries the id, name and address, while
 * CreateComputerDto carries only the address and name, under the computerAdresse and computerName
 * keys.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class ComputerElement
    {
        #region JSON read-only properties

        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("address")]
        public String Address { get; set; }
        #endregion

        /// <summary>
        /// A null property prints as an empty slot, e.g. "Id: , Name: …".
        /// </summary>
        public override String ToString() => string.Format("Id: {0}, Name: {1}, Address: {2}", Id, Name, Address);
    }

    public class CreateComputerDto
    {
        #region JSON read-only properties

        [JsonProperty("computerAdresse")]
        public String Adresse { get; set; }

        [JsonProperty("computerName")]
        public String Name { get; set; }
        #endregion
    }
}
