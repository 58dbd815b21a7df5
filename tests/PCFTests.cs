/*
 * Checks that PCF parameters written into a message read back in order with the same type,
 * parameter, size and value. The tests also check that malformed raw structures are refused. The
 * Ints helper builds such structures as a run of 32-bit fields and rewinds the message to 0.
 */
using System;
using MQ;
using MQ.PCF;
using Xunit;

namespace Tests
{
	public class PCFTests
	{
		[Fact]
		public void ParametersReadBackOneAfterAnother()
		{
			PCFParameter[] written = {
				new MQCFIN(1001, 42),
				new MQCFST(2002, "hello"),
				new MQCFSL(3003, new[] {"a", "abc", "ab"}),
				new MQCFIL(4004, new[] {7, -8, 9}),
			};
			MQMessage message = new MQMessage();
			foreach (PCFParameter parameter in written)
			{
				int before = message.MessageLength;
				parameter.Write(message);
				// Size() must equal exactly the bytes that Write added, because the reader steps
				// by the length field.
				Assert.Equal(parameter.Size(), message.MessageLength - before);
			}
			message.Seek(0);

			foreach (PCFParameter parameter in written)
			{
				PCFParameter read = PCFParameter.NextParameter(message);
				Assert.Equal(parameter.GetType(), read.GetType());
				Assert.Equal(parameter.GetParameter(), read.GetParameter());
				Assert.Equal(parameter.Size(), read.Size());
			}
			// DataLength 0 shows that the reader used up every written byte.
			Assert.Equal(0, message.DataLength);

			message.Seek(0);
			Assert.Equal(42, PCFParameter.NextParameter(message).GetValue());
			Assert.Equal("hello", PCFParameter.NextParameter(message).GetValue());
			// String-list items come back padded to the length of the longest item, which is 3
			// here.
			Assert.Equal(new[] {"a  ", "abc", "ab "}, PCFParameter.NextParameter(message).GetValue());
			Assert.Equal(new[] {7, -8, 9}, PCFParameter.NextParameter(message).GetValue());

			// A string list whose length field counts padding after the strings.
			message = Ints(6, 28, 3003, 0, 1, 3);
			// Seek(24) moves past the six header integers so the string is appended after them.
			message.Seek(24);
			message.WriteString("abc");
			message.Write(new byte[1]);
			new MQCFIN(1001, 42).Write(message);
			message.Seek(0);
			Assert.Equal(new[] {"abc"}, PCFParameter.NextParameter(message).GetValue());
			// The MQCFIN is read correctly only if the reader moved on by the 28 in the length
			// field and skipped the padding byte.
			Assert.Equal(42, PCFParameter.NextParameter(message).GetValue());
		}

		static MQMessage Ints(params int[] fields)
		{
			MQMessage message = new MQMessage();
			foreach (int field in fields)
				message.WriteInt32(field);
			message.Seek(0);
			return message;
		}

		[Fact]
		public void DeclaredLengthsPastTheMessageAndUnknownTypesAreRefused()
		{
			// The string claims 100 bytes, but the structure ends at 24.
			Exception e = Assert.Throws<Exception>(() => PCFParameter.NextParameter(Ints(4, 24, 1, 0, 100, 0)));
			Assert.Equal("Invalid string length", e.Message);
			// The list claims two 40-byte strings in a 32-byte structure.
			e = Assert.Throws<Exception>(() => PCFParameter.NextParameter(Ints(6, 32, 1, 0, 2, 40, 0)));
			Assert.Equal("Invalid string list", e.Message);
			// A count of 3 does not fit in a 16-byte structure that has room for no values.
			e = Assert.Throws<Exception>(() => PCFParameter.NextParameter(Ints(5, 16, 1, 3, 7)));
			Assert.Equal("Invalid integer list", e.Message);
			e = Assert.Throws<Exception>(() => PCFParameter.NextParameter(Ints(99, 16, 1, 0)));
			Assert.Equal("Unknown type", e.Message);
		}
	}
}
