using System;
using System.IO;
using System.Globalization;
using System.Collections;

namespace MQ
{
	/// <summary>
	/// Summary description for MQMessage.
	/// </summary>
	public class MQMessage: MQBaseObject
	{
		/// <summary>
		/// The reader and writer share this one stream and its single position. After writing, call
		/// Seek(0) or set DataOffset before reading back, or reads start at the end and return
		/// nothing.
		/// </summary>
		private MemoryStream memoryStream;
		private BinaryWriter binaryWriter;
		private BinaryReader binaryReader;
	
		private System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
	internal MQBase.MQMD mqmd = new MQBase.MQMD();
  
		/// <summary>
		/// Every descriptor field is filled so that each fixed-length buffer exists before the
		/// struct is marshalled to MQPUT or MQGET. ClearMessage runs first, so a new message starts
		/// with an empty body.
		/// </summary>
		public MQMessage()
		{
			ClearMessage();

			mqmd.strucId = new char[] {'M','D',' ',' '};
			mqmd.version = MQBase.MQMD_VERSION_2;

			mqmd.report = MQBase.MQRO_NONE;
			mqmd.msgType = MQBase.MQMT_DATAGRAM;
			mqmd.expiry = MQBase.MQEI_UNLIMITED;
			mqmd.feedback = MQBase.MQFB_NONE;
			mqmd.encoding = MQBase.MQENC_NATIVE;
			mqmd.codedCharacterSetId = MQBase.MQCCSI_Q_MGR;
			mqmd.format = MQBase.StringToASCIIBuffer("        ",MQBase.MQ_FORMAT_LENGTH);
			mqmd.priority = MQBase.MQPRI_PRIORITY_AS_Q_DEF;
			mqmd.persistence = 2;
			mqmd.msgId = new byte[MQBase.MQ_MSG_ID_LENGTH];
			mqmd.correlId = new byte[MQBase.MQ_CORREL_ID_LENGTH];
			mqmd.backoutCount = 0;
			mqmd.replyToQName = MQBase.StringToASCIIBuffer("",MQBase.MQ_Q_NAME_LENGTH);
			mqmd.replyToQMgrName = MQBase.StringToASCIIBuffer("",MQBase.MQ_Q_MGR_NAME_LENGTH);
			mqmd.userId = MQBase.StringToASCIIBuffer("",MQBase.MQ_USER_ID_LENGTH);
			mqmd.accountingToken = new byte[MQBase.MQ_ACCOUNTING_TOKEN_LENGTH];
			mqmd.applIdentityData = MQBase.StringToASCIIBuffer("",MQBase.MQ_APPL_IDENTITY_DATA_LENGTH);
			mqmd.putApplType = MQBase.MQAT_NO_CONTEXT;
			mqmd.putApplName = MQBase.StringToASCIIBuffer("",MQBase.MQ_PUT_APPL_NAME_LENGTH);
			mqmd.putDate = MQBase.StringToASCIIBuffer("",MQBase.MQ_PUT_DATE_LENGTH);
			mqmd.putTime = MQBase.StringToASCIIBuffer("",MQBase.MQ_PUT_TIME_LENGTH);
			mqmd.applOriginData = new char[MQBase.MQ_APPL_ORIGIN_DATA_LENGTH];
       
			mqmd.groupId = new byte[MQBase.MQ_GROUP_ID_LENGTH];
			mqmd.msgSequenceNumber = 1;
			mqmd.offset = 0;
			mqmd.msgFlags = MQBase.MQMF_NONE;
			mqmd.originalLength = MQBase.MQOL_UNDEFINED;
      
		}

		/// <summary>
		/// Get the buffer from the message. This is an internal method used by MQQueue.
		/// </summary>
		/// <returns>Byte array of buffer</returns>
		public byte[] GetBuffer()
		{
			// ToArray copies only the bytes written (Length, not capacity) and ignores the current
			// position. A 100-byte body that has been half read still yields all 100 bytes.
			return memoryStream.ToArray();
		}

