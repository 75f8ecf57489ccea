using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.DTO
{
    /// <summary>
    /// Restore parameters.
    /// </summary>
    public class RestoreParameters : AParametersBase
    {
        /// <summary>
        /// Contains the mounting point mapping for BMR.
        /// </summary>
        public IDictionary<string, string> VolumeMappingBMR;

        /// <summary>
        /// Gets or sets the restoration time info.
        /// </summary>
        public RestorationsInfo ReportsInfo { get; set; }

        /// <summary>
        /// Gets or sets the transport mechanism.
        /// </summary>
        public IRestoreCommProvider CommunicationTransport { get; set; }

        /// <summary>
        /// Gets or sets destination directory string
        /// </summary>
        public string RestorePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether restore path is too long for windows maxpath sementic
        /// </summary>
        public bool HasPathTooLong { get; set; }

        /// <summary>
        /// Gets the restore service instance parameters
        /// </summary>  
        public RestoreOptions Options { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the restore is for a selection.
        /// </summary>
        public bool IsRestoreSelection { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreParameters"/> class.
        /// </summary>
        /// <param name="restoreOptions">the restore instance parameters</param>
        public RestoreParameters(RestoreOptions restoreOptions)
        {
            // Options can only be set through this constructor. The other members are left for the
            // caller to fill in; VolumeMappingBMR is a public field and starts out null.
            Options = restoreOptions;
        }
    }
}
