using System;
using IBM.WMQ;

namespace MQ.PCF {
	
	/// <summary>
	/// MQCFIL - an integer list parameter structure. This class wraps the
	/// equivalent MQCFIL struct.
	/// </summary>
	public class MQCFIL : PCFParameter {
        
		int parameter;
		int[] values;

		public MQCFIL() : base() {
		}
    
		public MQCFIL(int parameter, int[] values) {
			this.parameter = parameter;
			this.values = values;
		}

		public MQCFIL(MQMessage message) {
			Initialize(message);
		}

		public override int GetParameter() {
			return parameter;
		}
		
		public override String GetStringValue() {
			// Each value is followed by a newline, as MQCFSL does with its strings.
			string retval = "";
			for (int i = 0; i < values.Length; i++)
				retval += values[i] + "\n";
			return retval;
		}

		/// <summary>
		/// Returns the same type code that NextParameter matches when it builds this class from a
		/// message.
		/// </summary>
		public override int GetType() {
			return MQC.MQCFT_INTEGER_LIST;
		}

		public override Object GetValue() {
			return values;
		}

		public override void SetValue(Object value) {
			values = (int[]) value;
		}

		public void SetValues(int[] values) {
			this.values = values;
		}

		/// <summary>
		/// Writes type, length, parameter, count, then the values; returns the bytes written.
		/// </summary>
		public override int Write(MQMessage message) {
			message.WriteInt32(MQC.MQCFT_INTEGER_LIST);
			message.WriteInt32(Size());
			message.WriteInt32(parameter);
			message.WriteInt32(values.Length);
			for (int i = 0; i < values.Length; i++)
				message.WriteInt32(values[i]);
			return Size();
		}

		public override void Initialize(MQMessage message) {
			// Discards the type field, which NextParameter has already matched, and the length,
			// which follows from the count.
			message.ReadInt32();
			message.ReadInt32();
			parameter = message.ReadInt32();
			int count = message.ReadInt32();

			// Rejects a negative count, or one larger than the rest of the message, before
			// allocating.
			if (count < 0 || (long) count * 4 > message.DataLength)
				throw new Exception("Invalid integer list");

			values = new int[count];
			for (int i = 0; i < count; i++)
				values[i] = message.ReadInt32();
		}

		/// <summary>
		/// The 16-byte header plus four bytes a value.
		/// </summary>
		public override int Size() {
			return 16 + values.Length * 4;
		}
	}
}
