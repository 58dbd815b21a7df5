// The MQSOAP client example: registers the wmq: prefix, then calls the sample service through a
// SoapHttpClientProtocol proxy whose Url is a wmq: URL, and prints the answers.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

[WebServiceBinding(Name="ServiceSoap", Namespace="http://example.org/Sample/")]
public class Service : SoapHttpClientProtocol
{
	[SoapDocumentMethod("http://example.org/Sample/Hello")]
	public string Hello(string name)
	{
		return (string) Invoke("Hello", new object[] {name})[0];
	}

	[SoapRpcMethod("http://example.org/Sample/Add")]
	public int Add(int a, int b)
	{
		return (int) Invoke("Add", new object[] {a, b})[0];
	}
}

public class Client
{
	public static void Main(string[] args)
	{
		MQSOAP.MQWebRequest.Register();
		Service service = new Service();
		service.Url = args.Length > 0 ? args[0] : "wmq:WebServicesQ.Sample.Service.asmx?connectQueueManager=QM1";
		Console.WriteLine(service.Hello("world"));
		Console.WriteLine(service.Hello("MQ"));
		Console.WriteLine(service.Add(2, 3));
	}
}
