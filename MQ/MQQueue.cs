using System;

namespace MQ
{
	/// <summary>
	/// Represents a MQSeries queue.
	/// </summary>
	public class MQQueue: MQManagedObject
	{
		/// <summary>
		/// Internal constructor
		/// </summary>
		/// <param name="qMgr">MQQueueManager</param>
		/// <param name="queueName">Queue name (queue must already exist)</param>
		/// <param name="openOptions">Open options</param>
		/// <param name="queueManagerName">Queue manager name</param>
		/// <param name="dynamicQueueName">Dynamic Queue name</param>
		/// <param name="alternateUserId">Alternate user ID</param>
		/// <see cref="MQQueueManager.AccessQueue"/>
		public MQQueue(
			MQQueueManager qMgr, 
			string queueName, int openOptions,
			string queueManagerName, 
			string dynamicQueueName,
			string alternateUserId)
		{
			// Nulls are replaced before the fixed-length descriptor buffers are built from these
			// strings.
			if(queueManagerName==null)
				queueManagerName="";
			if(dynamicQueueName==null)
				dynamicQueueName="AMQ.*";
			if(alternateUserId==null)
				alternateUserId="";
			objectName=queueName;
			objectType = MQBase.MQOT_Q;
			int compCode, reason;
			CloseOptions = 0;
			MQBase.MQOD mqod = new MQBase.MQOD();

			mqod.strucId = new char[] {'O','D',' ',' '};
			mqod.version = MQBase.MQOD_VERSION_1;
			mqod.objectType = MQBase.MQOT_Q;
			mqod.objectName = MQBase.StringToASCIIBuffer(queueName,MQBase.MQ_Q_NAME_LENGTH);
			mqod.objectQMgrName = MQBase.StringToASCIIBuffer(queueManagerName,MQBase.MQ_Q_MGR_NAME_LENGTH);
			mqod.dynamicQMgrName = MQBase.StringToASCIIBuffer(dynamicQueueName,MQBase.MQ_Q_NAME_LENGTH);
			mqod.alternateUserId = MQBase.StringToASCIIBuffer(alternateUserId,MQBase.MQ_USER_ID_LENGTH);

			mqod.recsPresent = 0;
			mqod.unknownDestCount = 0;
			mqod.invalidDestCount = 0;
			mqod.objectRecOffset = 0;
			mqod.responseRecOffset = 0;
			mqod.objectRecPtr= 0;
			mqod.responseRecPtr = 0;
			mqod.alternateSecurityId= new byte[MQBase.MQ_SECURITY_ID_LENGTH];
			mqod.resolvedQName = MQBase.StringToASCIIBuffer("",MQBase.MQ_Q_NAME_LENGTH);
			mqod.resolvedQMgrName = MQBase.StringToASCIIBuffer("",MQBase.MQ_Q_MGR_NAME_LENGTH);



			// The choice between client and server bindings follows the manager's connection type,
			// which is fixed when the manager is constructed.
			if (qMgr.IsClient)
				MQClient.MQOPEN(qMgr.hConn,ref mqod,openOptions,out objectHandle,out compCode,out reason);
			else
				MQServer.MQOPEN(qMgr.hConn,ref mqod,openOptions,out objectHandle,out compCode,out reason);
			// On failure no manager is kept, and the exception carries both the completion code
			// and the reason.
			if (compCode!=MQBase.MQCC_OK)
			{
				this.qMgr=null;
				throw new MQException(compCode,reason);
			}
			this.qMgr=qMgr;
			// The name is read back from the descriptor after MQOPEN, because the call receives
			// the descriptor by ref.
			name=MQBase.ASCIIBufferToString(mqod.objectName,MQBase.MQ_Q_NAME_LENGTH);
		}

