namespace MQ
{
	/// <summary>
	/// Base of MQQueue and MQQueueManager: the object's names, handle and queue manager, and the
	/// attribute calls. Bindings follow qMgr.IsClient.
	/// </summary>
	public class MQManagedObject
	{
		protected string objectName;
		protected int objectType;
		protected string name;
		protected MQQueueManager qMgr;
		protected int objectHandle;
		public int CloseOptions;

		/// <summary>
		/// Opens the object for inquire by its type and name (the manager has no handle of its
		/// own), asks for the one attribute, and closes it again.
		/// </summary>
		private void Inquire(int selector, int[] intAttrs, byte[] charAttrs)
		{
			MQBase.MQOD mqod = new MQBase.MQOD();
			mqod.strucId = new char[] {'O','D',' ',' '};
			mqod.version = MQBase.MQOD_VERSION_1;
			mqod.objectType = objectType;
			mqod.objectName = MQBase.StringToASCIIBuffer(objectName,MQBase.MQ_Q_NAME_LENGTH);
			mqod.objectQMgrName = new byte[MQBase.MQ_Q_MGR_NAME_LENGTH];
			mqod.dynamicQMgrName = new byte[MQBase.MQ_Q_NAME_LENGTH];
			mqod.alternateUserId = new byte[MQBase.MQ_USER_ID_LENGTH];
			mqod.alternateSecurityId = new byte[MQBase.MQ_SECURITY_ID_LENGTH];
			mqod.resolvedQName = new byte[MQBase.MQ_Q_NAME_LENGTH];
			mqod.resolvedQMgrName = new byte[MQBase.MQ_Q_MGR_NAME_LENGTH];
			int[] selectors = {selector};
			int hObj, compCode, reason, closeCode, closeReason;
			if (qMgr.IsClient)
				MQClient.MQOPEN(qMgr.hConn,ref mqod,MQBase.MQOO_INQUIRE,out hObj,out compCode,out reason);
			else
				MQServer.MQOPEN(qMgr.hConn,ref mqod,MQBase.MQOO_INQUIRE,out hObj,out compCode,out reason);
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
			if (qMgr.IsClient)
				MQClient.MQINQ(qMgr.hConn,hObj,1,selectors,intAttrs.Length,intAttrs,charAttrs.Length,charAttrs,out compCode,out reason);
			else
				MQServer.MQINQ(qMgr.hConn,hObj,1,selectors,intAttrs.Length,intAttrs,charAttrs.Length,charAttrs,out compCode,out reason);
			if (qMgr.IsClient)
				MQClient.MQCLOSE(qMgr.hConn,ref hObj,0,out closeCode,out closeReason);
			else
				MQServer.MQCLOSE(qMgr.hConn,ref hObj,0,out closeCode,out closeReason);
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}

		/// <summary>
		/// Queries an integer attribute.
		/// </summary>
		public int QueryAttribute(int selector)
		{
			int[] intAttrs = new int[1];
			Inquire(selector, intAttrs, new byte[0]);
			return intAttrs[0];
		}

		/// <summary>
		/// Queries a character attribute of the given length.
		/// </summary>
		public string QueryAttribute(int selector, int length)
		{
			byte[] charAttrs = new byte[length];
			Inquire(selector, new int[0], charAttrs);
			return MQBase.ASCIIBufferToString(charAttrs,length);
		}

		/// <summary>
		/// Sets an integer attribute through the object's open handle, which needs MQOO_SET.
		/// </summary>
		public void SetAttribute(int selector, int value)
		{
			int[] selectors = {selector};
			int[] intAttrs = {value};
			int compCode, reason;
			if (qMgr.IsClient)
				MQClient.MQSET(qMgr.hConn,objectHandle,1,selectors,1,intAttrs,0,new byte[0],out compCode,out reason);
			else
				MQServer.MQSET(qMgr.hConn,objectHandle,1,selectors,1,intAttrs,0,new byte[0],out compCode,out reason);
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}

		/// <summary>
		/// Closes the object's handle with CloseOptions.
		/// </summary>
		public void Close()
		{
			int compCode, reason;
			if (qMgr.IsClient)
				MQClient.MQCLOSE(qMgr.hConn,ref objectHandle,CloseOptions,out compCode,out reason);
			else
				MQServer.MQCLOSE(qMgr.hConn,ref objectHandle,CloseOptions,out compCode,out reason);
			if (compCode!=MQBase.MQCC_OK)
				throw new MQException(compCode,reason);
		}
	}
}
