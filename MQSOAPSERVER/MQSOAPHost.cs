/*
 * Serves ASP.NET web service requests that arrive on a WebSphere MQ queue, running inside the
 * application domain that ApplicationHost.CreateApplicationHost creates, and derives from
 * MarshalByRefObject so it is called through a proxy. ProcessRequests connects, opens the request
 * queue and starts two stop-watcher threads, then loops. Each request is got under syncpoint and
 * run through MQWorker, and its output is put to the request's reply-to queue before one commit
 * covers both. The watcher threads and the loop share only the static finished flag, which is set
 * by a console line or by a loopback TCP message. The loop reads that flag only when a get fails,
 * most often when the one-second wait finds no message.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using MQ;



public class MQSOAPHost : MarshalByRefObject
{
    /// <summary>
    /// Option and reason codes passed straight to the MQ calls; get and put both use syncpoint, so
    /// one commit or backout covers a request together with its reply.
    /// </summary>
    private const int MQOO_INPUT_EXCLUSIVE = 4;
    private const int MQOO_OUTPUT = 16;
    private const int MQGMO_WAIT = 1;
    private const int MQGMO_SYNCPOINT = 2;
    private const int MQPMO_SYNCPOINT = 2;
    private const int MQRC_NO_MSG_AVAILABLE = 2033;
    private const string MQFMT_STRING = "MQSTR   ";

    /// <summary>
    /// Stop flag: 0 while running, 1 once either watcher thread has seen a stop request; being
    /// static, it is shared by both threads and the request loop.
    /// </summary>
    private static int finished = 0;
    private MQQueueManager qm;
    private string qmgrName;

    public static void exit_check1()
    {
        // Any line stops the server, even an empty one.
        Console.ReadLine();
        finished = 1;
    }

    public static void exit_check2()
    {
        int port = 9978;
        // Only this machine may send the stop text.
        TcpListener server = new TcpListener(IPAddress.Loopback, port);
        TcpClient client = null;
        server.Start();
        try
        {
            // The flag is rechecked only after a client connects, so a stop from the console
            // leaves this thread blocked in AcceptTcpClient until the process exits.
            while (finished == 0)
            {
                client = server.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                byte[] bytes = new byte[client.ReceiveBufferSize];
                stream.Read(bytes, 0, client.ReceiveBufferSize);
                // The unfilled tail of the buffer decodes to NUL characters, which do not affect
                // the prefix test, so any text that begins with !end! matches.
                string data = System.Text.Encoding.ASCII.GetString(bytes);
                if (data.StartsWith("!end!"))
                    finished = 1;
                 client.Close();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception in exit_check2 thread: " + e.ToString());
        }
        // A client that fails the read ends this thread too, so both are released here.
        finally
        {
            if (client != null)
                client.Close();
            server.Stop();
        }
    }

    public void QMDisconnect()
    {
        try {
                  Console.WriteLine("Disconnecting from Queue Manager...");
		  qm.Disconnect();
		 }
	        catch(Exception e) {
                  Console.WriteLine("Unable to disconnect from queue manager " + qmgrName + ": " + e.ToString());
              }
    }

    public void ProcessRequests(string QMName, string QName, string webserviceName)
    {

        try {
                 // If the connect fails, no threads have started yet, so returning here leaves
                 // nothing running.
                 qm = new MQQueueManager(QMName);
                 qmgrName = QMName;
             }

         catch(Exception e) {
		 Console.WriteLine("Unable to connect to queue manager " + QMName + ": " + e.ToString());
		 return;
	   }

	MQQueue queue;

        try {
               queue = qm.AccessQueue(QName, MQOO_INPUT_EXCLUSIVE);
            }

         catch(Exception e) {
		Console.WriteLine("Unable to open request queue " + QName + ": " + e.ToString());
		return;
	}

	MQGetMessageOptions getmsgoptions = new MQGetMessageOptions();
	// A get waits up to 1000 ms; if nothing arrives it throws with reason 2033, and the loop
	// retries with the same message object.
	getmsgoptions.Options |= MQGMO_WAIT | MQGMO_SYNCPOINT;
	getmsgoptions.WaitInterval = 1000;

	MQPutMessageOptions putmsgoptions = new MQPutMessageOptions();
	putmsgoptions.Options |= MQPMO_SYNCPOINT;

        Thread exitthread = new Thread(new ThreadStart(exit_check1));
        exitthread.Start();

        Thread exitthread2 = new Thread(new ThreadStart(exit_check2));
        exitthread2.Start();

        while (true)
        {
           MQMessage msg;
	   try {
		 msg = new MQMessage();
               }

	   catch(Exception e) {
		 Console.WriteLine("Unable to initialise message: " + e.ToString());
		 break;
	       }

          bool moreMessages = true;
          while (moreMessages == true)
          {
	  try {
		 queue.Get(msg,getmsgoptions);
                 moreMessages = false;
	      }
	   catch(MQException e) {
                 // The flag is checked before the reason code, so a stop takes effect on the next
                 // timeout; returning here skips the disconnect at the end, so it is done first.
                 if (1 == finished) {
                     QMDisconnect();
                     return;
                 }
		 if (MQRC_NO_MSG_AVAILABLE == e.Reason) {
                     continue;
                 }
		 Console.WriteLine("Unable to get request message: " + e.ToString());
                 QMDisconnect();
                 return;
		 }
           }

           System.IO.MemoryStream ms= new MemoryStream();
           System.IO.StreamWriter swclient = new StreamWriter(ms);
           MQWorker worker = new MQWorker(webserviceName,null,swclient,msg.GetBuffer(),msg.MessageLength);
           int rc = worker.ProcessMQMsg();
           // ProcessMQMsg returns 8 when no SOAPAction can be derived; backing out returns the
           // request to the queue before the loop ends.
           if (rc > 0) {
		Console.WriteLine("An error was encountered.  The request message will be backed out");
		qm.Backout();
		break;
	   }
           // Flushed before ToArray, or characters still buffered in the writer would be missing
           // from the reply.
           swclient.Flush();
           byte[] reply = ms.ToArray();

	   try {
		 MQQueue queue2 = qm.AccessQueue(msg.ReplyToQName,MQOO_OUTPUT,msg.ReplyToQMgrName,null,null);
		 MQMessage msg2 = new MQMessage();
	         // The reply's correlation id is the request's message id, so the requester can match
	         // reply to request.
	         msg2.CorrelationId = msg.MessageId;
	         msg2.Persistence = msg.Persistence;
 	         msg2.Priority = msg.Priority;
	         msg2.Format = MQFMT_STRING;
	         msg2.Write(reply,reply.GetLength(0));
	         queue2.Put(msg2,putmsgoptions);
	         // Closed after each reply, or the open handles run out after a few hundred requests.
	         queue2.Close();
	         // Commits the get of the request and the put of its reply as one unit.
	         qm.Commit();
	        }

	   catch(Exception e) {
		Console.WriteLine("Unable to put reply message to " + msg.ReplyToQMgrName + ": " + e.ToString());
		// Backed out before the disconnect below, which would commit the get.
		qm.Backout();
		break;
	   }
	}

       QMDisconnect();

       return;

    }
} /* MQSOAPHost */
