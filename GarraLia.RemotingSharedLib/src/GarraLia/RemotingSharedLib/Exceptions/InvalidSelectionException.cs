/*
 * Exception that carries only a message, passed straight to Exception.
 */
using System;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    public class InvalidSelectionException : Exception
    {
        public InvalidSelectionException(string message) : base(message) { }
    }
}
