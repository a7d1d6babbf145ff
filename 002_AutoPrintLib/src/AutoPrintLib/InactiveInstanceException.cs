using System;
using System.Runtime.Serialization;

namespace Zennerel.AutoPrint.Library
{
	/// <summary>
	/// The web service no longer knows this instance: it must be activated again.
	/// Thrown in the service and caught in the client, so it crosses .NET Remoting.
	/// </summary>
	[Serializable]
	public class InactiveInstanceException : Exception
	{
		public InactiveInstanceException() : base("The instance is not active.")
		{
		}

		protected InactiveInstanceException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
