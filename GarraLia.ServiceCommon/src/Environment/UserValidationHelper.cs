/*
 * Asks the host to confirm an action through an event. PromptUserValidation raises
 * UserValidationNeeded with the action and a default value, and returns the subscriber's decision
 * only when a handler marked the args as handled; otherwise it returns the default. One shared
 * instance is reached through Instance.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using System;

namespace GarraLia.ServiceCommon.Environment
{
    public class UserValidationHelper : IUserValidationHelper
    {
        private static IUserValidationHelper _instance;

        /// <summary>
        /// Created on first read and reused on every later read.
        /// </summary>
        public static IUserValidationHelper Instance => _instance = _instance ?? new UserValidationHelper();

        public event EventHandler<UserValidationNeededEventArgs> UserValidationNeeded;

        private UserValidationHelper()
        {
        }

        public bool PromptUserValidation(ActionToValidate action, bool defaultValue)
        {
            UserValidationNeededEventArgs args = new UserValidationNeededEventArgs(action, defaultValue);

            OnUserValidationNeeded(args);

            if (!args.Handled)
            {
                return defaultValue;
            }

            return args.ActionAllowed;
        }

        private void OnUserValidationNeeded(UserValidationNeededEventArgs e)
        {
            // Raised with a null sender; with no subscribers nothing runs, Handled stays unset and
            // the caller gets the default.
            UserValidationNeeded?.Invoke(null, e);
        }
    }
}