		/// <summary>
		/// Puts a message using supplied message options
		/// </summary>
		/// <param name="message">A message</param>
		/// <param name="pmo">Put message options</param>
		public void Put(MQMessage message, MQPutMessageOptions pmo)
		{
			// The whole body is sent regardless of the read position.
			byte[] msgBuffer=message.GetBuffer();
			int compCode, reason;

			// The message's own descriptor goes by ref, so the fields written by MQPUT end up on
			// the message.
			if (qMgr.IsClient)
				MQClient.MQPUT(qMgr.hConn,objectHandle,ref message.mqmd,ref pmo.mqPMO,msgBuffer.Length,msgBuffer,out compCode,out reason);
			else
				MQServer.MQPUT(qMgr.hConn,objectHandle,ref message.mqmd,ref pmo.mqPMO,msgBuffer.Length,msgBuffer,out compCode,out reason);
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}


		/// <summary>
		/// Puts a message using default options.
		/// </summary>
		/// <param name="message">A message</param>
		public void Put(MQMessage message)
		{
      MQPutMessageOptions pmo = new MQPutMessageOptions();
			Put(message, pmo);
		}


		/// <summary>
		/// Gets a message using specified get message options.
		/// An optional maximum message size can be specified for the get.
		/// If no maximum message size is specified the entire message is retrieved.
		/// The actual size of the message that was retrieved can be found in the message
		/// property OriginalLength.
		/// </summary>
		/// <param name="message">A message to retrieve to</param>
		/// <param name="gmo">GET message options</param>
		/// <param name="maxMsgSize">Maximum size of the message to retrieve</param>
		public void Get(MQMessage message, MQGetMessageOptions gmo, int maxMsgSize)
		{
			int compCode, reason;
			// Only the body is cleared. The descriptor goes to MQGET as it stands and comes back
			// holding the received message's fields.
			message.ClearMessage();
			byte[] msgBuffer;
			// With a size given, one call is made. The returned data length then replaces
			// maxMsgSize and limits what is copied into the message.
			if (maxMsgSize>0) {
				msgBuffer =new byte[maxMsgSize];
				if (qMgr.IsClient)
					MQClient.MQGET(qMgr.hConn,objectHandle,ref message.mqmd,ref gmo.mqGMO,maxMsgSize,msgBuffer,out maxMsgSize,out compCode,out reason);
				else
				MQServer.MQGET(qMgr.hConn,objectHandle,ref message.mqmd,ref gmo.mqGMO,maxMsgSize,msgBuffer,out maxMsgSize,out compCode,out reason);
				if (compCode!=MQBase.MQCC_OK)
					throw new MQException(compCode,reason);
			} else {
				// Without a size, the first call uses a 1-byte buffer. Clearing the
				// accept-truncated option makes a too-small buffer fail with
				// MQRC_TRUNCATED_MSG_FAILED while reporting the full length. The loop then retries
				// with that length. For a 500-byte message this means one failing call, then one
				// call with 500 bytes.
				int bufferSize=1;
				int fOptions=gmo.Options;
				gmo.Options = gmo.Options & ~MQBase.MQGMO_ACCEPT_TRUNCATED_MSG;
				// Get with first backet size 1, continue if not enough space
				do {
					msgBuffer =new byte[bufferSize];
					if (qMgr.IsClient)
						MQClient.MQGET(qMgr.hConn,objectHandle,ref message.mqmd,ref gmo.mqGMO,bufferSize,msgBuffer,out maxMsgSize,out compCode,out reason);
					else
						MQServer.MQGET(qMgr.hConn,objectHandle,ref message.mqmd,ref gmo.mqGMO,bufferSize,msgBuffer,out maxMsgSize,out compCode,out reason);
					bufferSize=maxMsgSize;
				} while (reason==MQBase.MQRC_TRUNCATED_MSG_FAILED);
				// The caller's options are restored before any exception is thrown, so gmo is left
				// unchanged either way.
				gmo.Options=fOptions;	// Restore original options
				if (compCode!=MQBase.MQCC_OK)
					throw new MQException(compCode,reason);
			}
			// Only the returned data length is copied, not the whole buffer. The position is then
			// reset so that reads start at the first body byte.
			message.Write(msgBuffer,maxMsgSize);
			message.Seek(0);
		}

		/// <summary>
		/// Get a MQMessage using specified message options (no max length 
		/// specified).
		/// </summary>
		/// <param name="message"></param>
		/// <param name="gmo"></param>
		public void Get(MQMessage message, MQGetMessageOptions gmo)
		{
			this.Get(message,gmo,0);
		}

