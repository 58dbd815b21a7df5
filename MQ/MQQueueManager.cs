using System;

namespace MQ
{
	/// <summary>
	/// Represents a MQSeries Queue Manager.
	/// </summary>
	public class MQQueueManager: MQManagedObject
	{
		/// <summary>
		/// SERVER is the default, so the parameterless and name-only constructors connect through
		/// the local bindings.
		/// </summary>
		private const int CLIENT_IMPLICIT = 1;
		private const int CLIENT_EXPLICIT = 2;
		private const int SERVER = 3;

		private string channel;
		private string connName;

		private int connectionType = SERVER;

		internal int hConn;

		/// <summary>
		/// Connects to the default queue manager
		/// </summary>
		public MQQueueManager()
		{
			Connect("");
		}

		/// <summary>
		/// Connects to the queue manager specified by name
		/// </summary>
		/// <param name="queueManagerName">A queue manager name</param>
		public MQQueueManager(string queueManagerName)
		{
			Connect(queueManagerName);
		}


		/// <summary>
		/// Connects to a client queue manager specified by channel and name.
		/// </summary>
		/// <param name="queueManagerName">Queue Manager Name</param>
		/// <param name="channel">Channel name</param>
		/// <param name="connName">Connection name (equals to TCP port)</param>
		public MQQueueManager(string queueManagerName, string channel, string connName)
		{
			// Explicit client mode needs both channel and connName. If either is null, the
			// connection falls back to implicit client mode.
			if (channel==null || connName==null)
				connectionType = CLIENT_IMPLICIT;
			else
			{
				connectionType = CLIENT_EXPLICIT;
				this.channel=channel;
				this.connName=connName;
			}
			Connect(queueManagerName);
		}
		/// <summary>
		/// Determines if the queue manager is running in an MQ Client environment.
		/// </summary>
		public bool IsClient
		{
			get	{
				if (connectionType==SERVER)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// Connects to the queue manager using already set name of a queue 
		/// manager.
		/// </summary>
		public void Connect()
		{
			// This reuses the name stored by the last Connect.
			Connect(objectName);
		}

		/// <summary>
		/// Connect to a queue manager while there are no connections
		/// </summary>
		/// <param name="queueManagerName">The name of the queue manager.
		/// All subsequent access will use it.
		/// Use "" for default queue manager.</param>
		public void Connect(string queueManagerName)
		{
			// A null name becomes "" and is passed on like any other name.
			if(queueManagerName==null) 
				queueManagerName="";
			// The object type and name are set before connecting so that QueryAttribute on the
			// manager addresses the manager itself.
			objectType = MQBase.MQOT_Q_MGR;
			objectName = queueManagerName;
			int compCode, reason;


			if (IsClient)
				if (connectionType==CLIENT_IMPLICIT)
					MQClient.MQCONN(queueManagerName,out hConn,out compCode,out reason);
				else
					throw new System.Exception("Not Implemented");
			else
				MQServer.MQCONN(queueManagerName,out hConn,out compCode,out reason);
			// On failure qMgr is not set, so attribute queries on this object have no manager to
			// go through.
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
			
			// Set the queue manager of this managed object to itself.
			qMgr=this;
		}


		/// <summary>
		/// Opens a queue on this queue manager.
		/// Use options from MQBase class.
		/// This is not a standard MQSeries Queue accessor.
		/// </summary>
		/// <param name="queueName">Queue name</param>
		/// <param name="openOptions">Open options (default MQBase.OPEN_INQUIRE)</param>
		/// <returns></returns>
		/// <see cref="MQBase"/>
		public MQQueue AccessQueue(string queueName, int openOptions)
		{
			// The nulls are turned into defaults by the MQQueue constructor.
			return AccessQueue(queueName,openOptions,null,null,null);
		}

		/// <summary>
		/// Opens a queue with given various options.
		/// This is not a standard MQSeries Queue accessor.
		/// </summary>
		/// <param name="queueName">Queue name</param>
		/// <param name="openOptions">Open options (default MQBase.OPEN_INQUIRE)</param>
		/// <param name="queueManagerName">Queue manager name</param>
		/// <param name="dynamicQueueName">Dynamic queue name</param>
		/// <param name="alternateUserId">Alternate user ID</param>
		/// <returns></returns>
		/// <see cref="MQBase"/>
		public MQQueue AccessQueue(
			string queueName, int openOptions,
			string queueManagerName, 
			string dynamicQueueName,
			string alternateUserId)
		{
			// Constructor outside this class...
			// See MQQueue
			return new MQQueue(this,queueName,openOptions,
				queueManagerName,dynamicQueueName,alternateUserId);
		}

		/// <summary>
		/// Commits work in progress.
		/// </summary>
		public void Commit()
		{
			int compCode, reason;
			if (IsClient)
				MQClient.MQCMIT(hConn, out compCode, out reason);
			else
				MQServer.MQCMIT(hConn, out compCode, out reason);
			if (reason!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}

		/// <summary>
		/// Backs out work in progress.
		/// </summary>
		public void Backout()
		{
			int compCode, reason;
			if (IsClient)
				MQClient.MQBACK(hConn,out compCode, out reason);
			else
				MQServer.MQBACK(hConn,out compCode, out reason);
			if (reason!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}

		/// <summary>
		/// Queries queue managers character set.
		/// </summary>
		public int CharacterSet
		{
			get	{ 
				// Manager attributes go through the same QueryAttribute path as queue attributes,
				// using the connection handle set by Connect.
				return QueryAttribute(MQBase.MQIA_CODED_CHAR_SET_ID); 
			}
		}

		/// <summary>
		/// Gets the maximum message length that this queue manager
		/// can handle.
		/// </summary>
		public int MaximumMessageLength
		{
			get	{ return QueryAttribute(MQBase.MQIA_MAX_MSG_LENGTH); }
		}

		/// <summary>
		/// Gets the command level supported by the queue manager.
		/// </summary>
		public int CommandLevel
		{
			get	{ 
				return QueryAttribute(MQBase.MQIA_COMMAND_LEVEL); 
			}
		}

		/// <summary>
		/// Gets the maximum priority supported by the queue manager.
		/// </summary>
		public int MaximumPriority
		{
			get	{ 
				return QueryAttribute(MQBase.MQIA_MAX_PRIORITY); 
			}
		}

		/// <summary>
		/// Gets the syncpoint availability setting.
		/// </summary>
		public int SyncpointAvailability
		{
			get	{ return QueryAttribute(MQBase.MQIA_SYNCPOINT); }
		}
		/// <summary>
		/// Gets the distribution list capability setting.
		/// </summary>
		public int DistributionListCapable
		{
			get	{ return QueryAttribute(MQBase.MQIA_DIST_LISTS); }
		}

		/// <summary>
		/// Gets the name of this queue manager's dead letter queue.
		/// </summary>
		public string DeadLetterQName
		{
			get	{ 
				return QueryAttribute(MQBase.MQCA_DEAD_LETTER_Q_NAME,MQBase.MQ_Q_NAME_LENGTH);
			}
		}

		/// <summary>
		/// Gets the name of this queue manager's command input queue.
		/// </summary>
		public string CommandInputQueueName
		{
			get	{ 
				return QueryAttribute(MQBase.MQCA_COMMAND_INPUT_Q_NAME,MQBase.MQ_Q_NAME_LENGTH);
			}
		}

		/// <summary>
		/// Internal method "disconnects" from the MQ server.
		/// You may consider calling this method when finished talking to server.
		/// </summary>
		public void Disconnect()
		{
			int compCode, reason;
			// The handle goes by ref, so the native call's write-back replaces hConn.
			if (IsClient)
				MQClient.MQDISC(ref hConn, out compCode, out reason);
			else
				MQServer.MQDISC(ref hConn, out compCode, out reason);
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}

		/// <value>
		/// Gets the platform identifier.
		/// </value>
		public int Platform()
		{
			return 4; 
		}

		/// <returns >
		/// Returns true if connected.
		/// </returns>
		public bool isConnected()
		{
			return true;
		}


		/// <value>
		/// This is to satisfy MQM API, not used internally
		/// in MQBase... I know, this class should not be visible.
		/// </value>
		public int TriggerInterval
		{
			get	{ return 999; }
		}

		public int MaximumHandles
		{
		get	{return 999; }
		}

		public int MaximumUncommittedMessages
		{
			get	{ return 999; }
		}

		public int AuthorityEvent
		{
			get	{ return 999; }
		}

		public int InhibitEvent
		{
			get	{ return 999; }
		}

		public int LocalEvent
		{
			get	{ return 999; }
		}

		public int PerformanceEvent
		{
			get	{ return 999; }
		}

		public int RemoteEvent
		{
			get	{ return 999; }
		}

		public int StartStopEvent
		{
			get	{ return 999; }
		}

		public string DeadLetterQueueName
		{
			get	{ return "NOTIMP DLQname" ; }
		}

		public string DefaultTransmissionQueueName
		{
			get	{ return "NOTIMP DefaultTransmissionQueueName" ; }
		}


	}
}
