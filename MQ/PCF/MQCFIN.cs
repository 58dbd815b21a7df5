/*
 * Represents one integer PCF parameter as a fixed 16-byte structure of four ints: type, length,
 * parameter id and value. Initialize reads that layout from the message's current offset, where
 * NextParameter leaves it. The static Write emits the same layout, so an integer can be added
 * without building an object.
 */
using System;
using IBM.WMQ;

namespace MQ.PCF {

	/// <summary>
	/// Summary description for MQCFIN.
	/// </summary>
	public class MQCFIN : PCFParameter {
        
		int parameter;
		int value;

		public MQCFIN() {
			this.parameter = 0;
			this.value = 0;
		}

		public MQCFIN(int parameter, int value) {
			this.parameter = parameter;
			this.value = value;
		}

		public MQCFIN(MQMessage message) {
			Initialize(message);
		}

		public override int GetParameter() {
			return parameter;
		}

		public override string GetStringValue() {
			return value.ToString();
		}
            
		public override int GetType() {
			return MQC.MQCFT_INTEGER;
		}
        
		public override Object GetValue() {
			return value;
		}

		public override void Initialize(MQMessage message) {
			// Discards the type and the fixed length fields.
			message.ReadInt32();
			message.ReadInt32();
			parameter = message.ReadInt32();
			value = message.ReadInt32();
		}

		public void SetValue(int value) {
			this.value = value;
		}
	
		public override void SetValue(Object value) {
			this.value = (int) value;
		}

		public override int Size() {
			return 16;
		}

		public override String ToString() {
			return "Parameter: " + parameter + " ,Value: " + value; 
		}
    
		public override int Write(MQMessage message) {
			return Write(message, parameter, value);
		}
        
		/// <summary>
		/// Returns the bytes written, which is always 16 and matches Size.
		/// </summary>
		public static int Write(MQMessage message, int parameter, int value) {
			message.WriteInt32(MQC.MQCFT_INTEGER);
			message.WriteInt32(16);
			message.WriteInt32(parameter);
			message.WriteInt32(value);
			return 16;
		}
	}
}