		/// <summary>
		/// Get a MQMessage using default message options (no max length specified).
		/// </summary>
		/// <param name="message"></param>
		public void Get(MQMessage message)
		{
			MQGetMessageOptions gmo = new MQGetMessageOptions();
			this.Get(message,gmo,0);
		}

		/// <value>
		/// Gets the queue type.
		/// </value>
		public int QueueType
		{
			get {
				// Each access queries the queue again through a native call. Values are never
				// cached.
				return QueryAttribute(MQBase.MQIA_Q_TYPE);
			}
		}

		/// <value>
		/// Gets the current queue depth (queue backlog).
		/// </value>
		public int CurrentDepth
		{
			get {
				return QueryAttribute(MQBase.MQIA_CURRENT_Q_DEPTH);
			}
		}


		/// <returns>
		/// Always returns 0
		/// </returns>
		public int GetDefinitionType()
		{
			return 0;
		}

		/// <value>
		/// Gets or sets the inhibit status of gets.
		/// </value>
		public int InhibitGet
		{
			get {
				return QueryAttribute(MQBase.MQIA_INHIBIT_GET);
			}
			set {
				// Setting this issues a native set on the open queue handle.
				SetAttribute(MQBase.MQIA_INHIBIT_GET, value);
			}
		}

		/// <value>
		/// Gets or sets the inhibit status of puts.
		/// </value>
		public int InhibitPut
		{
			get {
				return QueryAttribute(MQBase.MQIA_INHIBIT_PUT);
			}
			set {
				SetAttribute(MQBase.MQIA_INHIBIT_PUT, value);
			}
		}

		/// <value>
		/// Gets the maximum allowed queue depth.
		/// </value>
		public int MaximumDepth
		{
			get {
				return QueryAttribute(MQBase.MQIA_MAX_Q_DEPTH);
			}
			set {
			}
		}

		/// <summary>
		/// Gets the maximum allowed message size in bytes.
		/// </summary>
		public int MaximumMessageLength
		{
			get {
				return QueryAttribute(MQBase.MQIA_MAX_MSG_LENGTH);
			}
		}

		/// <summary>
		/// Gets the current number of handles open to the queue for input.
		/// </summary>
		public int OpenInputCount
		{
			get {
				return QueryAttribute(MQBase.MQIA_OPEN_INPUT_COUNT);
			}
		}
		/// <summary>
		/// Gets the current number of handles open to the queue for output.
		/// </summary>
		public int OpenOutputCount
		{
			get {
				return QueryAttribute(MQBase.MQIA_OPEN_OUTPUT_COUNT);
			}
		}
		/// <value>
		/// Gets the shareability of the connection for input.
		/// 
		/// </value>
		public int Shareability
		{
			get {
				return QueryAttribute(MQBase.MQIA_SHAREABILITY);
			}
		}
		/// <value>
		/// Gets or sets the trigger control setting.
		/// </value>
		public int TriggerControl
		{
			get {
				return QueryAttribute(MQBase.MQIA_TRIGGER_CONTROL);
			}	
			set {
				SetAttribute(MQBase.MQIA_TRIGGER_CONTROL, value);
			}
		}

		/// <value>
		/// Gets or sets the trigger message priority.
		/// </value>
		public int TriggerMessagePriority
		{
			get {
				return QueryAttribute(MQBase.MQIA_TRIGGER_MSG_PRIORITY);
			}	
			set {
				SetAttribute(MQBase.MQIA_TRIGGER_MSG_PRIORITY, value);
			}
		}

		/// <value>
		/// Gets or sets the trigger type.
		/// </value>
		public int TriggerType
		{

			get { 
				return QueryAttribute(MQBase.MQIA_TRIGGER_TYPE);
			}
			set	{ 
				SetAttribute(MQBase.MQIA_TRIGGER_TYPE, value);
			}
		}
		
		/// <value>
		/// Gets or sets the trigger depth.
		/// </value>
		public int TriggerDepth
		{
			get	{ 
				return QueryAttribute(MQBase.MQIA_TRIGGER_DEPTH);
			}
			set	{ 
				SetAttribute(MQBase.MQIA_TRIGGER_DEPTH, value);
			}
		}

