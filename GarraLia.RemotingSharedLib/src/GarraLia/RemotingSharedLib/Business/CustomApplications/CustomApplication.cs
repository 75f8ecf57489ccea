/*
 * Holds one custom application entry: a type, an Id, a name and type-specific settings kept as a
 * JSON string in Parameters. SetParameters serializes a settings object into Parameters, and
 * GetParameters turns it back into a typed item; both switch on Type, so Type must be set before
 * either call. ParseVirtualPath recovers a type from a path. RemoteSqlServerItem is one settings
 * shape, and its ToString and Create convert it to and from JSON.
 */
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace GarraLia.RemotingSharedLib.Business.CustomApplications
{
    [Serializable]
    public class CustomApplication : ICloneable
    {
        [JsonProperty(PropertyName = "Type")]
        public GroupApplicationType Type { get; set; }
        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "Parameters")]
        public string Parameters { get; set; }

        /// <summary>
        /// Searches anywhere in the path, case-sensitively, for "Custom", one whitespace character,
        /// "Applications", a backslash and then digits. For example, "Custom Applications\3\x"
        /// parses 3 as the enum's numeric value, and a path without that segment yields Standard.
        /// </summary>
        public static GroupApplicationType ParseVirtualPath(string virtualPath)
        {
            var regex = new Regex("Custom Applications".Replace(" ", "\\s") + @"\\(?<Type>\d+)");
            var match = regex.Match(virtualPath);
            if (match.Success)
            {
                var group = match.Groups["Type"];
                if (group != null)
                    return (GroupApplicationType)Enum.Parse(typeof(GroupApplicationType), group.Value);
            }

            return GroupApplicationType.Standard;
        }

        public CustomApplication()
        {
            // Type still holds its default here, so this Id always starts with "0_", and setting
            // Type later does not change it.
            Id = string.Format("{0}_{1}", (int)Type, Guid.NewGuid());
        }

        public CustomApplication(GroupApplicationType applicationType, object obj)
        {
            Type = applicationType;
            Id = string.Format("{0}_{1}", (int)Type, Guid.NewGuid());
            Parameters = JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Only the two listed types yield an item. Any other Type returns null, and so does a T
        /// that the created item is not, because of the as cast.
        /// </summary>
        public T GetParameters<T>() where T : class
        {
            switch (Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                    return RemoteSqlServerItem.Create(Parameters) as T;
                case GroupApplicationType.VMwareHypervisor:
                    return VMwareHypervisorItem.Create(Parameters) as T;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any other type leaves Parameters as it was.
        /// </summary>
        public void SetParameters(object parameters)
        {
            switch (Type)
            {
                case GroupApplicationType.RemoteSqlServer:
                    Parameters = JsonConvert.SerializeObject(parameters);
                    break;
                case GroupApplicationType.VMwareHypervisor:
                    Parameters = JsonConvert.SerializeObject(parameters);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This is a shallow copy, but every member is a string or an enum value, so the copy
        /// shares nothing mutable; it keeps the same Id.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [Serializable]
    public class RemoteSqlServerItem
    {
        public string InstanceName { get; set; }
        public string DatabaseName { get; set; }
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool WindowsAuthentication { get; set; }
        public Guid ImpersonationCredentialId { get; set; }
        public string LocalDumpPath { get; set; }
        public string RemoteDumpPath { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RemoteSqlServerItem Create(string json)
        {
            return JsonConvert.DeserializeObject<RemoteSqlServerItem>(json);
        }
    }
}
