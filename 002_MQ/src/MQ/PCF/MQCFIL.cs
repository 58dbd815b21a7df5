using System;
using IBM.WMQ;

namespace MQ.PCF {
	
	/// <summary>
	/// MQCFIL - an integer list parameter structure. This class wraps the
	/// equivalent MQCFIL struct.
	/// </summary>
	public class MQCFIL : PCFParameter {
        
		public MQCFIL() : base() {
		}
    
		public MQCFIL(MQMessage message) {
			throw new Exception("Not yet implemented");
		}

		public override int GetParameter() {
			throw new Exception("Not yet implemented");
		}
		
		public override String GetStringValue() {
			throw new Exception("Not yet implemented");
		}

		/// <summary>
		/// Returns the same type code that NextParameter matches when it builds this class from a
		/// message.
		/// </summary>
		public override int GetType() {
			return MQC.MQCFT_INTEGER_LIST;
		}

		public override Object GetValue() {
			throw new Exception("Not yet implemented");
		}

		public override void SetValue(Object value) {
			throw new Exception("Not yet implemented");
		}

		public void SetValues(int[] values) {
			throw new Exception("Not yet implemented");
		}

		public override int Write(MQMessage message) {
			throw new Exception("Not yet implemented");
		}

		public override void Initialize(MQMessage message) {
			throw new Exception("Not yet implemented");
		}

		public override int Size() {
			throw new Exception("Not yet implemented");
		}
	}
}
