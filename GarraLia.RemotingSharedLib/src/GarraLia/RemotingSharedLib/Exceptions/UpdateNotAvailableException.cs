/*
 * Serializable exception with no message or data of its own beyond what Exception supplies.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
	[Serializable]
	public class UpdateNotAvailableException : Exception
	{
		public UpdateNotAvailableException()
		{
		}

		public UpdateNotAvailableException(SerializationInfo info, StreamingContext context)
		{
		}

	}
}
