/*
 * Exercises the MQ library directly against the Stub folders: put and get, connection choices,
 * matching and waiting on a get, syncpoint commit and backout, and setting attributes and closing
 * handles. Each test opens its own manager and disconnects at the end. Failures are checked
 * through the Reason of the MQException that is thrown.
 */
using System;
using System.Diagnostics;
using System.Text;
using IBM.WMQ;
using MQ;
using Xunit;

namespace Tests
{
	public class MQLibraryTests
	{
		/// <summary>
		/// These option values are not in MQC, so they are defined here.
		/// </summary>
		const int MQOO_SET = 64;
		const int MQGMO_SYNCPOINT = 2;
		const int MQPMO_SYNCPOINT = 2;
		/// <summary>
		/// 1 | 16 | 32 | 64 = 113, which lets one handle get, put, inquire and set.
		/// </summary>
		const int AllOptions = MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_OUTPUT | MQC.MQOO_INQUIRE | MQOO_SET;

		static MQMessage Message(string text)
		{
			MQMessage message = new MQMessage();
			message.WriteString(text);
			return message;
		}

		static int Reason(Action call)
		{
			return Assert.Throws<MQException>(call).Reason;
		}

		[Fact]
		public void PutThenGetReadsTheWholeMessageBack()
		{
			using (new Stub("Q1"))
			{
				MQQueueManager qmgr = new MQQueueManager("QM1");
				MQQueue queue = qmgr.AccessQueue("Q1", AllOptions);
				// A 5000-character body checks that a Get with default options returns the whole
				// message.
				string text = new string('x', 5000);
				MQMessage put = Message(text);
				queue.Put(put);

				MQMessage got = new MQMessage();
				queue.Get(got);
				Assert.Equal(text, got.ReadString(got.MessageLength));
				Assert.Equal(put.MessageId, got.MessageId);
				// Put fills in put.MessageId, and it must not be all zeros.
				Assert.NotEqual(new byte[MQC.MQ_MSG_ID_LENGTH], got.MessageId);
				Assert.InRange(got.CreationDateTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
				queue.Close();
				qmgr.Disconnect();
			}
		}

		[Fact]
		public void ConnectsByNameOrDefaultAndRefusesUnknownObjects()
		{
			using (new Stub("Q1"))
			{
				// An empty name connects to the default manager, which Stub sets to QM1 through
				// MQSTUB_DEFAULT_QMGR.
				MQQueueManager byDefault = new MQQueueManager("");
				Assert.Equal(819, byDefault.CharacterSet);
				Assert.Equal("SYSTEM.ADMIN.COMMAND.QUEUE", byDefault.CommandInputQueueName.TrimEnd());
				Assert.Equal(2085, Reason(() => byDefault.AccessQueue("NO.SUCH.QUEUE", MQC.MQOO_OUTPUT)));
				byDefault.Disconnect();

				// The three-argument constructor gives a client connection, so attribute calls go
				// through the MQClient bindings.
				MQQueueManager client = new MQQueueManager("QM1", null, null);
				Assert.True(client.IsClient);
				Assert.Equal(4194304, client.AccessQueue("Q1", MQC.MQOO_INQUIRE).MaximumMessageLength);
				client.Disconnect();

				// QM2 has no folder under this root, so connecting to it fails.
				Assert.Equal(2058, Reason(() => new MQQueueManager("QM2")));
			}
		}

		[Fact]
		public void GetMatchesByCorrelationIdAndWaitsBeforeNoMessage()
		{
			using (new Stub("Q1"))
			{
				MQQueueManager qmgr = new MQQueueManager("QM1");
				MQQueue queue = qmgr.AccessQueue("Q1", AllOptions);
				foreach (string text in new[] {"first", "second"})
				{
					MQMessage message = Message(text);
					// Each correlation id is padded to MQ_CORREL_ID_LENGTH (24) bytes, so it
					// matches byte for byte.
					message.CorrelationId = Encoding.ASCII.GetBytes(text.PadRight(MQC.MQ_CORREL_ID_LENGTH));
					queue.Put(message);
				}

				MQMessage got = new MQMessage();
				got.CorrelationId = Encoding.ASCII.GetBytes("second".PadRight(MQC.MQ_CORREL_ID_LENGTH));
				MQGetMessageOptions gmo = new MQGetMessageOptions();
				gmo.MatchOptions = MQC.MQMO_MATCH_CORREL_ID;
				queue.Get(got, gmo);
				Assert.Equal("second", got.ReadString(got.MessageLength));
				Assert.Equal("Q1", gmo.ResolvedQueueName.TrimEnd());
				// Only "second" was removed; "first" is left, so the depth is 1.
				Assert.Equal(1, queue.CurrentDepth);

				queue.Get(new MQMessage());
				gmo = new MQGetMessageOptions();
				gmo.WaitInterval = 300;
				Stopwatch watch = Stopwatch.StartNew();
				// The queue is now empty, so the Get fails only after waiting the full 300 ms.
				Assert.Equal(2033, Reason(() => queue.Get(new MQMessage(), gmo)));
				Assert.True(watch.ElapsedMilliseconds >= 300);
				qmgr.Disconnect();
			}
		}

		[Fact]
		public void SyncpointWorkShowsAtCommitAndReturnsAtBackout()
		{
			using (new Stub("Q1"))
			{
				MQQueueManager qmgr = new MQQueueManager("QM1");
				MQQueue queue = qmgr.AccessQueue("Q1", AllOptions);
				MQPutMessageOptions pmo = new MQPutMessageOptions();
				pmo.Options = MQPMO_SYNCPOINT;
				queue.Put(Message("reply"), pmo);
				// A syncpoint put stays invisible to the depth until Commit.
				Assert.Equal(0, queue.CurrentDepth);
				qmgr.Commit();
				Assert.Equal(1, queue.CurrentDepth);

				MQGetMessageOptions gmo = new MQGetMessageOptions();
				// OR keeps the default get options and adds syncpoint.
				gmo.Options |= MQGMO_SYNCPOINT;
				queue.Get(new MQMessage(), gmo);
				Assert.Equal(0, queue.CurrentDepth);
				// Backout puts the got message back on the queue with its BackoutCount raised to
				// 1.
				qmgr.Backout();
				MQMessage again = new MQMessage();
				queue.Get(again);
				Assert.Equal(1, again.BackoutCount);
				Assert.Equal("reply", again.ReadString(again.MessageLength));
				qmgr.Disconnect();
			}
		}

		[Fact]
		public void AttributesAreSetThroughTheOpenHandleAndCloseReleasesIt()
		{
			using (new Stub("Q1"))
			{
				MQQueueManager qmgr = new MQQueueManager("QM1");
				MQQueue queue = qmgr.AccessQueue("Q1", AllOptions);
				Assert.Equal(1, queue.OpenInputCount);
				// The set goes through the handle opened with MQOO_SET, and the read opens a
				// separate inquire handle.
				queue.InhibitPut = 1;
				Assert.Equal(1, queue.InhibitPut);
				Assert.Equal(2051, Reason(() => queue.Put(Message("refused"))));

				MQQueue readOnly = qmgr.AccessQueue("Q1", MQC.MQOO_INQUIRE);
				// This handle was opened with only MQOO_INQUIRE, so setting an attribute through
				// it fails.
				Assert.Equal(2040, Reason(() => readOnly.InhibitGet = 1));
				queue.Close();
				// After the only input handle closes, the count falls to 0; the inquiry's own
				// handle is not opened for input.
				Assert.Equal(0, readOnly.OpenInputCount);
				// Close released the handle, so a Get through it fails.
				Assert.Equal(2019, Reason(() => queue.Get(new MQMessage())));
				qmgr.Disconnect();
			}
		}
	}
}