		/// <summary>
		/// Removes the content from the message.
		/// MQGET does this before retrieving a new message.
		/// </summary>
		public void ClearMessage()
		{
			// This replaces the stream instead of truncating it. The reader and writer are rebuilt
			// so that neither keeps pointing at the old stream. Get relies on this before it
			// writes the received bytes.
			memoryStream = new MemoryStream();
			binaryReader = new BinaryReader(memoryStream);
			binaryWriter = new BinaryWriter(memoryStream);
		}

		/// <value>
		/// Gets the message length.
		/// </value>
		public int MessageLength
		{
			get	{ return (int) memoryStream.Length; }
		}

		/// <value>
		/// Get the unread part of the message.
		/// </value>
		public int DataLength
		{
			// These are the bytes left from the current position to the end. For example, a
			// 100-byte message read up to position 40 gives 60.
			get	{ return (int) (MessageLength - memoryStream.Position); }
		}

		/// <summary>
		/// Seek to a position in the message
		/// </summary>
		/// <param name="offset">Offset from message beginning </param>
		public void Seek(int offset)
		{
			// This sets an absolute position, while SkipBytes moves relative to the current one. A
			// position past the end is accepted, and later reads return nothing. A negative
			// position throws ArgumentOutOfRangeException.
			memoryStream.Position = offset;
		}

		/// <summary>
		/// Skips reading a number of bytes
		/// </summary>
		/// <param name="size">Number of bytes to skip</param>
		public void SkipBytes(int size)
		{
			memoryStream.Position += size;
		}

		/// <summary>
		/// Writes a string to a message
		/// </summary>
		/// <param name="value">String value of DotNet String type</param>
		public void WriteString(string value)
		{
			// Each character becomes one ASCII byte, and characters outside ASCII are replaced. No
			// length prefix is written, so the reader must already know how many bytes to pass to
			// ReadString.
			binaryWriter.Write(encoder.GetBytes(value));
		}

		public void Write(byte[] data, int length)
		{
			binaryWriter.Write(data, 0, length);
		}

		public void Write(byte[] data)
		{
			binaryWriter.Write(data);
		}

		public byte[] Read(int count)
		{
			return binaryReader.ReadBytes(count);
		}

		public void WriteInt16(Int16 value)
		{
			// BinaryWriter always writes little-endian, whatever the descriptor's encoding field
			// says.
			binaryWriter.Write(value);
		}

		public void WriteInt64(Int64 value)
		{
			binaryWriter.Write(value);
		}

		public void WriteInt32(Int32 value)
		{
			binaryWriter.Write(value);
		}

		public void WriteUInt16(UInt16 value)
		{
			binaryWriter.Write(value);
		}

		public void WriteUInt32(UInt32 value)
		{
			binaryWriter.Write(value);
		}

		public void WriteUInt64(UInt64 value)
		{
			binaryWriter.Write(value);
		}

		public void WriteFloat(float value)
		{
			binaryWriter.Write(value);
		}

		public void WriteDouble(double value)
		{
			binaryWriter.Write(value);
		}

		public void WriteDecimal(decimal value)
		{
			binaryWriter.Write(value);
		}

		public void WriteByte(byte value)
		{
			binaryWriter.Write(value);
		}

		public void WriteBoolean(bool value)
		{
			binaryWriter.Write(value);
		}

		public string ReadString(int length)
		{
			// ReadBytes returns fewer bytes than asked near the end of the stream. GetString with
			// the requested length then throws, and that is turned into EndOfStreamException.
			byte[] bytes = Read(length);
			try
			{
				return encoder.GetString(bytes,0,length);
			}
			catch(System.ArgumentOutOfRangeException e)
			{
				throw new System.IO.EndOfStreamException("End of message reached", e);
			}
		}

		public bool ReadBoolean()
		{
			return binaryReader.ReadBoolean();
		}

