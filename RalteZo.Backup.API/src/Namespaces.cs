namespace RalteZo.Backup.API
{
    /// <summary>
    /// These strings qualify every element name on the wire. Changing either one stops existing
    /// clients and services from matching the contracts. Faults deliberately use a separate
    /// namespace from ordinary data contracts.
    /// </summary>
    public class Namespaces
    {
        /// <summary>
        /// Namespace for Data Contracts
        /// </summary>
        public const string DataContract = "http://raltezo.com/backup/api";
        /// <summary>
        /// Namespace for Fault Data Contracts
        /// </summary>
        public const string FaultDataContract = "http://raltezo.com/backup/api/fault";
    }
}
