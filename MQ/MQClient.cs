/*
 * Declares, for P/Invoke, the native MQ client entry points in mqic32.dll, all using the cdecl
 * convention. MQ failures come back through the compCode and reason out parameters rather than as
 * exceptions, so callers must check them. Struct arguments are MQBase types passed by ref, so
 * values the native side writes into them are copied back.
 */
using System.Runtime.InteropServices;

using IBM.WMQ;

namespace MQ {
	/// <summary>
	/// Summary description for MQClient.
	/// </summary>
	internal class MQClient : MQBase {
    
		/// <summary>
		/// The handle is passed by ref, so whatever value MQCLOSE leaves in it replaces the
		/// caller's copy; MQDISC does the same with hconn.
		/// </summary>
		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]    
		internal static extern void MQCLOSE(int hConn, ref int hObj, int options, out int compCode, out int reason);
            
		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]    
		internal static extern void MQCONN(string qMgrName, out int pHconn, out int pCompCode, out int pReason);

		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]    
		internal static extern void MQDISC(ref int hconn, out int compCode, out int reason);

		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]    
		internal static extern void MQOPEN(int hConn, ref MQOD mqod, int options, out int hobj, out int compCode, out int reason); 
    
		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]  
		internal static extern void MQPUT(int hConn, int hObj, ref MQMD mqmd, ref MQPMO mqpmo, int length, [In] byte[] buffer, out int compCode, out int reason);

		/// <summary>
		/// bufferLength tells the native side how much of buffer it may fill and should not exceed
		/// buffer.Length; dataLength reports the message's length.
		/// </summary>
		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQGET(int hConn, int hObj, ref MQMD mqmd, ref MQGMO mqgmo, int bufferLength, [Out] byte[] buffer, out int dataLength, out int compCode, out int reason);

		/// <summary>
		/// The int[] and byte[] arguments are blittable and pinned rather than copied, so results
		/// land directly in the caller's intAttrs and charAttrs.
		/// </summary>
		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQINQ(int hConn, int hObj, int selectorCount, int[] selectors, int attrCount, int[] intAttrs, int charAttrLength, byte[] charAttrs, out int compCode, out int reason);

		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQSET(int hConn, int hObj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLengh, byte[] charAttrs, out int compCode, out int reason);

		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQBACK(int hConn, out int compCode, out int reason);

		[DllImport("mqic32.dll", CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQCMIT(int hConn, out int compCode, out int reason);
	}
}
