/*
 * Reads the reply to a message that MQWebRequest has put on a queue. The request builds this
 * object with the MessageId of the message it put. GetResponseStream connects through the
 * request's connectQMgr and opens the request's replyToQueue. It then waits for the message whose
 * CorrelationId equals that id and copies its body into a MemoryStream rewound to the start.
 * Content type, length and headers are fixed values that are not read from the message.
 */
using System;
using System.IO;
using System.Net;
using MQ;
using IBM.WMQ;

namespace MQSOAP
{
	public class MQWebResponse : WebResponse
	{
		public MQWebResponse(MQWebRequest request, byte[] id)
		{
            callMonitor monitor = new callMonitor("MQWebResponse()");
			m_request = request;
            m_id = id;
            monitor.endTrace();
		}

		public override Stream GetResponseStream()
		{
            callMonitor monitor = new callMonitor("MQWebResponse.GetResponseStream");
            try{
				MemoryStream bufmem = new MemoryStream();

				// MQ code: message queue code to retrieve message

				MQQueueManager qmgr = m_request.connectQMgr();

				try
				{
					// The queue is opened on whichever queue manager connectQMgr returned, with
					// the queue's default input mode.
					MQQueue queue = qmgr.AccessQueue(
						m_request.replyToQueue, 
						MQC.MQOO_INPUT_AS_Q_DEF);
					MQMessage msg = new MQMessage();
					MQGetMessageOptions gmo = new MQGetMessageOptions();
					// With MQMO_MATCH_CORREL_ID, only a reply whose CorrelationId equals the
					// request's MessageId is taken, so other replies on the same queue stay in
					// place.
					msg.CorrelationId = m_id;
					gmo.MatchOptions = MQC.MQMO_MATCH_CORREL_ID;
					gmo.Options |= MQC.MQGMO_WAIT;
                    // Waits up to the request Timeout in milliseconds. No matching reply within it
                    // raises an MQException, which is passed on to the caller.
                    gmo.WaitInterval = m_request.Timeout;

					queue.Get(msg, gmo);
					queue.Close();

					bufmem.Write(msg.GetBuffer(), 0, msg.GetBuffer().GetLength(0));
					// Rewinding is needed because Write leaves the position at the end, where a
					// reader would get no bytes.
					bufmem.Seek(0, SeekOrigin.Begin);
                    monitor.endTrace();
					return bufmem;
				}
				catch(MQException MQEvar)
				{
					System.Console.WriteLine("MQ Exception in GetResponseStream(): "+MQEvar.ToString());
					throw;
				}
				finally
				{
					// Runs whether the get succeeds or throws, so the connection opened above is
					// released in both cases.
					qmgr.Disconnect();
				}
			}
			catch(Exception E)
			{
				// MQ failures reach here after the inner catch has rethrown them, so they are
				// logged twice before going on to the caller.
				System.Console.WriteLine("error in GetResponseStream: "+E.ToString());
                monitor.endTrace();
                throw;
			}
		}

		public override void Close()
		{
            callMonitor monitor = new callMonitor("MQWebResponse.Close");
            monitor.endTrace();
		}

		public override long ContentLength 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebResponse.ContentLength.get");
                monitor.endTrace();
				// A constant, whatever the size of the reply body.
				return 9999;
            
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebResponse.ContentLength.set");
                monitor.endTrace();
            }
		}

		public override String ContentType 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebResponse.ContentType.get");
                monitor.endTrace();
				return "text/xml";
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebResponse.ContentType.set");
                monitor.endTrace();
				m_contentType = value;
			}
		}

		public override System.Runtime.Remoting.ObjRef CreateObjRef(Type requestedType)
		{
            callMonitor monitor = new callMonitor("MQWebResponse.CreateObjRef");
            monitor.endTrace();
			return null;
		}

		public override WebHeaderCollection Headers 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebResponse.Headers.get");
                monitor.endTrace();
				// A reply carries no headers; the SOAP client proxy reads Content-Encoding here.
				return new WebHeaderCollection();
			}
		}

		public override Object InitializeLifetimeService()
		{
            callMonitor monitor = new callMonitor("InitializeLifeTimeService");
            monitor.endTrace();
			return null;
		}

		public override Uri ResponseUri
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebResponse.ResponseUri.get");
                monitor.endTrace();
				return null;
			}
		}
		
		/// <summary>
		/// Connection settings, reply queue and Timeout are read from the request only when
		/// GetResponseStream runs, so later changes to them take effect.
		/// </summary>
		private MQWebRequest	m_request;
		private byte[]			m_id;
		private string			m_contentType;
	}
}
