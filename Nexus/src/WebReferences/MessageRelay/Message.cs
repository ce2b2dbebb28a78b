using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Nexus.MessageRelay
{
    /// <summary>
    /// Web-service proxy for MessageRelay/Message.asmx. Every method returns an ErrorReason as int.
    /// </summary>
    [WebServiceBinding(Name = "MessageSoap", Namespace = "http://tempuri.org/")]
    public class Message : SoapHttpClientProtocol
    {
        public Message()
        {
            Url = Properties.Settings.Default.Nexus_MessageRelay_Message;
        }

        /// <summary>
        /// data is the service's RSA public key as an RSACryptoServiceProvider CSP blob.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetPublicKey", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int GetPublicKey(out byte[] data)
        {
            object[] results = Invoke("GetPublicKey", new object[0]);
            data = (byte[])results[1];
            return (int)results[0];
        }

        /// <summary>
        /// data is an Envelope sealed by SecurityCore.RSAClient.EncryptEnvelope.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SetKey", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int SetKey(int id, byte[] data)
        {
            object[] results = Invoke("SetKey", new object[] { id, data });
            return (int)results[0];
        }

        /// <summary>
        /// message is encrypted with the AES key pair sent in SetKey.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/PushMessage", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int PushMessage(int id, byte[] message)
        {
            object[] results = Invoke("PushMessage", new object[] { id, message });
            return (int)results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/PushFile", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int PushFile(int id, string fileName, uint crc32, byte[] data)
        {
            object[] results = Invoke("PushFile", new object[] { id, fileName, crc32, data });
            return (int)results[0];
        }
    }
}