		/// <value>
		/// Gets the name of the backout requeue (String).
		/// </value>
		public string BackoutRequeueName
		{
			get {
				// The cluster name and the initiation queue name are also read with a buffer of
				// the queue-name length.
				return QueryAttribute(MQBase.MQCA_BACKOUT_REQ_Q_NAME,MQBase.MQ_Q_NAME_LENGTH);
			}
		}

		/// <value>
		/// Gets the cluster name (String).
		/// </value>
		public string ClusterName
		{
			get {
				return QueryAttribute(MQBase.MQCA_CLUSTER_NAME,MQBase.MQ_Q_NAME_LENGTH);
			}
		}

		/// <value>
		/// Gets the backout threshold value.
		/// </value>
		public int BackoutThreshold
		{
			get	{
				return QueryAttribute(MQBase.MQIA_BACKOUT_THRESHOLD);
			}	
		}
		

		/// <value>
		/// Get the initiation queue name (String).
		/// </value>
		public string InitiationQueue
		{
			get	{
				return QueryAttribute(MQBase.MQCA_INITIATION_Q_NAME,MQBase.MQ_Q_NAME_LENGTH);
			}
		}

		/// <value>
		/// Gets the base queue name (not available).
		/// </value>
		public string BaseQueueName
		{
			get	{
				return "no BaseQueueName";
			}
		}

		/// <value>
		/// Creation date and time.
		/// </value>
		public DateTime CreationDateTime
		{
			get	{ return new DateTime(1,1,1,1,1,1,1); }
		}


		public int DefaultPersistence
		{
			get	{ return 999; }
		}

		public int DefaultInputOpenOption
		{
			get	{ return 999; }
		}

		public int DefinitionType
		{
			get	{ return 999; }
		}

		public int DefaultPriority
		{
			get	{ return 999; }
		}

		public int HardenGetBackout
		{
			get	{ return 999; }
		}

		/// <value>
		/// Gets the initiation queue name (String).
		/// </value>
		public string InitiationQueueName
		{
			get	{
				return "BAD";
			}
		}
		
		/// <summary>
		/// Gets the message delivery sequence (priority or FIFO)
		/// </summary>
		public int MessageDeliverySequence
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the process name (String).
		/// </summary>
		public string ProcessName
		{
			get	{
				return "BAD";
			}
		}

		/// <summary>
		/// Gets the remote queue manager name (String)
		/// Takes effect only for remote queues.
		/// </summary>
		public string RemoteQueueManagerName
		{
			get	{
				return "BAD";
			}
		}

		/// <summary>
		/// Gets the first remote queue name (String).
		/// Takes effect only for remote queues.
		/// </summary>
		public string RemoteQueueName
		{
			get	{
				return "BAD";
			}
		}

		/// <summary>
		/// Gets the retention interval.
		/// </summary>
		public int RetentionInterval
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the queue scope
		/// </summary>
		public int Scope
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the transmission queue name (String)
		/// </summary>
		public string TransmissionQueueName
		{
			get	{
				return "BAD";
			}
		}

		/// <summary>
		/// Gets the queue usage
		/// </summary>
		public int Usage
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the event status of Queue Depth High
		/// </summary>
		public int DepthHighEvent
		{
		get	{ return 999; }
		}

		/// <summary>
		/// Gets the event status of Queue Depth Low
		/// </summary>
		public int DepthLowEvent
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the event status of Queue Depth Full
		/// </summary>
		public int DepthMaximumEvent
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the limit for Queue Depth High
		/// </summary>
		public int DepthHighLimit
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the limit for Queue Depth Low
		/// </summary>
		public int DepthLowLimit
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the event status of Service Interval High
		/// </summary>
		public int ServiceIntervalEvent
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the service interval for MQI events
		/// </summary>
		public int ServiceInterval
		{
			get	{ return 999; }
		}

		/// <summary>
		/// Gets the trigger data (String).
		/// </summary>
		public string TriggerData
		{
			get	{
				return "BAD";
			}
			set	{ 
			}
		}
	}
}
