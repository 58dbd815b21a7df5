using System;
using System.Net;
using System.IO;
using MQ;
using IBM.WMQ;

namespace MQSOAP
{
	/// <summary>
	/// Web request that carries a SOAP call over WebSphere MQ. The body written to the request
	/// stream is put on the request queue as one message, and the returned MQWebResponse reads the
	/// reply from the reply-to queue by correlation id. The URL is parsed in the constructor, so a
	/// bad URL fails at creation.
	/// </summary>
	public class MQWebRequest : WebRequest, IWebRequestCreate
	{
		// Summary:
		//     Initializes a new instance of the
		//     MQSOAP.MQWebRequest class.
		// Parameters:
		//   Url:
		//     A System.Uri object that contains the MQ Series Queue Hostname, Name and port.
		//
		// syntax: Uri = wmq:queueName[@serviceQmgr][?options]
		//               options = option[=value],option[=value],...
		//               options = connectQueueManager | timeout
		//		 ex. wmq:SYSTEM.DEFAULT.QUEUE@QMA?connectQueueManager=QMB
		//		 The registered prexis is wmq:
		//		 (In the web.config, use:
		//			<add prefix="wmq" type="MQSOAP.MQWebRequest" />
		//
		public string getQname(string seg)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.getQname");
            // Everything before the first '@' is the queue name. With no '@' the whole segment is
            // the queue, e.g. "Q1@QMA" gives "Q1" and "Q1" gives "Q1".
            int atSign = seg.IndexOf('@');
			if (atSign == -1) atSign = seg.Length;

            monitor.endTrace();
			return seg.Substring(0, atSign);
		}

