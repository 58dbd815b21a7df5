<%@ WebService Language="C#" Class="Service" %>
// The sample service: one document-style method and one RPC-style method.
using System.Web.Services;
using System.Web.Services.Protocols;

[WebService(Namespace="http://example.org/Sample/")]
public class Service : WebService
{
	[WebMethod]
	public string Hello(string name)
	{
		return "Hello, " + name;
	}

	[WebMethod]
	[SoapRpcMethod]
	public int Add(int a, int b)
	{
		return a + b;
	}
}