		public char ReadChar()
		{
			// This decodes with BinaryReader's default UTF-8, unlike ReadString, which uses ASCII.
			return binaryReader.ReadChar();
		}

		public Int32 ReadInt32()
		{
			return binaryReader.ReadInt32();
		}
	
		public UInt32 ReadUInt32()
		{
			return binaryReader.ReadUInt32();
		}

		public Int16 ReadInt16()
		{
			return binaryReader.ReadInt16();
		}

		public UInt16 ReadUInt16()
		{
			return binaryReader.ReadUInt16();
		}

		public Int64 ReadInt64()
		{
			return binaryReader.ReadInt64();
		}

		public UInt64 ReadUInt64()
		{
			return binaryReader.ReadUInt64();
		}

    public string Format
    {
      // The descriptor keeps the format as a fixed-length buffer of MQ_FORMAT_LENGTH characters,
      // converted on every get and set.
      get { return MQBase.ASCIIBufferToString(mqmd.format,MQBase.MQ_FORMAT_LENGTH); }
      set	{ mqmd.format = MQBase.StringToASCIIBuffer(value,MQBase.MQ_FORMAT_LENGTH); }
    }

		public Int32 MessageType
		{
			get	{ return mqmd.msgType; }
			set	{ mqmd.msgType = value; }
		}

		public int Feedback
		{
			get	{ return mqmd.feedback; }
			set	{ mqmd.feedback = value; }
		}

		public int Expiry
		{
			get	{ return mqmd.expiry; }
			set	{ mqmd.expiry = value; }
		}


		public int Encoding
		{
			get	{ return mqmd.encoding; }
			set	{ mqmd.encoding = value; }
		}

		public int Report
		{
			get	{ return mqmd.report; }
			set	{ mqmd.report = value; }
		}

		public byte[] MessageId
		{
			// The array is cloned on get and on set. Changing the returned array, or the caller's
			// array after setting it, does not alter the descriptor. Setting null throws
			// NullReferenceException.
			get	{ return (byte[])mqmd.msgId.Clone(); }
			set	{ mqmd.msgId= (byte[]) value.Clone(); }
		}

		public byte[] CorrelationId
		{
			get	{ return (byte[]) mqmd.correlId.Clone(); }
			set	{ mqmd.correlId = (byte[]) value.Clone(); }
		}


		public Int32 Persistence
		{
			get	{ return mqmd.persistence; }
			set	{ mqmd.persistence = value; }
		}


		/// <summary>
		/// Reply-To Queue Name
		/// </summary>
		public string ReplyToQName
		{
			get	{ 
        return MQBase.ASCIIBufferToString(mqmd.replyToQName,MQBase.MQ_Q_NAME_LENGTH);
        }
			set	{ mqmd.replyToQName = MQBase.StringToASCIIBuffer(value,MQBase.MQ_Q_NAME_LENGTH); }
		}

		/// <summary>
		/// Reply-To Queue Manager Name
		/// </summary>
		public string ReplyToQMgrName
		{
			get	{
        return MQBase.ASCIIBufferToString(mqmd.replyToQMgrName,MQBase.MQ_Q_MGR_NAME_LENGTH);
        }
			set	{ mqmd.replyToQMgrName = MQBase.StringToASCIIBuffer(value,MQBase.MQ_Q_MGR_NAME_LENGTH); }
		}

		/// <value>
		/// Gets the internal date and time that the message was put
		/// </value>
		public DateTime CreationDateTime
		{
			get	{
				// The value is built from the first 8 characters of putDate and the first 8 of
				// putTime, giving a 16-character string. The last two digits are hundredths of a
				// second. ParseExact throws FormatException if these fields do not hold digits in
				// that layout.
				string dtstr= encoder.GetString(mqmd.putDate,0,MQBase.MQ_PUT_DATE_LENGTH)+encoder.GetString(mqmd.putTime,0,MQBase.MQ_PUT_TIME_LENGTH);
				// A fixed culture keeps the parse independent of the thread's current culture.
				CultureInfo enUSCulture = new CultureInfo("en-US");
				return DateTime.ParseExact(dtstr, "yyyyMMddHHmmssff",enUSCulture);
			}
		}

