/*
 * Holds a network adapter's description and name, fixed at construction, plus an up/down flag that
 * can be changed later.
 */
namespace GarraLia.ServiceCommon.Environment
{
    public class NetworkAdapterInfo
    {
        public NetworkAdapterInfo(string description, string name, bool isUp)
        {
            Description = description;
            Name = name;
            IsUp = isUp;
        }

        public string Description { get; }
        public string Name { get; }
        public bool IsUp { get; set; }
    }
}
