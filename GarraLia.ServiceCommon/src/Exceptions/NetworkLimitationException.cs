/*
 * Exception that takes its message from a cause exception and keeps that cause as its inner
 * exception.
 */
using System;

namespace GarraLia.ServiceCommon.Exceptions
{
	[Serializable]
	public class NetworkLimitationException : Exception
	{
		public NetworkLimitationException(Exception cause)
			: base(cause.Message, cause)
		{
		}

		public NetworkLimitationException()
		{
		}
	}
}
