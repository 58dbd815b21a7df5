using System.Diagnostics;

namespace MQSOAP
{
	/// <summary>
	/// Call tracer: writes a trace line when a method is entered and another at endTrace.
	/// </summary>
	public class callMonitor
	{
		private string m_name;

		public callMonitor(string name)
		{
			m_name = name;
			Trace.WriteLine("Enter " + m_name);
		}

		public void endTrace()
		{
			Trace.WriteLine("Leave " + m_name);
		}
	}
}
