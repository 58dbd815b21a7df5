/*
 * Runs the built MQSOAPSERVER.exe under mono on a copied sample service folder. One test has
 * Client.exe call the service through the queue, then stops the server through its local port.
 * Another puts a message that is not SOAP and checks that it is backed out. A third checks which
 * arguments print the usage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using MQ;
using Xunit;

namespace Tests
{
	public class ServerTests
	{
		/// <summary>
		/// Uses the WebServicesQ.&lt;application&gt;.&lt;service&gt;.asmx form that the usage text
		/// at the end asks for.
		/// </summary>
		const string Queue = "WebServicesQ.Sample.Service.asmx";

		[Fact]
		public void ServesDocumentAndRpcRequestsUntilEndOnThePort()
		{
			using (Stub stub = new Stub(Queue, "MQSOAP.RESPONSE.QUEUE"))
			{
				string folder = Programs.ServiceFolder(stub.Root, "MQSOAPSERVER.exe");
				StringBuilder log = new StringBuilder();
				// The server is started without waiting so that the client can run against it; the
				// arguments are manager, queue and service folder.
				System.Diagnostics.Process server = Programs.Start(log, Path.Combine(folder, "bin", "MQSOAPSERVER.exe"), "QM1", Queue, folder);

				StringBuilder answers = new StringBuilder();
				Assert.Equal(0, Programs.Run(answers, Path.Combine(Programs.Bin, "Client.exe")));
				// The last empty line comes from the output event that has null Data at the end of
				// the stream.
				Assert.Equal("Hello, world\nHello, MQ\n5\n\n", answers.ToString().Replace("\r", ""));
				MQQueueManager qmgr = new MQQueueManager("QM1");
				// After the client has finished, no handle is left open for output on the response
				// queue.
				Assert.Equal(0, qmgr.AccessQueue("MQSOAP.RESPONSE.QUEUE", IBM.WMQ.MQC.MQOO_INQUIRE).OpenOutputCount);
				qmgr.Disconnect();

				IPAddress outside = NetworkInterface.GetAllNetworkInterfaces()
					.SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
					.First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
				// Port 9978 is reachable only on loopback; a connection to a non-loopback IPv4
				// address is refused.
				Assert.Throws<SocketException>(() => new TcpClient(outside.ToString(), 9978));
				using (TcpClient client = new TcpClient("127.0.0.1", 9978))
					client.GetStream().Write(Encoding.ASCII.GetBytes("!end!"), 0, 5);
				Assert.True(server.WaitForExit(30000), "server stopped");
				Assert.Equal(2, server.ExitCode);
				Assert.Contains("Use SOAPAction: http://example.org/Sample/Add", log.ToString());
			}
		}

		[Fact]
		public void MessageThatIsNotSoapIsBackedOutAndStopsTheServer()
		{
			using (Stub stub = new Stub(Queue))
			{
				MQQueueManager qmgr = new MQQueueManager("QM1");
				MQQueue queue = qmgr.AccessQueue(Queue, IBM.WMQ.MQC.MQOO_OUTPUT | IBM.WMQ.MQC.MQOO_INPUT_AS_Q_DEF);
				MQMessage request = new MQMessage();
				request.WriteString("not a SOAP message");
				// The message is queued before the server starts, so it is the first message the
				// server gets.
				queue.Put(request);

				string folder = Programs.ServiceFolder(stub.Root, "MQSOAPSERVER.exe");
				StringBuilder log = new StringBuilder();
				// The server backs the message out and exits with code 2, so the message is still
				// on the queue with BackoutCount 1.
				Assert.Equal(2, Programs.Run(log, Path.Combine(folder, "bin", "MQSOAPSERVER.exe"), "QM1", Queue, folder));
				Assert.Contains("will be backed out", log.ToString());

				MQMessage again = new MQMessage();
				queue.Get(again);
				Assert.Equal(1, again.BackoutCount);
				Assert.Equal("not a SOAP message", again.ReadString(again.MessageLength));
				qmgr.Disconnect();
			}
		}

		[Fact]
		public void ShortArgumentsOrAnUnnamedQueuePrintTheUsage()
		{
			string server = Path.Combine(Programs.Bin, "MQSOAPSERVER.exe");
			// One argument, or a queue that is not in the WebServicesQ form, prints the usage and
			// exits with 0 before the physical folder is printed.
			foreach (string[] args in new[] { new[] {"QM1"}, new[] {"QM1", "OTHER.QUEUE", "/tmp"} })
			{
				StringBuilder output = new StringBuilder();
				Assert.Equal(0, Programs.Run(output, server, args));
				Assert.Contains("WebServicesQ.<Application>.<Webservice name>.asmx", output.ToString());
				Assert.DoesNotContain("Physical dir  :", output.ToString());
			}
		}
	}
}
