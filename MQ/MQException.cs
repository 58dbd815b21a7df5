using System;

namespace MQ
{
	/// <summary>
	/// Thrown when an MQ call does not complete; carries the call's completion code and reason.
	/// </summary>
	public class MQException: Exception
	{
		public int CompletionCode;
		public int Reason;

		public MQException(int compCode, int reason)
			: base("MQ call failed: completion code " + compCode + ", reason " + reason)
		{
			CompletionCode = compCode;
			Reason = reason;
		}
	}
}
