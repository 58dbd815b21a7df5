/*
 * Runs MQWSDL.exe under mono to write a WSDL file for the sample service at a wmq: address. The
 * tests check the address locations in that file and the usage text printed when arguments are
 * missing.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	public class WSDLTests
	{
		[Fact]
		public void WritesTheServiceDescriptionWithTheWmqAddress()
		{
			using (Stub stub = new Stub())
			{
				string folder = Programs.ServiceFolder(stub.Root, "MQWSDL.exe");
				string output = Path.Combine(stub.Root, "out.wsdl");
				StringBuilder log = new StringBuilder();
				Assert.Equal(0, Programs.Run(log, Path.Combine(folder, "bin", "MQWSDL.exe"),
					"wmq:WebServicesQ.Sample.Service.asmx", Path.Combine(folder, "Service.asmx"), output));

				// Every address location in the WSDL must be the wmq: URL that was passed in, not
				// an HTTP one.
				MatchCollection addresses = Regex.Matches(File.ReadAllText(output), "address location=\"([^\"]*)\"");
				Assert.NotEmpty(addresses);
				foreach (Match address in addresses)
					Assert.Equal("wmq:WebServicesQ.Sample.Service.asmx", address.Groups[1].Value);
			}
		}

		[Fact]
		public void MissingArgumentsPrintTheUsage()
		{
			StringBuilder output = new StringBuilder();
			// With only the URL given, the program prints the usage and exits with code 3.
			Assert.Equal(3, Programs.Run(output, Path.Combine(Programs.Bin, "MQWSDL.exe"), "wmq:Q"));
			Assert.Contains("Name of file to contain WSDL", output.ToString());
		}
	}
}
