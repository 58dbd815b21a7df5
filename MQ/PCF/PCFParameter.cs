/*
 * Base for the four PCF parameter types. NextParameter reads the type at the current offset and
 * builds the matching class, which then parses from that offset, and any other type throws.
 */
using System;

using IBM.WMQ;

namespace MQ.PCF {
	/// <summary>
	/// Summary description for PCFParameter.
	/// </summary>
	public abstract class PCFParameter : PCFHeader {
		
		public static PCFParameter NextParameter(MQMessage message) {
			int type = message.ReadInt32();
			// Rewinds over the type just read, because each constructor's Initialize reads the
			// structure from its first field.
			message.DataOffset -= 4L;
			switch (type) {
				case MQC.MQCFT_INTEGER:
					return new MQCFIN(message);
				case MQC.MQCFT_STRING:
					return new MQCFST(message);
				case MQC.MQCFT_INTEGER_LIST:
					return new MQCFIL(message);
				case MQC.MQCFT_STRING_LIST:
					return new MQCFSL(message);
				default:
					throw new Exception("Unknown type");
			}
		}

		public abstract int GetParameter();

		public abstract string GetStringValue();

		public abstract int GetType();
        
		public abstract Object GetValue();

		public abstract void SetValue(Object value);

	}
}