		public string getServiceQmgr(string seg)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.getServiceQmgr");
			string queue = getQname(seg);
            // A shorter queue name means an '@' was present, and the rest after it is the service
            // queue manager. "Q1@QMA" gives "QMA", "Q1@" gives an empty string, and no '@' also
            // gives an empty string.
            if (queue.Length != seg.Length)
                // there's a QMGR too
                return seg.Substring(queue.Length+1, seg.Length - queue.Length - 1);
            else
            {
                monitor.endTrace();
                return "";
            }
		}
		
		/// <summary>
		/// Either returns 0 or throws. Any non-zero result from scanning or validation becomes an
		/// exception, so the constructor never yields a half-parsed request.
		/// </summary>
		public int parseURL(string aURL)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.parseURL");
            if (scanURL(aURL) != 0)
                throw new Exception("Could not parse URL: " + aURL);

            if (validateURL() != 0)
                throw new Exception("Illegal URL: " + aURL);

            monitor.endTrace();
			return 0;
		}

		private int validateURL()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.validateURL");
			// The queue name is required. "wmq:" or "wmq:@QMA" leaves it empty and is rejected
			// here.
			if (requestQ == "")
                return -1;

			/* supply default values */
			if (replyToQueue == "")
				replyToQueue = "MQSOAP.RESPONSE.QUEUE";

			/* validate the options */
			if (m_timeout < 0)
				return -1;
			// A client connection needs a channel. Any transport other than "tcp", compared
			// lowercased, is refused.
			if (clientConnection != "" && clientChannel == "")
				return -1;
			if (clientTransport != "tcp")
				return -1;

            monitor.endTrace();
			return 0;
		}

		internal string replyToQueue = "";

		private string clientChannel = "";
		private string clientTransport = "tcp";
		private string clientConnection = "";

        private bool timeout_set = false;
		/// <summary>
		/// Milliseconds. Used as the MQ get wait interval when reading the reply.
		/// </summary>
		private int	m_timeout = 10000; // timeout is 10secs

        /// <summary>
        /// Returns 0 on success and -1 on a bad prefix, a malformed option or an unknown option
        /// name. Fields set by options parsed before the failure keep their new values.
        /// </summary>
        private int scanURL(string aURL)
        {
            callMonitor monitor = new callMonitor("MQWebRequest.scanURL");
            /* lowercased prefix is required */
            if (!aURL.StartsWith("wmq:"))
                return -1;

            /* get rid of prefix */
            aURL = aURL.Substring(4, aURL.Length-4);

            /* move to the right of the bit we're looking for */
            int q = aURL.IndexOf("?");
            // With no '?' the whole text after the prefix is the queue and manager part, and the
            // options are empty.
            if (q == -1) q = aURL.Length;
            string remaining = aURL.Substring(0, q);

            requestQ = getQname(remaining);
			serviceQmgr = getServiceQmgr(remaining);

            string options = "";
            // Options are taken only when a '?' was found; the text after it becomes the option
            // list.
            if(remaining.Length != aURL.Length)
                options = aURL.Substring(remaining.Length+1, aURL.Length-remaining.Length-1);

            if (0 < options.Length)
			{
                char[] splitters = {','};
                char[] equalSigns = {'='};
                foreach(string s in options.Split(splitters))
                {
                    string[] optionPairs = s.Split(equalSigns);
                    // Every option must be exactly name=value. A bare name, or a value containing
                    // another '=', fails the whole URL.
                    if (optionPairs.Length != 2)
                        return -1;

                    if (optionPairs[0].ToLower() == "timeout")
                    {
                        // Convert.ToInt32 throws on a non-numeric value, and that exception passes
                        // out of the constructor as is. A negative value is rejected later by
                        // validateURL.
                        m_timeout = Convert.ToInt32(optionPairs[1]);
                        // Marks the timeout as given by the URL, so the Timeout setter can keep it
                        // against the framework default.
                        timeout_set = true;
					}
                    else if (optionPairs[0].ToLower() == "clientchannel")
                        clientChannel = optionPairs[1];
                    else if (optionPairs[0].ToLower() == "clienttransport")
                        clientTransport = optionPairs[1].ToLower();
                    else if (optionPairs[0].ToLower() == "clientconnection")
                        clientConnection = optionPairs[1];
                    else if (optionPairs[0].ToLower() == "connectqueuemanager")
                        connectQueueManager = optionPairs[1];
                    else if (optionPairs[0].ToLower() == "replytoqueue")
                        replyToQueue = optionPairs[1];
                    else
                        return -1;	
                }
            }

            monitor.endTrace();
			return 0;
        }

		/* register this as a web request handler */
		public static void Register()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.Register");
            WebRequest.RegisterPrefix("WMQ",new MQWebRequest(new Uri("wmq://dummy")));
            monitor.endTrace();
		}

		/// <summary>
		/// One new request per URL, each with its own parsed options and request stream.
		/// </summary>
		WebRequest IWebRequestCreate.Create(Uri Url)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.Create");
            MQWebRequest webreq = new MQWebRequest(Url);
            monitor.endTrace();
            return webreq;
		}

		public MQWebRequest(Uri Url)
		{
            callMonitor monitor = new callMonitor("MQWebRequest()");
            // Parsing comes before the fields are set, so an invalid URL throws before a
            // half-built object can be used.
            parseURL(Url.ToString());

			m_url = Url;
			m_headers = new WebHeaderCollection();

            monitor.endTrace();
		}

		public override Stream GetRequestStream()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.GetRequestStream");
            // Each call replaces the buffer. Only bytes written to the last stream returned are
            // sent.
            m_RequestStream = new MemoryStream();

            monitor.endTrace();
			return m_RequestStream;
		}

		// delegate for GetRequestStream
		private delegate Stream AsyncGetRequestStream();

		public override WebResponse GetResponse()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.GetResponse");
			byte[] out_bufm;
			// GetRequestStream must have been called first, or m_RequestStream is null here. The
			// buffer is cleared after copying, so a second GetResponse on the same request finds
			// no stream.
			out_bufm = m_RequestStream.ToArray();
			m_RequestStream = null;

			// A queue manager name from the connectQueueManager option. When it is absent, the
			// null name is passed on to the MQ library.
			MQQueueManager qmgr = connectQMgr();
			MQMessage out_msg;

			try
			{
				MQQueue queue = qmgr.AccessQueue(
					requestQ, 
					MQC.MQOO_OUTPUT,
					serviceQmgr,
					null,			// no dynamic queue
					null);			// no userid
				out_msg = new MQMessage();
				// The server replies to this queue, and the response reads from the same queue.
				out_msg.ReplyToQName = replyToQueue;
				out_msg.Write(out_bufm,out_bufm.GetLength(0));
				// Default put options. MQ assigns the MessageId on put, and the response later
				// uses that id to match the reply's correlation id.
				queue.Put(out_msg, new MQPutMessageOptions());
				queue.Close();
			}
			catch(MQException MQEvar)
			{
				// MQ errors are written to the console and passed on to the caller. The finally
				// block still disconnects.
				System.Console.WriteLine("MQ Exception in GetResponse(): "+MQEvar.ToString()); 
				throw;
			}
			finally
			{
				qmgr.Disconnect();
			}

			// The request has already been put. The reply is only read when the caller asks for
			// the response stream.
			WebResponse webres = new MQWebResponse(this, out_msg.MessageId);

            monitor.endTrace();
			return webres;
		}


		/// <summary>
		/// A clientConnection option connects through the client bindings with its channel,
		/// otherwise the local bindings are used.
		/// </summary>
		internal MQQueueManager connectQMgr()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.connectQMgr");
            MQQueueManager qmgr = (clientConnection == "") ? new MQQueueManager(connectQueueManager)
                : new MQQueueManager(connectQueueManager, clientChannel, clientConnection);

            monitor.endTrace();
			return qmgr;
		}

		~MQWebRequest()
		{
            callMonitor monitor = new callMonitor("~MQWebRequest()");
            monitor.endTrace();
		}

		// Summary:
		//     Begins an asynchronous request for a System.IO.Stream object to
		//     use to write data.
		// Parameters:
		//   callback:
		//     The System.AsyncCallback delegate.
		//
		//   state:
		//     An object containing state information for this request.
		// Returns:
		//     An System.IAsyncResult that references the asynchronous request for
		//     a stream.
		public override IAsyncResult BeginGetRequestStream(
			AsyncCallback callback, 
			Object state)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.BeginGetRequestStream");
            
            // Runs InternalGetRequestStream on a thread-pool thread. The delegate is kept so
            // EndGetRequestStream can call EndInvoke on the same instance.
            m_GetRequestStreamDelegate = new AsyncGetRequestStream(InternalGetRequestStream);
            monitor.endTrace();
            return m_GetRequestStreamDelegate.BeginInvoke(callback, state);
		}

		private Stream InternalGetRequestStream()
		{
            callMonitor monitor = new callMonitor("InternalGetRequestStream");
            m_RequestStream = new MemoryStream();

            monitor.endTrace();
			return m_RequestStream;
		}


		public override IAsyncResult BeginGetResponse(
			AsyncCallback callback, 
			Object state)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.BeginGetResponse");
            // A newer BeginGetResponse overwrites this delegate. The matching End call must come
            // before the next Begin.
            m_GetResponseDelegate = new AsyncGetResponse(InternalGetResponse);
            monitor.endTrace();
            return m_GetResponseDelegate.BeginInvoke(callback, state);
		}

		// Summary:
		//     Returns a System.Net.WebResponse (asynchronously) containing the response
		//     from an Internet resource.
		// Returns:
		//     A System.Net.WebResponse that contains a response from the Internet.
		private WebResponse InternalGetResponse()
		{
            // Does the same put as GetResponse, on the delegate's worker thread.
            callMonitor monitor = new callMonitor("MQWebRequest.InternalGetResponse");
			byte[] out_bufm;
			out_bufm = m_RequestStream.ToArray();
			m_RequestStream = null;

			MQQueueManager qmgr = connectQMgr();
			MQMessage out_msg;

			try
			{
				MQQueue queue = qmgr.AccessQueue(
					requestQ, 
					MQC.MQOO_OUTPUT,
					serviceQmgr,
					null,			// no dynamic queue
					null);			// no userid

				out_msg = new MQMessage();
				out_msg.ReplyToQName = replyToQueue;

				out_msg.Write(out_bufm,out_bufm.GetLength(0));
				queue.Put(out_msg, new MQPutMessageOptions());
				queue.Close();
			}
			catch(MQException MQEvar)
			{
				System.Console.WriteLine("MQ Exception in GetResponse(): "+MQEvar.ToString()); 
				throw;
			}
			finally
			{
				qmgr.Disconnect();
			}

            monitor.endTrace();
			return (new MQWebResponse(this, out_msg.MessageId));
		}

		// Summary:
		//     Returns the System.IO.Stream used to write data.
		// Parameters:
		//   asyncResult:
		//     An System.IAsyncResult that references a pending request for a stream.
		//
		// Returns:
		//     A System.IO.Stream to use to write request data.
		//
		// Exceptions:
		//   System.ArgumentNullException:
		//     asyncResult is null.
		public override Stream EndGetRequestStream(IAsyncResult asyncResult)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.EndGetRequestStream");
            if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			// EndInvoke blocks anyway. This wait only completes the async handle first.
			if (asyncResult.IsCompleted == false)
				asyncResult.AsyncWaitHandle.WaitOne();

			Stream s = m_GetRequestStreamDelegate.EndInvoke(asyncResult);

			monitor.endTrace();
			return s;
		}
	
		// Summary:
		//     Returns the System.Net.WebResponse.
		// Parameters:
		//   asyncResult:
		//     An System.IAsyncResult that references a pending request for a response.
		// Returns:
		//     A System.Net.WebResponse that contains a response to the Internet request.
		// Exceptions:
		//   System.ArgumentNullException:
		//     asyncResult is null.
		public override WebResponse EndGetResponse(IAsyncResult asyncResult)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.EndGetResponse");
            if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			if (asyncResult.IsCompleted == false)
				asyncResult.AsyncWaitHandle.WaitOne();

			WebResponse w = m_GetResponseDelegate.EndInvoke(asyncResult);

			monitor.endTrace();
			return w;
		}
	
		// Summary:
		//     Determines whether the specified System.Object is equal to the current
		//     instance.
		//
		// Parameters:
		//   obj:
		//     The System.Object to compare with the current instance.
		//
		// Returns:
		//     True if the specified System.Object is equivalent to the current instance;
		//     otherwise, false.
		public override bool Equals(Object obj)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.Equals");
            bool b = base.Equals(obj);

            monitor.endTrace();
			return b;
		}
	
		// Summary:
		//     Serves as a hash function for a particular type, suitable for use in hashing
		//     algorithms and data structures like a hash table.
		// Returns:
		//     A hash code for the current instance.
		public override int  GetHashCode()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.GetHashCode");
            int i = base.GetHashCode();

            monitor.endTrace();
			return i;
		}
	
		// Summary:
		//     Returns a System.String containing the fully qualified type name of the
		//     current instance.
		// Returns:
		//     A System.String containing the name of the current instance.
		public override String ToString()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.ToString");
            string s = ("<MQWebrequest>" + base.ToString() + "</MQWebrequest>");

            monitor.endTrace();
			return s;
		}
	
		// Summary:
		//     Gets or sets the protocol method to use in this request.
		//
		// Returns:
		//     A System.String that describes the protocol method to use in this request.
		public override String Method 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Method.get");
                monitor.endTrace();
				return m_method;            
			}
			set 
			{ 
                callMonitor monitor = new callMonitor("MQWebRequest.Method.set");
                monitor.endTrace();
				m_method = value;
			}
		}
	
		// Summary:
		//     Gets or sets the name of the connection group for the request.
		//
		// Returns:
		//     The name of the connection group for this request.
		public override String ConnectionGroupName
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.ConnectionGroupName.get");
                monitor.endTrace();
            	return m_connectionGroupName;
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.ConnectionGroupName.set");
                monitor.endTrace();
				m_connectionGroupName = value;
			}
		}

		// Summary:
		//     Cancels an asynchronous request to an Internet resource.
		public override void Abort()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.Abort");
            monitor.endTrace();
		}

		// Summary:
		//     Gets or sets the content length of the request data being sent.
		//
		// Returns:
		//     The number of bytes of request data being sent.
		public override long ContentLength 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.ContentLength.get");
                monitor.endTrace();
				return m_ContentLength;
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.ContentLength.set");
                monitor.endTrace();
				m_ContentLength = value;
			}
		}

		// Summary:
		//     Gets or sets the content type of the request data being sent.
		//
		// Returns:
		//     A System.String that contains the content type of the request data.
		public override String ContentType
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.ContentType.get");
                monitor.endTrace();
				return m_ContentType;
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.ContentType.set");
                monitor.endTrace();
				m_ContentType = value;
			}
		}
	
		// Summary:
		//     Creates an object that contains all the relevant information required to
		//     generate a proxy used to communicate with a remote object.
		// Parameters:
		//   requestedType:
		//     The System.Type of the object that the new System.Runtime.Remoting.ObjRef
		//     will reference.
		// Returns:
		//     Information required to generate a proxy.
		public override System.Runtime.Remoting.ObjRef CreateObjRef
			(Type requestedType)
		{
            callMonitor monitor = new callMonitor("MQWebRequest.CreateObjRef");
            monitor.endTrace();
			return null;
		}

		// Summary:
		//     Gets or sets the network credentials used for authenticating the request
		//     with the Internet resource.
		//
		// Returns:
		//     An System.Net.ICredentials containing the authentication credentials
		//     associated with the request. The default is null.
		public override ICredentials Credentials 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Credentials.get");
                monitor.endTrace();
				return m_Credentials;
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Credentials.set");
                monitor.endTrace();
				m_Credentials = value;
			}
		}

		// Summary:
		//     Gets or sets the collection of header name/value pairs associated with the
		//     request.
		//
		// Returns:
		//     A System.Net.WebHeaderCollection containing the header name/value pairs
		//     associated with this request.
		public override WebHeaderCollection Headers 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Headers.get");
                for (int i=0;i<m_headers.Count;i++)
					System.Console.WriteLine(m_headers.GetKey(i)+" => "+m_headers.GetValues(i));
                monitor.endTrace();
				return m_headers;
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Headers.set");
                monitor.endTrace();
				m_headers = value;
			}
		}

		// Summary:
		//     Obtains a lifetime service object to control the lifetime policy for this
		//     instance.
		// Returns:
		//     null to indicate that this instance should live forever.
		public override Object InitializeLifetimeService()
		{
            callMonitor monitor = new callMonitor("MQWebRequest.InitializeLifeTimeService");
            monitor.endTrace();
			return null;
		}

		// Summary:
		//     Gets or sets a value that indicates whether to pre-authenticate the request.
		public override bool PreAuthenticate 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.PreAuthenticate.get");
                monitor.endTrace();
				return m_PreAuthenticate;
            
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.PreAuthenticate.set");
                monitor.endTrace();
				m_PreAuthenticate = value;
			}
		}

		// Summary:
		//     Gets or sets the network proxy to use to access this Internet resource.
		//
		// Returns:
		//     A System.Net.IWebProxy to use to access the Internet resource.
		public override IWebProxy Proxy
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Proxy.get");
                monitor.endTrace();
				return m_proxy;
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Proxy.set");
                monitor.endTrace();
				m_proxy = value;
			}
		}
	
		// Summary:
		//     Gets the URI of the Internet resource associated with the request.
		//
		// Returns:
		//     A System.Uri representing the resource associated with the request.
		public override Uri RequestUri
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.RequestUri.get");
                monitor.endTrace();
				return m_url;
			}
		}

		// Summary:
		//     Gets or sets the length of time (in milliseconds) until the request times
		//     out.
		public override int Timeout 
		{
			get 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Timeout.get");
                monitor.endTrace();
				return m_timeout;
            
			}
			set 
			{
                callMonitor monitor = new callMonitor("MQWebRequest.Timeout.set");
                // The URL timeout takes priority over the 100000 ms WebRequest default. Once a
                // timeout is set, assigning exactly 100000 is ignored, so a framework default
                // cannot override it. Any other value always replaces the current one.
                if ((timeout_set==false)||(value!=100000))
				{
					m_timeout = value;
					timeout_set = true;
				}
                monitor.endTrace();
			}
		}
		
		// delegate for GetResponse
		private delegate WebResponse AsyncGetResponse();

		private AsyncGetRequestStream       m_GetRequestStreamDelegate;
		private AsyncGetResponse            m_GetResponseDelegate;
		private String requestQ;
		internal String serviceQmgr;
		internal String connectQueueManager;

		private Uri m_url;
		private MemoryStream m_RequestStream;
		private string m_method;
		private string m_connectionGroupName;
		private long m_ContentLength;
		private string m_ContentType;
		private ICredentials m_Credentials;
		private WebHeaderCollection m_headers;
		private bool m_PreAuthenticate;
		private IWebProxy m_proxy;

	}

		
}
