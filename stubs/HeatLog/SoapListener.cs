// Part of the stand-ins for the SOAP web services Nexus calls (HeatMsgs/Log.asmx in stubs/HeatLog,
// RMDS_L2_WS.asmx in stubs/Level2), written for this project: an HttpListener on 127.0.0.1 that
// reads the SOAP 1.1 document/literal requests the proxies of Nexus/src/WebReferences send
// (namespace http://tempuri.org/, SOAPAction "http://tempuri.org/<Method>") and answers them.

using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
    public abstract class SoapListener
    {
        protected const string Ns = "http://tempuri.org/";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private HttpListener _listener;
        private Thread _thread;

        /// <summary>
        /// Serves http://127.0.0.1:port/ (any path) on a background thread.
        /// </summary>
        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Close();
                _thread.Join();
            }
        }

        /// <summary>
        /// The method's result text, or null for a method that returns nothing; an exception
        /// becomes a SOAP fault.
        /// </summary>
        protected abstract string Answer(string method, XmlElement call);

        protected static string Arg(XmlElement call, string name)
        {
            XmlElement arg = call[name, Ns];
            if (arg == null)
            {
                throw new ArgumentException("Missing argument " + name);
            }
            return arg.InnerText;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed by Stop
                }
                using (HttpListenerResponse response = context.Response)
                {
                    string body;
                    try
                    {
                        XmlDocument request = new XmlDocument();
                        request.Load(context.Request.InputStream);
                        XmlNode soapBody = request.GetElementsByTagName("Body", SoapNs)[0];
                        XmlElement call = soapBody == null ? null : (XmlElement)soapBody.SelectSingleNode("*");
                        string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                        if (call == null || call.NamespaceURI != Ns || action != Ns + call.LocalName)
                        {
                            throw new ArgumentException("Unknown operation " + action);
                        }
                        string result = Answer(call.LocalName, call);
                        string name = call.LocalName;
                        body = "<" + name + "Response xmlns=\"" + Ns + "\">"
                            + (result == null ? "" : "<" + name + "Result>" + SecurityElement.Escape(result) + "</" + name + "Result>")
                            + "</" + name + "Response>";
                    }
                    catch (Exception e)
                    {
                        response.StatusCode = 500;
                        // The fault string is the bare exception message. An ASP.NET service
                        // instead wraps it as "Server was unable to process request. --->
                        // message", so a SoapException the proxies raise carries shorter text
                        // here.
                        body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
                    response.ContentType = "text/xml; charset=utf-8";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
