/*
 * JSON body carrying a mail and password pair under lowercase property names.
 */
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    public class UserProfileDTO
    {
        [JsonProperty("mail")]
        public string Mail { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
