using IBM.WMQ;

namespace MQ
{
	/// <summary>
	/// Summary description for MQDistributionList.
	/// </summary>
	public class MQDistributionListItem
	{
		/// <summary>
		/// Zero codes and empty names until a delivery result fills them.
		/// </summary>
		public int CompletionCode = 0;
		public int ReasonCode = 0;
		public string QueueName = "";
		public string QueueManagerName = "";
	}
}
