/*
 * Turns a SOAP-formatted remoting request string into a serialized reply message.
 * SyncProcessSoapMessage deserializes the text with SoapFormatter and reads a type, an assembly
 * and a method name from the message's parameter values. In its finally block it serializes
 * responseMessage back into SOAP text carrying full type and assembly information.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;

/*****************************************************/
/* Not used                                          */
/*****************************************************/

namespace MQSOAPListener
{
	class MQSOAPListener
	{
		[STAThread]
		static void xMain(string[] args)
		{

		}


		public string SyncProcessSoapMessage(string request)
		{
			
			IMessage responseMessage=null;
			string response;
			SoapFormatter sinkSoapFormatter; 
			StreamWriter requestStreamWriter ;         
			ISoapMessage soapMessage;
			// Deserialize the request into a .NET SOAP Message
			try
			{
				       
				sinkSoapFormatter = new SoapFormatter();                          
				// TopObject is set to a SoapMessage so that the formatter reads the envelope as a
				// method call into an ISoapMessage.
				sinkSoapFormatter.TopObject = new SoapMessage();
         			requestStreamWriter=new StreamWriter(new MemoryStream());                 
                                  
				requestStreamWriter.Write(request);                     
				requestStreamWriter.Flush();                            

				// Rewound so that Deserialize reads from the start of the text just written.
				requestStreamWriter.BaseStream.Position=0;    

				soapMessage = ((ISoapMessage)sinkSoapFormatter.Deserialize(requestStreamWriter.BaseStream));   

				requestStreamWriter.Close();  

				// Extract the parameters from the SOAP Message
				object[] parameters=soapMessage.ParamValues; 
				// Parameter 2 holds a pair such as Calc.Service, CalcLib: element 0 is the type
				// name, and element 1, with its leading spaces trimmed, is the assembly name;
				// anything after a second comma is ignored.
				string[] refAssembly=parameters[2].ToString().Split(',');
				Assembly hostAssembly=Assembly.Load(refAssembly[1].TrimStart(' '));

				// Find the Concrete class and method 
				Type classType=hostAssembly.GetType(refAssembly[0]);
				string methodname=parameters[0].ToString();
			}
			// Return an internal server error if we encounter an exception
			catch (Exception e)
			{
				// Any failure above, such as an assembly that cannot be loaded, becomes a
				// ReturnMessage carrying the inner exception when there is one, otherwise the
				// exception itself.
				responseMessage = new ReturnMessage(e.InnerException==null ? e : e.InnerException,null);
			}
			finally
			{
				// Serialize the response and return to client
				MemoryStream responseStream=new MemoryStream();
				SoapFormatter responseSoapFormatter=new SoapFormatter();
				// The surrogate selector rooted at the response lets the formatter serialize the
				// remoting message; Full and TypesAlways write complete type names into the SOAP
				// text.
				RemotingSurrogateSelector selector = new RemotingSurrogateSelector();
				selector.SetRootObject(responseMessage);
				responseSoapFormatter.SurrogateSelector = selector;
				responseSoapFormatter.AssemblyFormat = FormatterAssemblyStyle.Full; 
				responseSoapFormatter.TypeFormat=FormatterTypeStyle.TypesAlways;
				responseSoapFormatter.TopObject = new SoapMessage();
				responseSoapFormatter.Serialize(responseStream,responseMessage);   
				responseStream.Position=0;
				StreamReader reader = new StreamReader(responseStream);

				response=reader.ReadToEnd();
				responseStream.Close();
				reader.Close();
			}
			return response;
		}

	}




}
