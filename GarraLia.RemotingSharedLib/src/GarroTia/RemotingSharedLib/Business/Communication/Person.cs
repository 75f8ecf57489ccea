/*
 * Serializable contact record mapped to camel-case JSON keys. FullName joins the first and last
 * name with one space, so FirstName "A" with a null LastName gives "A ".
 */
using System;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    [Serializable]
    public class Person
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        public string FullName
        {
            get { return FirstName + " " + LastName; }
        }
    }
}
