using System;
using System.IO;
using Xunit;

// The stand-in's root is a process-wide setting, and the server tests share port 9978.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A stand-in root folder of the test's own, with manager QM1 (the default) and its queues.
	/// </summary>
	public class Stub : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "mqstub-test-" + Guid.NewGuid().ToString("N"));

		public Stub(params string[] queues)
		{
			foreach (string queue in queues)
				Directory.CreateDirectory(Path.Combine(Root, "QM1", queue));
			Environment.SetEnvironmentVariable("MQSTUB_ROOT", Root);
			Environment.SetEnvironmentVariable("MQSTUB_DEFAULT_QMGR", "QM1");
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}
}
