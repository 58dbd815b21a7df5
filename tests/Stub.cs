using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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

	/// <summary>
	/// Runs the programs under mono as a user would, with the stand-in's root and libraries.
	/// </summary>
	public static class Programs
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// A copy of the sample service folder, with the given programs and MQ.dll in its bin/.
		/// </summary>
		public static string ServiceFolder(string root, params string[] programs)
		{
			string folder = Path.Combine(root, "Sample");
			Directory.CreateDirectory(Path.Combine(folder, "bin"));
			File.Copy(Path.Combine(Bin, "Sample", "Service.asmx"), Path.Combine(folder, "Service.asmx"));
			foreach (string file in programs)
				File.Copy(Path.Combine(Bin, file), Path.Combine(folder, "bin", file));
			File.Copy(Path.Combine(Bin, "MQ.dll"), Path.Combine(folder, "bin", "MQ.dll"));
			return folder;
		}

		/// <summary>
		/// Starts mono on the program with standard input kept open and the output collected.
		/// </summary>
		public static Process Start(StringBuilder output, string program, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono",
				"\"" + program + "\" " + string.Join(" ", args));
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["LD_LIBRARY_PATH"] = Bin;
			info.EnvironmentVariables["MQSTUB_ROOT"] = Environment.GetEnvironmentVariable("MQSTUB_ROOT");
			info.EnvironmentVariables["MQSTUB_DEFAULT_QMGR"] = "QM1";
			Process process = Process.Start(info);
			process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			return process;
		}

		/// <summary>
		/// Runs the program to its end and returns its exit code.
		/// </summary>
		public static int Run(StringBuilder output, string program, params string[] args)
		{
			Process process = Start(output, program, args);
			Assert.True(process.WaitForExit(120000), "ended in time");
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
