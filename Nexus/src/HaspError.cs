using System;

namespace Nexus
{

    /// <summary>
    /// Error codes.
    /// </summary>
    public enum HaspError
    {
        /// <summary>
        /// Operation completed successfully.
        /// </summary>
        HASPERR_SUCCESS = 0,

        /// <summary>
        /// An internal error obtaining information about the current logon. This error should not occur.
        /// </summary>
        HASPERR_INVALID_SERVICE = -999,

        /// <summary>
        /// Error freeing DOS memory allocated by the library.
        /// </summary>
        HASPERR_CANT_FREE_DOSMEM = -121,

        /// <summary>
        /// Error allocating DOS memory.
        /// </summary>
        HASPERR_CANT_ALLOC_DOSMEM = -120,

        /// <summary>
        /// An error closing a temporary file used by a DOS Memo/HASP.
        /// </summary>
        HASPERR_DOS_CANT_CLOSE_HDD = -112,
        /// <summary>
        /// An error reading a temporary file used by a DOS Memo/ HASP.
        /// </summary>
        HASPERR_DOS_CANT_READ_HDD = -111,
        /// <summary>
        /// An I/O error, such as a bad file name, for a temporary file used by a DOS Memo/HASP.
        /// </summary>
        HASPERR_DOS_CANT_OPEN_HDD = -110,
        /// <summary>
        /// An error closing a temporary file being used by a Windows Memo/HASP.
        /// </summary>
        HASPERR_CANT_CLOSE_HDD = -102,
        /// <summary>
        /// An error reading a temporary file being used by a Windows.
        /// </summary>
        HASPERR_CANT_READ_HDD = -101,
        /// <summary>
        /// An I/O error, such as a bad file name, for a temporary file being used by a Windows HASP/Memo.
        /// </summary>
        HASPERR_CANT_OPEN_HDD = -100,

        /// <summary>
        /// Feature ID does not identify a valid TimeHASP.
        /// </summary>
        HASPERR_NOT_A_TIMEHASP = -29,

        /// <summary>
        /// Passwords do not match those stored in the TimeHASP.
        /// </summary>
        HASPERR_TH_INVALID_PASSWORDS = -28,

        /// <summary>
        /// Time has run out for SuperHASP (TimeHASP) program.
        /// </summary>
        HASPERR_TH_TIMEOUT = -27,
        /// <summary>
        /// The TimeHASP address is not valid.
        /// </summary>
        HASPERR_TH_INVALID_ADDRESS = -26,

        /// <summary>
        /// Invalid hour value for SuperHASP (TimeHASP) program time value. Current clock time can not be written as the starting or ending time for a HASP.
        /// </summary>
        HASPERR_TH_INVALID_HOUR = -25,

        /// <summary>
        /// Invalid minute value for SuperHASP (TimeHASP) program time value. Current clock time can not be written as the starting or ending time for a HASP.
        /// </summary>
        HASPERR_TH_INVALID_MINUTE = -24,

        /// <summary>
        /// Invalid second value for SuperHASP (TimeHASP) program time value. Current clock time can not be written as the starting or ending time for a HASP.
        /// </summary>
        HASPERR_TH_INVALID_SECOND = -23,

        /// <summary>
        /// Invalid year value for SuperHASP (TimeHASP) program time value. Current clock time can not be written as the starting or ending time for a HASP.
        /// </summary>
        HASPERR_TH_INVALID_YEAR = -22,
        /// <summary>
        /// Invalid month value for SuperHASP (TimeHASP) program time value.  Current clock time can not be written as the starting or ending time for a HASP.
        /// </summary>
        HASPERR_TH_INVALID_MONTH = -21,
        /// <summary>
        /// Invalid day value for SuperHASP (TimeHASP) program time value. Current clock time can not be written as the starting or ending time for a HASP.
        /// </summary>
        HASPERR_TH_INVALID_DAY = -20,

        /// <summary>
        /// A parameter was invalid.
        /// </summary>
        HASPERR_INVALID_PARAMETER = -12,

        /// <summary>
        /// UniKEY with SP3 found.
        /// </summary>
        HASPERR_TS_SP3_FOUND = -11,

        /// <summary>
        /// UniKEY found.
        /// </summary>
        HASPERR_TS_FOUND = -10,

        /// <summary>
        /// A null pointer or an invalid pointer.
        /// </summary>
        HASPERR_INVALID_POINTER = -9,

        /// <summary>
        /// An internal error resulting from a specific hardware HASP that this library version does not support. New library version is needed.
        /// </summary>
        HASPERR_HARDWARE_NOT_SUPPORTED = -8,

        /// <summary>
        /// The number of bytes requested starting at the specified byte address for encryption/decryption exceeds the memory size of the HASP/MEMOHASP.
        /// </summary>
        HASPERR_DATA_TOO_SHORT = -7,

