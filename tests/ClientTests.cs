/*
 * Tests the wmq: web request end to end against the Stub queue folders. The constructor registers
 * the prefix so that WebRequest.Create builds MQ requests. A Responder thread acts as the service:
 * it takes one request from the queue and puts the reply on the queue and manager that the request
 * names. The tests cover synchronous and Begin/End calls, URL options, failures that surface to
 * the caller, URL parsing and the timeout setting.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IBM.WMQ;
using MQ;
using MQSOAP;
using Xunit;

namespace Tests
{
	public class ClientTests
	{
		public ClientTests()
		{
			// xUnit builds a new instance for each test, so registration runs before every test
			// and before any WebRequest.Create("wmq:...") call.
			MQWebRequest.Register();
		}

		/// <summary>
		/// Answers one request on the queue as the server does: the reply goes to its reply-to
		/// queue, correlated with its message id.
		/// </summary>
		static Thread Responder(string qmgrName, string queueName, string prefix)
		{
			// The responder needs its own thread because the test thread blocks in GetResponse
			// while it waits for the reply.
			Thread responder = new Thread(() => {
				MQQueueManager qmgr = new MQQueueManager(qmgrName);
				MQQueue queue = qmgr.AccessQueue(queueName, MQC.MQOO_INPUT_AS_Q_DEF);
				MQMessage request = new MQMessage();
				MQGetMessageOptions gmo = new MQGetMessageOptions();
				// The 20-second wait covers the time between starting the thread and the moment
				// the test puts its request.
				gmo.WaitInterval = 20000;
				queue.Get(request, gmo);
				MQMessage reply = new MQMessage();
				// The test passes only if the request side finds its reply by a correlation id
				// equal to the message id it put.
				reply.CorrelationId = request.MessageId;
				reply.WriteString(prefix + request.ReadString(request.MessageLength));
				// The reply queue and its manager come from the request message itself, so the
				// Stub must create that queue, as MQSOAP.RESPONSE.QUEUE is created here.
				qmgr.AccessQueue(request.ReplyToQName, MQC.MQOO_OUTPUT, request.ReplyToQMgrName, null, null).Put(reply);
				qmgr.Disconnect();
			});
			responder.Start();
			return responder;
		}

		static string Read(Stream stream)
		{
			// Reads to the end of the stream with the reader's default encoding; the tests send
			// only ASCII text.
			return new StreamReader(stream).ReadToEnd();
		}

		static void Send(Stream stream, string body)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(body);
			stream.Write(bytes, 0, bytes.Length);
		}

		[Fact]
		public void RequestIsAnsweredThroughTheResponseStream()
		{
			using (new Stub("REQUEST", "MQSOAP.RESPONSE.QUEUE"))
			{
				Thread responder = Responder("QM1", "REQUEST", "answer to ");
				WebRequest request = WebRequest.Create("wmq:REQUEST");
				Send(request.GetRequestStream(), "question");
				Assert.Equal("answer to question", Read(request.GetResponse().GetResponseStream()));
				responder.Join();
			}
		}

		[Fact]
		public void BeginAndEndPairsGiveTheSameAnswer()
		{
			using (new Stub("REQUEST", "MQSOAP.RESPONSE.QUEUE"))
			{
				Thread responder = Responder("QM1", "REQUEST", "answer to ");
				WebRequest request = WebRequest.Create("wmq:REQUEST");
				// Null callback and state: each End call blocks until its Begin call has finished.
				Send(request.EndGetRequestStream(request.BeginGetRequestStream(null, null)), "question");
				WebResponse response = request.EndGetResponse(request.BeginGetResponse(null, null));
				Assert.Equal("answer to question", Read(response.GetResponseStream()));
				responder.Join();
			}
		}

		[Fact]
		public void UrlOptionsChooseTheManagerTheReplyQueueAndTheTimeout()
		{
			using (Stub stub = new Stub())
			{
				// The Stub constructor creates queues only under QM1, so QM2 and its queues are
				// created here by hand.
				Directory.CreateDirectory(Path.Combine(stub.Root, "QM2", "REQUEST"));
				Directory.CreateDirectory(Path.Combine(stub.Root, "QM2", "MY.REPLY"));
				Thread responder = Responder("QM2", "REQUEST", "from QM2: ");
				// Options follow the "?" as comma-separated key=value pairs.
				WebRequest request = WebRequest.Create("wmq:REQUEST?connectQueueManager=QM2,replyToQueue=MY.REPLY,timeout=700");
				Send(request.GetRequestStream(), "question");
				Assert.Equal("from QM2: question", Read(request.GetResponse().GetResponseStream()));
				responder.Join();

				// The same request object is used again; no responder is running, so this request
				// never gets a reply.
				Send(request.GetRequestStream(), "unanswered");
				WebResponse response = request.GetResponse();
				// The clock starts after GetResponse, so the 700 ms wait and the failure happen in
				// GetResponseStream.
				DateTime start = DateTime.Now;
				Assert.Equal(2033, Assert.Throws<MQException>(() => response.GetResponseStream()).Reason);
				Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(700));
			}
		}

		[Fact]
		public void MQFailuresAndClientConnectionsReachTheCaller()
		{
			using (new Stub("REQUEST"))
			{
				WebRequest request = WebRequest.Create("wmq:NO.SUCH.QUEUE");
				Send(request.GetRequestStream(), "question");
				// The failure to open the missing queue surfaces from GetResponse, and from
				// EndGetResponse rather than from BeginGetResponse.
				Assert.Equal(2085, Assert.Throws<MQException>(() => request.GetResponse()).Reason);
				Send(request.GetRequestStream(), "question");
				IAsyncResult pending = request.BeginGetResponse(null, null);
				Assert.Equal(2085, Assert.Throws<MQException>(() => request.EndGetResponse(pending)).Reason);

				request = WebRequest.Create("wmq:REQUEST?clientConnection=host(1414),clientChannel=CHANNEL");
				Send(request.GetRequestStream(), "question");
				// The client connection options parse, but the call fails with a plain Exception;
				// the check that follows shows that nothing reached REQUEST.
				Assert.Equal("Not Implemented", Assert.Throws<Exception>(() => request.GetResponse()).Message);
				MQQueueManager qmgr = new MQQueueManager("QM1");
				Assert.Equal(0, qmgr.AccessQueue("REQUEST", MQC.MQOO_INQUIRE).CurrentDepth);
				qmgr.Disconnect();
			}
		}

		[Theory]
		[InlineData("http://host/REQUEST")]
		[InlineData("wmq:@QM1")]
		[InlineData("wmq:REQUEST?colour=blue")]
		[InlineData("wmq:REQUEST?timeout")]
		[InlineData("wmq:REQUEST?timeout=-1")]
		[InlineData("wmq:REQUEST?clientTransport=udp")]
		[InlineData("wmq:REQUEST?clientConnection=host(1414)")]
		public void BadUrlsAreRefused(string url)
		{
			// The URLs are refused at construction: a wrong scheme, an empty queue name, an
			// unknown option, an option without a value, a negative timeout, an unsupported
			// transport, and a client connection without a channel.
			Assert.Throws<Exception>(() => new MQWebRequest(new Uri(url)));
		}

		[Fact]
		public void TimeoutFromTheUrlIsKeptAgainstTheFrameworkDefault()
		{
			WebRequest request = WebRequest.Create("wmq:REQUEST?timeout=5000");
			// 100000 is the framework's default Timeout. That value is ignored when the URL gave a
			// timeout, while any other value replaces the URL's timeout.
			request.Timeout = 100000;
			Assert.Equal(5000, request.Timeout);
			request.Timeout = 7000;
			Assert.Equal(7000, request.Timeout);

			request = WebRequest.Create("wmq:REQUEST");
			request.Timeout = 100000;
			Assert.Equal(100000, request.Timeout);
		}
	}
}
