/*
 * Presents one MQ message to ASP.NET as a POST request. ProcessMQMsg decodes up to the first 500
 * bytes as UTF-8 into _msgcontent. It tries an RPC-style search and then a document-style search
 * to derive the SOAPAction in _soapaction, and returns 8 without running the page if both fail.
 * Otherwise HttpRuntime.ProcessRequest calls back into the overrides for its request data. They
 * report verb POST, the whole message buffer as a preloaded body, Content-Length as the message
 * length, an XML UTF-8 content type and the derived SOAPAction header.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

public class MQWorker : SimpleWorkerRequest
{
	/// <summary>
	/// The raw message bytes, served as the preloaded request body; _msglength is the message
	/// length reported as Content-Length.
	/// </summary>
	byte[] _msgdata;
	int _msglength;
	/// <summary>
	/// _msgcontent holds at most the first 500 bytes decoded as UTF-8; _soapaction holds the
	/// SOAPAction derived from it.
	/// </summary>
	string _msgcontent;
	string _soapaction;

	/// <summary>
	/// page is the web service page relative to the application; the host passes query as null.
	/// </summary>
	public MQWorker(String page, String query,
		StreamWriter sw,
		byte[] msgdata, int msglength) : base(page,query,sw)
	{
		_msgdata=msgdata;
		_msglength=msglength;
	}

	/// <summary>
	/// Document style: for &lt;soap:Body&gt;&lt;m:Add xmlns:m="urn:calc"&gt;, the first '&lt;'
	/// after :Body opens m:Add, which ends at the space, and the prefix is dropped to leave Add;
	/// the first quoted value after the following xmlns is urn:calc, so the SOAPAction becomes
	/// urn:calc/Add. Each failed search returns 8.
	/// </summary>
	public int SoapActionDoc()
	{
	   Console.WriteLine("Checking for DOC style formatting...");

	   // Find the method name from the start of the body
	   int offset = _msgcontent.IndexOf(":Body");
	   if (offset < 0)
	   {
		Console.WriteLine("No body section found in soap message");
		Console.WriteLine(_msgcontent);
		return 8;
	   }

	   int offset2 = _msgcontent.IndexOf('<',offset);
	   if (offset2 < 0)
	   {
		Console.WriteLine("Cannot find opening '<' of method in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
	   }

	   int offset3 = _msgcontent.IndexOf(' ',offset2+1);
	   if (offset3 < 0)
	   {
		Console.WriteLine("Expected to find a space character after the method name in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
	   }

	   string method=_msgcontent.Substring(offset2+1,offset3-offset2-1);
	   int offsetdot=method.IndexOf(":");
	   if (offsetdot >= 0)
		method=method.Substring(offsetdot+1);

	   // _x0020_ is the XML name encoding of a space and is decoded back for the action.
	   method=method.Replace("_x0020_"," ");

	   // Find the namespace where the method is stored
	   int offsetXmlns = _msgcontent.IndexOf("xmlns",offset3);
	   if (offsetXmlns < 0)
	   {
		Console.WriteLine("Cannot find namespace characters 'xmlns' in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
	   }

	   int offsetXmlns2 = _msgcontent.IndexOf('\"',offsetXmlns);
	   if (offsetXmlns2 < 0)
	   {
		Console.WriteLine("Cannot find opening '\"' after 'xmlns' in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
          }

	   int offsetXmlns3 = _msgcontent.IndexOf('\"',offsetXmlns2+1);
	   if (offsetXmlns3 < 0)
	   {
		Console.WriteLine("Cannot find closing '\"' after 'xmlns' in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
          }

	   string endnamespace=_msgcontent.Substring(offsetXmlns2+1,offsetXmlns3-offsetXmlns2-1);
	   // Appends '/' unless the namespace already ends with one; an empty namespace stays empty,
	   // since 0 equals LastIndexOf's -1 plus one.
	   if (endnamespace.Length != endnamespace.LastIndexOf('/') + 1)
		endnamespace = endnamespace +'/';

	   _soapaction=endnamespace+method;
	   Console.WriteLine("Use SOAPAction: "+_soapaction);
	   return 0;
	}

	/// <summary>
	/// RPC style: for xmlns:tns="urn:calc", the value starts six characters after the colon of
	/// :tns= and runs to the next quote; after a slash is added, the text from &lt;tns: up to the
	/// next '&gt;' is the method, so &lt;tns:Add&gt; gives urn:calc/Add.
	/// </summary>
	public int SoapActionRpc()
	{
	   Console.WriteLine("Checking for RPC style formatting...");

	   // Find the namespace where the method is stored
	   int offset = _msgcontent.IndexOf(":tns=");
	   if (offset < 0)
	   {
		Console.WriteLine("Expected :tns=<namespace> not found in soap message");
		return 8;
	   }

	   int offset1 = _msgcontent.IndexOf("\"",offset+6);
	   if (offset1 < 0)
	   {
		Console.WriteLine("Cannot find closing '\"' after ':tns=\"' in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
	   }
	   offset = offset + 5;

	   string namespacestring=_msgcontent.Substring(offset+1,offset1-offset-1);
	   if (namespacestring.Length != namespacestring.LastIndexOf('/') + 1)
		 namespacestring = namespacestring +'/';

	   int offset2 = _msgcontent.IndexOf("<tns:",offset1);
	   if (offset2 < 0)
	   {
		Console.WriteLine("Expected <tns:<methodname> not found in soap message");
		return 8;
	   }
	   offset2 = offset2 + 5;

	   // The '>' search starts two characters past the start of the name, so a '>' within those
	   // first two characters is skipped.
	   int offset3 = _msgcontent.IndexOf(">",offset2+2);
	   if (offset3 < 0)
	   {
		Console.WriteLine("Cannot find closing '>' after '<tns=:' in soap body");
		Console.WriteLine(_msgcontent);
		return 8;
	   }

	   string method=_msgcontent.Substring(offset2,offset3-offset2);

	   _soapaction=namespacestring+method;
	   Console.WriteLine("Use SOAPAction: "+_soapaction);
	   return 0;
	}

	public int ProcessMQMsg()
	{
	   /***********************************************************/
	   /* Choose the shortest length of the data for logging      */
	   /***********************************************************/
	   int loglength = 500;
	   if (_msglength < loglength)
                    loglength = _msglength;

           // Only this 500-byte prefix is searched, so the namespace and method markers must fall
           // inside it.
           _msgcontent = System.Text.Encoding.UTF8.GetString(_msgdata,0,loglength);

	   // RPC style is tried first; document style runs only if it fails, and its result then
	   // decides.
	   int rc=SoapActionRpc();
	   if (rc != 0)
		rc = SoapActionDoc();
	   if (rc != 0)
		return rc;

	   // ProcessRequest runs the page and calls back into the overrides below; its output goes to
	   // the StreamWriter given to the constructor.
	   HttpRuntime.ProcessRequest(this);
           return rc;
	}

	public override string GetHttpVerbName()
	{
		return "POST";
	}

	public override byte[] GetPreloadedEntityBody() 
	{
		return(_msgdata);
	}

	public override bool IsEntireEntityBodyIsPreloaded()
	{
		return true;
	}

	/// <summary>
	/// Paired with IsEntireEntityBodyIsPreloaded returning true, since the whole body is already in
	/// _msgdata.
	/// </summary>
	public override int ReadEntityBody(byte[] buffer, int size)
	{
            throw new Exception( "The entity body is already preloaded");


	}
	
	public override string GetKnownRequestHeader(int index)
	{
               // The runtime reads no body unless Content-Length is answered with the message length.
               if (index == HeaderContentLength)
			return _msglength.ToString();
               string contenttype = null;
                // Content-Type is answered too; every other known header is reported as absent.
                if (index == HeaderContentType)
			contenttype = "text/xml; charset=utf-8";
		return contenttype;
	}


	public override string GetUnknownRequestHeader(string name)
	{
		// The name is matched ignoring case; any other unknown header is reported as absent.
		if (String.Compare(name, "SOAPAction", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
		{
			return _soapaction;
		}
		return null;
	}
	
	public override String[][] GetUnknownRequestHeaders()
	{
		// Lists SOAPAction as the only unknown header, so the runtime finds it by enumeration as
		// well as by name lookup.
		String[][] headers = new String[1][];
		
		headers[0]    = new String[2];
		headers[0][0] = "SOAPAction";
		headers[0][1] = _soapaction;
		
		return headers;
	}

}
