using System;
using System.Net;

namespace Nexus
{
    public sealed class ProxyHelper
    {
        // Private constructor to prevent instantiation
        private ProxyHelper()
        {

        }

        /// <summary>
        /// Get the proxy object
        /// </summary>
        /// <param name="useIESettings">True if IE settings should be used, false if custom web proxy specified</param>
        /// <param name="proxyURI">Proxy URI for the proxy server</param>
        /// <param name="proxyBypassOnLocal">Indicates whether or not to use the proxy server for local IP addresses.</param>
        /// <param name="proxyUserName">Username to authenticate to the proxy server</param>
        /// <param name="encryptedProxyPassword">Password to authenticate to the proxy server</param>
        /// <param name="proxyDomain">Domain for user authentication to the proxy server</param>
        /// <returns>The web proxy object</returns>
        public static IWebProxy GetWebProxy(bool useIESettings, string proxyURI, bool proxyBypassOnLocal, 
            string proxyUserName, string encryptedProxyPassword, string proxyDomain)
        {
            // Decryption runs before any branch, even when the IE settings path returns without
            // using the password.
            string proxyPassword = DecryptProxyPassword(encryptedProxyPassword);

            IWebProxy systemWebProxy = WebRequest.GetSystemWebProxy();
            // The system proxy authenticates as the current Windows user.
            systemWebProxy.Credentials = CredentialCache.DefaultCredentials;

            if (useIESettings)
            {
                return systemWebProxy;
            }

            ICredentials credentials = CredentialCache.DefaultCredentials;

            // A missing user name, password or URI falls back to the system proxy with default
            // credentials.
            if (proxyUserName == null || proxyPassword == null || proxyURI.IsNullOrEmpty())
            {
                return systemWebProxy;
            }

            try
            {
                // An empty user name skips the cache, so the custom proxy authenticates with the
                // current user's default credentials.
                if (!proxyUserName.IsNullOrEmpty())
                {
                    CredentialCache credentialCache = new CredentialCache();
                    UriBuilder uri = new UriBuilder(proxyURI);
                    Uri credentialUri = uri.Uri;

                    if (!proxyDomain.IsNullOrEmpty())
                    {
                        // The same credentials are registered for Basic and Negotiate so whichever
                        // scheme the proxy requests finds a match.
                        credentialCache.Add(credentialUri, "Basic", new NetworkCredential(proxyUserName, proxyPassword, proxyDomain));
                        credentialCache.Add(credentialUri, "Negotiate", new NetworkCredential(proxyUserName, proxyPassword, proxyDomain));
                    }
                    else
                    {
                        credentialCache.Add(credentialUri, "Basic", new NetworkCredential(proxyUserName, proxyPassword));
                        credentialCache.Add(credentialUri, "Negotiate", new NetworkCredential(proxyUserName, proxyPassword));
                    }

                    credentials = credentialCache;
                }

                return new WebProxy(proxyURI, proxyBypassOnLocal, null, credentials);
            }
            catch (Exception ex)
            {
                // Any failure, such as a malformed proxy URI, is logged as a warning and falls
                // back to the default proxy instead of throwing.
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Error creating web proxy : " + ex.Message, ex));
                return WebProxy.GetDefaultProxy();
            }

        }

        private static string DecryptProxyPassword(string encryptedPassword)
        {
            // An empty string returns empty without attempting decryption.
            if (encryptedPassword.Length > 0)
            {
                byte[] key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
                byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                StringTripleDES crypto = new StringTripleDES(key, iv);
                return crypto.Decrypt(encryptedPassword);
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
