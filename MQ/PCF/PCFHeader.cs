using IBM.WMQ;

namespace MQ.PCF {
	/// <summary>
	/// Summary description for PCFHeader.
	/// </summary>
	public abstract class PCFHeader {


		/// <summary>
		/// Fills this structure from the message, reading from its current data offset.
		/// </summary>
		public abstract void Initialize(MQMessage message);

		public abstract int Size();

		public abstract int Write(MQMessage message);
	}
}
