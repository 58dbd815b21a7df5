using System;

namespace MQ
{
	/// <summary>
	/// Summary description for MQPutMessageOptions.
	/// </summary>
	public class MQPutMessageOptions: MQBaseObject
	{
		/// <summary>
		/// MQPUT receives this struct by ref. The resolved names are written back by the call, so
		/// read them from this instance after Put.
		/// </summary>
		internal MQBase.MQPMO mqPMO = new MQBase.MQPMO();
		public MQPutMessageOptions()
		{
			// No put records are present, so every record count, offset and pointer is zero.
			mqPMO.strucId = new char[] {'P','M','O',' '};
			mqPMO.version = MQBase.MQPMO_VERSION_2;
			mqPMO.options = MQBase.MQPMO_NONE;
			mqPMO.timeout = MQBase.MQWI_UNLIMITED;
			mqPMO.context = 0;
			mqPMO.knownDestCount = 0;
			mqPMO.unknownDestCount = 0;
			mqPMO.invalidDestCount = 0;
			mqPMO.resolvedQName = MQBase.StringToASCIIBuffer("",MQBase.MQ_Q_NAME_LENGTH);
			mqPMO.resolvedQMgrName = MQBase.StringToASCIIBuffer("",MQBase.MQ_Q_MGR_NAME_LENGTH);
			mqPMO.recsPresent = 0;
			mqPMO.putMsgRecFields = 0;
			mqPMO.putMsgRecOffset = 0;
			mqPMO.responseRecOffset = 0;

			mqPMO.putMsgRecPtr = 0;
			mqPMO.responseRecPtr = 0;
		}

		/// <value>
		/// Gets the PMO options in Java DotNet API
		/// </value>
		public Int32 Options
		{
			get	{ return mqPMO.options; }
			set	{ mqPMO.options = value; }
		}

		/// <value>
		/// Gets the resolved queue name.
		/// In a distributed environment this is the queue the server processed the PUT.
		/// </value>
		public String ResolvedQueueName
		{
			// This holds a value only after a Put that used this instance. Before that it returns
			// the blank name set in the constructor.
			get	{ 
        return MQBase.ASCIIBufferToString(mqPMO.resolvedQName,MQBase.MQ_Q_NAME_LENGTH);
        }
		}

		/// <value>
		/// Gets the resolved queue manager name.
		/// In a distributed environment this is the queue manager the server
		/// processed the PUT.
		/// </value>
		public String ResolvedQueueManagerName
		{
			get	{ 
        return MQBase.ASCIIBufferToString(mqPMO.resolvedQMgrName,MQBase.MQ_Q_MGR_NAME_LENGTH);
       }
		}


		/// <value>
		/// Gets the base queue manager name (not available).
		/// </value>
		public String BaseQueueManagerName
		{
			get	{ return "no BaseQueueManagerName"; }
		}
	}
}
