// Stand-in for the OPC DA automation wrapper and the OPC server behind it, written for this project.
// The HRESULT helper and the codes the stand-in reports.

namespace OPC
{
    public static class HRESULTS
    {
        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        internal const int CO_E_CLASSSTRING = unchecked((int)0x800401F3);
        internal const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        internal const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
        internal const int DISP_E_TYPEMISMATCH = unchecked((int)0x80020005);
        internal const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040001);
        internal const int OPC_E_BADTYPE = unchecked((int)0xC0040004);
        internal const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);

        public static bool Succeeded(int hresult)
        {
            return hresult >= 0;
        }
    }
}
