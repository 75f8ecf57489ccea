/*
 * Stores a custom application as a type, a generated id and its settings kept as a JSON string,
 * and turns that string back into a typed settings object. ParseVirtualPath reads the type number
 * out of a path. GetParameters and SetParameters choose RemoteSqlServerItem or
 * VMwareHypervisorItem by Type and round-trip them through Json.NET. Both settings classes
 * serialize each public property under its own name, so the JSON written by SetParameters is what
 * their Create methods read back.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace GarroTia.RemotingSharedLib.Business.CustomApplications
{
    [Serializable]
    public class CustomApplication
    {
        public static GroupApplicationType ParseVirtualPath(string virtualPath)
        {
            // The pattern becomes Custom\sApplications\\(?<Type>\d+): the two words, a backslash,
            // then a run of digits. For example, "X\Custom Applications\2\Y" captures "2", and
            // Enum.Parse turns it into the enum value 2 even if no member is named for it.
            string pattern = string.Format(@"{0}\\(?<Type>\d+)", "Custom Applications".Replace(" ", @"\s"));
            Regex regex = new Regex(pattern);
            // A path without that segment falls through to Standard. A null path makes Regex.Match
            // throw.
            Match match = regex.Match(virtualPath);
            if (match.Success)
            {
                Group typeGroup = match.Groups["Type"];
                // The Type group is required by the pattern, so once the match succeeds it holds
                // the digits.
                if (typeGroup != null)
                {
                    return
                        (GroupApplicationType)Enum.Parse(typeof(GroupApplicationType),
                            typeGroup.Value);
                }
            }
            return GroupApplicationType.Standard;
        }

        public CustomApplication()
        {
            // Type still holds its default here, so the id prefix is 0. Setting Type afterwards
            // does not rebuild Id.
            Id = string.Format("{0}_{1}", (int)Type, Guid.NewGuid());
        }

        public CustomApplication(GroupApplicationType applicationType, Object obj)
        {
            Type = applicationType;
            // Id takes the form "<type number>_<guid>". The object is serialized whatever the
            // type, unlike SetParameters, which handles only two types.
            Id = string.Format("{0}_{1}", (int)Type, Guid.NewGuid());
            Parameters = JsonConvert.SerializeObject(obj);
        }

        #region Properties

        [JsonProperty(PropertyName = "Type")]
        public GroupApplicationType Type { get; set; }

        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Parameters")]
        public string Parameters { get; set; }

        #endregion

        #region Methods

        public T GetParameters<T>() where T : class
        {
            // Only the two types that have a settings class deserialize. Any other Type, or a T
            // that the result can't be cast to, yields null through 'as'.
            switch (Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                    return RemoteSqlServerItem.Create(Parameters) as T;
                case GroupApplicationType.VMwareHypervisor:
                    return VMwareHypervisorItem.Create(Parameters) as T;
            }
            return null;
        }

        public void SetParameters(object parameters)
        {
            // Types other than the two handled leave Parameters unchanged.
            switch (Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                    Parameters = JsonConvert.SerializeObject(parameters);
                    break;
                case GroupApplicationType.VMwareHypervisor:
                    Parameters = JsonConvert.SerializeObject(parameters);
                    break;
            }
        }
        #endregion
    }

    [Serializable]
    public class RemoteSqlServerItem
    {
        public RemoteSqlServerItem()
        {
        }

        #region Properties
        public string InstanceName { get; set; }
        public string DatabaseName { get; set; }
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool WindowsAuthentication { get; set; }
        public Guid ImpersonationCredentialId { get; set; }
        public string LocalDumpPath { get; set; }
        public string RemoteDumpPath { get; set; }
        #endregion

        /// <summary>
        /// ToString and Create are inverses: ToString writes the JSON that Create parses back, with
        /// keys equal to the property names.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RemoteSqlServerItem Create(string json)
        {
            return JsonConvert.DeserializeObject<RemoteSqlServerItem>(json);
        }
    }

    [Serializable]
    public class VMwareHypervisorItem
    {
        #region Properties

        [JsonProperty(PropertyName = "User")]
        public string User { get; set; }

        [JsonProperty(PropertyName = "Password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "Server")]
        public string Server { get; set; }

        [JsonProperty(PropertyName = "Port")]
        public int Port { get; set; }

        [JsonProperty(PropertyName = "NfcHostPort")]
        public int NfcHostPort { get; set; }

        #endregion

        /// <summary>
        /// Same JSON round trip as RemoteSqlServerItem. Each JsonProperty name equals its property
        /// name, so the keys are the same as they would be without the attributes.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static VMwareHypervisorItem Create(string json)
        {
            return JsonConvert.DeserializeObject<VMwareHypervisorItem>(json);
        }
    }
}
