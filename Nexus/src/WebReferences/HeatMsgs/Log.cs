/*
 * SOAP client for the heat-log service's two operations. Each method packs its arguments in
 * parameter order, calls SoapHttpClientProtocol.Invoke with the operation name, and returns the
 * first result as the reply text. The SoapDocumentMethod attributes fix the SOAPAction and the
 * tempuri.org request and response namespaces that the service must match, sent as literal,
 * wrapped document calls.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Nexus.HeatMsgs
{
    /// <summary>
    /// Web-service proxy for HeatMsgs/Log.asmx. Both methods answer "Saved OK" on success.
    /// </summary>
    [WebServiceBinding(Name = "LogSoap", Namespace = "http://tempuri.org/")]
    public class Log : SoapHttpClientProtocol
    {
        /// <summary>
        /// No settings entry exists for this service; callers set Url themselves.
        /// </summary>
        public Log()
        {
            // The default address is the local host on the standard HTTP port. Invoke posts there
            // until a caller replaces Url.
            Url = "http://127.0.0.1/HeatMsgs/Log.asmx";
        }

        [SoapDocumentMethod("http://tempuri.org/AddLog", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddLog(string data, int messageLength, Guid furnaceId)
        {
            // The array must match the method's parameters in count and order, because Invoke
            // serializes it against this method's signature. results[0] is the returned string.
            object[] results = Invoke("AddLog", new object[] { data, messageLength, furnaceId });
            return (string)results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/AddRawSample", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddRawSample(string rawData, Guid furnaceId)
        {
            object[] results = Invoke("AddRawSample", new object[] { rawData, furnaceId });
            return (string)results[0];
        }
    }
}
