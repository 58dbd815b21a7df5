using System.Runtime.InteropServices;

namespace MQ
{
	/// <summary>
	/// Interface to the mqm.dll.
	/// This is an internal used class
	/// </summary>
	internal class MQServer: MQBase
	{
		/// <summary>
		/// MQSeries call
		/// </summary>
		/// <param name="hConn"></param>
		/// <param name="hObj"></param>
		/// <param name="options"></param>
		/// <param name="compCode"></param>
		/// <param name="reason"></param>
		[DllImport("mqm.dll",
		EntryPoint="MQCLOSE",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQCLOSE(
			int hConn, 
			ref int hObj, 
			int options, 
			out int compCode, 
			out int reason);


		/// <summary>
		/// MQSeries call
		/// </summary>
		/// <param name="qMgrName"></param>
		/// <param name="pHconn"></param>
		/// <param name="pCompCode"></param>
		/// <param name="pReason"></param>
		[DllImport("mqm.dll",
		EntryPoint="MQCONN",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQCONN(
			string qMgrName, 
			out int pHconn, 
			out int pCompCode, 
			out int pReason);



		/// <summary>
		/// MQSeries call
		/// </summary>
		/// <param name="hconn"></param>
		/// <param name="compCode"></param>
		/// <param name="reason"></param>
		[DllImport("mqm.dll", 
		CharSet=CharSet.Ansi,
		EntryPoint="MQDISC",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQDISC(
			ref int hconn, 
			out int compCode, 
			out int reason);


		/// <summary>
		/// MQSeries call
		/// </summary>
		/// <param name="hConn"></param>
		/// <param name="mqod"></param>
		/// <param name="options"></param>
		/// <param name="hobj"></param>
		/// <param name="compCode"></param>
		/// <param name="reason"></param>
		[DllImport("mqm.dll",
		CharSet=CharSet.Ansi,
		EntryPoint="MQOPEN",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQOPEN(
			int hConn, 
			ref MQOD mqod, 
			int options, 
			out int hobj, 
			out int compCode, 
			out int reason);

		/// <summary>
		/// MQSeries call.
		/// </summary>
		/// <param name="hConn"></param>
		/// <param name="hObj"></param>
		/// <param name="mqmd"></param>
		/// <param name="mqpmo"></param>
		/// <param name="length"></param>
		/// <param name="buffer"></param>
		/// <param name="compCode"></param>
		/// <param name="reason"></param>
		[DllImport("mqm.dll",
		CharSet=CharSet.Ansi,
		EntryPoint="MQPUT",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQPUT(
			int hConn, 
			int hObj, 
			ref MQMD mqmd, 
			ref MQPMO mqpmo, 
			int length, 
			[In] byte[] buffer, 
			out int compCode, 
			out int reason);


		/// <summary>
		/// MQSeries call
		/// </summary>
		/// <param name="hConn"></param>
		/// <param name="hObj"></param>
		/// <param name="mqmd"></param>
		/// <param name="mqgmo"></param>
		/// <param name="bufferLength"></param>
		/// <param name="buffer"></param>
		/// <param name="dataLength"></param>
		/// <param name="compCode"></param>
		/// <param name="reason"></param>
		[DllImport("mqm.dll",
		CharSet=CharSet.Ansi,
		EntryPoint="MQGET",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQGET(
			int hConn, 
			int hObj, 
			ref MQMD mqmd, 
			ref MQGMO mqgmo, 
			int bufferLength, 
			[Out] byte[] buffer,
			out int dataLength, 
			out int compCode, 
			out int reason);

		/// <summary>
		/// MQINQ and MQSET take parallel arrays. selectorCount must match the length of selectors,
		/// the int count must match intAttrs, and charAttrLength must match the bytes available in
		/// charAttrs. Each native call reads or writes only up to the lengths it is given.
		/// </summary>
		[DllImport("mqm.dll", 
		CharSet=CharSet.Ansi,
		EntryPoint="MQINQ",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQINQ(
			int hConn, 
			int hObj, 
			int selectorCount,
			int[] selectors,
			int attrCount,
			int[] intAttrs,
			int charAttrLength,
			byte[] charAttrs, 
			out int compCode, 
			out int reason);

		/// <summary>
		/// The selectors and values here are applied to the handle passed as hObj. Character values
		/// take a byte buffer of the stated length.
		/// </summary>
		[DllImport("mqm.dll",
		CharSet=CharSet.Ansi,
		EntryPoint="MQSET",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQSET(
			int hConn, int hObj, int selectorCount,
			int[] selectors, int intAttrCount,
			int[] intAttrs, int charAttrLengh,
			byte[] charAttrs,out int compCode,
			out int reason);


		/// <summary>
		/// This backs out everything done under syncpoint on the whole connection, not just on one
		/// queue.
		/// </summary>
		[DllImport("mqm.dll",
		CharSet=CharSet.Ansi,
		EntryPoint="MQBACK",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQBACK(
			int hConn, 
			out int compCode, 
			out int reason);


		/// <summary>
		/// This commits everything done under syncpoint on the whole connection. Like every entry
		/// point here, it uses Cdecl and passes handles as plain ints.
		/// </summary>
		[DllImport("mqm.dll",
		CharSet=CharSet.Ansi,
		EntryPoint="MQCMIT",
		CallingConvention=CallingConvention.Cdecl)]
		internal static extern void MQCMIT(
			int hConn, 
			out int compCode, 
			out int reason);
	}
}
