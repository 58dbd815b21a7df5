using System;
using System.IO;
using System.Web.Hosting;
using System.Web;

/// <summary>
///
///  MQWSDL
///
///  Command line entry point that hosts ASP.NET through MQSOAPHost
///  to generate the WSDL file for a webservice.
///
/// </summary>
public class MQWSDL
{
/// <summary>
/// Returns 0 when the address was replaced, 1 when the document held no local address, 2 on any
/// exception, 3 when arguments are missing and 4 when the host class cannot be found.
/// </summary>
public static int Main(String[] args)

{

int rc=0;

// Have we got all of the necessary info?
// Check the commad line parameters, print a description if they
// don't exist

try
{
if (args.GetLength(0) < 3 ) // not enough parms
{
Console.WriteLine("*******************************************************************************");
Console.WriteLine("*");
Console.WriteLine("*  WebSphere MQ ASP.NET Webservices WSDL file generator");
Console.WriteLine("*");
Console.WriteLine("*  Parms used are");
Console.WriteLine("*");
Console.WriteLine("*  WMQ Uri e.g. 'wmq:MyServiceQueue'");
Console.WriteLine("*  Webservice name (including path if not in current directory");
Console.WriteLine("*  Name of file to contain WSDL");
Console.WriteLine("*");
Console.WriteLine("*******************************************************************************");
return(3);
}

// rename the application host class to whatever we are using
String applicationhostclass="MQSOAPHost";
// Looked up by name in this assembly, so renaming the class without updating the string gives exit
// code 4.
Type hosttype = Type.GetType(applicationhostclass);
if (hosttype==null)
{
Console.WriteLine("Could not find ApplicationHost class "+applicationhostclass);
return (4);
}
String mqurl=args[0];
// The second argument is split into file name and directory, so a bare name resolves against the
// current directory.
FileInfo file_info = new FileInfo(args[1]);
String page = file_info.Name ;
String path = file_info.DirectoryName;
String outputfile = args[2];
String vdir="/toBeReplaced";
// Must match the service address ASP.NET writes into the generated WSDL, so the virtual directory
// here and the one passed to CreateApplicationHost have to stay the same.
String oldurl = "http://127.0.0.1" + vdir +"/" + page;

// The host runs in a new application domain rooted at the service's directory, so the service must
// be found relative to that path.
MQSOAPHost myHost = (MQSOAPHost) ApplicationHost.CreateApplicationHost(hosttype,vdir,path);
rc = myHost.ProcessRequest (page,oldurl,mqurl,outputfile);

}
catch (Exception err)
{
Console.WriteLine("Unexpected exception error "+err);
Console.WriteLine("*******************************************************************************");
Console.WriteLine("*");
Console.WriteLine("*  WebSphere MQ ASP.NET Webservices WSDL file generator");
Console.WriteLine("*");
Console.WriteLine("*  Parms used are");
Console.WriteLine("*");
Console.WriteLine("*  Virtual directory name e.g. '/test'");
Console.WriteLine("*  Webservice name (including path if not in current directory");
Console.WriteLine("*  Name of file to contain WSDL");
Console.WriteLine("*");
Console.WriteLine("*******************************************************************************");
rc=2;
}


return (rc);

}
}