		/// <value>
		/// Gets the backout counter.
		/// </value>
		public int BackoutCount
		{
			get	{ return mqmd.backoutCount; }
		}

		/// <value>
		/// Gets the original length of the message.
		/// </value>
		public int OriginalLength
		{
			get	{ return mqmd.originalLength; }
		}


		/// <value>
		/// Gets or sets the Data Offset. The position in the message.
		/// Use this to reread a part of the message
		/// </value>
		public long DataOffset
		{
			// This is the same position that Seek and SkipBytes move, exposed as a long.
			get	{ return memoryStream.Position; }
			set	{ memoryStream.Position = value; }
		}

		/// <summary>
		/// Character set.
		/// </summary>
		public int CharacterSet
		{
			get	{ 
				return mqmd.codedCharacterSetId; 
			}
			set	{ 
				mqmd.codedCharacterSetId = value; 
			}
		}


		/// <value>
		/// Gets or sets the name of the application that generated the message.
		/// </value>
		public String PutApplicationName
		{
			get	{ return MQBase.ASCIIBufferToString(mqmd.putApplName,MQBase.MQ_PUT_APPL_NAME_LENGTH); }
			set	{ mqmd.putApplName = MQBase.StringToASCIIBuffer(value,MQBase.MQ_PUT_APPL_NAME_LENGTH);
			}
		}

		/// <value>
		/// Gets or sets the "type" of the application that generated the message.
		/// </value>
		public int PutApplicationType
		{ 
			get	{ return mqmd.putApplType; }
			set {	mqmd.putApplType = value; }
		}

		/// <value>
		/// Gets or sets the priority of the message.
		/// </value>
		public int Priority
		{ 
			get	{ return mqmd.priority; }
			set {	mqmd.priority = value; }
		}

		/// <summary>
		/// Reply-To Queue manager name
		/// </summary>
		public string ReplyToQueueManagerName
		{
			// This reads and writes the same descriptor field as ReplyToQMgrName, so the two
			// properties always agree.
			get	{
        return MQBase.ASCIIBufferToString(mqmd.replyToQMgrName,MQBase.MQ_Q_MGR_NAME_LENGTH);
        }
			set	{ mqmd.replyToQMgrName = MQBase.StringToASCIIBuffer(value,MQBase.MQ_Q_MGR_NAME_LENGTH); }
		}

		/// <summary>
		/// Reply-To Queue name
		/// </summary>
		public string ReplyToQueueName
		{
			// This reads and writes the same descriptor field as ReplyToQName.
			get	{ 
         return MQBase.ASCIIBufferToString(mqmd.replyToQName,MQBase.MQ_Q_NAME_LENGTH);
        }
			set	{
          mqmd.replyToQName = MQBase.StringToASCIIBuffer(value,MQBase.MQ_Q_NAME_LENGTH); 
        }
		}

		/// <summary>
		/// Application origin data.
		/// </summary>
		public String ApplicationOriginData
		{
			get	{ 
				return new String(mqmd.applOriginData);
      }
			set	{
				mqmd.applOriginData = value.PadRight(MQBase.MQ_APPL_ORIGIN_DATA_LENGTH,'\0').ToCharArray(0,MQBase.MQ_APPL_ORIGIN_DATA_LENGTH);
      }
		}

		/// <value>
		/// Gets the user identifier in the message descriptor.
		/// </value>
		public String UserId
		{
			get {
        return MQBase.ASCIIBufferToString(mqmd.userId,MQBase.MQ_USER_ID_LENGTH);
      }
			set {
        mqmd.userId = MQBase.StringToASCIIBuffer(value,MQBase.MQ_USER_ID_LENGTH);      
      }
		}
	}
}
