/*
 * Holds the numeric MQ constants that the library and the tests use: fixed field lengths, option
 * flags, descriptor defaults, one completion code and one reason code, PCF structure types and
 * attribute selectors. The lengths give the sizes of the fixed byte buffers in the descriptors, as
 * MQManagedObject does when it builds an object descriptor for an inquiry. Each nonzero option
 * value is a single bit, so callers OR options together. Descriptor values, codes and selectors
 * are plain numbers that are passed or compared as they are.
 */
namespace IBM.WMQ {
	/// <summary>
	/// The MQ constants that the library names, with the values of the MQ headers. MQBase derives
	/// from this class, so MQBase.X and MQC.X are one set.
	/// </summary>
	public class MQC {
		// Field lengths
		public const int MQ_Q_NAME_LENGTH = 48;
		/// <summary>
		/// Queue and queue manager names both take 48 bytes, so code that fills either buffer can
		/// use the same width.
		/// </summary>
		public const int MQ_Q_MGR_NAME_LENGTH = 48;
		public const int MQ_CHANNEL_NAME_LENGTH = 20;
		public const int MQ_CHANNEL_DESC_LENGTH = 64;
		public const int MQ_MCA_NAME_LENGTH = 20;
		public const int MQ_TP_NAME_LENGTH = 64;
		public const int MQ_EXIT_DATA_LENGTH = 32;
		public const int MQ_USER_ID_LENGTH = 12;
		public const int MQ_PASSWORD_LENGTH = 12;
		public const int MQ_CONN_NAME_LENGTH = 264;
		public const int MQ_MSG_TOKEN_LENGTH = 16;
		public const int MQ_FORMAT_LENGTH = 8;
		/// <summary>
		/// The tests compare a message id against an all-zero array of this length to show that a
		/// put gave the message a real id.
		/// </summary>
		public const int MQ_MSG_ID_LENGTH = 24;
		public const int MQ_CORREL_ID_LENGTH = 24;
		public const int MQ_ACCOUNTING_TOKEN_LENGTH = 32;
		public const int MQ_APPL_IDENTITY_DATA_LENGTH = 32;
		public const int MQ_PUT_APPL_NAME_LENGTH = 28;
		public const int MQ_PUT_DATE_LENGTH = 8;
		public const int MQ_PUT_TIME_LENGTH = 8;
		public const int MQ_APPL_ORIGIN_DATA_LENGTH = 4;
		public const int MQ_GROUP_ID_LENGTH = 24;
		public const int MQ_SECURITY_ID_LENGTH = 40;

		// Open, get, put and match options
		public const int MQOO_INPUT_AS_Q_DEF = 1;
		/// <summary>
		/// The open options are separate bits: INPUT_AS_Q_DEF | OUTPUT | INQUIRE gives 1 | 16 | 32
		/// = 49.
		/// </summary>
		public const int MQOO_OUTPUT = 16;
		public const int MQOO_INQUIRE = 32;
		public const int MQGMO_WAIT = 1;
		public const int MQGMO_ACCEPT_TRUNCATED_MSG = 64;
		public const int MQPMO_NONE = 0;
		/// <summary>
		/// Matching on both ids is 1 | 2 = 3; with only MQMO_MATCH_CORREL_ID set, a Get ignores the
		/// message id of the message it fills.
		/// </summary>
		public const int MQMO_MATCH_MSG_ID = 1;
		public const int MQMO_MATCH_CORREL_ID = 2;
		/// <summary>
		/// A negative wait interval means an unlimited wait, not a zero-length one.
		/// </summary>
		public const int MQWI_UNLIMITED = -1;

		// Descriptor values
		public const int MQMD_VERSION_2 = 2;
		public const int MQPMO_VERSION_2 = 2;
		public const int MQOD_VERSION_1 = 1;
		public const int MQRO_NONE = 0;
		public const int MQMT_DATAGRAM = 8;
		public const int MQEI_UNLIMITED = -1;
		public const int MQFB_NONE = 0;
		public const int MQENC_NATIVE = 546;
		public const int MQCCSI_Q_MGR = 0;
		/// <summary>
		/// -1 tells the put to take the priority from the queue definition instead of giving one
		/// itself.
		/// </summary>
		public const int MQPRI_PRIORITY_AS_Q_DEF = -1;
		public const int MQAT_NO_CONTEXT = 0;
		public const int MQMF_NONE = 0;
		public const int MQOL_UNDEFINED = -1;
		public const int MQRL_UNDEFINED = -1;
		public const int MQOT_Q = 1;
		public const int MQOT_Q_MGR = 5;

		// Completion and reason codes
		public const int MQCC_OK = 0;
		/// <summary>
		/// This is the only reason code named here, so the tests write the other reason codes they
		/// expect as literal numbers.
		/// </summary>
		public const int MQRC_TRUNCATED_MSG_FAILED = 2080;

		// PCF structure types
		public const int MQCFT_INTEGER = 3;
		/// <summary>
		/// These type numbers are the first integer of each PCF structure, and the PCF tests build
		/// their raw structures from them (4, 5 and 6).
		/// </summary>
		public const int MQCFT_STRING = 4;
		public const int MQCFT_INTEGER_LIST = 5;
		public const int MQCFT_STRING_LIST = 6;

		// Attribute selectors
		public const int MQIA_CODED_CHAR_SET_ID = 2;
		/// <summary>
		/// Integer attributes are read with QueryAttribute(selector), which returns one int through
		/// a one-element array.
		/// </summary>
		public const int MQIA_CURRENT_Q_DEPTH = 3;
		public const int MQIA_INHIBIT_GET = 9;
		public const int MQIA_INHIBIT_PUT = 10;
		public const int MQIA_MAX_MSG_LENGTH = 13;
		public const int MQIA_MAX_PRIORITY = 14;
		public const int MQIA_MAX_Q_DEPTH = 15;
		public const int MQIA_OPEN_INPUT_COUNT = 17;
		public const int MQIA_OPEN_OUTPUT_COUNT = 18;
		public const int MQIA_Q_TYPE = 20;
		public const int MQIA_BACKOUT_THRESHOLD = 22;
		public const int MQIA_SHAREABILITY = 23;
		public const int MQIA_TRIGGER_CONTROL = 24;
		public const int MQIA_TRIGGER_MSG_PRIORITY = 26;
		public const int MQIA_TRIGGER_TYPE = 28;
		public const int MQIA_TRIGGER_DEPTH = 29;
		public const int MQIA_SYNCPOINT = 30;
		public const int MQIA_COMMAND_LEVEL = 31;
		public const int MQIA_DIST_LISTS = 34;
		/// <summary>
		/// Character attributes are read with QueryAttribute(selector, length), and the caller must
		/// supply the buffer length.
		/// </summary>
		public const int MQCA_COMMAND_INPUT_Q_NAME = 2003;
		public const int MQCA_DEAD_LETTER_Q_NAME = 2006;
		public const int MQCA_INITIATION_Q_NAME = 2008;
		public const int MQCA_BACKOUT_REQ_Q_NAME = 2019;
		public const int MQCA_CLUSTER_NAME = 2029;
	}
}