        /// <summary>
        /// The computer port used by HASP is busy creating conflict. Please try again or close the application and restart the computer.
        /// </summary>
        HASPERR_PORT_BUSY = -6,

        /// <summary>
        /// Unable to write to specified memory address of MemoHASP.
        /// </summary>
        HASPERR_MH_WRITE_FAIL = -5,

        /// <summary>
        /// Feature ID does not identify a valid MemoHASP.
        /// </summary>
        HASPERR_NOT_A_MEMOHASP = -4,

        /// <summary>
        /// Passwords provided by the application do not match the passwords stored in the MemoHASP.
        /// </summary>
        HASPERR_MH_INVALID_PASSWORDS = -3,

        /// <summary>
        /// Unable to find or open a HASP with the specified Feature ID and Vendor Code.
        /// </summary>
        HASPERR_HASP_NOT_FOUND = -3,
        /// <summary>
        /// The MemoHASP address is invalid.
        /// </summary>
        HASPERR_MH_INVALID_ADDRESS = -2,
        /// <summary>
        /// MemoHASP time limit exceeded.
        /// </summary>
        HASPERR_MH_TIMEOUT = -1,

        /// <summary>
        /// No supported protocols detected.
        /// </summary>
        HASPERR_NO_PROTOCOLS = 1,

        /// <summary>
        /// No socket number found for client.
        /// </summary>
        HASPERR_NO_SOCKET_NUMBER = 2,

        /// <summary>
        /// Communications error reported by the lower level.
        /// </summary>
        HASPERR_COMM_ERROR = 3,
        /// <summary>
        /// Can't access a NetHASP server module (NHLM) on the server machine.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_NO_NHLM.
        /// </summary>
        HASPERR_NO_NHLM = 4,

        /// <summary>
        /// The NetHASP Info file can't be found or opened by a local NetHASP (NHLM) module.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_NHLM_NO_ADDRFILE.
        /// </summary>
        HASPERR_NO_NHLM_ADDRFILE = 5,

        /// <summary>
        /// A call to close the NetHASP Info file failed.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_NHLM_CANT_CLOSE_ADDRFILE.
        /// </summary>
        HASPERR_CANT_CLOSE_NHLM_ADDRFILE = 6,

        /// <summary>
        /// A call to send a broadcast/peer-peer packet on the supported protocols for the current network failed.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_CANT_SEND_PKT.
        /// </summary>
        HASPERR_CANT_SEND_PACKET = 7,

        /// <summary>
        /// A NetHASP (NHLM) running in silent mode. The NHLM was not configured correctly.
        /// </summary>
        HASPERR_SILENT_NHLM = 8,

        /// <summary>
        /// A NetHASP session for this feature/version/product ID has yet to be established. Call HASPLogin().
        /// </summary>
        HASPERR_NO_LOGON = 10,

        /// <summary>
        /// An error reported by the NetHASP Monitor/Administrator.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_ADAPTER_ERROR.
        /// </summary>
        HASPERR_ADAPTER_ERROR = 11,

        /// <summary>
        /// No distributed NHLM key is currently found by the library.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_ACT_HASP_ERR.
        /// </summary>
        HASPERR_NO_ACTIVE_NHLM = 15,

        /// <summary>
        /// The NetHASP configuration information doesn't match any stored in NetHASP Configuration (NHCF) files.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_SSBN_FAILED.
        /// </summary>
        HASPERR_SSBN_FAILED = 18,

        /// <summary>
        /// A NetHASP Configuration (NHCF) file has bad syntax.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_NHCF_SYNTAX_ERROR.
        /// </summary>
        HASPERR_NHCF_SYNTAX_ERROR = 19,

        /// <summary>
        /// A physical memory allocation error while using the special NetHASP functions.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_NHCF_FATAL_ERROR.
        /// </summary>
        HASPERR_NHCF_GENERIC_ERROR = 20,

        /// <summary>
        /// A physical memory allocation error while using the special NetHASP functions.
        /// Nexus.LocalTypes.Hardware.Raw.NH_ENOMEM.
        /// </summary>
        HASPERR_NH_ENOMEM = 21,

        /// <summary>
        /// This function requires free memory from the C run time to return results. An internal library error.
        /// Nexus.LocalTypes.Hardware.Raw.NH_CANT_FREE.
        /// </summary>
        HASPERR_NH_CANT_FREE_MEM = 22,

        /// <summary>
        /// The IP address for the specific hardware key wasn't found.
        /// Nexus.LocalTypes.Hardware.Raw.NH_INVALID_PTR.
        /// </summary>
        HASPERR_NH_INVALID_ADDRESS = 23,

        /// <summary>
        /// An internal encoding or decoding error.
        /// Nexus.LocalTypes.Hardware.Raw.NH_ENCDEC_ERR.
        /// </summary>
        HASPERR_NH_ENCDEC_ERR = 24,

