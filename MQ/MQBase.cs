/*
 * Holds the shared helpers and managed copies of the native MQ structures that the client calls
 * exchange by reference. StringToASCIIBuffer turns strings into fixed-width, zero-padded ASCII
 * byte arrays, which is the form the ByValArray fields of the structs expect, and
 * ASCIIBufferToString reads them back. Each struct is marshalled field by field in declaration
 * order, so its layout depends on the order of its fields and the SizeConst of each array.
 * MQClient derives from this class so that its extern declarations can name these structs
 * directly.
 */
using System.Text;
using System.Runtime.InteropServices;

using IBM.WMQ;

namespace MQ {
	/// <summary>
	/// Summary description for MQBase.
	/// </summary>
	internal class MQBase : MQC {
    
		/// <summary>
		/// Both conversion methods check for null before use, so the encoder is created on first
		/// use and either method can run first.
		/// </summary>
		static ASCIIEncoding encoder = null;
        
		/// <summary>
		/// Returns exactly length bytes, because the new array starts zeroed and at most length
		/// characters of data are encoded into its front. For example, "QM1" with length 48 gives
		/// three ASCII bytes followed by 45 zeros, while a 60-character name keeps only its first
		/// 48 characters. Characters outside ASCII come out as '?', which is the encoder's default
		/// replacement.
		/// </summary>
		internal static byte[] StringToASCIIBuffer(string data, int length) {
			if (encoder == null) 
				encoder = new ASCIIEncoding();
			byte[] buffer = new byte[length];
			encoder.GetBytes(data, 0, (data.Length > length? length: data.Length), 
				buffer, 0);
			return buffer;
		}

		/// <summary>
		/// Decodes the first length bytes without trimming, so any zero padding from
		/// StringToASCIIBuffer comes back as '\0' characters unless length stops before it. Length
		/// must not exceed data.Length.
		/// </summary>
		internal static string ASCIIBufferToString(byte[] data, int length) {    
			if (encoder == null) 
				encoder = new ASCIIEncoding();
			return encoder.GetString(data, 0, length);
		}
    
