/*
 * Console entry point that starts the MQ-fed web service host. It takes the queue manager and
 * queue names, plus an optional physical directory, application and web service page. Missing
 * values are taken from a queue name of the form WebServicesQ.<Application>.<Webservice>.asmx.
 * After printing the settings it creates MQSOAPHost inside an ASP.NET application domain for that
 * application and directory. It then hands control to ProcessRequests, which returns only when the
 * server stops or fails.
 */
using System;
using System.Web;
using System.Web.Hosting;

public class MQSOAPSERVER 
{
	public static void Main(string[] args)
	{
	  // With fewer than two arguments, only the usage text is printed.
	  if (args.GetLength(0) < 2)
	  {
		Console.WriteLine("*******************************************************************************");
		Console.WriteLine("*");
		Console.WriteLine("*  WebSphere MQ ASP.NET Webservices server");
		Console.WriteLine("*");
		Console.WriteLine("*  Parms used are");
		Console.WriteLine("*");
		Console.WriteLine("*  Qmgr Name");
		Console.WriteLine("*  Queue Name");
		Console.WriteLine("*  Physical directory containing web service (optional, default is");
		Console.WriteLine("*    'c:\\inetpub\\wwwroot\\<Application>\\'");
		Console.WriteLine("*  Application (optional, extracted from Queue if not specified)");
		Console.WriteLine("*  Webservice e.g. test.asmx  (optional, extracted from Queue if not specified)");
		Console.WriteLine("*");
		Console.WriteLine("*  Note:  If the Application and Webservice are not explicitly");
		Console.WriteLine("*         provided, then the Queue name is expected to contain");
		Console.WriteLine("*         them by using the following naming convention:");
		Console.WriteLine("*");
		Console.WriteLine("*         WebServicesQ.<Application>.<Webservice name>.asmx");
		Console.WriteLine("*");
		Console.WriteLine("*******************************************************************************");
		return;	
	  }
	 else {
		 string QMName=args[0];
		 string QName=args[1];
		 string className="MQSOAPHost";

		 // The host type is looked up by its unqualified name, which resolves within this
		 // assembly; a null result ends the program.
		 Type typeofTheClass = Type.GetType(className);
		 if (typeofTheClass == null)
		 {   
		     Console.WriteLine( "Could not find ApplicationHost class " + className);
		    return;
		 }

		 char[] splitchars = {'.'};
		 string[] splitwords = QName.Split(splitchars);

		 // Unless all five arguments are given, the queue name must start with WebServicesQ,
		 // compared ignoring case under the invariant culture, because the missing values come
		 // from its segments.
		 if (args.GetLength(0) < 5
	     	 && (String.Compare(splitwords[0], "WebServicesQ", true, System.Globalization.CultureInfo.InvariantCulture)) != 0) 
		 {
		        	Console.WriteLine("*******************************************************************************");
				Console.WriteLine("*");
				Console.WriteLine("*  WebSphere MQ ASP.NET Webservices server");
				Console.WriteLine("*");
				Console.WriteLine("*  Parms used are");
				Console.WriteLine("*");
				Console.WriteLine("*  Qmgr Name");
				Console.WriteLine("*  Queue Name");
				Console.WriteLine("*  Physical directory containing web service (optional, default is");
				Console.WriteLine("*    'c:\\inetpub\\wwwroot\\<Application>\\'");
				Console.WriteLine("*  Application (optional, extracted from Queue if not specified)");
				Console.WriteLine("*  Webservice e.g. test.asmx  (optional, extracted from Queue if not specified)");
				Console.WriteLine("*");
				Console.WriteLine("*  Note:  If the Application and Webservice are not explicitly");
				Console.WriteLine("*         provided, then the Queue name is expected to contain");
				Console.WriteLine("*         them by using the following naming convention:");
				Console.WriteLine("*");
				Console.WriteLine("*         WebServicesQ.<Application>.<Webservice name>.asmx");
				Console.WriteLine("*");
				Console.WriteLine("*******************************************************************************");
				return;	
		}
		
		// For queue WebServicesQ.Calc.test.asmx the segments are WebServicesQ, Calc, test and
		// asmx, giving endpoint test.asmx, application /Calc and directory
		// c:\inetpub\wwwroot\Calc; a fourth argument is used unchanged as both application and
		// directory name, with no slash added.
		string endpoint=(args.GetLength(0) >= 5) ? args[4] : splitwords[2] + "." + splitwords[3];
		string application=(args.GetLength(0) >= 4) ? args[3] : "/" + splitwords[1];
		string pdirectory= (args.GetLength(0) >= 4) ? args[3] : splitwords[1];

		/**************/
		/* Default wwwroot */
		/**************/
		string pdefaultdirectory = "c:\\inetpub\\wwwroot\\" + pdirectory;

		// A third argument replaces the whole physical directory, including the default wwwroot
		// path.
		string directory = (args.GetLength(0) >= 3) ? args[2] : pdefaultdirectory;

                Console.WriteLine("**************************************************");
                Console.WriteLine("*");
                Console.WriteLine("*  WebSphere MQ ASP.NET Webservices server");
                Console.WriteLine("*");
                Console.WriteLine("*  Parms used are");
                Console.WriteLine("*");
                Console.WriteLine("*  Qmgr          : " + QMName);
                Console.WriteLine("*  Queue         : " + QName);
                Console.WriteLine("*  Physical dir  : " + directory);
                Console.WriteLine("*  Application   : " + application);
                Console.WriteLine("*  Webservice    : " + endpoint);
                Console.WriteLine("*");
                Console.WriteLine("**************************************************");

		// CreateApplicationHost returns a proxy to an MQSOAPHost living in the new application
		// domain, so the ProcessRequests call below runs there.
		MQSOAPHost theAppHost = (MQSOAPHost)ApplicationHost.CreateApplicationHost(typeofTheClass, application, directory);

		theAppHost.ProcessRequests(QMName,QName,endpoint);
		// Exits with code 2 whatever the outcome, which also ends a watcher thread still blocked
		// on console input or on a socket accept.
		System.Environment.Exit(2);

	  }
    }


} /* MQSOAPSERVER */
