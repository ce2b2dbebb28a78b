using System;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Nexus.RMDS_L2_WS
{
    /// <summary>
    /// Web-service proxy for the local Level 2 service RMDS_L2_WS.asmx. Callers use only the
    /// fire-and-forget *Async forms.
    /// </summary>
    [WebServiceBinding(Name = "RMDS_L2_WSSoap", Namespace = "http://tempuri.org/")]
    public class RMDS_L2_WS : SoapHttpClientProtocol
    {
        /// <summary>
        /// InvokeAsync posts its completion to this callback, so it must not be null; results and
        /// errors are not looked at.
        /// </summary>
        private static readonly SendOrPostCallback IgnoreCompleted = state => { };

        public RMDS_L2_WS()
        {
            Url = Properties.Settings.Default.Nexus_RMDS_L2_WS_RMDS_L2_WS;
        }

        [SoapDocumentMethod("http://tempuri.org/Add_Heat", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Add_Heat(string heatNumber, DateTime start, DateTime end)
        {
            Invoke("Add_Heat", new object[] { heatNumber, start, end });
        }

        public void Add_HeatAsync(string heatNumber, DateTime start, DateTime end)
        {
            InvokeAsync("Add_Heat", new object[] { heatNumber, start, end }, IgnoreCompleted, null);
        }

        [SoapDocumentMethod("http://tempuri.org/Process_Pending_Heats", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Process_Pending_Heats()
        {
            Invoke("Process_Pending_Heats", new object[0]);
        }

        public void Process_Pending_HeatsAsync()
        {
            InvokeAsync("Process_Pending_Heats", new object[0], IgnoreCompleted, null);
        }
    }
}