		/// <summary>
		/// Channel definition laid out in native field order. The private int fields keep their
		/// four-byte slots in that order, so removing or moving any of them shifts every later
		/// offset the native side reads.
		/// </summary>
		internal struct MQCD {
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_CHANNEL_NAME_LENGTH)]
			public byte[] channelName;
			private int version;
			private int channelType;
			private int transportType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_CHANNEL_DESC_LENGTH)]
			public byte[] desc;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] qMgrName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] xmitQName;
			/// <summary>
			/// This field, modeName and the four exit fields use literal sizes rather than MQC
			/// constants, and changing any of them moves every field after it.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=20)]
			public byte[] shortConnectionName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_MCA_NAME_LENGTH)]
			public byte[] MCAName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public byte[] modeName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_TP_NAME_LENGTH)]
			public byte[] tpName;
			private int batchSize;
			private int discInterval;
			private int shortRetryCount;
			private int shortRetryInterval;
			private int longRetryCount;
			private int longRetryInterval;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
			public byte[] securityExit;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
			public byte[] msgExit;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
			public byte[] sendExit;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
			public byte[] receiveExit;
			private int seqNumberWrap;
			private int maxMsgLength;
			private int putAuthority;
			private int dataConversion;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_EXIT_DATA_LENGTH)]
			public byte[] securityUserData;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_EXIT_DATA_LENGTH)]
			public byte[] msgUserData;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_EXIT_DATA_LENGTH)]
			public byte[] sendUserData;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_EXIT_DATA_LENGTH)]
			public byte[] receiveUserData;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_USER_ID_LENGTH)]
			public byte[] userIdentifier;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_PASSWORD_LENGTH)]
			public byte[] password;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_USER_ID_LENGTH)]
			public byte[] MCAUserIdentifier;
			private int mcaType; 
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_CONN_NAME_LENGTH)]
			public byte[] connectionName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_USER_ID_LENGTH)]
			public byte[] remoteUserIdentifier;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_PASSWORD_LENGTH)]
			public byte[] remotePassword;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
			public byte[] msgRetryExit;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_EXIT_DATA_LENGTH)]
			public byte[] msgRetryUserData;
			private int msgRetryCount;
			private int msgRetryInterval;
			private int heartBeatInterval;
			private int batchInterval;
			private int nonPersistentMsgSpeed;
			private int strucLength;
		}

		/// <summary>
		/// Get-message options passed by ref to MQGET, so anything the native call writes into it,
		/// such as resolvedQName or returnedLength, is copied back afterwards.
		/// </summary>
		internal struct MQGMO {
			/// <summary>
			/// Under the default ANSI character set of a struct, each of these four chars is
			/// marshalled as one byte, so the field fills a four-byte identifier slot; the same
			/// holds for strucId in the other structs.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public char[] strucId;
			public int version;
			public int options;
			public int waitInterval;
			public int signal1;
			public int signal2;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_NAME_LENGTH)]
			public byte[] resolvedQName;
			public int matchOptions;
			public byte groupStatus;
			public byte segmentStatus;
			public byte segmentation;
			public byte reserved1;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_MSG_TOKEN_LENGTH)]
			public byte[] msgToken;
			public int returnedLength;
		}
        
		/// <summary>
		/// Message descriptor that is both passed to MQPUT and filled by MQGET, so an instance
		/// reused across calls carries the previous message's values into the next call.
		/// </summary>
		protected internal struct MQMD {
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public char[] strucId;
			public int version;
			public int report;
			public int msgType;
			public int expiry;
			public int feedback;
			public int encoding;
			public int codedCharacterSetId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_FORMAT_LENGTH)]
			public byte[] format;
			public int priority;
			public int persistence;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_MSG_ID_LENGTH)]
			public byte[] msgId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_CORREL_ID_LENGTH)]
			public byte[] correlId; 
			public int backoutCount;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_NAME_LENGTH)]
			public byte[] replyToQName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] replyToQMgrName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_USER_ID_LENGTH)]
			public byte[] userId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_ACCOUNTING_TOKEN_LENGTH)]
			public byte[] accountingToken;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_APPL_IDENTITY_DATA_LENGTH)]
			public byte[] applIdentityData;
			public int putApplType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_PUT_APPL_NAME_LENGTH)]
			public byte[] putApplName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_PUT_DATE_LENGTH)]
			public byte[] putDate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_PUT_TIME_LENGTH)]
			public byte[] putTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_APPL_ORIGIN_DATA_LENGTH)]
			public char[] applOriginData;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_GROUP_ID_LENGTH)]
			public byte[] groupId;
			public int msgSequenceNumber;
			public int offset;
			public int msgFlags;
			public int originalLength;
		}
        
		/// <summary>
		/// Object descriptor for MQOPEN. Every array field needs an array of its SizeConst length,
		/// such as StringToASCIIBuffer(name, MQC.MQ_Q_NAME_LENGTH).
		/// </summary>
		internal struct MQOD {
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public char[] strucId;
			public int version;
			public int objectType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_NAME_LENGTH)]
			public byte[] objectName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] objectQMgrName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] dynamicQMgrName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_USER_ID_LENGTH)]
			public byte[] alternateUserId;
			public int recsPresent;
			public int knownDestCount;
			public int unknownDestCount;
			public int invalidDestCount;
			public int objectRecOffset;
			public int responseRecOffset;
			public int objectRecPtr;
			public int responseRecPtr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_SECURITY_ID_LENGTH)] 
			public byte[] alternateSecurityId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_NAME_LENGTH)]
			public byte[] resolvedQName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] resolvedQMgrName;
		}

		internal struct MQPMO {
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public char[] strucId;
			public int version;
			public int options;
			public int timeout;
			public int context;
			public int knownDestCount;
			public int unknownDestCount;
			public int invalidDestCount;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_NAME_LENGTH)]
			public byte[] resolvedQName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MQC.MQ_Q_MGR_NAME_LENGTH)]
			public byte[] resolvedQMgrName;
			public int recsPresent;
			public int putMsgRecFields;
			public int putMsgRecOffset;
			public int responseRecOffset;
			public int putMsgRecPtr;
			public int responseRecPtr;
		}   
	}
}
