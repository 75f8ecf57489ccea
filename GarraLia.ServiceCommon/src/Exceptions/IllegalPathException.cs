/*
 * Marks a bad path; ExceptionDefinition maps it to BadPath with its invalid-path-characters code.
 */
using System;

namespace GarraLia.ServiceCommon.Exceptions
{
	[Serializable]
	public class IllegalPathException : Exception
	{
		public IllegalPathException(Exception cause) : base(cause.Message, cause)
		{
		}

		public IllegalPathException()
		{
		}
	}
}
