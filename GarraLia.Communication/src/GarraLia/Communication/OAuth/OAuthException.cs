/*
 * Exception for OAuth failures that carries a message, an optional inner cause and, through the
 * second constructor, an OAuthError code.
 */
using System;

namespace GarraLia.Communication.OAuth
{
    public class OAuthException : Exception
    {
        /// <summary>
        /// Error keeps its type's default value here, because only the other constructor sets it.
        /// </summary>
        public OAuthException(string message, Exception inner= null):
            base(message, inner) {
        }

        public OAuthException(OAuthError errorCode, string message, Exception inner=null):
            base(message, inner) {
            this.Error = errorCode;
        }

        public OAuthError Error { get; set; }
    }
}
