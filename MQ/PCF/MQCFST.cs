/*
 * Represents a string PCF parameter: a 20-byte header of type, length, parameter id, a zero field
 * and the string length, followed by the text padded with zero bytes to a multiple of four. Size
 * and Write compute the same padded length, and Initialize skips that padding so the next
 * parameter starts on its boundary.
 */
using System;
using IBM.WMQ;

namespace MQ.PCF {

	/// <summary>
	/// Summary description for MQCFST.
	/// </summary>
	public class MQCFST : PCFParameter {
        
		int parameter;
		string text;
	
		public MQCFST() : base() {
		}
    
		public MQCFST(int parameter, string text) {
			this.parameter = parameter;
			this.text = text;
		}

		public MQCFST(MQMessage message) {
			Initialize(message);
		}

		public override void Initialize(MQMessage message) {
			message.ReadInt32();
			int length = message.ReadInt32();
			parameter = message.ReadInt32();
			message.ReadInt32();
			int stringLength = message.ReadInt32();
			// DataLength counts the unread bytes, so a negative or oversized length is rejected
			// before the read.
			if (stringLength < 0 || stringLength > message.DataLength)
				throw new Exception("Invalid string length");
			text = message.ReadString(stringLength);
            
			// skip any padding at end
			int skip = length - (20 + stringLength);

			// For a header length of 28 and a stringLength of 5, skip is 3, which is the padding
			// Write adds.
			if (skip > 0)
				message.SkipBytes(skip);
		}
        
		public override int GetParameter() {
			return parameter;
		}

		public override String GetStringValue() {
			return text;
		}

		public override int GetType() {
			return MQC.MQCFT_STRING;
		}

		public override Object GetValue() {
			return text;
		}

		public void SetString(string text) {
			this.text = text;
		}
            
		public override void SetValue(Object value) {
			this.text = (String) value;
		}
        
		public override int Size() {
			// For a 5-character text, padding is (4 - 1) % 4 = 3, giving 28; for 4 characters, the
			// outer % 4 turns 4 into 0, giving 24.
			int padding = (4 - (text.Length % 4)) %4; // makes sure it is padded correctly
			return 20 + text.Length + padding;
		}
        
		public override String ToString() {
			return "Parameter: " + parameter + ", Value: " + text;
		}
    
		public override int Write(MQMessage message) {
			return Write(message, parameter, text);
		}
        
		public static int Write(MQMessage message, int parameter, string text) {
			message.WriteInt32(MQC.MQCFT_STRING);
			int padding = (4 - (text.Length % 4)) %4; // makes sure it is padded correctly
			message.WriteInt32(20 + text.Length + padding);
			message.WriteInt32(parameter);
			message.WriteInt32(0);
			message.WriteInt32(text.Length);
			message.WriteString(text);
			message.Write(new byte[padding]);
			return 0;
		}
	}
}
