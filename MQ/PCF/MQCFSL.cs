using System;
using IBM.WMQ;

namespace MQ.PCF {
	
	/// <summary>
	/// Summary description for MQCFSL - this creates an MQCFSL, a
	/// string list parameter. Unlike the other parameters, this one must have
	/// all its strings padded to the same length as an MQMessage is written.
	/// </summary>
	public class MQCFSL : PCFParameter {
        
		int parameter;
		int stringLength;
		string[] strings;

		public MQCFSL() : base() {
		}
    
		public MQCFSL(MQMessage message) {
			Initialize(message);
		}

		public MQCFSL(int parameter, string[] strings) {
			this.strings = strings;
			this.parameter = parameter;
		}
        
		public override void Initialize(MQMessage message) {
			// Discards the type field, which NextParameter has already matched.
			message.ReadInt32();
			int length = message.ReadInt32();
			parameter = message.ReadInt32();
			message.SkipBytes(4);
			
			int stringCount = message.ReadInt32();
			stringLength = message.ReadInt32();

			// Rejects negative counts, and totals larger than the whole message, before
			// allocating; the product is taken as long so it cannot overflow int.
			if (stringCount < 0 || stringLength < 0 ||
				(long) stringCount * stringLength > message.DataLength)
				throw new Exception("Invalid string list");
  
			strings = new String[stringCount];
			for (int i = 0; i < stringCount; i++)
				strings[i] = message.ReadString(stringLength);

			// The length field covers any padding after the strings; skipping it leaves the
			// offset at the next parameter.
			int skip = length - (24 + stringCount * stringLength);
			if (skip > 0)
				message.SkipBytes(skip);
		}
        
		/// <summary>
		/// Width of the longest string; zero for an empty array.
		/// </summary>
		private int MaxStringSize() {
			int max = 0;
			for (int i = 0; i < strings.Length; i++)
				if (strings[i].Length > max)
					max = strings[i].Length;
			return max;
		}
	
		/// <summary>
		/// The 24-byte header plus every string padded to the longest, as Write writes them.
		/// </summary>
		public override int Size() {
			return 24 + strings.Length * MaxStringSize();
		}

		public override int Write(MQMessage message) {
			int max = MaxStringSize();
			
			message.WriteInt32(MQC.MQCFT_STRING_LIST);
			// Every string is padded to the longest, so the length is the 24-byte header plus
			// count times width, e.g. three strings with longest 5 give 24 + 15 = 39.
			message.WriteInt32(24 + strings.Length * max);
			message.WriteInt32(parameter);
			message.WriteInt32(0);
			message.WriteInt32(strings.Length);
			message.WriteInt32(max);
			for (int i = 0; i < strings.Length; i++) 
				message.WriteString(strings[i].PadRight(max));
			return 0;
		}
        
		public override int GetParameter() {
			return parameter;
		}
		
		public override String GetStringValue() {
			// Each string is followed by a newline; an empty list gives an empty string.
			string retval = "";
			for (int i = 0; i < strings.Length; i++)
				retval += strings[i] + "\n";
			
			return retval;
		}

		public override int GetType() {
			return MQC.MQCFT_STRING_LIST;
		}

		public override Object GetValue() {
			return strings;
		}
    
		public override void SetValue(Object value) {
			strings = (string[]) value;
		}
	}
}
