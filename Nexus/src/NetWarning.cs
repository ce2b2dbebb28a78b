using System;

namespace Nexus
{
    /// <summary>
    /// Warnings.
    /// </summary>
    public enum NetWarning
    {
        /// <summary>
        /// No warning.
        /// </summary>
        None,
        /// <summary>
        /// Unable to use Ipx protocol.
        /// </summary>
        HASPERR_IPX_UNAVAILABLE,
        /// <summary>
        /// Unable to use NetBios protocol.
        /// </summary>
        HASPERR_NETBIOS_UNAVAILABLE,
        /// <summary>
        /// Unable to use Ipx and NetBios protocols.
        /// </summary>
        HASPERR_IPX_NETBIOS_UNAVAILABLE,
        /// <summary>
        /// Unable to use TCP/IP protocol.
        /// </summary>
        HASPERR_TCPIP_UNAVAILABLE,
        /// <summary>
        /// Unable to use Ipx and TCP/IP protocols.
        /// </summary>
        HASPERR_IPX_TCPIP_UNAVAILABLE,
        /// <summary>
        /// Unable to use TCP/IP and NetBios protocols.
        /// </summary>
        HASPERR_TCPIP_NETBIOS_UNAVAILABLE,
        /// <summary>
        /// Unable to use any protocols.
        /// </summary>
        HASPERR_PROTOCOLS_UNAVAILABLE,
        /// <summary>
        /// NH_CLOSED with flag HASP_SUSPICIOUS.
        /// </summary>
        HASPERR_SUSPICIOUS_LOGOFF = 18,
        /// <summary>
        /// Identifies a corrupt NET HASP Configuration (NHCF) attribute file.
        /// </summary>
        HASPERR_NHCF_BAD_TOKEN = 19,
        /// <summary>
        /// The IP address for the specific hardware key was not found.
        /// </summary>
        HASPERR_MISSING_IP_ADDR = 20,
        /// <summary>
        /// Memory release bug in the library. Please check if a newer version of library is available or contact our technical support.
        /// </summary>
        HASPERR_CANT_FREE_MEM = 22
    }
}
