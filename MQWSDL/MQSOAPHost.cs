using System;
using System.Web;
using System.Web.Hosting ;
using System.IO ;

/// <summary>
///
///  MQSOAPHost.cs
///
///  This object handles the new WebService WSDL request from ASP.NET
///
///  The work is done using the ApplicationHost class in ASP.NET
///
///  This object runs the webservice page with the wsdl query string
///  and replaces the local http uri with the WMQ uri.
///
/// </summary>
public class MQSOAPHost : MarshalByRefObject
{
// WSDL generation method

public int ProcessRequest (String page, String olduri, String newuri, String outputfile )
{
String buffer ;
// The page response is captured in memory instead of being sent over HTTP.
StringWriter sw = new StringWriter();
// The "WSDL" query string makes the service page return its service description.
SimpleWorkerRequest swr = new SimpleWorkerRequest(page, "WSDL", sw);

HttpRuntime.ProcessRequest(swr);

// Put the result of the http call into buffer
buffer = sw.ToString();

sw.Flush();
sw.Close();

// replace old uri with new URI
String buffer2;
buffer2=buffer.Replace(olduri,newuri);
int rc = 0 ;
// Exit code 1 means the local address was not found, yet the unchanged document is still written.
if (buffer == buffer2) rc=1 ;  // no updates made to new file
StreamWriter s;
// write output to the requested file
s = new StreamWriter(outputfile,false);
s.Write(buffer2);
s.Flush();
s.Close();
return(rc);

}


} // end of class MQSOAPHost
