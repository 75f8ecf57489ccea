using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using System;

namespace GarraLia.ServiceCommon.Environment
{
    /// <summary>
    /// Asks the interactive user to approve a VSS action through whichever UI subscribes to the
    /// event.
    /// </summary>
    public interface IUserValidationHelper
    {
        /// <summary>
        /// Delegates the VSS user validation to UI handles.
        /// </summary>
        event EventHandler<UserValidationNeededEventArgs> UserValidationNeeded;

        /// <summary>
        /// The function used to prompt for VSS user validation
        /// </summary>
        bool PromptUserValidation(ActionToValidate action, bool defaultValue = false);
    }
}
