using System;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Asks a client whether an action may go on. A client that answers sets ActionAllowed and
    /// Handled; until then ActionAllowed holds the default answer.
    /// </summary>
    [Serializable]
    public class UserValidationNeededEventArgs : EventArgs
    {
        public UserValidationNeededEventArgs(ActionToValidate actionToValidate, bool defaultValue)
        {
            ActionToValidate = actionToValidate;
            DefaultResult = defaultValue;
            ActionAllowed = defaultValue;
        }

        public ActionToValidate ActionToValidate { get; private set; }

        /// <summary>
        /// The answer used when nobody decides, e.g. when a prompt times out.
        /// </summary>
        public bool DefaultResult { get; private set; }

        public bool ActionAllowed { get; set; }

        public bool Handled { get; set; }

        /// <summary>
        /// Copies the answer; the action stays the target's own.
        /// </summary>
        public void CopyTo(UserValidationNeededEventArgs other)
        {
            other.ActionAllowed = ActionAllowed;
            other.Handled = Handled;
        }

        public UserValidationNeededEventArgs Copy()
        {
            var c = new UserValidationNeededEventArgs(ActionToValidate, DefaultResult);
            CopyTo(c);
            return c;
        }
    }
}