        /// <summary>
        /// A call to load the WINSOCK.DLL function library failed.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_CANT_LOAD_WINSOCK.
        /// </summary>
        HASPERR_CANT_LOAD_WINSOCK = 25,

        /// <summary>
        /// A call to free WINSOCK.DLL failed.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_CANT_UNLOAD_WINSOCK.
        /// </summary>
        HASPERR_CANT_UNLOAD_WINSOCK = 26,

        /// <summary>
        /// An internal error in the library while calling WINSOCK.DLL functions.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_WINSOCK_ERROR.
        /// </summary>
        HASPERR_WINSOCK_ERROR = 28,

        /// <summary>
        /// The internal close socket operation used by NetHASP failed.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_CANT_CLOSE_SOCKET.
        /// </summary>
        HASPERR_CANT_CLOSE_SOCKET = 30,

        /// <summary>
        /// While sending a peer-to-peer multicast packet, protocols couldn't be selected properly.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_SETPROTOCOL_FAILED.
        /// </summary>
        HASPERR_SETPROTOCOL_FAILED = 33,
        /// <summary>
        /// The network protocol that the computer is using is not supported by the NetHASP library. Check supported
        /// protocols list in documentation.
        /// Nexus.LocalTypes.Hardware.Raw.HASP_NET_NOT_SUPPORTED.
        /// </summary>
        HASPERR_NH_NOT_SUPPORTED = 40,

        /// <summary>
        /// There are no more hardware keys with the specified Feature ID and Vendor Code available.
        /// </summary>
        HASPERR_NH_HASPNOTFOUND = 129,

        /// <summary>
        /// Feature ID not supported in the application.
        /// </summary>
        HASPERR_INVALID_PROGNUM = 130,

        /// <summary>
        /// Unable to read from password-protected HASP memory because the passwords provided by the application do not match the memory area being accessed.
        /// HASPStatus::READ_DENIED.
        /// </summary>
        HASPERR_NH_READ_ERROR = 131,

        /// <summary>
        /// Unable to write to password-protected HASP Memory because the passwords provided by the application do not match the memory area being accessed.
        /// HASPStatus::WRITE_DENIED.
        /// </summary>
        HASPERR_NH_WRITE_ERROR = 132,

        /// <summary>
        /// A request for more stations than the NHLM can serve.
        /// Nexus.LocalTypes.Hardware.Raw.NO_MORE_STATIONS.
        /// </summary>
        HASPERR_NO_MORE_STATIONS = 133,

        /// <summary>
        /// A Login call failed because the maximum number of concurrent runs of an application across the network has been exceeded (exceeded the number of hardware HASPs
        /// located in NHLM machine(s)).
        /// </summary>
        HASPERR_NO_MORE_ACTIVATIONS = 134,

        /// <summary>
        /// A logoff was requested before a logon was made.
        /// </summary>
        HASPERR_LOGOFF_BEFORE_LOGON = 135,

        /// <summary>
        /// A NHLM on the server machine crashed or is no longer available for replying to client application network requests.
        /// </summary>
        HASPERR_NHLM_CRASHED = 139,

        /// <summary>
        /// An open/create/login call was made at the same time by the number of clients as could relay messages to the local NetHASP Monitor (this
        /// could be due to a slow CPU or network).
        /// </summary>
        HASPERR_NHLM_BUSY = 136,

        /// <summary>
        /// Too many clients (~30 per local area network) are causing a local NetHASP Monitor to overflow.
        /// </summary>
        HASPERR_NHLM_FULL = 137,

        /// <summary>
        /// An internal library error.
        /// </summary>
        HASPERR_NH_INTERNAL_ERROR = 138,

        /// <summary>
        /// The network type is not supported by a NetHASP Monitor running on server.
        /// </summary>
        HASPERR_NHLM_UNSUPPORTED_NETWORK = 140,

        /// <summary>
        /// Another call from the same thread is still in progress. Don't use more than one call per thread.
        /// </summary>
        HASPERR_NH_INVALID_SERVICE_2 = 141,

        /// <summary>
        /// Problem with the syntax of the NetHASP Configuration (NHCF) file
        /// </summary>
        HASPERR_NHCF_INVALID_NHLM = 142,

        /// <summary>
        /// The NetHASP Configuration Files (NHCF) on the two NetHASP servers are different. Please restore the file from backup.
        /// </summary>
        HASPERR_SSBN_INVALID_NHLM = 150,

        /// <summary>
        /// An internal encoding error detected by a NHLM on server.
        /// </summary>
        HASPERR_ENC_ERROR_NHLM = 152,

        /// <summary>
        /// An internal decoding error detected by a NHLM on server.
        /// </summary>
        HASPERR_DEC_ERROR_NHLM = 153,

        /// <summary>
        /// Nexus.LocalTypes.Hardware.Raw.NH_OLD_LM_VERSION.
        /// </summary>
        HASPERR_OLD_LM_VERSION_NHLM = 155
    }
}
